/*
 * Holds scenario metadata (identity, texts, author, editing rights, game version and player roles)
 * and converts it to and from two binary layouts. The versioned save layout is written at version
 * 5 and read for versions 0 through 5, with fields added in later versions read only when the
 * stored version reaches them. A shorter unversioned session-token layout carries only identity,
 * texts, author and roles for multiplayer sessions. Built-in scenarios get localized names through
 * LanguageManager, and a scenario still carrying the placeholder guid can be given a fresh guid
 * and the current user's credentials.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public class ScenarioSettings
    {
        /// <summary>
        /// Written as the first int of every save payload; FromBytes accepts any stored version up
        /// to this value.
        /// </summary>
        public const int CURRENT_SCENARIO_SETTINGS_VERSION = 5;

        private System.Guid m_Guid;
        private bool m_Builtin;
        private string m_Name;
        private string m_Description;
        private string m_WelcomeText;
        private string m_AuthorBiAccount;
        private string m_AuthorNickName;
        private ScenarioRights m_ScenarioRights;
        private bool m_HasErrors;

        /// <summary>
        /// Starts as an empty array rather than null, so serialization and role loops work with no
        /// roles.
        /// </summary>
        private PlayerRole[] m_PlayerRoles = new PlayerRole[0];
        public static Guid EmptyWorldBaseGuid = new Guid("99cdabcdabcdabcdabcdabcdabcdabcd");
        public GameVersion mGameVersion { get; private set; } 

        /// <summary>
        /// The all-zero game version with an empty tag stays only until FromBytesV0 assigns one.
        /// </summary>
        public ScenarioSettings()
        {
            this.mGameVersion = new GameVersion(0,0,0, string.Empty) ;
        }

        public System.Guid Guid { get { return m_Guid; } set { m_Guid = value; } }
        public bool Builtin { get { return m_Builtin; } set { m_Builtin = value; } }

        public DateTime mModifiedDateTime { get; set; }
        public Texture2D mIcon { get; set; }

        public string Name { get { return m_Name; } set { m_Name = value; } }

        public string GetLocalizedName()
        {
            return GetLocalizedNameStatic(Name, Builtin);
        }

        /// <summary>
        /// An empty uid selects the first role, which throws when there are no roles; otherwise
        /// returns the role with a matching uid, or null when none matches.
        /// </summary>
        public PlayerRole FindRole(Suid uid)
        {
            if (uid.IsEmpty)
                return PlayerRoles[0];
            return Array.Find(PlayerRoles, x => x.Uid == uid);
        }

        /// <summary>
        /// Non-builtin names are returned as they are; builtin ones are looked up under a key built
        /// from the lower-cased name, e.g. Island gives scenarios.builtin.name.island, and a
        /// missing translation returns that key prefixed with an underscore.
        /// </summary>
        public static string GetLocalizedNameStatic(string Name, bool BuiltIn)
        {
            if (!BuiltIn)
                return Name;
            string asgID = "scenarios.builtin.name." + Name.ToLower();
            string localizedName;
            if (LanguageManager.Instance.GetBaseTr(asgID, out localizedName))
                return localizedName;
            return "_" + asgID;
        }

        public string Description { get { return m_Description; } set { m_Description = value; } }
        public string WelcomeText { get { return m_WelcomeText; } set { m_WelcomeText = value; } }
        private static string OurBiAccountId = "Selrovel Interactive";
        /// <summary>
        /// True only when the author account equals the fixed account id above.
        /// </summary>
        public bool OurScenario { get { return m_AuthorBiAccount == OurBiAccountId; } }

        public string AuthorBiAccount { get { return m_AuthorBiAccount; } set { m_AuthorBiAccount = value; } }
        public string AuthorNickName { get { return m_AuthorNickName; } set { m_AuthorNickName = value; } }

        public ScenarioRights Rights { get { return m_ScenarioRights; } set { m_ScenarioRights = value; } }
        public PlayerRole[] PlayerRoles { get { return m_PlayerRoles; } set { m_PlayerRoles = value; } }

        public bool HasErrors { get { return m_HasErrors; } set { m_HasErrors = value; } }

        public enum ScenarioRights : byte
        {
            EDITED_BY_AUTHOR_ONLY, // can be edited only by the owner
            EDITED_BY_EVERYONE // can be editied by all people in the editor context
        }

        public byte[] ToBytes()
        {
            BinarySerializer bs = new BinarySerializer();
            ToBytes(bs);
            return bs.Bytes;
        }

        /// <summary>
        /// Only a scenario still carrying EmptyWorldBaseGuid gets a new random guid, and its author
        /// fields are overwritten from the current credentials at the same time.
        /// </summary>
        public void UpdateEmptyGuidIfNecessary()
        {
            if (this.Guid == ScenarioSettings.EmptyWorldBaseGuid)
            {
                // this is the ids of a new world, we rather set it to random to have it unique among all worlds
                this.Guid = System.Guid.NewGuid();
                this.m_AuthorBiAccount = Credentials.Id;
                this.m_AuthorNickName = Credentials.UserName;
            }
        }

        /// <summary>
        /// Field order must match FromBytesV0 at the current version: version, guid, name,
        /// description, welcome text, two empty strings, modified time, error flag, builtin flag,
        /// author account and nickname, rights byte, game version, objects version, role count,
        /// then each role.
        /// </summary>
        public void ToBytes(BinarySerializer bs)
        {
            bs.Write(CURRENT_SCENARIO_SETTINGS_VERSION);
            bs.Write(m_Guid);
            bs.Write(m_Name);
            bs.Write(m_Description);
            bs.Write(m_WelcomeText);
            bs.Write(string.Empty);
            bs.Write(string.Empty); // unused entries left for backwards/forwards compatibility
            bs.Write(mModifiedDateTime);
            bs.Write(m_HasErrors);

            bs.Write(m_Builtin);
            bs.Write(m_AuthorBiAccount);
            bs.Write(m_AuthorNickName);
            bs.Write((byte) m_ScenarioRights);

            // When the current version's revision is zero, the fixed substitute version is written
            // in its place.
            if (GameVersion.Current.SvnRevision != 0)
            {
                GameVersion.Current.Serialize(bs);
            }
            else
            {
                // hidden version
                GameVersion hiddenVersion = new GameVersion(0, 15, 21275, "Production");
                hiddenVersion.Serialize(bs);
            }
            // This 8 is read back as objectsInWorldVersion and passed to PlayerLoadoutPreset.Read
            // for every role.
            bs.Write(8);
            bs.Write(m_PlayerRoles.Length);

            for (int i = 0; i < m_PlayerRoles.Length; i++)
            {
                bs.Write(m_PlayerRoles[i].Uid);
                bs.Write(m_PlayerRoles[i].Name);
                bs.Write(m_PlayerRoles[i].Description);
                bs.Write(m_PlayerRoles[i].MaxPlayerCount);
                m_PlayerRoles[i].PlayerLoadout.Write(bs);
            }
        }

        /// <summary>
        /// The session token omits the layout version, welcome text, modified time, error flag,
        /// rights and game version, and uses the loadout's own token format;
        /// ReadMultiplayerSessionToken reads the same fields in the same order.
        /// </summary>
        public void WriteMultiplayerSessionToken(BinarySerializer serializer)
        {
            serializer.Write(m_Guid);
            serializer.Write(m_Name);
            serializer.Write(m_Description);
            serializer.Write(m_Builtin);
            serializer.Write(m_AuthorBiAccount);
            serializer.Write(m_AuthorNickName);

            serializer.Write(m_PlayerRoles.Length);
            for (int i = 0; i < m_PlayerRoles.Length; i++)
            {
                serializer.Write(m_PlayerRoles[i].Uid);
                serializer.Write(m_PlayerRoles[i].Name);
                serializer.Write(m_PlayerRoles[i].Description);
                serializer.Write(m_PlayerRoles[i].MaxPlayerCount);
                m_PlayerRoles[i].PlayerLoadout.WriteMultiplayerSessionToken(serializer);
            }
        }

        public void ReadMultiplayerSessionToken(BinaryDeserializer deserializer)
        {
            m_Guid = deserializer.ReadGuid();
            m_Name = deserializer.ReadString();
            m_Description = deserializer.ReadString();
            m_Builtin = deserializer.ReadBool();
            m_AuthorBiAccount = deserializer.ReadString();
            m_AuthorNickName = deserializer.ReadString();

            // A negative count is rejected before any role is built; zero gives an empty role
            // array.
            int roleCount = deserializer.ReadInt();
            if (roleCount < 0)
                throw new Exception("invalid player role count {0}".Fmt(roleCount));

            List<PlayerRole> roles = new List<PlayerRole>();
            for (int i = 0; i < roleCount; i++)
            {
                PlayerRole role = new PlayerRole();
                role.Uid = deserializer.ReadSuid();
                role.Name = deserializer.ReadString();
                role.Description = deserializer.ReadString();
                role.MaxPlayerCount = deserializer.ReadInt();
                role.PlayerLoadout = PlayerLoadoutPreset.ReadMultiplayerSessionToken(deserializer);
                roles.Add(role);
            }
            this.m_PlayerRoles = roles.ToArray();
        }

        public void FromBytes(ArraySegment<byte> bytes, int entityBinaryFormatVersion)
        {
            BinaryDeserializer bd = new BinaryDeserializer(bytes);
            FromBytes(bd, entityBinaryFormatVersion);
        }

        /// <summary>
        /// Any exception, including an unsupported version, is logged and not rethrown, so fields
        /// read before the failure keep their new values and the remaining ones keep their previous
        /// values.
        /// </summary>
        public void FromBytes(BinaryDeserializer bu, int entityBinaryFormatVersion)
        {
            try
            {
                int version = bu.ReadInt();
                if (version <= CURRENT_SCENARIO_SETTINGS_VERSION)
                {
                    FromBytesV0(bu, version, entityBinaryFormatVersion);
                }
                else
                {
                    throw new Exception("scenario data version {0} is unsupported".Fmt(version));
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("resetting scenario data due to\n {0}", e);
            }
        }

        /// <summary>
        /// Reads the save layout for every version up to 5; each optional field is consumed only
        /// when the stored version includes it, e.g. a version 2 payload has a modified time but no
        /// error flag, welcome text or game version.
        /// </summary>
        private void FromBytesV0(BinaryDeserializer bu, int scenarioVersion, int entityBinaryFormatVersion)
        {
            m_Guid = bu.ReadGuid();
            m_Name = bu.ReadString();
            m_Description = bu.ReadString();
            if (scenarioVersion >= 5)
            {
                m_WelcomeText = bu.ReadString();
            }
            // Two strings present in every version are read and discarded to stay aligned with the
            // writer.
            bu.ReadString();
            bu.ReadString();

            if (scenarioVersion >= 2)
            {
                this.mModifiedDateTime = bu.ReadDateTime();
            }

            if (scenarioVersion >= 3)
                this.m_HasErrors = bu.ReadBool();

            m_Builtin = bu.ReadBool();
            m_AuthorBiAccount = bu.ReadString();
            m_AuthorNickName = bu.ReadString();
            this.m_ScenarioRights = (ScenarioRights) bu.ReadByte();

            // Payloads before version 4 carry no game version, so a fixed default is assigned.
            if (scenarioVersion >= 4)
            {
                this.mGameVersion = GameVersion.Deserialize(bu);
            }
            else
            {
                this.mGameVersion = new GameVersion(0, 14, 20927, "Production");
            }
            int objectsInWorldVersion = bu.ReadInt();
            int roleCount = bu.ReadInt();
            if (roleCount < 0)
                throw new Exception("invalid player role count {0}".Fmt(roleCount));

            List<PlayerRole> roles = new List<PlayerRole>();
            for (int i = 0; i < roleCount; i++)
            {
                PlayerRole playerRole = new PlayerRole();
                // Role uids exist from version 1; older roles get Suid.Empty, which FindRole
                // resolves to the first role.
                if (scenarioVersion >= 1)
                {
                    playerRole.Uid = bu.ReadSuid();
                }
                else
                {
                    playerRole.Uid = Suid.Empty;
                }

                playerRole.Name = bu.ReadString();
                playerRole.Description = bu.ReadString();
                playerRole.MaxPlayerCount = bu.ReadInt();
                // Loadout parsing depends on both the stored objects version and the caller's
                // entity format version.
                playerRole.PlayerLoadout = PlayerLoadoutPreset.Read(bu, objectsInWorldVersion, entityBinaryFormatVersion);
                roles.Add(playerRole);
            }
            m_PlayerRoles = roles.ToArray();
        }
    }
}
