using System.Collections;
using System.Collections.Generic;
using System;
using TerrainEngine;
using UdpKit;
using UnityEngine;
using ylands.mp;
using ylands.persistence;

namespace ylands {
    /// <summary>
    /// A player command to capture buildings inside a box into a structure blueprint, update an
    /// existing one, or just remove them. The master checks that the command's item is the
    /// replicator the player holds, fires an immediate empty Response and starts a coroutine on the
    /// player's script. The coroutine drops an invisible trigger cube over the box and waits a
    /// frame. It then reads what overlaps, stores each piece's prefab and pose relative to the
    /// group's minimum corner, and records energy links between captured pieces. Depending on Mode,
    /// it disintegrates the originals. Results reach the requesting player afterwards through
    /// DelayedResponse, which updates the replicator slot and enables the placer.
    /// </summary>
    public class CmdCreateOrUpdateBlueprint : ControlCommandBase<CmdCreateOrUpdateBlueprint> {

        #region Enums

        /// <summary>
        /// Sent as a single byte. Only KeepOriginal leaves the captured objects in place.
        /// JustDestroyOriginalNoBlueprint skips building the blueprint and the DelayedResponse.
        /// </summary>
        public enum BMode {
            DestroyOriginal = 0,
            KeepOriginal = 1,
            JustDestroyOriginalNoBlueprint = 2,
        };

        #endregion Enums

        #region Classes

        class Response : EmptyResponseBase<Response, CmdCreateOrUpdateBlueprint> {
        }

        /// <summary>
        /// Carries the coroutine's result, which is not ready when the command's own Response goes
        /// out. Filter sends it only to the target's connection. Fire also applies it on the
        /// master, which matters when the target is the master's own player.
        /// </summary>
        public sealed class DelayedResponse : WorldUpdate {
            #region Instance methods

            public DelayedResponse() {}

            public static void Fire(Player target, Yuid blueprint, Yuid replicator) {
                var @event = new DelayedResponse();
                @event._exclusiveTarget = target;
                @event.Blueprint = blueprint;
                @event.Replicator = replicator;
                Dispatch(@event);
                @event.Apply();
            }

            /// <summary>
            /// Acts only when the target is the local player. A master running another player's
            /// command does not touch its own placer or replicator.
            /// </summary>
            void Apply() {
                if (_exclusiveTarget == g.Player) {
                    UpdateReplicator();
                    g.Placer.Enable(g.World.GetBlueprint(Blueprint));
                }
            }

            void UpdateReplicator() {
                // A non-valid replicator id means no slot should be written. That is the case when
                // StartPlacing was false, because the coroutine then sends Yuid.Empty.
                if (Replicator.IsValid) {
                    var item = g.World.GetItem(Replicator);
                    var replicator = item.GetReplicator();
                    if(replicator != null) {
                        replicator.SetBlueprintSlot(Blueprint, replicator.ActiveSlot);
                    }
                }
            }

            #endregion Instance methods

            #region Instance properties

            public Yuid Blueprint;
            public Yuid Replicator;
            Player _exclusiveTarget;

            #endregion Instance properties

            #region WorldUpdate overrides

            public override bool Filter(ServerToClientConnection connection) {
                return ReferenceEquals(connection.Player, _exclusiveTarget);
            }

            public override bool UpdateClientState(ClientGameState state) {
                UpdateReplicator();
                g.Placer.Enable(g.World.GetBlueprint(Blueprint));
                return false;
            }

            /// <summary>
            /// Reads the two ids in the same order DoSerialize writes them.
            /// </summary>
            protected override void DoDeserialize(BinaryDeserializer d) {
                Blueprint = new Yuid(d.ReadUInt());
                Replicator = new Yuid(d.ReadUInt());
            }

            protected override void DoSerialize(BinarySerializer s) {
                s.Write(Blueprint.Value);
                s.Write(Replicator.Value);
            }

            #endregion WorldUpdate overrides
        }

        #endregion Classes

        #region Fields
        /// <summary>
        /// Three points of the selection box, read and written as exactly three entries.
        /// </summary>
        Vector3[] Corners;
        BMode Mode;
        Yuid BlueprintUid;
        Yuid ItemToUpdateUid;
        bool StartPlacing;

        #endregion Fields

        #region Instance methods

        /// <summary>
        /// Clones the corners array so later changes by the caller do not alter the queued command.
        /// </summary>
        public static void Fire(Vector3[] corners, BMode mode, Yuid blueprintUid, bool startPlacing, Yuid itemToUpdateUid) {
            var command = new CmdCreateOrUpdateBlueprint {
                Corners = (Vector3[])corners.Clone(),
                Mode = mode,
                BlueprintUid = blueprintUid,
                StartPlacing = startPlacing,
                ItemToUpdateUid = itemToUpdateUid
            };
            IControlCommand.EnqueueLocal(command);
        }

        IEnumerator MasterCreateOrUpdateCoro( Player player ) {
            bool createNewBlueprint = BlueprintUid.IsEmpty;
            Yuid blueprintUid = BlueprintUid;

            // The cube and its kinematic rigidbody are made only to detect overlaps. The finally
            // block destroys the cube on every exit, including the yield break for a missing
            // blueprint.
            GameObject finaleVolumeObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            bool nothingToPlace = true;
            try {
            finaleVolumeObject.GetComponent<Renderer>().enabled = false;
            finaleVolumeObject.GetComponent<Collider>().isTrigger = true;
            CollisionComponent collisionComponent = finaleVolumeObject.AddComponent<CollisionComponent>();

            Rigidbody rigidBody = finaleVolumeObject.GetComponent<Rigidbody>();
            if (rigidBody == null) {
                rigidBody = finaleVolumeObject.AddComponent<Rigidbody>();
            }
            rigidBody.freezeRotation = true;
            rigidBody.useGravity = false;
            rigidBody.isKinematic = true;

            //Setup an overlapping volume to pick up objects belonging to the bounding box
            Bounds bounds = new Bounds((Corners[1] + Corners[2]) / 2, new Vector3(Mathf.Abs(Corners[0].x - Corners[1].x), Mathf.Abs(Corners[2].y - Corners[1].y), Mathf.Abs(Corners[0].z - Corners[1].z)));
            finaleVolumeObject.transform.position = bounds.center;
            finaleVolumeObject.transform.localScale = bounds.size;

            // Waits one frame so the physics step can register the trigger's overlaps before they
            // are read.
            yield return null;

            //Collect all found game objects
            var buildingBlocks = collisionComponent.GetCollidingGameObjects(g.Constant.MaskAllStaticInteractive);
            if (buildingBlocks.Count > 0) {
                nothingToPlace = false;
                if (Mode != BMode.JustDestroyOriginalNoBlueprint) {
                    //Save the starting corner by finding the min of all building blocks in the volume
                    Vector3 startPos = buildingBlocks[0].transform.position;
                    foreach (var buildingBlock in buildingBlocks) {
                        startPos.x = Mathf.Min(buildingBlock.transform.position.x, startPos.x);
                        startPos.y = Mathf.Min(buildingBlock.transform.position.y, startPos.y);
                        startPos.z = Mathf.Min(buildingBlock.transform.position.z, startPos.z);
                    }

                    StructureBlueprint structureBlueprint = null;
                    if (createNewBlueprint) {
                        structureBlueprint = new StructureBlueprint();
                    } else {
                        structureBlueprint = g.World.GetBlueprint(BlueprintUid);
                        if (structureBlueprint == null) {
                            Debug.LogErrorFormat("blueprint {0} not found", BlueprintUid);
                            yield break;
                        }
                        // An existing blueprint is emptied and refilled, so its Uid is kept. If it
                        // cannot be found, the coroutine ends without disintegrating anything and
                        // without a DelayedResponse.
                        structureBlueprint.Clear();
                    }

                    //List of energy node entities to keep track of their indices once they have been added to blueprint structure pieces
                    List<Entity> energyNodeEntitiesList = new List<Entity>();

                    //Save the poses
                    foreach (var buildingBlock in buildingBlocks) {
                        CEntityScript ent = buildingBlock.GetComponent<CEntityScript>();
                        Entity entity = ent.Entity;
                        if (entity != null) {
                            var prefabRef = entity.Prototype.ID;
                            if (prefabRef.IsValid) {
                                var relativePos = buildingBlock.transform.position - startPos;
                                var relativeRot = buildingBlock.transform.rotation;
                                // This list is filled in step with StructurePieces, so a list
                                // index is also the piece index used by the energy connections. An
                                // entity with an invalid prototype id goes in neither.
                                energyNodeEntitiesList.Add(entity);
                                structureBlueprint.StructurePieces.Add(new StructurePiece(prefabRef, relativePos, relativeRot));
                            } else {
                                Debug.LogErrorFormat("no source item id for blueprint entity {0}", entity);
                            }
                        }
                    }

                    //Add energy connections
                    for (int index = 0; index < energyNodeEntitiesList.Count; ++index) {
                        Entity currentEntity = energyNodeEntitiesList[index];
                        EnergyNetworkNode energyNetworkNode = currentEntity.GetModule<EnergyNetworkNode>();
                        if (energyNetworkNode != null) {
                            foreach (var port in energyNetworkNode.Ports) {
                                if (port.IsConnected) {
                                    // Only the connection's Port1 side records the link, so each
                                    // connection is stored once. Links whose other end lies
                                    // outside the captured set are dropped.
                                    if (port.Connection.Port1 == port) {
                                        EnergyNetworkPort port2 = port.Connection.Port2;
                                        Entity entity2 = port2.Node.Entity;
                                        int entity2Index = energyNodeEntitiesList.IndexOf(entity2);
                                        if (entity2Index >= 0) {
                                            var connection = new BlueprintEnergyConnection() {
                                                structurePiece1Id = (short)index,
                                                portId1 = (byte)port.MyIndex,
                                                structurePiece2Id = (short)entity2Index,
                                                portId2 = (byte)port2.MyIndex
                                            };
                                            structureBlueprint.EnergyConnections.Add(connection);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (createNewBlueprint) {
                        structureBlueprint.AddToWorld(g.GameState.World); //important to do this after all the data has been added to the blueprint
                    } else {
                        structureBlueprint.Refresh();
                    }
                    blueprintUid = structureBlueprint.Uid;

                    //Assign replicator's blueprint?
                    if (ItemToUpdateUid.IsValid && createNewBlueprint) {
                        var itemToUpdate = g.World.GetItem(ItemToUpdateUid);
                        var replicator = itemToUpdate.GetReplicator();
                        replicator.SetBlueprintSlot(blueprintUid, replicator.ActiveSlot);
                    }
                }

                // Runs for DestroyOriginal and JustDestroyOriginalNoBlueprint, after the blueprint
                // data has been copied.
                if (Mode != BMode.KeepOriginal) {
                    foreach (var buildingBlock in buildingBlocks) {
                        CEntityScript ent = buildingBlock.GetComponent<CEntityScript>();
                        Entity entity = ent.Entity;
                        if (entity != null) {
                            entity.UDisintegrate(player);
                        }
                    }
                }
            }

            } finally {
            //Clean up our temporary gameobject
            UnityEngine.Object.Destroy(finaleVolumeObject);
            }

            // Without StartPlacing, the response carries empty ids for both the blueprint and the
            // replicator.
            if (!StartPlacing) {
                blueprintUid = Yuid.Empty;
            }
            if (Mode != BMode.JustDestroyOriginalNoBlueprint && !nothingToPlace) {
                //Forward the response to the player's client
                DelayedResponse.Fire(player, blueprintUid, StartPlacing ? ItemToUpdateUid : Yuid.Empty);
            }
        }

        /// <summary>
        /// Response fires at once, whether or not the coroutine started. The real result follows
        /// later through DelayedResponse.
        /// </summary>
        public override void ExecuteMaster( Player player ) {
            try {
                // Only the replicator the player holds takes or destroys what its volume holds.
                if (player.ActiveItem.GetReplicator() != null && player.ActiveItem.Uid == ItemToUpdateUid)
                    player.Script.StartCoroutine(MasterCreateOrUpdateCoro(player));
            } catch (Exception e) {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }
            Response.Fire(this);
        }

        #endregion Instance methods

        #region Packet serialization

        /// <summary>
        /// Field order must match Write. Corners is always rebuilt with three entries.
        /// </summary>
        public override void Read( UdpPacket packet ) {
            base.Read(packet);
            BlueprintUid = new Yuid(packet.ReadUInt());
            ItemToUpdateUid = new Yuid(packet.ReadUInt());
            Corners = new Vector3[3];
            Corners[0] = packet.ReadVector3();
            Corners[1] = packet.ReadVector3();
            Corners[2] = packet.ReadVector3();
            Mode = (BMode)packet.ReadByte();
            StartPlacing = packet.ReadBool();
        }

        public override void Write( UdpPacket packet ) {
            base.Write(packet);
            packet.WriteUInt(BlueprintUid.Value);
            packet.WriteUInt(ItemToUpdateUid.Value);
            packet.WriteVector3(Corners[0]);
            packet.WriteVector3(Corners[1]);
            packet.WriteVector3(Corners[2]);
            packet.WriteByte((byte)Mode);
            packet.WriteBool(StartPlacing);
        }

        #endregion Packet serialization
    }
}
