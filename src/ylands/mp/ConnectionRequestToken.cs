/*
 * Carries a joining client's password, ID, name, scenario role and character body choices during
 * the connection handshake. Read and Write handle the fields in the same order, and that order is
 * the wire format, so a field added to one must be added at the same position in the other.
 */
using Bolt;
using UdpKit;

namespace ylands.mp
{
    public class ConnectionRequestToken : IProtocolToken
    {
        public string Password;
        public string SelrovelId;
        public int ScenarioRoleID;
        public string Name;
        public CharacterBodyDescriptor BodyDescriptor;

        public ConnectionRequestToken()
        {
        }

        public ConnectionRequestToken(string password, string selrovelId)
        {
            Password = password;
            SelrovelId = selrovelId;
        }

        void IProtocolToken.Read(UdpPacket packet)
        {
            Password = packet.ReadString();
            SelrovelId = packet.ReadString();
            Name = packet.ReadString();
            ScenarioRoleID = packet.ReadInt();
            BodyDescriptor.BodyType = packet.ReadInt();
            BodyDescriptor.HairType = packet.ReadInt();
            BodyDescriptor.HeadType = packet.ReadInt();
            // Colors travel as ints but only their low byte is kept: Write casts to byte before
            // widening, and Read casts back through byte before converting to the enum.
            BodyDescriptor.HairColor = (ETextureColors)(byte)packet.ReadInt();
            BodyDescriptor.SkinColor = (ETextureColorsSkins)(byte)packet.ReadInt();
        }

        void IProtocolToken.Write(UdpPacket packet)
        {
            packet.WriteString(Password);
            packet.WriteString(SelrovelId);
            packet.WriteString(Name);
            packet.WriteInt(ScenarioRoleID);
            packet.WriteInt(BodyDescriptor.BodyType);
            packet.WriteInt(BodyDescriptor.HairType);
            packet.WriteInt(BodyDescriptor.HeadType);
            packet.WriteInt((byte)BodyDescriptor.HairColor);
            packet.WriteInt((byte)BodyDescriptor.SkinColor);
        }

        /// <summary>
        /// Shows only the ID, name and role, leaving out the password and body details.
        /// </summary>
        public override string ToString()
        {
            return string.Format("id={0} name='{1}' roleid={2}",
                        SelrovelId, Name, ScenarioRoleID);
        }
    }
}
