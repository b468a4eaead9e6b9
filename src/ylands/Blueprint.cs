/*
 * Packages a blueprint as a segmented binary file with two registered segments: a header segment
 * and a data segment flagged for compression on write. It also builds the placement base for a set
 * of editor objects. The Store methods serialize a header or data object into segment bytes, and
 * the Load methods rebuild them from those bytes; the header is cached after its first load.
 * ToBytes writes every registered segment through the shared writer, while FromBytes and FromImage
 * read a segmented image back, check its version, then restore both segments. The static helpers
 * average object positions into a center, wrap each object relative to it, and gather the energy
 * links whose ends both lie inside the copied set.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ylands
{
    public class Blueprint
    {
        /// <summary>
        /// Format version that ToBytes stamps into the file header; FromImage throws for any image
        /// whose version is above it.
        /// </summary>
        private const int BLUE_PRINT_VERSION = 1;

        /// <summary>
        /// Raw header segment; _header caches its parsed form and is null whenever it must be
        /// rebuilt from these bytes.
        /// </summary>
        private ylands.persistence.ByteArraySegment _headerBytes;
        private BlueprintHeader _header;

        private ylands.persistence.ByteArraySegment _dataBytes;

        /// <summary>
        /// Owns the segment list and the file header; Version reads and writes this header's field
        /// directly, so the version is held here and not in a separate field.
        /// </summary>
        protected ylands.persistence.SegmentedFile.Writer _writer = new ylands.persistence.SegmentedFile.Writer();

        public Blueprint()
        {
            Version = BLUE_PRINT_VERSION;

            _headerBytes = new ylands.persistence.ByteArraySegment("header");
            // Segments are added to the writer's list as they are registered, and FromImage later
            // finds them again by their IDs "header" and "data".
            RegisterSegment(_headerBytes);

            _dataBytes = new ylands.persistence.ByteArraySegment("data");
            _dataBytes.bCompressOnWrite = true;
            RegisterSegment(_dataBytes);
            
            // Seeding both segments with an empty header and empty data gives LoadHeader and
            // LoadData bytes to parse before anything else is stored or loaded.
            StoreHeader(new BlueprintHeader());
            StoreData(new BlueprintData());
        }

        public int Version
        {
            get { return _writer.Header._1; }
            protected set { _writer.Header._1 = value; }
        }
        
        /// <summary>
        /// Serializes the header into its segment at once; with bReset true the cache is cleared so
        /// the next LoadHeader parses the stored bytes into a new object, and with false the passed
        /// instance itself is what LoadHeader returns.
        /// </summary>
        public void StoreHeader(BlueprintHeader header, bool bReset = true)
        {
            _headerBytes._ByteData = header.ToBytes().MakeSegment();
            _header = bReset ? null : header;
        }

        /// <summary>
        /// Parses the header segment only on the first call after a reset; later calls return the
        /// same cached object.
        /// </summary>
        public BlueprintHeader LoadHeader()
        {
            if (_header == null)
            {
                _header = new BlueprintHeader();
                _header.FromBytes(_headerBytes._ByteData);
            }

            return _header;
        }

        /// <summary>
        /// Runs the data through a fresh binary serializer and stores the result as the segment's
        /// uncompressed content; compression is left to the segment when the file is written.
        /// </summary>
        public void StoreData(BlueprintData data, bool bReset = true)
        {
            var serializer = new ylands.persistence.BinarySerializer();
            data.Serialize(serializer);
            _dataBytes.SetUncompressedBytes(serializer.Bytes.MakeSegment());
        }

        /// <summary>
        /// Builds a new BlueprintData on every call (no cache), passing the current Version so
        /// deserialization follows the format that was loaded.
        /// </summary>
        public BlueprintData LoadData()
        {
            var deserializer = new ylands.persistence.BinaryDeserializer(_dataBytes.GetUncompressedBytes());
            return BlueprintData.Deserialize(deserializer,Version);
        }

        protected void RegisterSegment(ylands.persistence.SegmentedFile.ISegmentSource segment)
        {
            _writer.Segments.Add(segment);
        }

        /// <summary>
        /// Writing the constant first means the output always carries BLUE_PRINT_VERSION, and
        /// afterwards Version also reads that value even if FromImage had set an older one.
        /// </summary>
        public byte[] ToBytes()
        {
            _writer.Header._1 = BLUE_PRINT_VERSION;
            byte[] bytes = _writer.StoreToMemory();
            return bytes;
        }

        public void FromBytes(ArraySegment<byte> bytes)
        {
            // Only the array and the offset go to the byte-array overload.
            FromBytes(bytes.Array, bytes.Offset);
        }

        public void FromBytes(byte[] bytes, int offset = 0)
        {
            var saveImage = ylands.persistence.SegmentedFile.FromBytes(bytes, offset);
            FromImage(saveImage);
        }

        public void FromImage(ylands.persistence.SegmentedFile.Image saveImage)
        {
            // The version is taken from the image before the check so LoadData later deserializes
            // with it. Example: version 1 restores both segments, while version 2 throws, leaving
            // Version at 2 and the segments unchanged.
            this.Version = saveImage.Header._1;

            if (Version <= BLUE_PRINT_VERSION)
            {
                _headerBytes.Restore(saveImage.GetSegment(_headerBytes.ID));
                _dataBytes.Restore(saveImage.GetSegment(_dataBytes.ID));
                // Clearing the cache makes LoadHeader parse the restored bytes, and the call right
                // after parses the header eagerly during load.
                _header = null;
                
                LoadHeader();
            }
            else
            {
                throw new Exception("unsupported blueprint save version" + Version);
            }
        }

        /// <summary>
        /// Each position is divided by the count before it is summed, giving the mean. Example:
        /// (0,0,0) and (4,2,0) give (2,1,0). With an empty list no loop runs, so the center stays
        /// zero and both output lists are empty.
        /// </summary>
        public static Vector3 CreateBlueprintBase(
            List<ylands.scripts.IEditorObject> editorObjects,
            out List<ylands.scripts.CopyPasteObject> copyPasteObjects,
            out List<ylands.scripts.EnergyConnection> energyConnections)
        {
            Vector3 objectsCenter = Vector3.zero;
            for (int i = 0; i < editorObjects.Count; i++)
                objectsCenter += editorObjects[i].EPosition / editorObjects.Count;

            copyPasteObjects = new List<ylands.scripts.CopyPasteObject>();
            // Each wrapped object is built relative to the shared center, which the placer later
            // adds back onto the drop point.
            for (int i = 0; i < editorObjects.Count; i++)
                copyPasteObjects.Add(new ylands.scripts.CopyPasteObject(editorObjects[i], objectsCenter));

            energyConnections = CollectEnergyConnections(editorObjects);
            return objectsCenter;
        }

        /// <summary>
        /// Works in two passes: first it collects the Uid of every copied entity, including
        /// entities one level deep in groups, then it scans those same entities for connections.
        /// The full set must exist before the second pass so a link to an entity later in the list
        /// is still recognised.
        /// </summary>
        private static List<ylands.scripts.EnergyConnection> CollectEnergyConnections(List<scripts.IEditorObject> list)
        {
            HashSet<Yuid> copiedEntities = new HashSet<Yuid>();
            foreach (var editorObject in list)
            {
                Entity entity = editorObject as Entity;
                if (entity != null)
                    copiedEntities.Add(entity.Uid);
                ylands.scripts.EditorGroupObject editorGroupObject = editorObject as ylands.scripts.EditorGroupObject;
                if (editorGroupObject != null)
                {
                    foreach (ylands.scripts.IEditorObject editorObject1 in editorGroupObject.EditorObjects)
                    {
                        // Group members are picked by their Type tag and then cast to Entity.
                        if (editorObject1.Type == scripts.EditorObjectType.Entity)
                            copiedEntities.Add((editorObject1 as Entity).Uid);
                    }
                }
            }
            List<ylands.scripts.EnergyConnection> energyConnections = new List<ylands.scripts.EnergyConnection>();
            foreach (var editorObject in list)
            {
                Entity entity = editorObject as Entity;
                if (entity != null)
                    CollectEnergyConnectionsFromEntity(entity, copiedEntities, energyConnections);
                ylands.scripts.EditorGroupObject editorGroupObject = editorObject as ylands.scripts.EditorGroupObject;
                if (editorGroupObject != null)
                {
                    foreach (ylands.scripts.IEditorObject editorObject1 in editorGroupObject.EditorObjects)
                    {
                        if (editorObject1.Type == scripts.EditorObjectType.Entity)
                            CollectEnergyConnectionsFromEntity(editorObject1 as Entity, copiedEntities, energyConnections);
                    }
                }
            }
            return energyConnections;
        }

        private static void CollectEnergyConnectionsFromEntity(Entity entity, HashSet<Yuid> copiedEntities, List<ylands.scripts.EnergyConnection> energyConnections)
        {
            EnergyNetworkNode module = entity.GetModule<EnergyNetworkNode>();
            if (module == null) 
                return;
            // Only connected ports that are Port1 of their connection are taken, so each link is
            // recorded once from one end instead of from both.
            using (IEnumerator<EnergyNetworkPort> enumerator = System.Linq.Enumerable.Where(module.Ports, (EnergyNetworkPort x) => x.IsConnected && x.Connection.Port1 == x).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    EnergyNetworkPort current = enumerator.Current;
                    // Links to an entity outside the copied set are dropped; only links between
                    // copied entities are kept.
                    if (copiedEntities.Contains(current.Connection.Port2.Node.Owner.Uid))
                    {
                        // Port indices are stored as bytes.
                        energyConnections.Add(new ylands.scripts.EnergyConnection()
                        {
                            entityId1 = entity.Uid,
                            portId1 = (byte)current.MyIndex,
                            entityId2 = current.Connection.Port2.Node.Owner.Uid,
                            portId2 = (byte)current.Connection.Port2.MyIndex
                        });
                    }
                }
            }
        }
    }
}
