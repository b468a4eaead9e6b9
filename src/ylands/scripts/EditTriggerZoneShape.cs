/*
 * Serializable base for trigger-zone shapes. Subclasses supply a scale, a child object name, size
 * access per axis, bounds and a play-time shape. UpdateGameObject applies the scale to the editor
 * object, activates the child whose name matches the shape, and deactivates every other child.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ylands.scripts
{
    public abstract class EditTriggerZoneShape : NotSealedClassSeriazable<EditTriggerZoneShape>
    {
        public abstract void GetErrorsAndWarnings( List<ScriptDefinitionError> errors, EditScenarioScripts ess);

        internal void UpdateGameObject( GameObject gameObject )
        {
            gameObject.transform.localScale = GetScale();

            foreach( Transform child in gameObject.transform )
                child.gameObject.SetActive( child.gameObject.name == GetShapeGameObjectName() );
        }

        internal abstract Vector3 GetScale();

        internal abstract string GetShapeGameObjectName();

        internal abstract void InitPlayGameObject( GameObject gameObject );

        public abstract bool IsScalable( Axis axis );

        public abstract float GetDimension( Axis axis );

        public abstract void SetDimension( Axis axis, float value );

        public abstract Bounds GetAABB( EditTriggerZoneBase triggerZoneParent );

        public abstract IPlayTriggerZoneShape GetPlayShape( EditTriggerZoneBase triggerZoneParent );
    }
}
