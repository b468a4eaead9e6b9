/*
 * Spawn strategy that places a player at a chosen spawn-point object, using its position and
 * rotation. The point is stored by Suid and resolved later through deferred assignment. Validation
 * reports an error when the referenced point is not in the world.
 */
using UnityEngine;
using System.Collections.Generic;
using ylands.persistence;

namespace ylands.scripts
{
    [Script(Name = "Spawn point")]
    public sealed class EditSpawnPointSpawnStrategy : EditSpawnStrategy, IReferencingEglo
    {
        [Script(Name = "Spawn point")]
        public EditSpawnPoint SpawnPoint ;

        public EditSpawnPointSpawnStrategy()
        {
        }

        protected override void DoSerialize(BinarySerializer bs)
        {
            // An unset point is written as Suid.Empty.
            bs.Write( SpawnPoint == null ? Suid.Empty : SpawnPoint.Uid );
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts ess)
        {
            Suid spawnPointUid = bd.ReadSuid();
            ess.AssignMeLater( this, spawnPointUid );
            return true;
        }

        internal override void GetNewSpawnPosition(HeightMapGenerator heightMap, YlandSettings settings, out Vector3 playerPosition, out Vector3 playerRotation)
        {
            playerPosition = SpawnPoint.Position;

            // Height is clamped to -1000..2000: y = -1200 becomes -1000, and y = 2500 becomes
            // 2000.
            playerPosition.y = Mathf.Max( -1000f, playerPosition.y );  // To prevent falling under the map
            playerPosition.y = Mathf.Min( 2000f, playerPosition.y );
            
            playerRotation = SpawnPoint.EulerAngles;
        }

        public void AssignEditGameLogicObjects( List<EditGameLogicObject> eglos )
        {
            // If the first resolved object is not an EditSpawnPoint, the field becomes null.
            SpawnPoint = eglos[0] as EditSpawnPoint;
        }

        internal override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
        {
            if( !ess.IsEgloInWorld( SpawnPoint ) )
                errors.Add( new BadEgloReferenceError( GetType().GetField("SpawnPoint" ), ScriptDefinitionError.SeverinityType.Error ) );
        }
    }
}
