/*
 * A spherical trigger-zone shape driven entirely by its radius. Every axis dimension and the
 * editor scale equal the diameter, and setting any axis sets the radius to half of the value. The
 * bounds are centred on the parent zone's position. Play mode uses either a trigger SphereCollider
 * or a PlayTriggerZoneSphere with the same radius, and the radius is saved as one float.
 */
using UnityEngine;

namespace ylands.scripts
{
    /// <summary>
    /// A ball-shaped trigger zone of the given radius.
    /// </summary>
    [DefaultClass]
    [Script(Name = "Sphere")]
    public sealed class EditTriggerZoneSphere : EditTriggerZoneShape
    {
        [Script(Name = "Radius")]
        public float radius = 1f;

        public EditTriggerZoneSphere()
        {
        }

        public override void GetErrorsAndWarnings( System.Collections.Generic.List<ScriptDefinitionError> errors, EditScenarioScripts ess ) {
            // A negative radius is reported as an error on the radius field; a radius of zero
            // passes.
            if( radius < 0 )
                errors.Add( new NegativeNumberError( GetType().GetField("radius"), ScriptDefinitionError.SeverinityType.Error ) );
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer bs)
        {
            bs.Write( radius );
        }

        protected override bool DoDeserialize(ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            radius = bd.ReadFloat();
            return true;
        }

        /// <summary>
        /// The shown sphere has a diameter of 1, so it is scaled by the diameter.
        /// </summary>
        internal override Vector3 GetScale()
        {
            // For example, a radius of 1.5 gives a scale of (3, 3, 3).
            return Vector3.one * ( radius * 2 );
        }

        internal override string GetShapeGameObjectName()
        {
            return "Sphere";
        }

        internal override void InitPlayGameObject(GameObject gameObject)
        {
            var sphereCollider = gameObject.AddComponent<SphereCollider>();

            sphereCollider.radius = radius;
            sphereCollider.isTrigger = true;
        }

        public override bool IsScalable( Axis axis )
        {
            return true;
        }

        /// <summary>
        /// The sphere is as wide on every axis: its diameter.
        /// </summary>
        public override float GetDimension( Axis axis )
        {
            return radius * 2;
        }

        /// <summary>
        /// Every axis writes the same radius, so setting X to 4 makes the radius 2 and every
        /// dimension 4.
        /// </summary>
        public override void SetDimension( Axis axis, float value )
        {
            radius = value / 2;
        }

        public override Bounds GetAABB( EditTriggerZoneBase triggerZoneParent ) {
            // Bounds takes a full size, so a radius of 2 gives a size of 4 and extents of 2 around
            // the centre.
            return new Bounds( triggerZoneParent.Position, GetScale() );
        }

        public override IPlayTriggerZoneShape GetPlayShape( EditTriggerZoneBase triggerZoneParent ) {
            return new PlayTriggerZoneSphere( triggerZoneParent.Position, radius );
        }
    }
}
