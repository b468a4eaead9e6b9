/*
 * Base for the play-time side of game logic objects: each wraps an edit object and adds its own
 * runtime state. Serialize writes the type name, the edit object and a length-prefixed block of
 * subclass data. Deserialize reads them back, recreating the subclass from its type name and using
 * the length to step past any record that fails. Init, Start, Update, OnEnable and DeepMove are
 * hooks that subclasses override.
 */
using ylands.scripts;

namespace ylands.scripts;

using System;
using persistence;

using UnityEngine;




public abstract class PlayGameLogicObject
{
    protected EditGameLogicObject _eglo;
    public EditGameLogicObject Eglo => _eglo;

    protected abstract void DoSerialize(BinarySerializer bs);

    protected abstract bool DoDeserialize(BinaryDeserializer bd, int version, ObjectReadContext context);

    public void SetEglo(EditGameLogicObject eglo)
    {
        _eglo = eglo;
    }

    /// <summary>
    /// Replaces _eglo with the object read back from eglo's serialized bytes, not with eglo itself.
    /// </summary>
    public void MakeCopyEditGameLogicObject(EditGameLogicObject eglo, CommonScenarioScripts css)
    {
        var bs = new BinarySerializer();
        eglo.Serialize(bs);
        var bd = new BinaryDeserializer(bs.Bytes);
        _eglo = NotSealedClassSeriazable<EditGameLogicObject>.Deserialize(bd, 9, css);
    }


    public abstract void ResetToDefaultValues();

    internal virtual void Init(WorldData worldData)
    {
    }

    internal virtual void Start(GameObject scriptParent, PlayScenarioScripts playScripts)
    {
    }

    internal virtual void Update()
    {
    }

    public void Serialize(BinarySerializer bs)
    {
        bs.Write(GetType().AssemblyQualifiedName);
        _eglo.Serialize(bs);
        // Four bytes are reserved for the subclass data length and filled once it is known: if
        // DoSerialize writes 8 bytes after lenPos 100, Position is 112, and 112 - 100 - 4 = 8 is
        // stored.
        int lenPos = bs.Position;
        bs.Reserve(4);
        DoSerialize(bs);
        bs.WriteAt(lenPos, bs.Position - lenPos - 4);
    }

    /// <summary>
    /// Reports bound - pos, the bytes left unread, which is negative if too many were read.
    /// </summary>
    static void HandleDeserializationMissmatch(int pos, int bound, string objectDescription)
    {
        throw new Exception(
            "read missmatch by {0} when deserializing {1}".Format(bound - pos, objectDescription));
    }

    public static PlayGameLogicObject Deserialize(BinaryDeserializer bd, int worldDataVersion,
        ObjectReadContext context, int editScenarioVersion, CommonScenarioScripts css)
    {
        string type = bd.ReadString();
        Type t = Type.GetType(type);
        // Activator needs a public parameterless constructor on every subclass.
        PlayGameLogicObject j = (PlayGameLogicObject) Activator.CreateInstance(t);
        j._eglo = NotSealedClassSeriazable<EditGameLogicObject>.Deserialize(bd, editScenarioVersion, css);

        // A null edit object still reads the length and skips the subclass data, so the reader
        // moves past this record.
        if (j._eglo == null)
        {
            Debug.LogErrorFormat("Object of type {0} was not correctly deserialized", type);
            int skip = bd.ReadInt();
            bd.Position += skip;
            return null;
        }

        int until = bd.ReadInt();
        bool succes = true;
        try
        {
            // until becomes the absolute end of the subclass data.
            until += bd.Position;
            succes = j.DoDeserialize(bd, worldDataVersion, context);
            // A DoDeserialize that reads fewer or more bytes than were written throws here and is
            // handled below as a failure.
            if (bd.Position != until)
            {
                HandleDeserializationMissmatch(bd.Position, until, j.Eglo.Uid + ":" + j.Eglo.name);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            succes = false;
        }

        if (!succes)
        {
            Debug.LogErrorFormat("PGLO with ID:{0} and Name:{1} was not correctly deserialized.",j.Eglo.Uid,j.Eglo.name);
            bd.Position = until; // we should be able to skip corrupted objects and not broke whole world
            return null;
        }

        return j;
    }

    public virtual void OnEnable(bool enabled)
    {
    }

    /// <summary>
    /// False by default; subclasses with per-frame logic return true.
    /// </summary>
    internal virtual bool HasUpdate()
    {
        return false;
    }

    public static EntityPrototype DummyGLEntityPrototype()
    {
        return g.DB.GetEntity(new AssetID(3764));
    }

    internal virtual void DeepMove(Vector3 offset)
    {
        _eglo.DeepMove(offset);
    }
}
