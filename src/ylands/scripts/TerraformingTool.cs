/*
 * Edits terrain voxels in the editor while the primary action is held. Each ProcessInput casts a
 * ray from the screen reticle into the terrain and updates the projector gizmo. At most every 0.1
 * seconds, and only while the pointer is off the UI, it runs Terraform, which generates the
 * brush's voxel batch and records the type and volume read for each voxel the first time it
 * appears. On release, Tool.TryConfirm calls CreateHistoryPoint, which pairs those saved values
 * with the current ones into one undo step and empties the record. Size, mode, shape and
 * voxel-type keys go through CheckModeChange.
 */
using System;
using System.Collections.Generic;

using ylands;
using ylands.gui;
using ylands.scripts.history;

namespace ylands.scripts
{
    public class TerraformingTool : Tool
    {
        /// <summary>
        /// Keyed by block and voxel position. Only the first read of each voxel is kept for the
        /// whole stroke, so passing over a voxel again keeps its earliest value.
        /// </summary>
        private Dictionary<VoxelFullPos, TypeAndVolume> m_undoData;
        UnityEngine.Projector m_projector;
        UnityEngine.GameObject m_projectorGO;
        UnityEngine.Transform m_projectorTr;
        TerraformingModeContext m_mode;
        EditorTerraformerInstigator m_instigator;
        private TerraformingInfo m_info;
        /// <summary>
        /// Set when a stroke's first press lands on UI. While the button stays held, ProcessInput
        /// returns false at once, so dragging off a panel does not start terraforming.
        /// </summary>
        private bool m_firstTickWasBlockedByGUI;
        private bool m_wasHit;
        private UnityEngine.RaycastHit m_lastHit;
        private UnityEngine.Vector3 m_targetGizmoPosition;
        /// <summary>
        /// The time at which the current press started; the gap between it and now is passed on as
        /// TerraformingBatchTime.
        /// </summary>
        private float m_StartTimeOfTerraformingBatch;
        /// <summary>
        /// Started with zero duration in the constructor; each terraform step restarts it with 0.1
        /// seconds, which spaces out the steps while the button is held.
        /// </summary>
        private UnstoppablePassiveTimer m_cooldown;

        public TerraformingTool(GenesysEditor editor)
            : base(editor)
        {
            this.m_projectorGO = UiTerraformingGizmosDisplay.CreateProjector(null);
            this.m_projector = m_projectorGO.GetComponent<UnityEngine.Projector>();
            this.m_projectorTr = m_projectorGO.transform;
            this.m_wasHit = false;
            this.m_instigator = new EditorTerraformerInstigator(editor.Terraformer);
            this.m_mode = new UltraTerraformingContext(m_instigator);

            this.m_cooldown = new UnstoppablePassiveTimer();
            this.m_cooldown.Start(0F);
            this.m_undoData = new Dictionary<VoxelFullPos, TypeAndVolume>();
        }

        public IUltraTerraformer UltraTerraformer
        {
            get { return this.m_instigator.Terraformer; }
        }

        public override bool ProcessInput(FrameInput input)
        {
            // Runs before anything else, so even the gizmo update is skipped while a GUI-blocked
            // press is held.
            if (m_firstTickWasBlockedByGUI && input.GetState(ActionTrigger.EDITOR_PRIMARY_ACTION))
                return false;
            m_firstTickWasBlockedByGUI = false;

            // Editor
            UnityEngine.Ray ray = g.Camera.ViewportPointToRay(CGameModeManager.Instance.GetScreenReticlePosition());

            bool onGui = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
            // Over UI, the ray is placed 1000 units up and pointed straight up, away from whatever
            // the reticle is aiming at.
            if (onGui)
            {
                ray.origin = UnityEngine.Vector3.up * 1000;
                ray.direction = UnityEngine.Vector3.up;
            }
            var terrainEngine = g.World.Engine;
            m_wasHit = CActorDigging.RaycastTerrain(terrainEngine, ray, float.MaxValue,
                ref m_info,
                m_mode, ref m_lastHit);

            UiTerraformingGizmosDisplay.UpdateTerraformGizmos(
                m_projector, m_projectorTr, m_mode, m_info,
                m_wasHit, m_lastHit, ref m_targetGizmoPosition, true);

            if (input.GetState(ActionTrigger.EDITOR_PRIMARY_ACTION))
            {
                // A press that begins over UI on a stroke's first tick marks the stroke as
                // blocked, and the check at the top then ignores input until release.
                if (m_instigator.FirstTick && input.EvtDown(ActionTrigger.EDITOR_PRIMARY_ACTION) && onGui)
                    m_firstTickWasBlockedByGUI = true;

                // The cooldown restarts and FirstTick clears even when the target is invalid, so
                // the stroke goes on. Batch time example: a press that starts at 12.0 seconds with
                // a step at 12.5 seconds gives 0.5.
                if (m_cooldown.HasExpired() && !onGui)
                {
                    if (m_info.isValid)
                    {
                        Terraform();
                    }
                    m_cooldown.Start(0.1F);
                    m_instigator.FirstTick = false;
                    m_instigator.TerraformingBatchTime = UnityEngine.Time.timeSinceLevelLoad - m_StartTimeOfTerraformingBatch;
                    return true;
                }
            }
            else
            {
                // While the button is up, FirstTick is re-armed and the start time follows the
                // clock, so the next press measures from its last released frame.
                m_instigator.FirstTick = true;
                m_StartTimeOfTerraformingBatch = UnityEngine.Time.timeSinceLevelLoad;
            }
            // Mode keys are checked only when no terraform step has returned earlier in this call.
            if (CheckModeChange(input))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Acquires a batch generator for the current hit info and the instigator, fills newCommand
        /// with the affected voxels, and walks through them. GetAroundBlock adjusts the local
        /// coordinates by ref and returns a block, or null to skip the voxel. The key combines that
        /// block's coordinates with the adjusted position.
        /// </summary>
        private void Terraform()
        {
            using (DirectTerrainModificationSource newCommand = DirectTerrainModificationSource.New())
            {
                var batchGenerator = YUltraTerraformAction.BatchGenerator.Acquire(m_info, m_instigator);
                ((ITerrainModificationSource)batchGenerator).GenerateBatch(newCommand);
                VoxelModificationPayload voxelModificationPayload;
                voxelModificationPayload = new VoxelModificationPayload();
                voxelModificationPayload.Flags = VoxelModificationFlags.NONE;
                byte type = 0;
                float volume = 0;
                int blockVoxelPosX, blockVoxelPosY, blockVoxelPosZ;
                TerrainEngine.TerrainBlock coordinates;
                foreach (TerrainEngine.VoxelPoint voxelPoint in newCommand)
                {
                    blockVoxelPosX = voxelPoint.x;
                    blockVoxelPosY = voxelPoint.y;
                    blockVoxelPosZ = voxelPoint.z;

                    coordinates = voxelPoint.Block.GetAroundBlock(ref blockVoxelPosX, ref blockVoxelPosY, ref blockVoxelPosZ);

                    if (coordinates != null)
                    {
                        var p = new VoxelFullPos(coordinates.Coordinates, new VectorI3(blockVoxelPosX, blockVoxelPosY, blockVoxelPosZ));
                        if (!m_undoData.ContainsKey(p))
                        {
                            coordinates.GetByteAndFloat(blockVoxelPosX, blockVoxelPosY, blockVoxelPosZ, ref type, ref volume, true);
                            m_undoData[p] = new TypeAndVolume(type, volume);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Equal when both the block position and the voxel position match. The hash shifts the
        /// block hash left by 6 bits and XORs in the voxel hash, so equal keys always hash alike.
        /// </summary>
        private class VoxelFullPos
        {
            public VectorI3 blockPos;
            public VectorI3 voxelPos;
            public VoxelFullPos(VectorI3 block, VectorI3 voxel)
            {
                this.blockPos = block;
                this.voxelPos = voxel;
            }

            public override int GetHashCode()
            {
                return blockPos.GetHashCode() << 6 ^ voxelPos.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (!(obj is VoxelFullPos))
                    return false;
                VoxelFullPos other = obj as VoxelFullPos;
                return blockPos == other.blockPos && voxelPos == other.voxelPos;
            }
        }

        private struct TypeAndVolume
        {
            public byte type;
            public float volume;

            public TypeAndVolume(byte type, float volume)
            {
                this.type = type;
                this.volume = volume;
            }
        }

        private void RefreshHint()
        {
            CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
        }

        /// <summary>
        /// Only the first matching key in this order acts on each call. Size uses the held state
        /// scaled by deltaTime at 10 per second (about 0.167 per frame at 60 fps), and shrink
        /// passes the negative. Mode, shape and voxel-type changes fire once per key press. Every
        /// change refreshes the interaction hint.
        /// </summary>
        private bool CheckModeChange(FrameInput input)
        {
            if (input.GetState(ActionTrigger.TERRAMORPH_SHAPE_ENLARGE))
            {
                TerraformerUtil.ChangeSize(m_instigator.Terraformer, UnityEngine.Time.deltaTime * 10f);
                RefreshHint();
                return true;
            }
            else if (input.GetState(ActionTrigger.TERRAMORPH_SHAPE_SHRINK))
            {
                TerraformerUtil.ChangeSize(m_instigator.Terraformer, -UnityEngine.Time.deltaTime * 10f);
                RefreshHint();
                return true;
            }
            else if (input.EvtDown(ActionTrigger.ITEM_ACTION_MODE_CHANGE))
            {
                TerraformerUtil.ChangeMainMode(m_instigator.Terraformer);
                RefreshHint();
                return true;
            }
            else if (input.EvtDown(ActionTrigger.TERRAMORPH_SHAPE_CHANGE))
            {
                TerraformerUtil.ChangeShapeMode(m_instigator.Terraformer);
                RefreshHint();
                return true;
            }
            else if (input.EvtDown(ActionTrigger.TERRAMORPH_VOXEL_CHANGE_PREVIOUS))
            {
                TerraformerUtil.ChangeVoxelTypePrevious(m_instigator.Terraformer);
                RefreshHint();
                return true;
            }
            else if (input.EvtDown(ActionTrigger.TERRAMORPH_VOXEL_CHANGE_NEXT))
            {
                TerraformerUtil.ChangeVoxelTypeNext(m_instigator.Terraformer);
                RefreshHint();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the tool active after each release, so strokes can repeat.
        /// </summary>
        protected override bool PopToolAfterConfirm() { return false; }

        internal override void Cancel()
        {
            ClearMe();
        }

        /// <summary>
        /// Destroys the projector gizmo and the mode's gizmo object; Cancel reaches it.
        /// </summary>
        private void ClearMe()
        {
            UnityEngine.Object.Destroy(m_projectorGO);
            UnityEngine.Object.Destroy(m_mode.GetGizmoObject());

        }

        /// <summary>
        /// Builds one VoxelHistory per recorded voxel, with the saved type and volume as the origin
        /// values and the values read now as the new ones. It then clears the record, so the next
        /// stroke starts empty. With no recorded voxels it returns null and no undo step is added.
        /// </summary>
        internal override HistoryPoint CreateHistoryPoint()
        {
            if (m_undoData.Count > 0)
            {
                byte type = 0;
                float volume = 0;
                List<VoxelHistory> historyList = new List<VoxelHistory>();
                // Prepare undo history point
                TerrainEngine.WorldEngine terrainEngine = g.World.Engine;
                foreach (var entry in m_undoData)
                {
                    VoxelHistory history;
                    history = new VoxelHistory();
                    history.blockPos = entry.Key.blockPos;
                    history.voxelPos = entry.Key.voxelPos;
                    history.originType = entry.Value.type;
                    history.originVolume = entry.Value.volume;

                    // The current value is read through the block found by its coordinates, not
                    // through the block reference used while recording.
                    terrainEngine.GetBlockFromCoordinates(history.blockPos)
                        .GetByteAndFloat(history.voxelPos.x, history.voxelPos.y, history.voxelPos.z, ref type, ref volume, true);
                    history.newType = type;
                    history.newVolume = volume;
                    historyList.Add(history);
                }
                m_undoData.Clear();

                TerraformAtomic atomic = new TerraformAtomic(historyList);
                return new HistoryPoint("genesys.history.terraform", atomic);
            }
            else return null;
        }

        protected override bool ConfirmImpl()
        {
            return true;
        }

    }
}
