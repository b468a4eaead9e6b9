/*
 * Terraformer module for items: it keeps brush size, shape, mode and voxel type in the entity's
 * property buffer. It turns held or pressed input triggers into CmdCycleMorphMode commands, and
 * applies those commands on the master and as client prediction through TerraformerUtil. The
 * nested Prototype facet builds the shared list of selectable voxel ids at begin play, which
 * SyncSolidVoxelWithId needs when the module enters the world. Each change raises
 * bVisualsNeedUpdate and fires the matching callback, and the four properties are saved as floats.
 */
using System;
using System.Linq;
using UdpKit;
using ylands.persistence;

namespace ylands
{
    /// <summary>Integrated support for terraformer in new prototype/instance/item system.</summary>
    public class YUltraTerraformer : PermanentModuleBase, IFrameInputProcessor, IUltraTerraformer
    {
        [RequiresPrototypeFacets(typeof(ItemPrototype))]
        public class Prototype : EntityPrototypeFacet
        {
            /// <summary>
            /// Shared by every instance and rebuilt by OnBeginPlay; the module indexes into it with
            /// SolidVoxelId.
            /// </summary>
            public static int[] SOLID_VOXELS;

            public Prototype() { }

            /// <summary>
            /// Initialize runs after the module is added, so TerraformerUtil.Initialize receives a
            /// module already attached to the instance.
            /// </summary>
            public override void SetupInstance(Entity instance)
            {
                var mod = new YUltraTerraformer();
                instance.AddModuleUnchecked(mod);
                mod.Initialize(this);
            }

            /// <summary>
            /// Four slots: MorphSize, MorphShape, MorphMode and MorphVoxelType.
            /// </summary>
            public override int ReservedPropertyCount { get { return (int)Properties._COUNT; } }

            public override void OnBeginPlay()
            {
                // The voxel ids follow whatever 0.AsOption() yields. Only opaque and fluid voxels
                // not flagged obsolete for the terraformer are kept, sorted by TerraformerOrder,
                // and each is stored as its raw id.
                SOLID_VOXELS = 0.AsOption()
                                .Concat(g.DB.Voxels
                                       .Where(x => (x.VoxelType == global::VoxelTypes.OPAQUE || x.VoxelType == global::VoxelTypes.FLUID) && !x.ObsoleteDoNotShowInTerraformer)
                                       .OrderBy(x => x.TerraformerOrder)
                                       .Select(x => x.ID.m_Id))
                                       .ToArray();
            }
        }

        /// <summary>
        /// Set by every property setter; nothing in this file clears it.
        /// </summary>
        public bool bVisualsNeedUpdate;

        private int _solidVoxelId;

        /// <summary>
        /// Defaulting to empty delegates lets the Change methods invoke them without null checks.
        /// </summary>
        public Action OnShapeChanged = () => { };
        public Action OnShapeSizeChanged = () => { };
        public Action OnVoxedlTypeChanged = () => { };
        public Action OnOperationTypeChanged = () => { };

        public YUltraTerraformer()
        {
        }

        public void Initialize(Prototype proto)
        {
            TerraformerUtil.Initialize(this);
        }

        public override void OnAddedToWorld()
        {
            // Needs Prototype.SOLID_VOXELS already built, and may rewrite MorphVoxelType when the
            // stored type is not in that list.
            SyncSolidVoxelWithId();
        }

        private enum Properties { _BEGIN, MorphSize = _BEGIN, MorphShape, MorphMode, MorphVoxelType, _END, _COUNT = _END }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
        }

        /// <summary>
        /// All four properties live in the float property buffer; enums and asset ids pass through
        /// int, so only whole values survive.
        /// </summary>
        public float MorphSize
        {
            get { return GetProperty((int)Properties.MorphSize); }
            set { SetProperty((int)Properties.MorphSize, value); bVisualsNeedUpdate = true; }
        }

        public UltraTerraformingContext.Mode MorphMode
        {
            get { return (UltraTerraformingContext.Mode)(int)GetProperty((int)Properties.MorphMode); }
            set { SetProperty((int)Properties.MorphMode, (int)value); bVisualsNeedUpdate = true; }
        }

        public UltraTerraformingContext.Shape MorphShape
        {
            get { return (UltraTerraformingContext.Shape)(int)GetProperty((int)Properties.MorphShape); }
            set { SetProperty((int)Properties.MorphShape, (int)value); bVisualsNeedUpdate = true; }
        }

        public AssetID MorphVoxelType
        {
            get { return new AssetID((int)GetProperty((int)Properties.MorphVoxelType)); }
            set { SetProperty((int)Properties.MorphVoxelType, (int)value); bVisualsNeedUpdate = true; }
        }

        // index of the current voxel type in Prototype.SOLID_VOXELS; falls back to the first entry when not found
        private void SyncSolidVoxelWithId()
        {
            // Example: with SOLID_VOXELS {a, b, c} and a stored type equal to c, the index becomes
            // 2. A type missing from the list gives index 0, and MorphVoxelType becomes a.
            var curr = (int)MorphVoxelType;
            _solidVoxelId = Array.IndexOf(Prototype.SOLID_VOXELS, curr);

            if (_solidVoxelId < 0)
            {
                _solidVoxelId = 0;
                MorphVoxelType = new AssetID(Prototype.SOLID_VOXELS[0]);
            }
        }

        // index into Prototype.SOLID_VOXELS
        public int SolidVoxelId
        {
            get { return _solidVoxelId; }
            set { _solidVoxelId = value; }
        }

        /// <summary>
        /// Five slots, returned by reference through LastSolidVoxelId, so callers edit this same
        /// array.
        /// </summary>
        private readonly int[] _lastSolidVoxelId = new int[5];

        public int[] LastSolidVoxelId
        {
            get { return _lastSolidVoxelId; }
        }

        /// <summary>
        /// Each Change method lets TerraformerUtil modify the state, then fires the callback for
        /// that kind of change.
        /// </summary>
        public void ChangeMainMode()
        {
            TerraformerUtil.ChangeMainMode(this);
            OnOperationTypeChanged();
        }

        public void ChangeShapeMode()
        {
            TerraformerUtil.ChangeShapeMode(this);
            OnShapeChanged();
        }

        public void ChangeVoxelTypePrevious()
        {
            TerraformerUtil.ChangeVoxelTypePrevious(this);
            OnVoxedlTypeChanged();
        }

        public void ChangeVoxelTypeNext()
        {
            TerraformerUtil.ChangeVoxelTypeNext(this);
            OnVoxedlTypeChanged();
        }

        public void ChangeSize(float delta)
        {
            TerraformerUtil.ChangeSize(this, delta);
            OnShapeSizeChanged();
        }

        /// <summary>
        /// Network command carrying one CycleType. The issuer enqueues it locally, the master
        /// applies it and answers with an empty Response, and PredictClient applies the same change
        /// on the client ahead of that answer.
        /// </summary>
        private class CmdCycleMorphMode : ControlCommandBase<CmdCycleMorphMode>
        {
            private class Response : EmptyResponseBase<Response, CmdCycleMorphMode> { }

            public enum CycleType
            {
                Enlarge,
                Shrink,
                ChangeMode,
                ChangeVoxelPrevious,
                ChangeVoxelNext,
                ChangeShape,
            }

            public CycleType Type { get; private set; }

            public static void Fire(CycleType type)
            {
                IControlCommand.EnqueueLocal(new CmdCycleMorphMode
                {
                    Type = type
                });
            }

            public override void Read(UdpPacket packet)
            {
                base.Read(packet);

                // Type travels as a single byte, which holds all six CycleType values.
                Type = (CycleType)packet.ReadByte();
            }

            public override void Write(UdpPacket packet)
            {
                base.Write(packet);

                packet.WriteByte((byte)Type);
            }

            public override void ExecuteMaster(Player player)
            {
                ChangeState(player);
                Response.Fire(this);
            }

            public override void PredictClient(Player player)
            {
                ChangeState(player);
            }

            /// <summary>
            /// Runs after local processing whether or not the state changed; the settings callback
            /// is invoked even when no terraformer is held.
            /// </summary>
            public override void OnAfterLocalProcessing()
            {
                // The issuer may no longer hold a terraformer; GetModule on another item
                // leaves term null here.
                var term = Issuer.ActiveItem.Object.GetModule<YUltraTerraformer>();
                if (term != null)
                    global::Analytics.ReportTerraformAction(term.MorphMode.ToString(), term.MorphShape.ToString(), term.MorphSize, term.MorphVoxelType.ToString());
                LocalCallbacks.OnTerraformStgChanged.Invoke();
            }

            private void ChangeState(Player player)
            {
                var term = player.ActiveItem.Object.GetModule<YUltraTerraformer>();

                if (term == null)
                    return;

                // Resizing scales with frame time: at a TimeDelta of 0.02, one Enlarge passes +0.2
                // to ChangeSize and one Shrink passes -0.2.
                var timeDelta = MovementInput.TimeDelta;

                switch (Type)
                {
                    case CycleType.Enlarge:
                        term.ChangeSize(10.0f * timeDelta);
                        break;
                    case CycleType.Shrink:
                        term.ChangeSize(-10.0f * timeDelta);
                        break;
                    case CycleType.ChangeMode:
                        term.ChangeMainMode();
                        break;
                    case CycleType.ChangeShape:
                        term.ChangeShapeMode();
                        break;
                    case CycleType.ChangeVoxelPrevious:
                        term.ChangeVoxelTypePrevious();
                        break;
                    case CycleType.ChangeVoxelNext:
                        term.ChangeVoxelTypeNext();
                        break;
                }
            }
        }

        private const int BinaryFormatVersion = 0;

        /// <summary>
        /// Only the first matching trigger fires a command each frame. Enlarge and shrink use
        /// GetState, so they repeat every frame while held, and enlarge wins if both are held.
        /// Mode, shape and voxel changes use EvtDown and fire once per press.
        /// </summary>
        bool IFrameInputProcessor.Process(FrameInput input)
        {
            if (input.GetState(ActionTrigger.TERRAMORPH_SHAPE_ENLARGE))
            {
                CmdCycleMorphMode.Fire(CmdCycleMorphMode.CycleType.Enlarge);
                return true;
            }

            if (input.GetState(ActionTrigger.TERRAMORPH_SHAPE_SHRINK))
            {
                CmdCycleMorphMode.Fire(CmdCycleMorphMode.CycleType.Shrink);
                return true;
            }

            if (input.EvtDown(ActionTrigger.ITEM_ACTION_MODE_CHANGE))
            {
                CmdCycleMorphMode.Fire(CmdCycleMorphMode.CycleType.ChangeMode);
                return true;
            }

            if (input.EvtDown(ActionTrigger.TERRAMORPH_SHAPE_CHANGE))
            {
                CmdCycleMorphMode.Fire(CmdCycleMorphMode.CycleType.ChangeShape);
                return true;
            }

            if (input.EvtDown(ActionTrigger.TERRAMORPH_VOXEL_CHANGE_PREVIOUS))
            {
                CmdCycleMorphMode.Fire(CmdCycleMorphMode.CycleType.ChangeVoxelPrevious);
                return true;
            }

            if (input.EvtDown(ActionTrigger.TERRAMORPH_VOXEL_CHANGE_NEXT))
            {
                CmdCycleMorphMode.Fire(CmdCycleMorphMode.CycleType.ChangeVoxelNext);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stream order is mode, shape, size, voxel type, which differs from the property order;
        /// DeserializeFromBinary must read in this same order.
        /// </summary>
        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            s.Write((float)(int)MorphMode);
            s.Write((float)(int)MorphShape);
            s.Write(MorphSize);
            s.Write((float)(int)MorphVoxelType);
        }

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
            // Going through the setters also raises bVisualsNeedUpdate.
            MorphMode = (UltraTerraformingContext.Mode)(int)s.ReadFloat();
            MorphShape = (UltraTerraformingContext.Shape)(int)s.ReadFloat();
            MorphSize = s.ReadFloat();
            MorphVoxelType = new AssetID((int)s.ReadFloat());
        }

        /// <summary>
        /// Reads the legacy item data first. Terraformer settings follow only for format version 9
        /// and later; otherwise no module is added here. Those settings are read with
        /// BinaryFormatVersion 0.
        /// </summary>
        public static void DeserializeUltraTerraformerLegacy(Entity a, BinaryDeserializer bu, ObjectReadContext context)
        {
            Item.DeserializeItemLegacy(a, bu, context);

            if (context.FormatVersion >= 9)
            {
                var mod = a.GetOrAddModule<YUltraTerraformer>();
                mod.DeserializeFromBinary(bu, context, BinaryFormatVersion);
            }
        }
    }
}
