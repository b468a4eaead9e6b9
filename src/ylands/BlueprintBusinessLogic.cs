/*
 * Builds a placement preview from a stored structure blueprint and sends the command to place it.
 * CreatePlacedPrefab puts one prefab per structure piece under a new root, shifts the group
 * against the root origin and stores that shift in m_PositionOffset. FireControlCommands later
 * sends the blueprint, the preview pose and that offset, so the preview must be built from the
 * current m_Blueprint before firing. The variation members step through the active item's five
 * replicator slots, switch the active slot by command and replace m_Blueprint.
 */
using UnityEngine;
using ylands.scripts;

namespace ylands
{
    internal class BlueprintBusinessLogic : PlacerBusinessLogic
    {
        public static BlueprintBusinessLogic INSTANCE = new BlueprintBusinessLogic();
        Vector3 m_PositionOffset;

        public StructureBlueprint m_Blueprint = new StructureBlueprint();

        public BlueprintBusinessLogic()
        {
        }

        public override void FireControlCommands()
        {
            // The offset sent is whatever CreatePlacedPrefab last computed; ObjectPlaced is
            // reported only when the placer allows grid placement.
            CmdPlaceBlueprint.Fire(m_Blueprint, Placer.PreviewPosition, Placer.PreviewRotation, m_PositionOffset);
            if(Placer.CanPlaceGrid)
                Placer.ObjectPlaced(Placer.PreviewPosition, Placer.PreviewRotation);
        }

        public override IEditorObject PlaceInEditor()
        {
            Debug.LogError("Placing blueprints in editor is not implemented properly yet. NO UNDO/REDO");
            FireControlCommands();
            return null;
        }

        GameObject CreateStructurePiecePrefab(StructurePiece piece)
        {
            GameObject piecePrefab = null;
            var e = g.DB.GetEntity(piece.ItemID);
            piecePrefab = MonoBehaviour.Instantiate(e.WorldPrefabs[0].Prefab);

            return piecePrefab;
        }

        public override string GetLocalizedName()
        {
            return string.Empty;
        }

        public override bool HasVariations
        {
            get
            {
                // Counts slots whose id is valid and returns at the second one, so the result is
                // true as soon as two of the five slots hold a blueprint id.
                YReplicator repl = g.Player.ActiveItem.GetReplicator();
                if (repl != null)
                {
                    int numValidSlots = 0;
                    for (int i = 0; i < 5; i++)
                    {
                        if (repl.GetBlueprintSlot(i).IsValid)
                        {
                            numValidSlots++;
                            if (numValidSlots > 1)
                                return true;
                        }
                    }
                }
                return false;
            }
        }

        public override PlacerBusinessLogic CycleNextVariation()
        {
            YReplicator repl = g.Player.ActiveItem.GetReplicator();
            StructureBlueprint sb = null;
            int index = repl.ActiveSlot;
            do
            {
                // Wraps forward over five slots, e.g. from slot 4 to slot 0; slots whose id gives
                // no blueprint from g.World.GetBlueprint are skipped, and the loop may come back
                // to the starting slot.
                index = (index + 1) % 5;
                sb = g.World.GetBlueprint(repl.GetBlueprintSlot(index));
            } while (sb == null);

            YReplicator.CmdChangeActiveSlot.Fire((byte)index, g.Player.ActiveItem.Uid);

            m_Blueprint = sb;
            return this;
        }

        public override PlacerBusinessLogic CyclePrevVariation()
        {
            YReplicator repl = g.Player.ActiveItem.GetReplicator();
            StructureBlueprint sb = null;
            int index = repl.ActiveSlot;
            do
            {
                // Adding 5 before the modulo keeps the index non-negative: from slot 0, (0 - 1 +
                // 5) % 5 = 4.
                index = (index - 1 + 5) % 5;
                sb = g.World.GetBlueprint(repl.GetBlueprintSlot(index));
            } while (sb == null);

            YReplicator.CmdChangeActiveSlot.Fire((byte)index, g.Player.ActiveItem.Uid);

            m_Blueprint = sb;
            return this;
        }

        internal override void OnCycleVariationEnd()
        {
            UiSpecialInteractionModes.HotbarChangedByCyclingVariants = false;
        }

        public override GameObject CreatePlacedPrefab()
        {
            var go = new GameObject();

            foreach (var piece in m_Blueprint.StructurePieces)
            {
                var prefab = CreateStructurePiecePrefab(piece);

                if (prefab == null)
                    continue;

                prefab.transform.parent = go.transform;
                prefab.transform.localPosition = piece.Position;
                prefab.transform.localRotation = piece.Rotation;
            }

            Bounds bounds = GameObjectUtil.GetBounds(go, true);
            // Shifts the group so its bounds end at zero on x and z and start at zero on y.
            // Example: x range [-1, 3] (center 1, extent 2) gives delta -(2 + 1) = -3, so x spans
            // [-4, 0]; y range [0, 4] gives delta 2 - 2 = 0 and stays put.
            var positionDelta = new Vector3(-(bounds.extents.x + bounds.center.x),
                                             (bounds.extents.y - bounds.center.y),
                                            -(bounds.extents.z + bounds.center.z));
            m_PositionOffset = positionDelta; //remember for command (server)
            foreach (Transform t in go.transform)
            {
                t.localPosition += positionDelta;
            }
            // Bounds are measured again after the shift so the single box collider added below
            // covers the moved pieces.
            bounds = GameObjectUtil.GetBounds(go, true);

            GameObjectUtil.DestroyCollidersOnChildren(go.transform);
            var bc = go.AddComponent<BoxCollider>();
            bc.size = bounds.size;
            bc.center = bounds.center;

            return go;
        }
    }
}
