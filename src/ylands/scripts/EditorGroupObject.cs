/*
 * Makes a set of editor objects act as one rigid object around a pivot member: the group is itself
 * an IEditorObject, and its position and orientation setters move the pivot first, then place
 * every other member from its stored offset and local rotation. Offsets and rotations are kept
 * relative to the pivot's frame in two lists that run parallel to the member list, so any insert
 * or removal must touch all three at the same index. Groups are written by Serialize, either deep
 * (member payloads) or shallow (member IDs). A shallow read leaves IDs that Start must turn into
 * live objects before the group is used.
 */
using System.Collections.Generic;
using ylands.persistence;
using UnityEngine;
using System.Linq;
using ylands;
using static ylands.g;
using System;

namespace ylands.scripts {

public class EditorGroupObject : IEditorObject {

  /// <summary>
  /// Starts with empty lists so Deserialize can append members, offsets and rotations straight
  /// away.
  /// </summary>
  public EditorGroupObject() {
    m_EditorObjects       = new List<IEditorObject>();
    m_EditorObjectOffsets = new List<Vector3>();
    m_EditorObjectLocalRotations = new List<Vector3>();
  }
  
  public EditorGroupObject(uint uid, List<IEditorObject> groupObjects, IEditorObject pivotObject) {
    m_Uid = uid;
    Init(groupObjects, pivotObject);
  }

  /// <summary>
  /// Recomputes every offset and local rotation from the members' current world placement, so the
  /// group keeps its present layout when the pivot index has changed.
  /// </summary>
  internal void RefreshPositionAndRotations() {
    for (var i = 0; i < m_EditorObjects.Count; i++) {
      m_EditorObjectOffsets[i]        = GetOffset(m_EditorObjects[i]);
      m_EditorObjectLocalRotations[i] = GetLocalOrientation(m_EditorObjects[i]);
    }
  }

  /// <summary>
  /// The pivot index and member list must be set before the loop, because GetOffset and
  /// GetLocalOrientation read PivotObject through m_PivotObjectID; pivotObject is found by
  /// reference and is expected to be one of objects.
  /// </summary>
  internal void Init(List<IEditorObject> objects, IEditorObject pivotObject) {
    m_PivotObjectID       = objects.FindIndex(x => x == pivotObject);
    m_EditorObjects       = new List<IEditorObject>(objects);
    m_EditorObjectOffsets = new List<Vector3>(m_EditorObjects.Count);
    m_EditorObjectLocalRotations = new List<Vector3>(m_EditorObjects.Count);

    for (var i = 0; i < objects.Count; i++) {
      m_EditorObjectOffsets.Add(GetOffset(objects[i]));
      m_EditorObjectLocalRotations.Add(GetLocalOrientation(objects[i]));
    }
  }

  public List<IEditorObject> EditorObjects {
    get { return m_EditorObjects; }
  }

  public List<EditorObjectID> EditorObjectIds {
    get { return m_TempEditorObjectsID; }
  }

  public IEditorObject PivotObject {
    get { return m_EditorObjects[m_PivotObjectID]; }
  }

  string IEditorObject.NameTr {
    get { return string.Format("Group ID:{0}, {1} object(s)", m_Uid, m_EditorObjects.Count); }
  }

  public uint Uid {
    get { return m_Uid; }
    set { m_Uid = value; }
  }

  internal void ClearUid() {
    m_Uid = 0;
  }

  internal bool IsUidEmpty() {
    return m_Uid == 0;
  }
  
  EditorObjectType IEditorObject.Type {
    get { return EditorObjectType.Group; }
  }

  #region IEditorObject
  /// <summary>
  /// Turns a member's world offset from the pivot into the pivot's local frame. Example: pivot at
  /// the origin turned 90 degrees about Y and a member at (1,0,0) give an offset of (0,0,1); the
  /// EPosition setter later rotates it back to (1,0,0).
  /// </summary>
  Vector3 GetOffset(IEditorObject editorObject) {
    return Quaternion.Inverse(Quaternion.Euler(PivotObject.EOrientation)) * (editorObject.EPosition - PivotObject.EPosition);
  }

  /// <summary>
  /// Rotation of the member relative to the pivot, found as inverse pivot rotation times member
  /// rotation and returned as Euler angles.
  /// </summary>
  Vector3 GetLocalOrientation(IEditorObject editorObject) {
    return (Quaternion.Inverse(Quaternion.Euler(PivotObject.EOrientation)) * Quaternion.Euler(editorObject.EOrientation)).eulerAngles;
  }

  /// <summary>
  /// The new member's offset and rotation are taken against the current pivot, so it keeps its
  /// present world placement inside the group.
  /// </summary>
  internal void Add(IEditorObject newObject) {
    m_EditorObjects.Add(newObject);
    m_EditorObjectOffsets.Add(GetOffset(newObject));
    m_EditorObjectLocalRotations.Add(GetLocalOrientation(newObject));
    g.Editor.GroupAddToMap(newObject, this);
  }
  
  /// <summary>
  /// Removing the last member deletes the whole group and all its members instead of leaving an
  /// empty group.
  /// </summary>
  internal void Remove(IEditorObject editorObject) {
    if (m_EditorObjects.Count == 1) {
      ((IEditorObject)this).Delete();
      return;
    }

    g.Editor.GroupRemoveFromMap(editorObject);
    var index = m_EditorObjects.FindIndex(x => x == editorObject);
    // The same index is removed from all three parallel lists so they stay aligned.
    m_EditorObjects.RemoveAt(index);
    m_EditorObjectOffsets.RemoveAt(index);
    m_EditorObjectLocalRotations.RemoveAt(index);   
    
    // If the pivot itself was removed, member 0 becomes the pivot and offsets are rebuilt from
    // current positions; if a member before the pivot was removed, the pivot index shifts down by
    // one. Example: pivot 3 and removal of index 1 give pivot 2.
    if (m_PivotObjectID == index) {
      m_PivotObjectID = 0;
      RefreshPositionAndRotations();
    } else if (m_PivotObjectID > index) {
      m_PivotObjectID--;
    }
  }
  
  /// <summary>
  /// BreakGroup is called on this group before each member is deleted.
  /// </summary>
  void IEditorObject.Delete() {
    g.Editor.BreakGroup(this);
    m_EditorObjects.ForEach(x => x.Delete());
  }
  
  /// <param name="deltaAngle">in degrees</param>
  void IEditorObject.PivotRotateAround(Vector3 point, Vector3 rotationAxis, float deltaAngle) {
    m_EditorObjects.ForEach(x => x.PivotRotateAround(point, rotationAxis, deltaAngle));
  }

  IEditorObject IEditorObject.PivotObject {
    get { return PivotObject;  }
  }

  Transform IEditorObject.PivotTransform {
    get { return PivotObject.PivotTransform; }
  }
  
  Vector3 IEditorObject.PivotPosition {
    get {
      return PivotObject.PivotPosition;
    }
    // The pivot is moved first; every other member is then placed at the new position plus its
    // offset rotated by the pivot's current angles, so the group moves as one rigid body.
    set {
      PivotObject.PivotPosition = value;
      for (int i = 0; i < m_EditorObjects.Count; i++) {
        if (i == m_PivotObjectID)
          continue;
        m_EditorObjects[i].PivotPosition = value + Quaternion.Euler(PivotObject.PivotEulerAngles) * m_EditorObjectOffsets[i];
      }
    }
  }
  
  Vector3 IEditorObject.PivotEulerAngles {
    get {
      return PivotObject.PivotEulerAngles;
    }
    // Turning the pivot changes where the others sit, so each member gets a new position from its
    // rotated offset and a new orientation from pivot rotation times its stored local rotation.
    set {
      PivotObject.PivotEulerAngles = value;
      for (int i = 0; i < m_EditorObjects.Count; i++) {
        if (i == m_PivotObjectID)
          continue;
        m_EditorObjects[i].PivotPosition = PivotObject.PivotPosition + Quaternion.Euler(PivotObject.PivotEulerAngles) * m_EditorObjectOffsets[i];
        m_EditorObjects[i].PivotEulerAngles = (Quaternion.Euler(PivotObject.PivotEulerAngles) * Quaternion.Euler(m_EditorObjectLocalRotations[i])).eulerAngles;
      }
    }
  }
  
  Vector3 IEditorObject.PivotLocalPosition {
    get { return ((IEditorObject)this).PivotPosition; } 
    set { ((IEditorObject)this).PivotPosition = value; }
  }

  Vector3 IEditorObject.PivotLocalEulerAngles {
    get { return ((IEditorObject)this).PivotEulerAngles; } 
    set { ((IEditorObject)this).PivotEulerAngles = value; }
  }
 
  Vector3 IEditorObject.EOrientation {
    get {
      return PivotObject.EOrientation;
    }
    // Same rigid update as PivotEulerAngles, but through the EPosition and EOrientation pair,
    // based on the pivot's EPosition.
    set {
      PivotObject.EOrientation = value;
      for (int i = 0; i < m_EditorObjects.Count; i++) {
        if (i == m_PivotObjectID)
          continue;
        m_EditorObjects[i].EPosition = PivotObject.EPosition + Quaternion.Euler(PivotObject.EOrientation) * m_EditorObjectOffsets[i];
        m_EditorObjects[i].EOrientation = (Quaternion.Euler(PivotObject.EOrientation) * Quaternion.Euler(m_EditorObjectLocalRotations[i])).eulerAngles;

      }
    }
  }
  
  Vector3 IEditorObject.EPosition {
    get { return PivotObject.EPosition; }
    // Members are placed from the pivot's EOrientation, so a move keeps the group's current
    // rotation.
    set {
      PivotObject.EPosition = value;
      for (int i = 0; i < m_EditorObjects.Count; i++) {
        if (i == m_PivotObjectID)
          continue;
        m_EditorObjects[i].EPosition = value + Quaternion.Euler(PivotObject.EOrientation) * m_EditorObjectOffsets[i];
      }
    }
  }
 

  void IEditorObject.CollectActiveColliders(List<Collider> outColliders) {
    for (int i = 0; i < m_EditorObjects.Count; i++) {
      m_EditorObjects[i].CollectActiveColliders(outColliders);
    }
  }
  
  Vector3 IEditorObject.EGlobalOrientation {
    get { return ((IEditorObject)this).EOrientation; }
    set { ((IEditorObject)this).EOrientation = value; }
  }
  
  Vector3 IEditorObject.EGlobalPosition {
    get { return ((IEditorObject)this).EPosition; }
    set { ((IEditorObject)this).EPosition = value; }
  }
  
  bool IEditorObject.EEnabled {
    get { throw new NotImplementedException(); }
    set { throw new NotImplementedException(); }
  }
  
  string IEditorObject.EName {
    get { throw new NotImplementedException(); }
    set { throw new NotImplementedException(); }
  }
  
  void IEditorObject.SetInitPosition(Vector3 initPosition) {
    PivotObject.SetInitPosition(initPosition);
    for (int i = 0; i < m_EditorObjects.Count; i++) {
      if (i == m_PivotObjectID)
        continue;
      m_EditorObjects[i].SetInitPosition(initPosition + Quaternion.Euler(PivotObject.EOrientation) * m_EditorObjectOffsets[i]);
    }
  }
  
  /// <summary>
  /// Besides the initial orientation, each member's initial position is also reset, built from the
  /// pivot's current EPosition and EOrientation and the stored offset.
  /// </summary>
  void IEditorObject.SetInitOrientation(Vector3 initOrientation) {
    PivotObject.SetInitOrientation(initOrientation);
    for (int i = 0; i < m_EditorObjects.Count; i++) {
      if (i == m_PivotObjectID)
        continue;
      m_EditorObjects[i].SetInitPosition(PivotObject.EPosition + Quaternion.Euler(PivotObject.EOrientation) * m_EditorObjectOffsets[i]);
      m_EditorObjects[i].SetInitOrientation((Quaternion.Euler(PivotObject.EOrientation) * Quaternion.Euler(m_EditorObjectLocalRotations[i])).eulerAngles);
    }
  }
  
  bool IEditorObject.IsScalable(Axis axis) {
    return false;
  }
  
  float IEditorObject.GetDimension(Axis axis) {
    return 0;
  }
  
  void IEditorObject.SetDimension(Axis axis, float value) {
    
  }
  
  /// <summary>
  /// Returns the group's own alignment settings, which ToggleTerrainAlignment sets; placerUtil is
  /// not used.
  /// </summary>
  void IEditorObject.GetAlignementParameters(EditorObjectPlacerUtil placerUtil, out bool alignToTerrain, out float alignmentClamp) {
    alignToTerrain = m_TerrainAlignment;
    alignmentClamp = m_TerrainAlignmentClamp;
  }
  
  void IEditorObject.OpenEditWindow() {
    
  }
  
  void IEditorObject.EmitChange() {
    m_EditorObjects.ForEach(x => x.EmitChange());
  }
 
  byte[] IEditorObject.StoreContentOfObject() {
    throw new NotImplementedException();
  }
  
  void IEditorObject.RestoreContentOfObject(byte[] data) {
    throw new NotImplementedException();
  }
  
  IEditorObject IEditorObject.Clone() {
    throw new NotImplementedException();
  }
  
  void IEditorObject.AddRelationsToList(List<EditorObjectRelation> relations) {
    m_EditorObjects.ForEach(x => x.AddRelationsToList(relations));
  }
  
  void IEditorObject.SetLayers(int layer) {
    m_EditorObjects.ForEach(x => x.SetLayers(layer));
  }
  
  /// <summary>
  /// Entry i of the array goes to member i, matching the order in which GetLayers collects members'
  /// layers.
  /// </summary>
  void IEditorObject.SetLayers(int[] layer) {
	  for (int i = 0; i < layer.Length; i++) {
      m_EditorObjects[i].SetLayers(layer[i]);
    }
  }
	
	/// <summary>
	/// Layers are concatenated member by member in list order, each member adding however many
	/// values its own GetLayers returns.
	/// </summary>
	int[] IEditorObject.GetLayers() {
		var layers = new List<int>();
		m_EditorObjects.ForEach(x => layers.AddRange(x.GetLayers()));
		return layers.ToArray();
	}
	#endregion

  /// <summary>
  /// If any member has no PivotTransform, a one-unit box at the pivot position is returned instead
  /// of measuring meshes.
  /// </summary>
  Bounds IEditorObject.GetVisualbounds() {
    for (int i = 0; i < m_EditorObjects.Count; i++) {
      if (m_EditorObjects[i].PivotTransform == null)
        return new Bounds(PivotObject.EPosition, Vector3.one);
    }

    GameObject helpGO = new GameObject("HELP GO");
    var localHelpContainer = new List<Transform>();
    int pivot = m_PivotObjectID;
    // Setting Transform.parent keeps world placement, so non-pivot members hang under the pivot
    // without moving and the whole group can be measured from one temporary root.
    for (int i = 0; i < m_EditorObjects.Count; i++) {                               //// get the right bounds for group, set all of original parents into a temporary help gameobject
      localHelpContainer.Add(m_EditorObjects[i].PivotTransform.parent);
      if (i == pivot) m_EditorObjects[i].PivotTransform.parent = helpGO.transform;  //// the same - not chaging a structure                     
      else m_EditorObjects[i].PivotTransform.parent = m_EditorObjects[pivot].PivotTransform;   //// all with the same rotation as pivot
    }

    // Turning the pivot to identity for the measurement makes the bounds come out aligned to the
    // pivot's own axes; the rotation and every original parent are restored right after.
    var q = m_EditorObjects[pivot].PivotTransform.rotation;                         
    m_EditorObjects[pivot].PivotTransform.rotation = Quaternion.identity;           //// roatate pivot to have a face to foward
    var bounds = GetVisualBounds(helpGO);                                           //// as you can see, there is no way how to get a visual bounds for group - we have absolve mesh bounds
    m_EditorObjects[pivot].PivotTransform.rotation = q;                             //// set back a pivot rotation
    for (int i = 0; i < m_EditorObjects.Count; i++) {
      m_EditorObjects[i].PivotTransform.parent = localHelpContainer[i];             //// set back a parents of all objects
    }

    UnityEngine.Object.Destroy(helpGO);                                             //// destroy a help gameobject
    return bounds;                                                                  //// return correct mesh bounds
  }

  /// <summary>
  /// Builds bounds recursively from a GameObject's own mesh, skinned mesh or sprite, then merges
  /// its children's bounds shifted by their local positions.
  /// </summary>
  private static Bounds GetVisualBounds(GameObject gameObject) {
    Bounds bounds = new Bounds();

    // Helper-object and game-logic layers skip the mesh lookup; game-logic objects are handled
    // separately below.
    if (gameObject.layer != Constant.LayerHelperObjects && gameObject.layer != Constant.LayerGameLogic) {
      MeshFilter mf = gameObject.GetComponent<MeshFilter>();
      if (mf) {
        bounds = (mf.sharedMesh ?? mf.mesh).bounds;
      }
      else {
        SkinnedMeshRenderer smr = gameObject.GetComponent<SkinnedMeshRenderer>();
        if (smr != null) {
          bounds = smr.sharedMesh.bounds;
        }
        else {
          var sprite = gameObject.GetComponent<SpriteRenderer>();        
          {
            if (sprite != null) {
              bounds = sprite.bounds;
              // A sprite's bounds are centered on the object's local position and widened by 1.5
              // times its X scale.
              bounds.center = gameObject.transform.localPosition;
              bounds.extents = bounds.extents * gameObject.transform.localScale.x * 1.5f;
            }
          }
        }
      }
    }

    // Game-logic objects take the trigger zone's mesh renderer bounds, centered on that renderer's
    // local position, and return at once without visiting children.
    if (gameObject.layer == Constant.LayerGameLogic) {
      var pointZoneObject = gameObject.GetComponentInChildren<CEditTriggerZone>();
      if (pointZoneObject != null) {
        var mesh = pointZoneObject.gameObject.GetComponentInChildren<MeshRenderer>();
        if (mesh != null) {
          bounds = mesh.bounds;
          bounds.center = mesh.transform.localPosition;
          return bounds;
        }
      } else {
        var sprite = gameObject.GetComponentInChildren<SpriteRenderer>();
        if (sprite != null) {
          bounds = sprite.bounds;
          // The sprite box is raised by half its height so its bottom sits at the object's origin.
          bounds.center = Vector3.zero + Vector3.up * bounds.extents.y;
        }
      }
    } else {
      foreach (Transform t in gameObject.transform) {
        // While bounds still equals the default empty Bounds, the child's bounds are taken as they
        // are; later children are rotated by their rotation, shifted by their local position and
        // merged only if not empty.
        if (bounds == new Bounds()) {
          bounds = GetVisualBounds(t.gameObject);
        }
        else {
          var childrenBounds = GetVisualBounds(t.gameObject);
          if (t.transform.rotation != Quaternion.identity) {
            childrenBounds = GameObjectUtil.RotateBounds(childrenBounds, t.transform.rotation);
          }
          childrenBounds.center += t.transform.localPosition;
          if (childrenBounds != new Bounds()) {
            bounds.Encapsulate(childrenBounds);
          }
        }
      }
    }
    return bounds;
  }

  /// <summary>
  /// Yields only members whose Type is Entity, cast to Entity.
  /// </summary>
  IEnumerable<Entity> IEditorObject.Entities() {
    foreach (var editorObject in m_EditorObjects)
      if (editorObject.Type == EditorObjectType.Entity)
        yield return editorObject as Entity;
  }

  /// <summary>
  /// Record order: uid, pivot index, alignment flag, alignment clamp, member count, then for each
  /// member its offset, local rotation and either a type byte with the member's data (deep) or its
  /// EditorObjectID (shallow); Deserialize must read the same order with the same mode.
  /// </summary>
  internal void Serialize(BinarySerializer bs, bool deepSerialization = true) {
    bs.Write(m_Uid);
    bs.Write(m_PivotObjectID);
    bs.Write(m_TerrainAlignment);
    bs.Write(m_TerrainAlignmentClamp);

    if (m_EditorObjects.Count > 0) {
      bs.Write(m_EditorObjects.Count);
      for (var i = 0; i < m_EditorObjects.Count; i++) {
        bs.Write(m_EditorObjectOffsets[i]);
        bs.Write(m_EditorObjectLocalRotations[i]);

        // Deep mode handles only Entity and GameLogic members; any other type throws
        // NotImplementedException.
        if (deepSerialization) {
          bs.Write((byte) m_EditorObjects[i].Type);
          switch (m_EditorObjects[i].Type) {
            case EditorObjectType.Entity:
              var ent = m_EditorObjects[i] as Entity;
              ent.SerializeToBinary(bs, World.CloneSubobjectsWriteContext);
              break;
            case EditorObjectType.GameLogic:
              var gl = m_EditorObjects[i] as EditGameLogicObject;
              gl.Serialize(bs);
              break;
            default:
              throw new NotImplementedException();
          }
        } else {
          var editorObjectID = new EditorObjectID(m_EditorObjects[i]);
          editorObjectID.Serialize(bs);
        }
      }
    } else if (m_TempEditorObjectsID != null) {
      bs.Write(m_TempEditorObjectsID.Count);
      for (var i = 0; i < m_TempEditorObjectsID.Count; i++) {
        bs.Write(m_EditorObjectOffsets[i]);
        bs.Write(m_EditorObjectLocalRotations[i]);
        m_TempEditorObjectsID[i].Serialize(bs);
      }
    } else {
      bs.Write(0);
    }
  }

  /// <summary>
  /// Reads IDs instead of member data, so no read context or clone info is needed; the result needs
  /// Start before use.
  /// </summary>
  internal static EditorGroupObject DeserializeShallow(BinaryDeserializer bd, int editScenarioScriptsVersion) {
    return Deserialize(bd, null, editScenarioScriptsVersion, null, false);
  }

  /// <summary>
  /// Deserialize without NotSealedClassSeriazable may cause an unwanted reseting GameLogic Ids.
  /// </summary>
  internal static EditorGroupObject Deserialize(BinaryDeserializer bd, ObjectReadContext osc, int scenarioScriptVersion, CloneScenarioScripts cloneScenarioScripts, bool deepSerialization = true) {
    var group = new EditorGroupObject();
    group.m_Uid            = bd.ReadUInt();
    group.m_PivotObjectID  = bd.ReadInt();

    // Alignment fields exist only in data of version 7 or later; older data keeps the defaults,
    // false and 0.
    if (scenarioScriptVersion >= 7) {
      group.m_TerrainAlignment = bd.ReadBool();
      group.m_TerrainAlignmentClamp = bd.ReadFloat();
    }
 
    int objectCount = bd.ReadInt();

    // Always created, so shallow reads can fill it and Start can tell a group with pending IDs
    // from one it has already resolved.
    group.m_TempEditorObjectsID = new List<EditorObjectID>();
    for (int i = 0; i < objectCount; i++) {
      group.m_EditorObjectOffsets.Add(bd.ReadVector3());
      group.m_EditorObjectLocalRotations.Add(bd.ReadVector3());

      if (deepSerialization) {
        switch ((EditorObjectType)bd.ReadByte()) {
          case EditorObjectType.Entity:
            var ent = Entity.Deserialize(bd, osc);
            // If any member fails to load, the whole group is dropped and null is returned.
            if (ent == null)
              return null;
            group.m_EditorObjects.Add(ent);
            break;
          case EditorObjectType.GameLogic:
            var gl = NotSealedClassSeriazable<EditGameLogicObject>.Deserialize(bd, scenarioScriptVersion, cloneScenarioScripts);
            if (gl == null)
              return null;
            group.m_EditorObjects.Add(gl);
            break;
        }
      } else {
        var editorObjectID = EditorObjectID.Deserialize(bd);
        group.m_TempEditorObjectsID.Add(editorObjectID);
      }
   }

    return group;
  }

  /// <summary>
  /// Resolves pending IDs into live objects. index counts only resolved members, so it always
  /// points at the matching offset for the current ID; a missing object removes that offset and
  /// rotation and shifts the pivot as in Remove. Example: IDs [A, missing, C] with pivot 2 leave
  /// [A, C] with pivot 1.
  /// </summary>
  internal void Start() {
    if (m_TempEditorObjectsID != null) {
      m_EditorObjects = new List<IEditorObject>();
      var index = 0;
      var pivotLost = false;
      foreach (var editorObjectID in m_TempEditorObjectsID) {
        var editorObject = editorObjectID.EditorObject;
        if (editorObject != null) {
          m_EditorObjects.Add(editorObject);
          index++;
        } else {
          Debug.LogError("Null object stored in a group.");
          m_EditorObjectOffsets.RemoveAt(index);
          m_EditorObjectLocalRotations.RemoveAt(index);
          if (m_PivotObjectID == index) {
            m_PivotObjectID = 0;
            pivotLost = true;
          } else if (m_PivotObjectID > index) {
            m_PivotObjectID--;
          }
        }
      }
      // When the pivot was lost, member 0 is the new pivot and offsets are rebuilt against it, if
      // any member is left.
      if (pivotLost && m_EditorObjects.Count > 0)
        RefreshPositionAndRotations();

      m_TempEditorObjectsID = null;
    }
  }

  /// <summary>
  /// The clamp is set only when alignment is being turned on. The largest of height, width/4 and
  /// depth/4 maps linearly from 0.6 to 0.1 over sizes 0.6 to 2.4, and Mathf.Lerp keeps t within
  /// 0..1. Example: size (8,1,2) gives max(1,2,0.5)=2, t≈0.78 and a clamp of about 0.21.
  /// </summary>
  internal void ToggleTerrainAlignment() {
    if (m_TerrainAlignment == false) {
      IEditorObject io = this;
      var bounds = io.GetVisualbounds();
      var maxSize = Mathf.Max(bounds.size.y, bounds.size.x / 4f, bounds.size.z / 4f);
      m_TerrainAlignmentClamp = Mathf.Lerp(0.6f, 0.1f, (maxSize - 0.6f) / (2.4f - 0.6f));
    }
    m_TerrainAlignment = !m_TerrainAlignment;
  }
 
  /// <summary>
  /// True only when the group has members and every member allows it; an empty group returns false.
  /// </summary>
  public bool AllowUsingWhenAskew {
    get {
      var allowItems = m_EditorObjects.Select(x => x.AllowUsingWhenAskew);
      return allowItems.Count() > 0 && allowItems.All(x => x);
    } 
    set {
      
    }
  }
 
  /// <summary>
  /// The pivot index may point into either the resolved members or the pending IDs, so both counts
  /// make up the valid range.
  /// </summary>
  internal bool IsValid() {
    return m_PivotObjectID >= 0 && m_PivotObjectID < m_EditorObjects.Count + m_TempEditorObjectsID.Count;
  }

  internal bool Contains(IEditorObject editorObject, EditorObjectEquialityComparer comparer) {
    return m_EditorObjects.Contains(editorObject, comparer);
  }

  private uint m_Uid;

  /// <summary>
  /// Index of the pivot in m_EditorObjects; every offset and local rotation is relative to that
  /// member.
  /// </summary>
  int m_PivotObjectID;
  bool m_TerrainAlignment;
  float m_TerrainAlignmentClamp;
  List<IEditorObject> m_EditorObjects;
  /// <summary>
  /// Offsets and rotations in pivot space, kept at the same index as their member in
  /// m_EditorObjects.
  /// </summary>
  List<Vector3> m_EditorObjectOffsets;
  List<Vector3> m_EditorObjectLocalRotations;

  /// <summary>
  /// Member IDs from a shallow read, waiting for Start; set to null once Start resolves them.
  /// </summary>
  List<EditorObjectID> m_TempEditorObjectsID;
}

}
