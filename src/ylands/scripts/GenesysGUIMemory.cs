/*
 * Remembers whether each edit-window field is expanded, keyed by the field's full identifier; a
 * field with no stored entry counts as open. Serialize writes the entries as a length-prefixed
 * block: it reserves a 4-byte slot, writes the count and the key/value pairs, then patches the
 * body length into the slot. Deserialize reads that length first and uses it to find the block's
 * end. On a size mismatch or any exception it logs, falls back to an empty memory and still seeks
 * to the block end, so later reads stay aligned.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


using ylands.persistence;

namespace ylands.scripts {

    public class GenesysGUIMemory
    {
        /// <summary>
        /// Key is IYFieldInfo.FullIdentifier and value is the expanded state; only fields
        /// explicitly set or loaded are present.
        /// </summary>
        Dictionary<string, bool> _EditorObjectEditWindowOpenFields;

        public GenesysGUIMemory()
        {
            _EditorObjectEditWindowOpenFields = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Dropping the entry, rather than storing false, makes GetOpen fall back to its default of
        /// open.
        /// </summary>
        public void ClearOpen(IYFieldInfo fieldInfo)
        {
            if (_EditorObjectEditWindowOpenFields.ContainsKey(fieldInfo.FullIdentifier))
            {
                _EditorObjectEditWindowOpenFields.Remove(fieldInfo.FullIdentifier);
            }
        }

        public void SetOpen(IYFieldInfo fieldInfo, bool open)
        {
            _EditorObjectEditWindowOpenFields[fieldInfo.FullIdentifier] = open;
        }

        public bool GetOpen(IYFieldInfo fieldInfo)
        {
            bool open;
            if (_EditorObjectEditWindowOpenFields.TryGetValue(fieldInfo.FullIdentifier, out open))
            {
                return open;
            }
            // Unknown fields default to expanded.
            return true;
        }

        public void Serialize(BinarySerializer bs)
        {
            // Remember where the length slot starts so it can be filled in after the body size is
            // known.
            int startPos = bs.Position;
            bs.Reserve(4);
            DoSerializeImpl(bs);
            // Stores the body size without the 4-byte prefix. For example, if startPos is 100 and
            // the body ends at 130, the slot holds 26.
            bs.WriteAt(startPos, bs.Position - startPos - 4);
        }

        private void DoSerializeImpl(BinarySerializer bs)
        {
            // Count goes first so DoDeserializeImpl knows how many key/bool pairs to read.
            bs.Write(_EditorObjectEditWindowOpenFields.Count);
            foreach (var pair in _EditorObjectEditWindowOpenFields)
            {
                bs.Write(pair.Key);
                bs.Write(pair.Value);
            }
        }

        public static GenesysGUIMemory Deserialize(BinaryDeserializer bd, int genesysVersion)
        {
            int tmpPosition = bd.ReadInt();
            GenesysGUIMemory deserializedObject;
            try
            {
                // ReadInt has already moved past the prefix, so adding the current position turns
                // the stored length into the absolute end. With a length of 26 read at position
                // 104, the end is 130.
                tmpPosition += bd.Position;
                deserializedObject = DoDeserializeImpl(bd, genesysVersion);
                if (bd.Position != tmpPosition)
                {
                    // This throws, so the catch below replaces even a successfully built object
                    // with an empty one.
                    HandleDeserializationMissmatch(bd.Position, tmpPosition);
                }
                bd.Position = tmpPosition;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                deserializedObject = new GenesysGUIMemory();
                // Skipping to the recorded end lets the caller keep reading whatever follows this
                // block.
                bd.Position = tmpPosition;
            }

            return deserializedObject;
        }

        private static void HandleDeserializationMissmatch(int pos, int bound)
        {
            // A positive difference means fewer bytes were read than stored, and a negative one
            // means the read overran the block.
            throw new Exception(MiscExtensions.Format("read missmatch by {0} when deserializing {1}", bound - pos, "GenesysGUIMemory"));
        }

        private static GenesysGUIMemory DoDeserializeImpl(BinaryDeserializer bd, int genesysVersion)
        {
            GenesysGUIMemory deserializedObject = new GenesysGUIMemory();
            {
                int numKeyValues = bd.ReadInt();
                for (int i = 0; i < numKeyValues; ++i)
                {
                    string key = bd.ReadString();
                    bool value = bd.ReadBool();
                    // The indexer is used instead of Add, so a repeated key keeps its last value
                    // and does not throw.
                    deserializedObject._EditorObjectEditWindowOpenFields[key] = value;
                }
            }

            return deserializedObject;
        }


    }
}
