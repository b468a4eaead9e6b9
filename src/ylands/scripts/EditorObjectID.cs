/*
 * Holds a small value reference to an editor object made of its type and uid. The EditorObject
 * property looks up the live object again on every access, so the reference resolves to whatever
 * object currently has that uid. The struct can be written to and read from binary data in a fixed
 * order. A separate equality comparer treats two editor objects as equal when their uid and
 * runtime type match.
 */
using System.Collections.Generic;

namespace ylands.scripts
{
    public struct EditorObjectID
    {
        EditorObjectType type;
        uint uid;

        public EditorObjectID( IEditorObject editorObject )
        {
            type = editorObject.Type;
            uid = editorObject.Uid;
        }

        public uint Uid
        {
            get { return uid; }
        }

        public void Init(IEditorObject editorObject)
        {
            type = editorObject.Type;
            uid = editorObject.Uid;
        }


        public IEditorObject EditorObject
        {
            get
            {
                // The type decides which registry is searched: the world for entities, the edit
                // scripts for game logic objects and the editor for groups. Any type not listed
                // here throws NotImplementedException.
                switch (type)
                {
                    case EditorObjectType.Entity:
                        return ylands.g.World.GetEntity(new Yuid(uid));

                    case EditorObjectType.GameLogic:
                        return ylands.g.EditScripts.GetEditGameLogicObject(new Suid(uid));

                    case EditorObjectType.Group:
                        return ylands.g.Editor.GetEditorGroup(uid);

                    default:
                        throw new System.NotImplementedException();
                }
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is EditorObjectID)
            {
                EditorObjectID id = (EditorObjectID)obj;
                return type == id.type && uid == id.uid;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The type is shifted into the upper 16 bits and XORed with the uid's hash. Example: a
            // type with numeric value 1 and uid 5 give 65536 ^ 5 = 65541.
            return ((int)type) << 16 ^ uid.GetHashCode();
        }

        internal static EditorObjectID Deserialize(persistence.BinaryDeserializer bd)
        {
            // Reads the type as one byte and then the uid as a uint, the same order Serialize
            // writes them. This means type values must fit in a byte to round-trip.
            return new EditorObjectID { type = (EditorObjectType)bd.ReadByte(), uid = bd.ReadUInt() };
        }

        internal void Serialize(persistence.BinarySerializer bs)
        {
            bs.Write((byte)type);
            bs.Write(uid);
        }
    }

    class EditorObjectEquialityComparer : IEqualityComparer<IEditorObject>
    {
        public EditorObjectEquialityComparer()
        { }

        public bool Equals(IEditorObject x, IEditorObject y)
        {
            return x.Uid == y.Uid && x.GetType() == y.GetType();
        }

        public int GetHashCode(IEditorObject obj)
        {
            return obj.GetHashCode();
        }

        public static EditorObjectEquialityComparer Instance = new EditorObjectEquialityComparer();
    }
}
