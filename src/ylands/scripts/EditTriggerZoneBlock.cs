/*
 * Box-shaped trigger-zone shape whose size is a single Vector3 of dimensions, scalable on every
 * axis and indexed by the Axis value. In the editor it selects the child object named "Block" and
 * scales it to the dimensions. At play time it adds a trigger box collider, and GetPlayShape picks
 * an axis-aligned box when the parent's rotation is axis-aligned and an oriented box otherwise.
 */
using UnityEngine;
using ylands.net;

namespace ylands.scripts
{
    [Script(Name = "Block")]
    public sealed class EditTriggerZoneBlock : EditTriggerZoneShape
    {
        [Script(Name = "Dimensions")] [Vector3Type(Type = Vector3Type.Dimension)]
        public Vector3 dimensions = Vector3.one;

        public EditTriggerZoneBlock()
        {
        }

        public override void GetErrorsAndWarnings( System.Collections.Generic.List<ScriptDefinitionError> errors, EditScenarioScripts ess ) {
            // Any negative component is an error; zero is allowed.
            if( dimensions.x < 0 || dimensions.y < 0 || dimensions.z < 0 )
                errors.Add( new NegativeNumberError( GetType().GetField("dimensions"), ScriptDefinitionError.SeverinityType.Error ) );
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer bs)
        {
            bs.Write( dimensions );
        }

        protected override bool DoDeserialize(ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            dimensions = bd.ReadVector3();
            return true;
        }

        internal override Vector3 GetScale()
        {
            return dimensions;
        }

        internal override string GetShapeGameObjectName()
        {
            return "Block";
        }

        internal override void InitPlayGameObject(GameObject gameObject)
        {
            // The collider is a trigger, so it reports overlaps but does not block movement.
            var boxCollider = gameObject.AddComponent<BoxCollider>();

            boxCollider.size = dimensions;
            boxCollider.isTrigger = true;
        }

        public override bool IsScalable( Axis axis )
        {
            return true;
        }

        public override float GetDimension( Axis axis)
        {
            // Axis is cast to a component index, so it must map to 0, 1 or 2 for x, y and z;
            // Vector3's indexer throws for other values.
            return dimensions[ (int) axis ];
        }

        public override void SetDimension(Axis axis, float value)
        {
            dimensions[(int) axis] = value;
        }

        public override Bounds GetAABB( EditTriggerZoneBase triggerZoneParent ) {
            // The bounds are a cube sized by the largest dimension and centred on the parent: (2,
            // 4, 1) gives a 4x4x4 cube.
            var maxDimension = Mathf.Max( dimensions[ 0 ], dimensions[ 1 ], dimensions[ 2 ] );
            return new Bounds( triggerZoneParent.Position, new Vector3( maxDimension, maxDimension, maxDimension ) );
        }

        public override IPlayTriggerZoneShape GetPlayShape( EditTriggerZoneBase triggerZoneParent ) {
            // An axis-aligned rotation keeps the box axis-aligned, so the bounds are simply
            // reoriented by the angles; any other rotation needs an oriented box.
            if( VectorUtil.IsAARotation( triggerZoneParent.EulerAngles ) )
                return new PlayTriggerZoneBlockAABB( VectorUtil.OrientateBounds( new Bounds( triggerZoneParent.Position, dimensions ), triggerZoneParent.EulerAngles ) );
            else
                return new PlayTriggerZoneBlockOBB( new OBB( new Bounds( triggerZoneParent.Position, dimensions ), triggerZoneParent.EulerAngles ) );
        }
    }
}
