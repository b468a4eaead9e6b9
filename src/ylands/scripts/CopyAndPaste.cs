/*
 * Copy, cut, duplicate and paste for editor objects through a byte clipboard. CopyPasteObject
 * holds one entity, game-logic object or group with its offset from a centre and its height above
 * terrain or buildings, and writes or reads it as a type byte plus a payload for that type.
 * CopyPaster serialises a blueprint of the selection into the clipboard. On paste it deserialises
 * fresh objects from those bytes, places them, attaches game-logic objects, selects them and
 * records an undo history point. Cut records its history point before deleting the objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{
    public class CopyPasteObject
    {
        /// <summary>
        /// Object position minus the centre given to the constructor.
        /// </summary>
        public Vector3 _centerOffset;
        public float _heightAboveTerrain;
        public IEditorObject _editorObject;

        /// <summary>
        /// Left empty for Deserialize, which fills every field itself.
        /// </summary>
        public CopyPasteObject() {
        }

        public CopyPasteObject(IEditorObject editorObject, Vector3 center) {
            _centerOffset = editorObject.EPosition - center;
            // Measured at the object's position when it is captured.
            _heightAboveTerrain = TerrainUtil.GetNearestOffsetFromTerrainOrBuildings(editorObject.EPosition);
            _editorObject = editorObject;
        }

        /// <summary>
        /// The order written here, offset, height, type byte and then payload, must match the order
        /// Deserialize reads. Other object types throw.
        /// </summary>
        public void Serialize(BinarySerializer bs) {
            bs.Write(_centerOffset);
            bs.Write(_heightAboveTerrain);
            bs.Write((byte)_editorObject.Type);
            switch (_editorObject.Type) {
                case EditorObjectType.Entity: {
                    var entity = _editorObject as Entity;
                    entity.SerializeToBinary(bs, g.World.CloneSubobjectsWriteContext);
                    break;
                }
                case EditorObjectType.GameLogic: {
                    var egloObject = _editorObject as EditGameLogicObject;
                    egloObject.Serialize(bs);
                    break;
                }
                case EditorObjectType.Group: {
                    var group = _editorObject as EditorGroupObject;
                    group.Serialize(bs, true);
                    break;
                }
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// An unknown type byte throws NotImplementedException after the offset and height have
        /// been read.
        /// </summary>
        public static CopyPasteObject Deserialize(BinaryDeserializer bd, int scenarioScriptVersion, ObjectReadContext osc, CloneScenarioScripts cloneScenarioScripts) {
            var copyObject = new CopyPasteObject();
            copyObject._centerOffset = bd.ReadVector3();
            copyObject._heightAboveTerrain = bd.ReadFloat();
            switch ((EditorObjectType)bd.ReadByte()) {
                case EditorObjectType.Entity: {
                    var entity = Entity.Deserialize(bd, osc);
                    copyObject._editorObject = entity;
                    break;
                }
                case EditorObjectType.GameLogic: {
                    // scenarioScriptVersion and cloneScenarioScripts are used only by the
                    // game-logic and group payloads.
                    var egloObject = NotSealedClassSeriazable<EditGameLogicObject>.Deserialize(bd, scenarioScriptVersion, cloneScenarioScripts);
                    copyObject._editorObject = egloObject;
                    break;
                } 
                case EditorObjectType.Group: {
                    var group = EditorGroupObject.Deserialize(bd, osc, scenarioScriptVersion, cloneScenarioScripts, true);
                    copyObject._editorObject = group;
                    break;
                }
                default:
                    throw new NotImplementedException();
            }
            return copyObject;
        }
    }

    public partial class CopyPaster
    {
        private GenesysEditor _editor;

        /// <summary>
        /// Null until the first Copy, and each Copy replaces it. Paste never clears it, so the same
        /// bytes can be pasted many times.
        /// </summary>
        private byte[] _clipBoard;
        private int _clipBoardCopies;

        public CopyPaster(GenesysEditor editor) {
            _clipBoard = null;
            _editor = editor;
        }

        /// <summary>
        /// Clipboard layout: object count, each object, energy connection count, each connection.
        /// The objects are centred on their mean position, as blueprints are.
        /// </summary>
        internal void Copy(List<IEditorObject> list, IEditorObject pivot) {
            List<CopyPasteObject> copyPasteObjects;
            List<EnergyConnection> energyConnections;
            Blueprint.CreateBlueprintBase(list, out copyPasteObjects, out energyConnections);

            var bs = new BinarySerializer();
            bs.Write(copyPasteObjects.Count);
            foreach (var copyPasteObject in copyPasteObjects) {
                copyPasteObject.Serialize(bs);
            }
            // Connections follow all objects, so Paste can read them only after deserialising
            // every object.
            bs.Write(energyConnections.Count);
            foreach (var connection in energyConnections) {
                bs.Write(connection.entityId1);
                bs.Write(connection.portId1);
                bs.Write(connection.entityId2);
                bs.Write(connection.portId2);
            }
            _clipBoard = bs.Bytes;
        }

        /// <summary>
        /// Must mirror the writes in Copy: entity ids are read back as uint and port ids as a byte,
        /// so those fields must be written in those sizes.
        /// </summary>
        private static List<EnergyConnection> DeserializeEnergy(BinaryDeserializer bd) {
            int count = bd.ReadInt();
            var energyConnections = new List<EnergyConnection>(count);
            for (int i = 0; i < count; i++) {
                energyConnections.Add(new EnergyConnection {
                    entityId1 = new Yuid(bd.ReadUInt()),
                    portId1 = bd.ReadByte(),
                    entityId2 = new Yuid(bd.ReadUInt()),
                    portId2 = bd.ReadByte(),
                });
            }
            return energyConnections;
        }

        public bool IsClipboardFull() {
            return _clipBoard != null;
        }
		
		/// <summary>
		/// Order is copy, history point, delete, clear selection. The history point is built before
		/// Delete, while the atomics can still reach the objects.
		/// </summary>
		internal void Cut(List<IEditorObject> list, IEditorObject pivot) {
            Copy(list, pivot);

            CreateCutHistoryPoint(list);

            for (int i = 0; i < list.Count; i++) {
                list[i].Delete();
            }

            _editor.SetSelection(null, false);
        }

        private void CreateCutHistoryPoint(List<IEditorObject> cuttedObjects) {
            // Removing energy connections is the first atomic in the point.
            var atomics = new List<HistoryAtomic> {
                new scripts.history.DeleteEnergyConnectionsAtomic(cuttedObjects)
            };
            for (int i = 0; i < cuttedObjects.Count; i++) {
                switch (cuttedObjects[i].Type) {
                    case EditorObjectType.Entity: {
                        atomics.Add(new scripts.history.DeleteEntityAtomic(cuttedObjects[i] as Entity));
                        break;
                    }
                    case EditorObjectType.GameLogic: {
                        atomics.Add(new scripts.history.DeleteEgloAtomic(cuttedObjects[i] as EditGameLogicObject));
                        break;
                    }
                    case EditorObjectType.Group: {
                        var group = cuttedObjects[i] as EditorGroupObject;
                        // A group gets a break atomic, then a delete atomic for each member entity
                        // or game-logic object. Other member types are skipped, but an unknown
                        // top-level type throws.
                        atomics.Add(new scripts.history.BreakEditorObjectGroupAtomic(group));
                        foreach (var item in group.EditorObjects) {
                            switch (item.Type) {
                                case EditorObjectType.Entity: {
                                    atomics.Add(new scripts.history.DeleteEntityAtomic(item as Entity));
                                    break;
                                }
                                case EditorObjectType.GameLogic: {
                                    atomics.Add(new scripts.history.DeleteEgloAtomic(item as EditGameLogicObject));
                                    break;
                                }
                            }
                        }
                        break;
                    }
                    default:
                        throw new NotImplementedException();
                }
            }

            var historyPoint = new scripts.history.HistoryPointEgloSerialization(
                "genesys.history.delete", atomics);
            _editor.AddHistoryPoint(historyPoint);
        }

        internal void Duplicate(List<IEditorObject> list, IEditorObject pivot) {
            // Replaces the clipboard with this selection.
            Copy(list, pivot);
            // Position is zero; with duplicateAtSpot set, where the copies go is left to the
            // placer.
            Paste(Vector3.zero, duplicateAtSpot: true);
        }

        internal void Paste(Vector3 position, bool duplicateAtSpot = false) {
            if(_clipBoard == null) {
                return;
            }
            var egloContext = ylands.g.GameState.EditScenarioScripts;
            CloneScenarioScripts cloneContext = new CloneScenarioScripts(egloContext);
            BinaryDeserializer bd = new BinaryDeserializer(_clipBoard);
            int editorObjectCount = bd.ReadInt();

            var copyableObjects = new List<CopyPasteObject>();
            // InitDeserialization and FinalizeDeserialization enclose both the reads and the Place
            // call, so placement runs before finalisation.
            cloneContext.InitDeserialization();
            for (int i = 0; i < editorObjectCount; i++) {
                copyableObjects.Add(CopyPasteObject.Deserialize(bd, 9,
                    g.World.CloneSubobjectsReadContext, cloneContext));
            }

            var energyConnections = DeserializeEnergy(bd);

            _clipBoardCopies++;
            var editorPlacingParameters = new EditorObjectPlacingParameters {
                inGenesys = true,
                duplicateAtSpot = duplicateAtSpot,
                verticalMode = _editor.CurrentVerticalMode,
            };

            var objects = EditorObjectPlacerUtil.Instance.Place(position, editorPlacingParameters,
                copyableObjects, energyConnections, cloneContext, egloContext, g.World, null);
            cloneContext.FinalizeDeserialization();
            // If nothing was placed, the selection is cleared and no history point is recorded.
            if(objects.Count > 0) {
                foreach(IEditorObject obj in objects) {
                    switch(obj.Type) {
                        case EditorObjectType.GameLogic: {
                            // Game-logic objects, at top level or inside groups, are attached to
                            // the edit scenario scripts; entities are not.
                            egloContext.AttachGO(obj as EditGameLogicObject);
                            break;
                        }
                        case EditorObjectType.Group: {
                            var group = obj as EditorGroupObject;
                            foreach(var objInGroup in group.EditorObjects) {
                                if(objInGroup.Type == EditorObjectType.GameLogic) {
                                    egloContext.AttachGO(objInGroup as EditGameLogicObject);
                                }
                            }
                            break;
                        }
                    }
                }
                // The first placed object becomes the selection pivot, with all placed objects
                // selected.
                _editor.SetSelection(objects[0], objects, false);
                CreatePasteHistoryPoint(objects);
            } else {
                _editor.SetSelection(null, false);
            }
        }

        /// <summary>
        /// Mirrors the cut order in reverse: each group's members get create atomics before the
        /// group atomic, and energy connections come last, after every object.
        /// </summary>
        private void CreatePasteHistoryPoint(List<IEditorObject> pastedObjects) {
            var atomics = new List<HistoryAtomic>();
            foreach(IEditorObject editorObject in pastedObjects) {
                switch(editorObject.Type) {
                    case EditorObjectType.Entity: {
                        atomics.Add(new scripts.history.CreateEntityAtomic(editorObject as Entity));
                        break;
                    }
                    case EditorObjectType.GameLogic: {
                        atomics.Add(new scripts.history.CreateEgloAtomic(editorObject as EditGameLogicObject));
                        break;
                    }
                    case EditorObjectType.Group: {
                        var group = editorObject as EditorGroupObject;
                        foreach (var item in group.EditorObjects) {
                            switch (item.Type) {
                                case EditorObjectType.Entity: {
                                    atomics.Add(new scripts.history.CreateEntityAtomic(item as Entity));
                                    break;
                                }
                                case EditorObjectType.GameLogic: {
                                    atomics.Add(new scripts.history.CreateEgloAtomic(item as EditGameLogicObject));
                                    break;
                                }
                            }
                        }
                        atomics.Add(new scripts.history.CreateEditorObjectGroupAtomic(group));
                        break;
                    }
                    // An unknown top-level type throws before any history point is added.
                    default: 
                        throw new NotImplementedException();
                }
            }
            atomics.Add(new scripts.history.CreateEnergyConnectionsAtomic(pastedObjects));
            var historyPoint = new scripts.history.HistoryPoint("genesys.history.create", atomics);
            _editor.AddHistoryPoint(historyPoint);
        }
    }

}
