/*
 * Event sender that accepts only players whose role is a chosen player-role object. The role is
 * saved by its Suid, or Suid.Empty when unset. On load the Suid goes to deferred assignment, which
 * later calls AssignEditGameLogicObjects with the resolved objects.
 */
using System.Collections.Generic;

namespace ylands.scripts
{
    [Script(Name = "Player role")]
    public sealed class EditEventPlayerRoleSender : EditEventPlayerSender, IReferencingEglo
    {
        public EditPlayerRole PlayerRole ;

        public EditEventPlayerRoleSender() 
        {
        }

        protected override void DoSerialize(global::ylands.persistence.BinarySerializer bs)
        {
            bs.Write(PlayerRole == null ? Suid.Empty : PlayerRole.Uid);
        }

        protected override bool DoDeserialize(global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css )
        {
            Suid playerRole = bd.ReadSuid();
            
            css.AssignMeLater( this, playerRole );
            
            return true;
        }

        public void AssignEditGameLogicObjects( List<EditGameLogicObject> eglos )
        {
            // If the first resolved object is not an EditPlayerRole, the field stays null.
            PlayerRole = eglos[ 0 ] as EditPlayerRole;
        }

        public override bool TestPlayer(Player player)
        {
            // An unset or unresolved role matches no player.
            return PlayerRole != null && PlayerRole.Uid == player.PlayerRole.Eglo.Uid;
        }
    }
}
