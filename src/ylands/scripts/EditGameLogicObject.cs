/*
 * Abstract editor-side base for scenario game logic objects. It holds their shared state (enabled
 * flag, uid, prototype, name, position, Euler angles) and implements IEditorObject so the editor
 * can move, scale, snapshot, clone and delete them. Serialization writes a fixed header and then a
 * length-prefixed body that subclasses fill through DoSerializeImpl; reading checks that length.
 * CreatePlayObject builds the play-time counterpart from the subclass's NewPlayObject. Relations
 * to entities and other game logic objects come from reflecting over public fields.
 */
using ylands.persistence;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ylands.scripts {

public abstract class EditGameLogicObject : NotSealedClassSeriazable<EditGameLogicObject>, IEditorObject
{
	public enum GameLogicType
	{
		None,

		TriggerZone,
		OrientedPoint,
		PlayerRole,
		TimeTrigger,
		SpawnPoint,
		EventListener,
		ParticleEffect,
		SoundEffect,
	}


	/// <summary>
	/// Set from the stored prototype id, or from the subclass type for data older than version 3.
	/// Init and DoSerialize dereference it, so it must be set first.
	/// </summary>
	protected GameLogicPrototype prototype;


	private Suid uid;
	public bool enabled = true;
	public string name = "Default";
	[Script(Name="Position", Description = "This object's position on the yland")]
	[Vector3TypeAttribute(Type=Vector3Type.Position)] 
	public Vector3 Position;
	[Script(Name="Rotation", Description = "This object's rotation")]
	[Vector3TypeAttribute(Type=Vector3Type.Rotation)] 
	public Vector3 EulerAngles;

	#region IEditorObject

	public GameObject GO { get; set; }
	public Transform Transform { get; set; }
	public CEditGameLogicScript Script { get; set; }

	#endregion
	public Suid Uid
	{
		get { return uid; }
		set { uid = value; }
	}

	public void ClearUid()
	{
		uid = Suid.Empty;
	}
	public GameLogicPrototype Prototype
	{
		get { return prototype; }
		set { prototype = value; }
	}

	public EditGameLogicObject()
	{
		uid = Suid.Empty;
	}
	public void Init(int objectCount)
	{
		// Default label made of the prototype's name in upper case plus the counter: a name "Spawn
		// point" with count 4 gives "SPAWN POINT 4".
		name = string.Format("{0} {1}", prototype.NameTr.ToUpper(), objectCount);
	}

	public void SetWorldPositionAndOrientation(Vector3 position, Vector3 orientation)
	{
		Position = position;
		EulerAngles = orientation;
	}

	public virtual bool ShowPositionAndOrientationInGUI()
	{
		return false;
	}

	protected abstract PlayGameLogicObject NewPlayObject();

	public abstract void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess);

	#region implementation of Serialization

	internal abstract GameLogicType EgloType();

	protected sealed override void DoSerialize(BinarySerializer bs)
	{
		bs.Write(enabled);
		bs.Write(uid);
		bs.Write((int) prototype.ID);
		bs.Write(name);

		// Remember where the size int goes, write the body, then patch the size in. Placeholder at
		// 40 and body ending at 64 stores 64 - 40 - 4 = 20.
		int patch = bs.Position;
		bs.Reserve(4); // reserve an int for our body size

		DoSerializeImpl(bs);

		bs.WriteAt(patch, bs.Position - patch - 4);
	}

	/// <summary>
	/// Reads the layout DoSerialize writes. Data before version 3 has no prototype id and no body
	/// length: the prototype comes from the subclass and the body is not checked.
	/// </summary>
	protected sealed override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
	{
		enabled = bd.ReadBool();
		uid = bd.ReadSuid();
		if (version < 3)
		{
			name = bd.ReadString();
			AssignPrototypeFromClassType();
			return DoDeserializeImpl(bd, version, css);
		}
		prototype = g.DB.GetGameLogic(new AssetID(bd.ReadInt()));
		name = bd.ReadString();

		int bodySize = bd.ReadInt();
		// The stored length lets the reader check that DoDeserializeImpl read exactly what
		// DoSerializeImpl wrote. Any difference goes to HandleDeserializationMissmatch, which
		// throws unless overridden.
		int bound = bd.Position + bodySize;
		bool result = DoDeserializeImpl(bd, version, css);
		if (bd.Position != bound)
		{
			HandleDeserializationMissmatch(bd.Position, bound);
		}
		return result;
	}

	protected virtual void HandleDeserializationMissmatch(int pos, int bound)
	{
		// The number in the message is positive for bytes left unread and negative for bytes read
		// past the body.
		throw new Exception("read missmatch by {0} when deserializing {1}".Format(bound - pos, this));
	}

	private void AssignPrototypeFromClassType()
	{
		// old ylands (V2) are not serialized with their prototype, but by just specifying their subclass
		if (this is EditSpawnPoint)
		{
			Prototype = g.DB.GetGameLogic(new AssetID(1));
		}
		else if (this is EditPlayerRole)
		{
			Prototype = g.DB.GetGameLogic(new AssetID(2));
		}
		else if (this is EditTriggerZone)
		{
			Prototype = g.DB.GetGameLogic(new AssetID(3));
		}
		else if (this is EditTimeTrigger)
		{
			Prototype = g.DB.GetGameLogic(new AssetID(4));
		}
	}

	public abstract string GetPrefabRelativePath();

	/// <summary>
	/// Overrides that add data must call this first, so position and angles lead the body in the
	/// same order DoDeserializeImpl reads them.
	/// </summary>
	protected virtual void DoSerializeImpl(BinarySerializer bs)
	{
		bs.Write(Position);
		bs.Write(EulerAngles);
	}

	protected virtual bool DoDeserializeImpl(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
	{
		Position = bd.ReadVector3();
		EulerAngles = bd.ReadVector3();
		return true;
	}	

	#endregion

	public override string ToString()
	{
		return uid + ":" + name;
	}

	/// <summary>
	/// With cloneEglo, the play object copies this edit object through MakeCopyEditGameLogicObject;
	/// otherwise SetEglo is handed this very instance.
	/// </summary>
	internal PlayGameLogicObject CreatePlayObject(CommonScenarioScripts css, bool cloneEglo)
	{
		PlayGameLogicObject pglo = NewPlayObject();

		if (cloneEglo)
		{
			pglo.MakeCopyEditGameLogicObject(this, css);
		}
		else
		{
			pglo.SetEglo(this);
		}

		return pglo;
	}

	#region implementation of IEditorObject

	string IEditorObject.NameTr
	{
		get { return name; }
	}

	uint IEditorObject.Uid
	{
		get { return uid.Value; }
	}

	EditorObjectType IEditorObject.Type
	{
		get { return EditorObjectType.GameLogic; }
	}

	/// <summary>
	/// Unity destroys the scene object at the end of the frame; the object is then removed from the
	/// current scripts.
	/// </summary>
	void IEditorObject.Delete()
	{
		UnityEngine.Object.Destroy(GO);
		g.CurrentScripts.Delete(this);
	}

	Vector3 IEditorObject.EOrientation
	{
		get { return EulerAngles; }
		set
		{
			// The transform is updated only when one is attached, but the stored value is always
			// kept, so it is still saved without a scene object.
			if (Transform != null)
			{
				Transform.eulerAngles = value;
			}

			EulerAngles = value;
		}
	}

	void IEditorObject.OpenEditWindow()
	{
		ylands.gui.YGUIGameLogicObjPanelsManager.ShowPanel(this, false);
	}

	Vector3 IEditorObject.EPosition
	{
		get { return Position; }
		set
		{
			if (Transform != null)
			{
				Transform.position = value;
			}

			Position = value;
		}
	}

	Vector3 IEditorObject.EGlobalOrientation
	{
		get { return ((IEditorObject) this).EOrientation; }
		set { ((IEditorObject) this).EOrientation = value; }
	}

	Vector3 IEditorObject.EGlobalPosition
	{
		get { return ((IEditorObject) this).EPosition; }
		set { ((IEditorObject) this).EPosition = value; }
	}

	void IEditorObject.SetInitPosition(Vector3 initPosition)
	{
		Position = initPosition;
	}

	void IEditorObject.SetInitOrientation(Vector3 initOrientation)
	{
		EulerAngles = initOrientation;
	}

	bool IEditorObject.EEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	string IEditorObject.EName
	{
		get { return name; }
		set { name = value; }
	}

	void IEditorObject.GetAlignementParameters(EditorObjectPlacerUtil placerUtil, out bool alignWithTerrain, out float alignClamp)
	{
		alignWithTerrain = false;
		alignClamp = 0;
	}

	Bounds IEditorObject.GetVisualbounds()
	{
		// Without a scene object, the bounds are a 1x1x1 box centred on Position.
		if (GO == null)
		{
			return new Bounds(Position, Vector3.one);
		}

		return GameObjectUtil.GetVisualBounds(GO);
	}

	IEditorObject IEditorObject.PivotObject
	{
		get { return this; }
	}

	Transform IEditorObject.PivotTransform
	{
		get { return Transform; }
	}

	/// <summary>
	/// Pivot members read and write Transform directly, so they need an attached scene object.
	/// </summary>
	Vector3 IEditorObject.PivotPosition
	{
		get { return Transform.position; }
		set { Transform.position = value; }
	}

	Vector3 IEditorObject.PivotEulerAngles
	{
		get { return Transform.localEulerAngles; }
		set { Transform.localEulerAngles = value; }
	}

	void IEditorObject.CollectActiveColliders(List<Collider> outColliders)
	{
	}

	void IEditorObject.PivotRotateAround(Vector3 point, Vector3 rotationAxis, float deltaAngle)
	{
		Transform.RotateAround(point, rotationAxis, deltaAngle);
	}

	protected virtual bool IsScalableImpl(Axis axis)
	{
		return false;
	}

	protected virtual float GetDimensionImpl(Axis axis)
	{
		return 0;
	}

	protected virtual void SetDimensionImpl(Axis axis, float value)
	{
	}



	bool IEditorObject.IsScalable(Axis axis)
	{
		return IsScalableImpl(axis);
	}

	float IEditorObject.GetDimension(Axis axis)
	{
		return GetDimensionImpl(axis);
	}

	/// <summary>
	/// Non-scalable axes are ignored. A change is emitted only if the read-back dimension differs:
	/// a setter that clamps 5 back to the current 3 emits nothing.
	/// </summary>
	void IEditorObject.SetDimension(Axis axis, float value)
	{
		if (!IsScalableImpl(axis))
		{
			return;
		}

		float oldValue = GetDimensionImpl(axis);
		SetDimensionImpl(axis, value);
		float newValue = GetDimensionImpl(axis);
		if (oldValue != newValue)
		{
			((IEditorObject)this).EmitChange();
		}
	}

	void IEditorObject.EmitChange()
	{
		// Objects that show position in the GUI push the stored values to the transform before the
		// script and editor are notified.
		if (ShowPositionAndOrientationInGUI())
		{
			Transform.position = Position;
			Transform.eulerAngles = EulerAngles;
		}

		Script.OnEditGameLogicObjectChanged();
		g.Editor.EmitEditorObjectChanged(this);
	}


	/// <summary>
	/// The snapshot is the int 9 followed by DoSerialize output. RestoreContentOfObject reads that
	/// int back as the version, so the two must stay paired.
	/// </summary>
	byte[] IEditorObject.StoreContentOfObject()
	{
		BinarySerializer bs = new BinarySerializer();
		bs.Write(9); // serializer version
		DoSerialize(bs);
		return bs.Bytes;
	}

	void IEditorObject.RestoreContentOfObject(byte[] data)
	{
		BinaryDeserializer bd = new BinaryDeserializer(data, 0);
		int sVersion = bd.ReadInt();
		DoDeserialize(bd, sVersion, AssignImmidiatelyScripts.Instance);
	}

	IEditorObject IEditorObject.Clone()
	{
		// Cloning round-trips through Serialize and the static Deserialize at version 9. The clone
		// holds only what the serializers write; GO, Transform and Script are not written.
		BinarySerializer bs = new BinarySerializer();
		Serialize(bs);
		BinaryDeserializer bd = new BinaryDeserializer(bs.Bytes, 0);
		return NotSealedClassSeriazable<EditGameLogicObject>.Deserialize(bd, 9, AssignImmidiatelyScripts.Instance);
	}

	void IEditorObject.AddRelationsToList(List<EditorObjectRelation> relations)
	{
		AddRelations(this, relations);
	}

	/// <summary>
	/// Walks public fields in declaration order, recursing into arrays and other non-primitive
	/// values. A Yuid field counts only if the entity exists in the world. A game logic field
	/// counts only if its uid is known to the edit scripts.
	/// </summary>
	private void AddRelations(object obj, List<EditorObjectRelation> relations) 
	{
		if (obj == null)
		{
			return;
		}


		FieldInfo[] fields = ReflectionUtil.GetPublicFields(obj.GetType());
		ReflectionUtil.SortByDeclarationOrder(fields);

		foreach (FieldInfo fi in fields)
		{
			if (fi.FieldType == typeof (Yuid))
			{
				Yuid uid = (Yuid) fi.GetValue(obj);

				Entity e = g.World.GetEntity(uid);
				if (e != null)
				{
					AddRelation(e, fi, relations);
				}
			}
			else if (typeof (EditGameLogicObject).IsAssignableFrom(fi.FieldType))
			{
				EditGameLogicObject eglo = (EditGameLogicObject) fi.GetValue(obj);
				if (eglo != null && g.EditScripts.GetEditGameLogicObject(eglo.uid) != null)
				{
					AddRelation(eglo, fi, relations);
				}
			}
			else if (fi.FieldType.IsArray)
			{
				Array array = fi.GetValue(obj) as Array;
				foreach (object o in array)
				{
					AddRelations(o, relations);
				}
			}
			else if (!fi.FieldType.IsPrimitive) // don't recurse into primitive types
			{
				AddRelations(fi.GetValue(obj), relations);
			}
		}
	}

	private void AddRelation(IEditorObject target, FieldInfo fieldInfo, List<EditorObjectRelation> relations)
	{
		EditorObjectRelation rel = new EditorObjectRelation();
		rel.name = string.Empty;

		EditorObjectRelationAttribute attribute = fieldInfo.GetAttribute<EditorObjectRelationAttribute>(false);
		// A field without EditorObjectRelationAttribute is outgoing; only an attribute with Out
		// set to false makes it incoming.
		rel.type = (attribute == null || attribute.Out) ? EditorObjectRelation.Type.Out : EditorObjectRelation.Type.In;

		rel.owner = this;
		rel.target = target;

		relations.Add(rel);
	}

	void IEditorObject.SetLayers(int layer)
	{
		GO.layer = layer;
	}

	void IEditorObject.SetLayers(int[] layer)
	{
		GO.layer = layer[0];
	}

	int[] IEditorObject.GetLayers()
	{
		return new [] { GO.layer };
	}

	IEnumerable<Entity> IEditorObject.Entities()
	{
		yield break;
	}

	public bool AllowUsingWhenAskew { get { return true; } }

	/// <summary>
	/// The base shifts only Position: (1,0,2) plus (0,5,0) gives (1,5,2).
	/// </summary>
	internal virtual void DeepMove(Vector3 offset)
	{
		Position += offset;
	}

	Vector3 IEditorObject.PivotLocalPosition { get { return ((IEditorObject)this).PivotPosition; } set { ((IEditorObject)this).PivotPosition = value; } }
	Vector3 IEditorObject.PivotLocalEulerAngles { get { return ((IEditorObject)this).PivotEulerAngles; } set { ((IEditorObject)this).PivotEulerAngles = value; } }

	#endregion
}

}
