/*
 * Turns a terrain raycast hit into an info object and keeps a wireframe gizmo in step with the
 * tool's mode, shape and size. UltraTerraformingContext reads those settings from its instigator's
 * terraformer on each call. UltraTerramorphActionMode holds the settings itself and changes them
 * through its cycling methods. Both keep the last info they produced, so the surface shapes Square
 * and Circle can be rebuilt as terrain-projected gizmos at the newest hit, while volume shapes
 * keep one gizmo that is only repositioned. TerramorphInfo snaps a hit normal to its dominant
 * axis, and the projected gizmos receive that snapped normal and direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ylands {
    /// <summary>
    /// Base class for terraforming modes.
    /// </summary>
    public abstract class TerraformingModeContext {
        /// <summary>
        /// Minimum distance from the hand for terraforming.
        /// </summary>
        public abstract float TerraformMinDistance {get;}

        /// <summary>
        /// Maximum distance from the hand for terraforming.
        /// </summary>
        public abstract float TerraformMaxDistance { get; }

        public abstract bool CanHitAir { get; }

        /// <summary>
        /// Raycast on water voxels.
        /// </summary>
        public virtual bool RaycastWater
        {
            get { return false; }
        }

        /// <summary>
        /// Create a terraforming info for this context.
        /// </summary>
        /// <param name="block"></param>
        /// <param name="voxel"></param>
        /// <param name="firstVoxel"></param>
        /// <param name="hitPoint"></param>
        /// <param name="hitNormal"></param>
        /// <param name="rayOrigin"></param>
        public virtual TerraformingInfo CreateTerraformInfo(TerrainEngine.TerrainBlock block, VectorI3 voxel, VectorI3 firstVoxel, Vector3 hitPoint, Vector3 hitNormal, Vector3 rayOrigin)
        {
            // The default passes the same block as both the hit block and the first-voxel block,
            // and ignores the ray origin.
            return new TerraformingInfo(true, block, block, voxel, firstVoxel, hitPoint, hitNormal);
        }

        /// <summary>
        /// Dispose the mode context (terraformer gizmo is destroyed).
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// True if this context uses a projector (instead of a gizmo).
        /// </summary>
        public virtual bool IsUsingProjector
        {
            // Defaults to a projector; contexts that draw their own gizmo override this to false
            // and supply GetGizmoObject.
            get { return true; }
        }

        /// <summary>
        /// Do not return null if this is not using projector.
        /// </summary>
        public virtual GameObject GetGizmoObject()
        {
            return null;
        }

        /// <summary>
        /// Update gizmo from the hit point.
        /// </summary>
        /// <returns></returns>
        public virtual bool UpdateGizmoPosition() 
        {
            // In UltraTerraformingContext.UpdateGizmo, true means the existing gizmo can simply be
            // moved to the new hit, and false forces a rebuild.
            return true;
        }

        /// <summary>
        /// Modify hit normal.
        /// </summary>
        /// <param name="normal"></param>
        /// <returns></returns>
        internal virtual Vector3 ProcessHitNormal(Vector3 normal)
        {
            // The base keeps the raycast normal unchanged; UltraTerraformingContext replaces it
            // for Flat and Smooth.
            return normal;
        }
    }


    /// <summary>
    /// Base class for terramorphing operations.
    /// </summary>
    public class TerramorphInfo {
        /// <summary>
        /// The parameterless constructor leaves this false, so a default info marks no usable hit.
        /// </summary>
        public bool isValid;
        public TerrainEngine.TerrainBlock block;
        public VectorI3 voxel;
        public Vector3 hitPoint;
        public Vector3 hitNormal;
        /// <summary>
        /// The hit normal snapped to a world axis; it equals hitNormal when no axis strictly
        /// dominates.
        /// </summary>
        public Vector3 clampNormal;
        public NormalDirection normalDirection;
        public TerramorphInfo() {
            isValid = false;
        }

        public TerramorphInfo( bool isValid, TerrainEngine.TerrainBlock block, VectorI3 voxel, Vector3 hitPoint, Vector3 hitNormal ) {
            this.isValid = isValid;
            this.block = block;
            this.voxel = voxel;
            this.hitPoint = hitPoint;
            this.hitNormal = hitNormal;
            clampNormal = hitNormal;
            // Picks the axis with the strictly largest absolute component, e.g. (0.2, -0.9, 0.3)
            // gives Down. A tie such as (0.7, 0.7, 0) matches no branch, leaving clampNormal equal
            // to the raw normal and normalDirection at its default value.
            if (Mathf.Abs(hitNormal.x) > Mathf.Abs(hitNormal.y) && Mathf.Abs(hitNormal.x) > Mathf.Abs(hitNormal.z))
            {
                if (hitNormal.x > 0)
                {
                    clampNormal = Vector3.right;
                    normalDirection = NormalDirection.Right;

                }
                else
                {
                    clampNormal = Vector3.left;
                    normalDirection = NormalDirection.Left;
                }
            }
            else
            if (Mathf.Abs(hitNormal.y) > Mathf.Abs(hitNormal.x) && Mathf.Abs(hitNormal.y) > Mathf.Abs(hitNormal.z))
            {
                if (hitNormal.y > 0)
                {
                    clampNormal = Vector3.up;
                    normalDirection = NormalDirection.Up;
                }
                else
                {
                    clampNormal = Vector3.down;
                    normalDirection = NormalDirection.Down;
                }
            }
            else
            if (Mathf.Abs(hitNormal.z) > Mathf.Abs(hitNormal.x) && Mathf.Abs(hitNormal.z) > Mathf.Abs(hitNormal.y))
            {
                if (hitNormal.z > 0)
                {
                    clampNormal = Vector3.forward;
                    normalDirection = NormalDirection.Forward;
                }
                else
                {
                    clampNormal = Vector3.back;
                    normalDirection = NormalDirection.Back;
                }
            }
        }
    }

    /// <summary>
    /// Contains all the data that is considered when applying a terramorphing operation.
    /// </summary>
    public class UltraTerraformingInfo : TerraformingInfo
    {
        /// <summary>
        /// Carried alongside the base terraforming data; neither constructor sets it.
        /// </summary>
        public AssetID voxelType;

        public UltraTerraformingInfo()
        {
        }

        public UltraTerraformingInfo(bool isValid, TerrainEngine.TerrainBlock block, TerrainEngine.TerrainBlock firstVoxelBlock, VectorI3 voxel, VectorI3 firstVoxel, Vector3 hitPoint, Vector3 hitNormal):
            base(isValid, block, firstVoxelBlock, voxel, firstVoxel, hitPoint, hitNormal)
        {
        }
    }

    /// <summary>
    /// Context driven by an external terraformer: settings are read from the instigator each time,
    /// and the gizmo is rebuilt lazily from GetGizmoObject when they change or the hit moves.
    /// </summary>
    public class UltraTerraformingContext : TerraformingModeContext
    {
        public UltraTerraformingContext(ITerraformerInstigator instigator) {
            m_LastTerramorphInfo = null;
            // Loaded once per context and shared by every gizmo this context rebuilds.
            m_GizmoMaterial = Base.Assets.AssetManager.Instance.Load<Material>("Materials/TerraformerGizmo");
            _instigator = instigator;
        }
        
        private GameObject m_GizmoObject;
        private Material m_GizmoMaterial;
        /// <summary>
        /// Supplies the previous hit point for movement detection, and the hit point and snapped
        /// normal for projected gizmos.
        /// </summary>
        private TerraformingInfo m_LastTerramorphInfo;
        private ITerraformerInstigator _instigator;
        /// <summary>
        /// Set by CreateTerraformInfo when the hit moves more than 0.01 units, and cleared whenever
        /// UpdateGizmo rebuilds.
        /// </summary>
        private bool _bHitHasMoved = true;

        /// <summary>
        /// The colour table is shared by all contexts. Only the five real modes have entries, so a
        /// lookup with _Count would throw KeyNotFoundException.
        /// </summary>
        static UltraTerraformingContext()
        {
            m_modeColorDict = new Dictionary<Mode, Color>();
            m_modeColorDict[Mode.AddVolume] = Color.green;
            m_modeColorDict[Mode.RemoveVolume] = Color.red;
            m_modeColorDict[Mode.Flat] = Color.yellow;
            m_modeColorDict[Mode.Smooth] = Color.cyan;
            m_modeColorDict[Mode.Paint] = Color.blue;
        }

        public enum Mode
        {
            AddVolume,
            RemoveVolume,
            Flat,
            Smooth,
            Paint,
            /// <summary>
            /// Besides counting the modes, _Count is the start value of _gizmoMode, meaning no
            /// gizmo has been built yet.
            /// </summary>
            _Count
        }

        public enum Shape
        {
            Sphere,
            Cube,
            Diamond,
            Cylinder,
            Square,
            Circle,
            /// <summary>
            /// Besides counting the shapes, _Count is the start value of _gizmoShape.
            /// </summary>
            _Count
        }

        public override bool IsUsingProjector { get { return false; } }

        public override bool UpdateGizmoPosition()
        {
            var terraformer = _instigator.Terraformer;
            if (terraformer == null)
                return false;

            // With no terraformer the gizmo counts as not movable.
            return UpdateGizmoPosition(terraformer.MorphShape);
        }

        private bool UpdateGizmoPosition(Shape shape)
        {
            // Square and Circle are projected onto the terrain at the hit, so they are rebuilt for
            // each new hit instead of being moved.
            return shape != Shape.Square && shape != Shape.Circle;
        }


        public override bool RaycastWater
        {
            get {
                if (_instigator == null || _instigator.Terraformer == null)
                    return false;

                // In the scenario editor, water is not raycast while it is hidden from view.
                if (g.IsScenarioEditorMode && !g.Editor.View.ShowWater)
                    return false;
                var voxelType = _instigator.Terraformer.MorphVoxelType;
                // Water is raycast when the tool has no valid voxel type or when its voxel is a
                // fluid.
                if (!voxelType.IsValid || g.DB.GetVoxel(voxelType).VoxelType == VoxelTypes.FLUID)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// These hold the settings the current gizmo was built with; the start values of _Count and
        /// -1 make the first comparison in UpdateGizmo differ.
        /// </summary>
        private Mode _gizmoMode = Mode._Count;
        private Shape _gizmoShape = Shape._Count;
        private float _gizmoSize = -1;

        internal override Vector3 ProcessHitNormal(Vector3 normal)
        {
            // This reads the mode of the last built gizmo rather than the terraformer; Flat and
            // Smooth replace the hit normal with straight up.
            if (_gizmoMode == Mode.Flat || _gizmoMode == Mode.Smooth)
            {
                return Vector3.up;
            }

            return normal;
        }

        private static Dictionary<Mode, Color> m_modeColorDict;

        /// <summary>
        /// The first voxel and block of the current stroke, captured on the instigator's first tick
        /// and passed into every later info.
        /// </summary>
        private VectorI3 m_firstVoxel;
        private TerrainEngine.TerrainBlock m_FirstVoxelBlock;

        /// <summary>
        /// The third parameter is ignored; the stored first voxel is used instead.
        /// </summary>
        public override TerraformingInfo CreateTerraformInfo(TerrainEngine.TerrainBlock block, VectorI3 voxel, VectorI3 dummyVoxel, Vector3 hitPoint, Vector3 hitNormal, Vector3 rayOrigin) {
            var terraformer = _instigator.Terraformer;

            // The capture happens before the null check, so the stroke start is recorded even
            // without a terraformer.
            if (_instigator.FirstTick)
            {
                m_firstVoxel = voxel;
                m_FirstVoxelBlock = block;
            }

            if (terraformer == null)
                return base.CreateTerraformInfo(block, voxel, m_firstVoxel, hitPoint, hitNormal, rayOrigin);

            // A squared distance of 0.0001 is a distance of 0.01, so a hit that shifts 0.02 sets
            // the flag and one that shifts 0.005 does not. With no previous info the origin is
            // compared.
            var lastPoint = m_LastTerramorphInfo == null ? Vector3.zero : m_LastTerramorphInfo.hitPoint;
            _bHitHasMoved = (lastPoint - hitPoint).sqrMagnitude > .0001f;
            var info = new UltraTerraformingInfo(true, block, m_FirstVoxelBlock, voxel, m_firstVoxel, hitPoint, hitNormal);
            m_LastTerramorphInfo = info;
            return info;
        }

        public override float TerraformMinDistance
        {
            get { return 0; }
        }

        public override float TerraformMaxDistance
        {
            get { return 50; }
        }

        /// <summary>
        /// Returns early when mode, shape and size are unchanged and either the hit did not move or
        /// it moved and the shape is movable. A moved Square or Circle, a changed setting or a
        /// missing gizmo leads to a full rebuild.
        /// </summary>
        void UpdateGizmo() {
            var terraformer = _instigator.Terraformer;
            if (terraformer == null)
            {
                // No terraformer means no gizmo at all.
                UnityEngine.Object.Destroy(m_GizmoObject);
                m_GizmoObject = null;
                return;
            }
            var morphMode = terraformer.MorphMode;
            var morphShape = terraformer.MorphShape;
            var morphSize = terraformer.MorphSize;

            if (m_GizmoObject)
            {
                if (morphMode == _gizmoMode && morphShape == _gizmoShape && _gizmoSize == morphSize)
                {
                    if (_bHitHasMoved)
                    {
                        var gizmoMovable = UpdateGizmoPosition();
                        if (gizmoMovable)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Clearing the flag means a projected gizmo is rebuilt again only after the next hit
            // movement.
            _bHitHasMoved = false;

            _gizmoSize = morphSize;
            _gizmoShape = morphShape;
            _gizmoMode = morphMode;


            // The old gizmo is destroyed before its replacement is created, so each context keeps
            // at most one gizmo.
            UnityEngine.Object.Destroy(m_GizmoObject);

            var color = m_modeColorDict[morphMode];
            var voxelSize = g.World.Engine.Informations.VoxelSizeX;
            var lineWidth = 0.03f;
            switch (morphShape) {
                case Shape.Cube:
                    // The cube bounds use the raw size while the other shapes multiply it by the
                    // voxel size; e.g. size 3 with voxel size 0.5 gives a 3-unit cube but passes
                    // 1.5 to the sphere.
                    m_GizmoObject = GameObjectUtil.CreateWireBlock(new Bounds(Vector3.zero, new Vector3(morphSize, morphSize, morphSize)), null, m_GizmoMaterial, color, lineWidth);
                    break;
                case Shape.Diamond:
                    m_GizmoObject = GameObjectUtil.CreateWireDiamond(morphSize*voxelSize, null, m_GizmoMaterial, color, lineWidth);
                    break;
                case Shape.Sphere:
                    m_GizmoObject = GameObjectUtil.CreateWireSphere(Vector3.zero, morphSize*voxelSize, 10, null, m_GizmoMaterial, color, lineWidth);
                    break;
                case Shape.Cylinder:
                    m_GizmoObject = GameObjectUtil.CreateWireCylinder(Vector3.zero, morphSize*voxelSize, 10, null, m_GizmoMaterial, color, lineWidth);
                    break;
                case Shape.Square:
                    // Projected shapes need a previous hit; without one, no new gizmo is created.
                    if (m_LastTerramorphInfo != null)
                        m_GizmoObject = GameObjectUtil.CreateProjectedSquareOnTerrain(m_LastTerramorphInfo.hitPoint, m_LastTerramorphInfo.clampNormal, m_LastTerramorphInfo.normalDirection, morphSize*voxelSize, 10, null, m_GizmoMaterial, color, lineWidth);
                    break;

                case Shape.Circle:
                    if (m_LastTerramorphInfo != null)
                        m_GizmoObject = GameObjectUtil.CreateProjectedCircleOnTerrain(m_LastTerramorphInfo.hitPoint, m_LastTerramorphInfo.clampNormal, m_LastTerramorphInfo.normalDirection, morphSize*voxelSize, 10, null, m_GizmoMaterial, color, lineWidth);
                    break;
            }
        }

        public override GameObject GetGizmoObject()
        {
            // Fetching the gizmo triggers the lazy rebuild, so callers get one that matches the
            // current settings.
            UpdateGizmo();
            return m_GizmoObject;
        }

        public override void Dispose() {
            UnityEngine.Object.Destroy(m_GizmoObject);
        }


        public override bool CanHitAir {
            // Only AddVolume returns true. Unlike the other members, this one does not check
            // whether the terraformer is null.
            get { return _instigator.Terraformer.MorphMode == Mode.AddVolume; }
        }
    }

    /// <summary>
    /// Terramorph mode that owns its settings: the cycling methods change mode, shape, size and
    /// voxel type, rebuild the gizmo at once, and raise a throttled settings-changed callback.
    /// </summary>
    public class UltraTerramorphActionMode : DiggingMode
    {
        /// <summary>
        /// A separate type from UltraTerraformingContext.Mode with the same values; _Count is the
        /// modulus used for cycling.
        /// </summary>
        public enum Mode {
            AddVolume,
            RemoveVolume,
            Flat,
            Smooth,
            Paint,
            _Count
        }

        public enum Shape {
            Sphere,
            Cube,
            Diamond,
            Cylinder,
            Square,
            Circle,
            _Count
        }

        public UltraTerramorphActionMode() {
            m_LastTerramorphInfo = null;
            m_GizmoMaterial = Base.Assets.AssetManager.Instance.Load<Material>("Materials/PlacerPreviewHelper");
            // Index 0 is a default AssetID. The remaining entries are the opaque and fluid voxels
            // in database order, and ChangeVoxelType cycles through them by index.
            m_SolidVoxels = new List<AssetID>();
            m_SolidVoxels.Add(new AssetID());
            foreach (var v in g.DB.Voxels) {
                if (v.VoxelType == VoxelTypes.OPAQUE || v.VoxelType == VoxelTypes.FLUID)
                    m_SolidVoxels.Add(v.ID);
            }
            m_modeColorDict = new Dictionary<Mode, Color>();
            m_modeColorDict[Mode.AddVolume] = Color.green;
            m_modeColorDict[Mode.RemoveVolume] = Color.red;
            m_modeColorDict[Mode.Flat] = Color.yellow;
            m_modeColorDict[Mode.Smooth] = Color.cyan;
            m_modeColorDict[Mode.Paint] = Color.blue;

            // Remembers the voxel index last used in each mode, so switching back to a mode
            // restores it.
            m_modeLastSolidVoxelID = new Dictionary<Mode, int>();

            // The starting size of 1 is below MinSize, so this clamps it to 1.5 and builds the
            // first gizmo. AddVolume with Sphere is the starting pair, which is a valid
            // combination.
            ChangeToolSize(0);
        }
        
        public override bool IsUsingProjector { get { return false; } }

        public override bool UpdateGizmoPosition()
        {
            // Same rule as the context, but it reads this mode's own shape field.
            return m_Shape != Shape.Square && m_Shape != Shape.Circle;
        }

        public override TerramorphInfo CreateTerramorphInfo(TerrainEngine.TerrainBlock block, VectorI3 voxel, Vector3 hitPoint, Vector3 hitNormal, Vector3 rayOrigin, int actionIterationCount) {

            // At the start of an action (a count of 0 or less), the hit height and the voxel byte
            // under the hit are stored for the rest of the action.
            if (actionIterationCount <= 0)
            {
                m_firstIterationHitY = hitPoint.y;
                m_PickedVoxelType = new AssetID(block.GetByte(voxel.x, voxel.y, voxel.z));
            }

            // Flat keeps every iteration at the first hit height, e.g. a first hit at y 12.4
            // followed by a drag over ground at y 15 still targets y 12.4. The voxel is then
            // recomputed from the moved point.
            if (m_Mode == Mode.Flat)
            {
                hitPoint.y = m_firstIterationHitY;
                voxel = block.GetVoxelFromWorldPosition(hitPoint);
            }

            var lastPoint = m_LastTerramorphInfo == null ? Vector3.zero : m_LastTerramorphInfo.hitPoint;
            var info = new UltraTerramorphInfo(true, block, voxel, hitPoint, hitNormal);
            info.shape = m_Shape;
            info.mode = m_Mode;
            // Paint with no chosen voxel type uses the voxel picked at the start of the action.
            if (m_Mode == Mode.Paint && m_VoxelType == AssetID.INVALID)
                info.voxelType = m_PickedVoxelType;
            else
                info.voxelType = m_VoxelType;

            info.size = m_Size;
            m_LastTerramorphInfo = info;
            // Only Square and Circle are rebuilt here, and only after the hit has moved more than
            // 0.01 units.
            if (!UpdateGizmoPosition() && (lastPoint - hitPoint).sqrMagnitude > .0001f)
            {
                UpdateGizmo();
            }
            return info;
        }

        public override float TerraformMinDistance
        {
            get { return 0; }
        }

        public override float TerraformMaxDistance
        {
            get { return 50; }
        }

        public override void ChangeToolSize(float delta) {
            // The delta is scaled by 10 and the result is clamped to between 1.5 and 5. For
            // example, size 2 with delta 0.1 becomes 3, and with delta 0.5 it becomes 7, which is
            // clamped to 5.
            m_Size += delta * 10;

            m_Size = Mathf.Clamp(m_Size, MinSize, MaxSize);

            UpdateGizmo();

            OnTerraformStgChanged();
        }

        /// <summary>
        /// min size
        /// </summary>
        private const float MinSize = 1.5f;

        /// <summary>
        /// max size
        /// </summary>
        private const float MaxSize = 5.0f;

        /// <summary>
        /// Saves the voxel index of the old mode and steps to the next mode, with Paint wrapping to
        /// AddVolume. It then restores the new mode's saved index, or 0, and moves the shape to one
        /// the new mode accepts.
        /// </summary>
        public override void ChangeMainMode() {
            m_modeLastSolidVoxelID[m_Mode] = m_SolidVoxelID;
            var i = (int)m_Mode;
            m_Mode = (Mode)(++i % (int)Mode._Count);
            int solidId;
            if (m_modeLastSolidVoxelID.TryGetValue(m_Mode, out solidId)) {
                m_SolidVoxelID = solidId;
                m_VoxelType = m_SolidVoxels[solidId];
            } else {
                m_SolidVoxelID = 0;
                // After the failed TryGetValue, solidId is 0, which matches m_SolidVoxelID.
                m_VoxelType = m_SolidVoxels[solidId];
            }

            // E.g. switching from RemoveVolume with Sphere to Flat: Sphere is invalid, so the
            // shape advances through Cube, Diamond and Cylinder to Square.
            FindValidShape();
            
            OnTerraformStgChanged();
        }

        public override void ChangeShapeMode() {
            var i = (int)m_Shape;
            // After Circle the shape wraps back to Sphere.
            m_Shape = (Shape)(++i % (int)Shape._Count);

            FindValidShape();

            OnTerraformStgChanged();
        }

        /// <summary>
        /// This method and ChangeShapeMode call each other, so an invalid shape keeps advancing
        /// until it is valid. Every Mode value except _Count accepts some shape, and m_Mode never
        /// reaches _Count, so this ends. Each nested step also rebuilds the gizmo and may raise the
        /// callback.
        /// </summary>
        private void FindValidShape() {
            while (!IsValidShapeModeCombination(m_Mode, m_Shape)) {
                ChangeShapeMode();
            }
            UpdateGizmo();
        }

        private void OnTerraformStgChanged() {
            // A change within 0.25 s of the last raised callback is dropped, not deferred, so
            // rapid cycling reports only the first change.
            if (Time.time - m_LastTerrafStgChangeTime > 0.25f) {
                LocalCallbacks.OnTerraformStgChanged.Invoke();
                m_LastTerrafStgChangeTime = Time.time;
            }   
        }

        private float m_LastTerrafStgChangeTime = 0;

        /// <summary>
        /// Unlike the context's version, this rebuilds from scratch on every call with no change
        /// check.
        /// </summary>
        private void UpdateGizmo() {
            UnityEngine.Object.Destroy(m_GizmoObject);
            m_GizmoObject = null;

            var color = m_modeColorDict[m_Mode];
            var lineWidth = 0.03f;
            float voxelSize = g.World.TerrainInfo.VoxelSizeX;
            switch (m_Shape) {
                case Shape.Cube:
                    // As in the context, the cube uses the raw size while the other shapes are
                    // scaled by the voxel size.
                    m_GizmoObject = GameObjectUtil.CreateWireBlock(new Bounds(Vector3.zero, new Vector3(m_Size, m_Size, m_Size)), null, m_GizmoMaterial, color, lineWidth);
                    break;
                case Shape.Diamond:
                    m_GizmoObject = GameObjectUtil.CreateWireDiamond(m_Size*voxelSize, null, m_GizmoMaterial, color, lineWidth);
                    break;
                case Shape.Sphere:
                    m_GizmoObject = GameObjectUtil.CreateWireSphere(Vector3.zero, m_Size*voxelSize, 10, null, m_GizmoMaterial, color, lineWidth);
                    break;
                case Shape.Cylinder:
                    m_GizmoObject = GameObjectUtil.CreateWireCylinder(Vector3.zero, m_Size*voxelSize, 10, null, m_GizmoMaterial, color, lineWidth);
                    break;
                case Shape.Square:
                    if (m_LastTerramorphInfo != null)
                        m_GizmoObject = GameObjectUtil.CreateProjectedSquareOnTerrain(m_LastTerramorphInfo.hitPoint, m_LastTerramorphInfo.clampNormal, m_LastTerramorphInfo.normalDirection, m_Size*voxelSize, 10, null, m_GizmoMaterial, color, lineWidth);
                    break;

                case Shape.Circle:
                    if (m_LastTerramorphInfo != null)
                        m_GizmoObject = GameObjectUtil.CreateProjectedCircleOnTerrain(m_LastTerramorphInfo.hitPoint, m_LastTerramorphInfo.clampNormal, m_LastTerramorphInfo.normalDirection, m_Size*voxelSize, 10, null, m_GizmoMaterial, color, lineWidth);
                    break;
            }
        }

        /// <summary>
        /// The volume modes take solid shapes (Cube, Sphere, Diamond, Cylinder); Flat, Smooth and
        /// Paint take the surface shapes (Circle, Square).
        /// </summary>
        private bool IsValidShapeModeCombination(Mode mode, Shape shape) {
            switch (mode) {
                case Mode.AddVolume:
                case Mode.RemoveVolume:
                    return shape == Shape.Cube || shape == Shape.Sphere || 
                           shape == Shape.Diamond || shape == Shape.Cylinder;
                case Mode.Flat:
                case Mode.Smooth:
                case Mode.Paint:
                    return shape == Shape.Circle || shape == Shape.Square;
                default:
                    return false;
            }
        }

        private GameObject m_GizmoObject;

        private UltraTerramorphInfo m_LastTerramorphInfo;

        private List<AssetID> m_SolidVoxels;

        public override void ChangeVoxelType() {
            // Wraps around the list; e.g. with 4 entries, index 3 returns to 0, the default
            // AssetID.
            m_SolidVoxelID++;
            m_SolidVoxelID = m_SolidVoxelID % m_SolidVoxels.Count;

            m_VoxelType = m_SolidVoxels[m_SolidVoxelID];

            OnTerraformStgChanged();
        }


        public override string ToString() {
            // AssetID.INVALID is shown as "Same as target voxel"; any other type is shown by its
            // database name.
            return m_Mode.ToString() + " " + m_Shape.ToString() + " " + (m_VoxelType == AssetID.INVALID ? "Same as target voxel" : g.DB.GetVoxel(m_VoxelType).Name) + " " + m_Size;
        }

        public override UnityEngine.GameObject GetGizmoObject()
        {
            return m_GizmoObject;
        }


        /// <summary>
        /// Builds an upper-cased localized hint from the mode and voxel type. An INVALID voxel type
        /// selects the wording for existing terrain. Smooth has no case and yields an empty string.
        /// Remove and Flat append " ONLY" after the named voxel.
        /// </summary>
        public string GetCurrentOpHint() {
            string mode = string.Empty;
            string opTarget = string.Empty;
            
            bool voxelVariable = false;
            if (VoxelType == AssetID.INVALID) {
                voxelVariable = true;
            } else {
                opTarget = g.DB.GetVoxel(VoxelType).NameTr;
            }
            switch (ActionMode) {
                case Mode.AddVolume: {
                    if (voxelVariable) {
                        mode = g.LangManager.GetTextValue("interactionHint.terraformer.enlargeExisting");
                    } else {
                        mode = g.LangManager.GetTextValue("interactionHint.terraformer.addVoxel ") + opTarget;
                    }
                    break;
                }
                case Mode.RemoveVolume: {
                    if (voxelVariable) {
                        mode = g.LangManager.GetTextValue("interactionHint.terraformer.removeAnyTerrain");
                    } else {
                        mode = g.LangManager.GetTextValue("interactionHint.terraformer.removeVoxel ") + opTarget + " ONLY";
                    }
                    break;
                }
                case Mode.Flat: {
                    if (voxelVariable) {
                        mode = g.LangManager.GetTextValue("interactionHint.terraformer.flattenExisting");
                    } else {
                        mode = g.LangManager.GetTextValue("interactionHint.terraformer.flattenVoxel ") + opTarget + " ONLY";
                    }
                    break;
                }
                case Mode.Paint: {
                    if (voxelVariable) {
                        mode = g.LangManager.GetTextValue("interactionHint.terraformer.paintExisting");
                    } else {
                        mode = g.LangManager.GetTextValue("interactionHint.terraformer.paintVoxel ") + opTarget;
                    }
                    break;
                }
            }
            mode = mode.ToUpper();
            return mode;
        }

        /// <summary>
        /// The voxel under the first hit of the current action, which Paint uses when no voxel type
        /// is chosen.
        /// </summary>
        private AssetID m_PickedVoxelType = new AssetID();

        private AssetID m_VoxelType = new AssetID();
        public AssetID VoxelType
        {
            get { return m_VoxelType; }
        }

        private Mode m_Mode;
        public Mode ActionMode
        {
            get { return m_Mode; }
        }

        private Shape m_Shape;
        public Shape ActionShape
        {
            get { return m_Shape;}
        }

        private Dictionary<Mode, Color> m_modeColorDict;

        private Dictionary<Mode, int> m_modeLastSolidVoxelID;

        private float m_Size = 1;
        public float ToolSize
        {
            get { return m_Size;}
        }

        /// <summary>
        /// Index into m_SolidVoxels that matches m_VoxelType.
        /// </summary>
        private int m_SolidVoxelID;

        private Material m_GizmoMaterial;

        /// <summary>
        /// The hit height from the first iteration, which Flat reuses for every later iteration.
        /// </summary>
        private float m_firstIterationHitY;

    }

    /// <summary>
    /// Terramorph info extended with the tool settings that were active at the time of the hit.
    /// </summary>
    public class UltraTerramorphInfo : TerramorphInfo {
        public UltraTerramorphActionMode.Mode mode;
        public UltraTerramorphActionMode.Shape shape;
        public AssetID voxelType;
        public float size;

        public UltraTerramorphInfo() {
        }

        public UltraTerramorphInfo( bool isValid, TerrainEngine.TerrainBlock block, VectorI3 voxel, Vector3 hitPoint, Vector3 hitNormal) : base(isValid, block, voxel, hitPoint, hitNormal) {
        }

        /// <summary>
        /// Copies every field of this class and of TerramorphInfo, so an existing instance can take
        /// another's values.
        /// </summary>
        public void CopyFrom( UltraTerramorphInfo other ) {
            size = other.size;
            voxelType = other.voxelType;
            shape = other.shape;
            mode = other.mode;
            isValid = other.isValid;
            block = other.block;
            voxel = other.voxel;
            hitPoint = other.hitPoint;
            hitNormal = other.hitNormal;
            clampNormal = other.clampNormal;
            normalDirection = other.normalDirection;
        }

        public override string ToString() {
            // TerramorphInfo does not override ToString, so the base part is object's default type
            // name, followed by the settings.
            return base.ToString() + " " + mode + " " + shape + " " + voxelType + " " + size;
        }
    }
}
