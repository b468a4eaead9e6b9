using System;
using UnityEngine;

namespace ylands.scripts
{
    /**
     * Base class for a trigger zone. This gets instanced, given a shape, and added
     * to the play scene.
     */
    public abstract class PlayTriggerZoneBase : PlayGameLogicObject
    {
        private IPlayTriggerZoneShape _playShape;

        protected Bounds _roughBounds;

        private EditTriggerZoneBase _editTriggerZoneBase;

        protected PlayTriggerZoneBase()
        {
        }

        public EditTriggerZoneBase EditTriggerZoneBase
        {
            get { return _editTriggerZoneBase; }
        }

        /**
         * Init stuff that we can possibly do more than one in our life time.
         */
        private void InitRuntimeVariables()
        {
            _editTriggerZoneBase = _eglo as EditTriggerZoneBase;
            // Both Init and Start call this, so the shape and rough bounds are rebuilt from the
            // edit object each time; _eglo must be an EditTriggerZoneBase or the next line throws.
            _playShape = _editTriggerZoneBase.shape.GetPlayShape(_editTriggerZoneBase);
            Bounds bounds = _editTriggerZoneBase.shape.GetAABB(_editTriggerZoneBase);
            _roughBounds = bounds;
        }

        internal override void Init(WorldData worldData)
        {
            InitRuntimeVariables();
        }

        internal override void Start(GameObject scriptParent, PlayScenarioScripts playScripts)
        {
            InitRuntimeVariables();
        }

        /**
         * Is the entity in the zone?
         */
        protected bool IsInZone(Entity entity)
        {
            GameObject entityPrefab = entity.Prefab.Prefab;
            Collider entityCollider = entityPrefab.GetComponent<Collider>();

            // the cheap test first: does the pos fall inside the bounding box?
            bool mayIntersect = _roughBounds.Contains(entity.Position);
            // Position outside the rough box does not settle it yet: a collider reaching into the
            // zone still counts, but with no collider the entity is out.
            if (!mayIntersect)
            {
                // was not inside the bounding box.
                // we still need to check if the bounding box of our entity intersects
                // with our zone bounding box to catch all cases.
                if (entityCollider != null)
                {
                    if (entityCollider is CharacterController)
                    {
                        CharacterController cc = entityCollider as CharacterController;
                        // The character box is the capsule's full width (2 * radius) and height,
                        // e.g. radius 0.5 and height 2 gives a 1 x 2 x 1 box.
                        Bounds entityBounds = new Bounds(cc.center + entity.Position, new Vector3(cc.radius * 2, cc.height, cc.radius * 2));
                        if (!_roughBounds.Intersects(entityBounds))
                        {
                            // entity bounds is outside zone
                            return false;
                        }
                    }
                    else if (entityCollider is BoxCollider)
                    {
                        BoxCollider bc = entityCollider as BoxCollider;
                        // Doubling the largest side gives a cube that covers the box under any
                        // rotation, e.g. size (1,2,1) becomes a 4 x 4 x 4 cube.
                        float biggestDim = Mathf.Max(bc.size.x, bc.size.y, bc.size.z) * 2f;
                        Bounds entityBounds = new Bounds(bc.center + entity.Position,
                            new Vector3(biggestDim, biggestDim, biggestDim));
                        if (!_roughBounds.Intersects(entityBounds))
                        {
                            // entity bounds is outside zone
                            return false;
                        }
                    }
                }
                else
                {
                    // Colliders other than these two skip the rejection and fall through to the
                    // exact test.
                    return false;
                }
                
            }

            // entity collider might be outside the zone even though the position is
            // inside the bounding box. Now we test the actual colliders.
            if (entityCollider != null)
            {
                // The exact test is picked by collider type; the first matching cast wins.
                SphereCollider spherec = entityCollider as SphereCollider;
                if (spherec != null)
                {
                    return _playShape.TestSphere(spherec.center + entity.Position, spherec.radius);
                }
                BoxCollider boxc = entityCollider as BoxCollider;
                if (boxc != null)
                {
                    Bounds newBounds = new Bounds(boxc.center + entity.Position, boxc.size);
                    // For rotations in quarter turns the box stays axis-aligned and the cheaper
                    // AABB test is enough.
                    if (VectorUtil.IsAARotation(entity.EulerAngles))
                    {
                        // rotation is axis angle, we can use aabb
                        return _playShape.TestAABB(VectorUtil.OrientateBounds(newBounds, entity.EulerAngles));
                    }
                    // rotation is not aa, we need to use OBB
                    return _playShape.TestOBB(new OBB(newBounds, entity.EulerAngles));
                }
                CharacterController cc = entityCollider as CharacterController;
                if (cc != null)
                {
                    // a fat capsule for the player, less fat for entities
                    float capsuleFatness = entity is Player ? 1.2f : 1f;
                    // The segment ends sit half the height from the center, so the radius is
                    // counted on top of the full height.
                    Vector3 bottom = cc.center - Vector3.up * (cc.height / 2) * capsuleFatness;
                    Vector3 top = cc.center + Vector3.up * (cc.height / 2) * capsuleFatness;
                    return _playShape.TestCapsule(
                        bottom + entity.Position,
                        top + entity.Position,
                        cc.radius * capsuleFatness);
                }
                CapsuleCollider capc = entityCollider as CapsuleCollider;
                if (capc != null)
                {
                    Vector3 bottom = capc.center - Vector3.up * capc.height / 2;
                    Vector3 top = capc.center + Vector3.up * capc.height / 2;
                    return _playShape.TestCapsule(
                        bottom + entity.Position,
                        top + entity.Position,
                        capc.radius);
                }
            }
            // An entity whose position is inside the rough box but whose collider type has no
            // exact test counts as in the zone.
            return true;
        }

        internal virtual bool CanTrigger()
        {
            // Disabled zones never trigger, whatever is inside them.
            if (!_editTriggerZoneBase.enabled)
            {
                return false;
            }
            return true;
        }
    }
}
