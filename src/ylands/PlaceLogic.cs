/*
 * Drives the live placement preview for one item at a time: Enable clones the placed prefab into a
 * visible preview plus hidden copies (final, helper, helper2, collision and, for blueprints, a
 * blueprint collision copy) under one parent, and Disable destroys them. Each frame, Update casts
 * a ray from the screen reticle and sets m_CurrentPos in one of three ways: free placement
 * (PlaceCommon), snapping to a cube grid of side 0.375 aligned to an anchor vehicle's orientation
 * (PlaceCommonSnapped), or extrapolating a row of repeated placements (PlaceInRow). It then
 * reports validity and a PlacingError through ref parameters. Grid collisions are sampled with
 * overlap spheres on every cell of the item's block, and mouse rotation is snapped to quarter
 * turns in the grid frame. The visible preview eases toward the hidden final copy, Show picks its
 * transparency or outline material, and ObjectPlaced feeds the row-repeat state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands;
using ylands.gui;
using ylands.scripts;

namespace ylands
{
  /// <summary>
  /// Holds the state of one placing session. The CPlacingPreviewMode given to the constructor is
  /// read for mouse modes and receives cached validity (CurrentPosValid, LastError) from the
  /// rotation methods. Enable must run before Update, Show or any rotation call, since those use
  /// the objects it creates.
  /// </summary>
  public class PlaceLogic
  {
    #region Tuning parameters
    /// <summary>
    /// Tint and line widths for the wire box that marks the next position of a repeated row, and
    /// for the grid outline in its valid and invalid states. Show swaps the outline between the
    /// last two pairs only when validity changes.
    /// </summary>
    static Color AutomaticOffsetBoundingBoxColor = new Color(1f, 1.0f, 1f, 0.7f);
    static Color InvalidOutlineColor = new Color(1f, 0.0f, 0.0f, 0.7f);
    static Color ValidOutlineColor = new Color(1f, 1.0f, 1.0f, 0.5f);
    const float AutomaticOffsetBoundingBoxLineWidth = 0.005f;
    const float InvalidOutlineLineWidth = 0.01f;
    const float ValidOutlineLineWidth = 0.005f;
    /// <summary>
    /// Rate at which m_RotationT grows per second in Update. At 6, the visible preview's slerp from
    /// m_StartRotation reaches its target after about 1/6 s.
    /// </summary>
    static float m_RotationSnapSpeed = 6.0f;
    /// <summary>
    /// Seconds without rotation input after which RotatePreview snaps the rotation target to the
    /// nearest quarter turn.
    /// </summary>
    static float m_NoMouseMoveTimeLimit = 0.1f;

    /// <summary>
    /// When set, PlaceCommonSnapped pushes the item out of the surface it snaps to and searches
    /// neighbouring cells for a collision-free spot.
    /// </summary>
    [NonSerialized]
    public bool m_IntelligentSnapping = true;

    /// <summary>
    /// Debug switches: show the wire cube of the snapped cell, the helper cubes around it and the
    /// ray hit marker.
    /// </summary>
    [NonSerialized]
    bool m_ShowSnappingCube;

    [NonSerialized]
    bool m_ShowSnappingHelperCubes;

    [NonSerialized]
    bool m_ShowRaycastHitPoint;
    #endregion
    /// <summary>
    /// Mouse movement counters while a repeated row is armed; MouseMoved leaves the row when the
    /// movement passes their limits.
    /// </summary>
    TearCondition m_TearCondition;
    /// <summary>
    /// Row-repeat state: after two grid placements, the third position is extrapolated from them.
    /// </summary>
    RepeatLastPlace m_RepeatLastPlace;

    #region Random parameters that the designer changed to look better
    /// <summary>
    /// Edge length of one grid cell in world units; all grid math rounds to multiples of it, and
    /// half of it is 0.1875.
    /// </summary>
    public const float CUBE_SIDE_SIZE = 0.375f;
    public const float CUBE_SIDE_SIZE_HALF = CUBE_SIDE_SIZE / 2;
    #endregion

    #region Placer parameters
    /// <summary>
    /// Base distances from the player beyond which a ray hit no longer counts and the item hangs in
    /// the air. Enable adds the item's largest side to the one that applies.
    /// </summary>
    const float m_MaxDistBeforeHangingInTheAirCommonObject = 1.75f;
    const float m_MaxDistBeforeHangingInTheAirSnappingObject = 4.5f;
    /// <summary>
    /// Largest distance from the player to m_CurrentPos for a valid placement. Enable sets it to
    /// the game mode's limit plus the item's largest side.
    /// </summary>
    float m_MaxDist;
    float m_MaxDistBeforeHangingInTheAir;
    [NonSerialized]
    bool m_ShowSnappingPlane = true;
    bool m_ChangePlacedObjectMaterial = true;

    /// <summary>
    /// Uid of the entity hit by the placing ray. It is cleared at the start of each Update and set
    /// again only by SetAnchor(RaycastHit).
    /// </summary>
    public Yuid m_SnappingObject;
    /// <summary>
    /// Anchor as it was before this frame's placement, so SetAnchor can tell when the item moved
    /// onto a different vehicle.
    /// </summary>
    public Entity m_LastAnchor;
    /// <summary>
    /// Vehicle whose position and orientation define the grid frame (GridOffset, GridOrientation);
    /// null means the world grid. SetAnchor only assigns a Vehicle or null.
    /// </summary>
    public Entity m_Anchor;
    #endregion
    #region Game object hierarchy
    /// <summary>
    /// Root for every object made by Enable. It survives Disable, and its children are destroyed on
    /// the next Enable.
    /// </summary>
    GameObject m_PlacingObjectsParent;
    GameObject m_RayCastHitObject;
    GameObject m_GizmoSphere;
    GameObject m_GizmoCrossesParent;

    /// <summary>
    /// Debug spheres drawn by OnDrawGizmos, one list per colour slot.
    /// </summary>
    List<Tuple<Vector3, float>>[] m_debugSpheres;

    /// <summary>
    /// Visible preview. Each Update eases its parent toward m_CurrentPos and toward the final
    /// copy's rotation.
    /// </summary>
    GameObject m_PreviewObjectParent;
    GameObject m_PreviewObject;
    /// <summary>
    /// CollisionComponent on the collision copy. It is queried for contact with static and falling
    /// objects and for the surface the item rests on.
    /// </summary>
    CollisionComponent m_PreviewObjectCollisionComponent;

    /// <summary>
    /// Hidden copy placed exactly at the target position and rotation. Its collider bounds drive
    /// the grid collision tests, and PreviewPosition reads it in grid mode.
    /// </summary>
    GameObject m_FinalPreviewObjectParent;
    GameObject m_FinalPreviewObject;

    /// <summary>
    /// Hidden copy at the clamped snap position, used by intelligent snapping to measure how far
    /// the item pokes into the hit surface.
    /// </summary>
    GameObject m_HelperPreviewObjectParent;
    GameObject m_HelperPreviewObject;

    /// <summary>
    /// Hidden copy moved to candidate positions while searching for a collision-free cell.
    /// </summary>
    GameObject m_Helper2PreviewObjectParent;
    GameObject m_Helper2PreviewObject;

    /// <summary>
    /// Trigger copy with a kinematic rigidbody, scaled up slightly, that follows the final copy and
    /// feeds m_PreviewObjectCollisionComponent.
    /// </summary>
    GameObject m_CollisionPreviewObjectParent;
    GameObject m_CollisionPreviewObject;

    /// <summary>
    /// Wire box that marks the next row position while row repetition is active.
    /// </summary>
    GameObject m_AutomaticOffsetBoundingBoxParent;
    GameObject m_AutomaticOffsetBoundingBox;

    /// <summary>
    /// Draws the closed outline of the face that the snapped cell shares with the hit surface. In
    /// grid mode, m_KeepHelperLineRendererEnabled decides each frame whether the outline stays on.
    /// </summary>
    LineRenderer m_HelperLineRenderer;
    bool m_KeepHelperLineRendererEnabled;

    /// <summary>
    /// Set in Update from where the snapping plane hangs and from the player's motion.
    /// PlaceCommonSnapped enables the plane's collider for its first ray only when this is true.
    /// </summary>
    bool m_SnappingPlaneColliderShouldBeEnabled = false;
    /// <summary>
    /// Invisible, collider-only cube on the buildings layer. AddNeighboursToSnappedCube stretches
    /// it over the block face so the ray keeps hitting that face. The grid parent carries the
    /// anchor's offset and orientation.
    /// </summary>
    GameObject m_SnappingPlaneParentGridParent;
    GameObject m_SnappingPlaneParent;
    GameObject m_SnappingPlane;
    #endregion

    #region Cache of last values
    /// <summary>
    /// Face between the snapped cell and the hit surface, reused while the snapped cell does not
    /// change.
    /// </summary>
    Bounds m_SnappedPlane;
    /// <summary>
    /// Snapped cell bounds for which the neighbour cubes were last built; a default Bounds means
    /// none. Cell bounds are kept in grid-local coordinates.
    /// </summary>
    Bounds m_LastSnappedCubeBounds = new Bounds();
    Bounds m_SnappedCubeBounds = new Bounds();
    /// <summary>
    /// Container for the snapped-cell wire boxes and neighbour cubes; it is destroyed whenever
    /// snapping is lost.
    /// </summary>
    GameObject m_SnappedCube;
    /// <summary>
    /// Cubes around the snapped cell and end cubes beyond the far sides of the block, indexed by
    /// the SnapSide value cast to int. The slots for the snapped side and its opposite are null.
    /// Their colliders are on only around the rays meant to hit them.
    /// </summary>
    GameObject[] m_SnappedCubeNeighbours;
    GameObject[] m_SnappedCubeNeighboursEnds;
    GameObject m_Outlines;
    /// <summary>
    /// Every collider of the preview copies, gathered in Enable so a grid collision test never
    /// counts the item itself.
    /// </summary>
    UnityEngine.Collider[] m_OkColliders;
    /// <summary>
    /// Layer lists for CollisionComponent queries. Common objects also accept static interactive
    /// objects, building material objects accept buildings and terrain, and the buildings-only list
    /// is for blueprint overlap.
    /// </summary>
    List<int> m_buildingLayer;
    List<int> m_snappingLayersCommonObject;
    List<int> m_snappingLayersBuildingMaterialObject;
    #endregion

    /// <summary>
    /// Order in which collision resolution tries axes. The axis that last found a free position is
    /// moved to the front.
    /// </summary>
    AxisKind[] m_SnappingAxesPreferences;
    /// <summary>
    /// Prototype of the entity being placed; the editor terrain alignment needs it.
    /// </summary>
    EntityPrototype m_Entity;
    /// <summary>
    /// True until the first Update after Enable, which jumps the visible preview to its place
    /// instead of easing it there.
    /// </summary>
    bool m_FirstMove;
    bool m_BuildInGrid;
    bool m_BuildingMaterial;
    bool m_CanHangInTheAir;
    PlacerBusinessLogic.TerrainRequired m_RequiredTerrain;
    /// <summary>
    /// Reasons reported through Update's ref placingError. Most later checks fill it only while it
    /// is still NoError, so the first error found usually stays.
    /// </summary>
    public enum PlacingError
    {
      NoError,
      TerrainMustBeFlat,
      ThereIsNoSpace,
      ItsToFar,
      ItsInTheAir,
      OnlyGroundIsValid,
      ItsTooHigh,
      Custom,
      NotYetReady,
      OutOfVehicleBuildingSpace,
      ControlledByPlayer,
      BoatIsNotAnchored
    };

    #region Ground connection parameters
    /// <summary>
    /// Ray length for ground contact: a third of a cell, 0.125.
    /// </summary>
    private const float m_GroundConnectionMaxDistance = CUBE_SIDE_SIZE / 3f;
    /// <summary>
    /// Result of the last ground-contact sampling, refreshed only in grid mode.
    /// </summary>
    bool m_IsConnectedWithGround;
    #endregion

    #region Attributes that hurt my heart
    /// <summary>
    /// Target world position that the placement step computes each Update; the distance and
    /// vehicle-area checks read it.
    /// </summary>
    Vector3 m_CurrentPos;

    bool m_Blueprint;
    CollisionComponent m_BlueprintCollisionComponent;
    GameObject m_BlueprintCollisionObject;
    #endregion

    #region Shaders and materials
    Material m_ValidMaterial;
    Material m_InValidMaterial;
    Material m_HelperMaterial;
    Material m_BoundingBoxMaterial;
    Shader _characterTransparent;
    Shader _flatShadedTransparent;
    /// <summary>
    /// Per-renderer material instances of the visible preview whose _Alpha Show sets. They are
    /// destroyed on the next Enable.
    /// </summary>
    List<Material> _previewMaterials = new List<Material>();
    #endregion

    #region Management of preview position
    /// <summary>
    /// Forces PlaceCommonSnapped to recompute even when the hit point did not move, and counts the
    /// result as snapped. Offset changes in grid mode, the end of mouse rotation, a tear and a
    /// placement all set it.
    /// </summary>
    bool m_ObjectPositionIsDirty;
    /// <summary>
    /// Time since the last non-zero rotation delta; it is set to -1 after an idle snap.
    /// </summary>
    float m_NoMouseMoveTime;
    /// <summary>
    /// Snap hit point of the last recomputation; an equal point in the next frame reuses the cached
    /// validity.
    /// </summary>
    Vector3 m_LastHitPoint;
    #endregion

    #region Rotation attributes
    /// <summary>
    /// Rotation driven by the mouse, used as the slerp target while mouse rotation mode is on.
    /// </summary>
    Quaternion m_MouseRotationTarget;
    /// <summary>
    /// Last rotation applied to the hidden copies; Enable restores it when the hotbar changed by
    /// cycling variants.
    /// </summary>
    Quaternion m_LastTargetRotation;
    /// <summary>
    /// Rotation the visible preview slerps from, captured whenever a new target is set.
    /// </summary>
    Quaternion m_StartRotation;
    /// <summary>
    /// Slerp parameter from m_StartRotation to the target. It is reset to 0 on each new target and
    /// grows by m_RotationSnapSpeed per second.
    /// </summary>
    float m_RotationT;
    #endregion

    Vector3 realHitPoint = new Vector3(-10000, 10000, 0);
    Vector3 realHitNormal = Vector3.zero;
    Vector3 screenCursorPosition;
    /// <summary>
    /// Cell counts of the item along its own axes, measured once from its collider in Enable.
    /// </summary>
    VectorI3 m_InitBlockDimensions;
    /// <summary>
    /// Cell counts along the grid axes for the current rotation; the collision arrays are sized to
    /// match.
    /// </summary>
    VectorI3 m_BlockDimensions;
    /// <summary>
    /// Per-cell collision flags from the last grid collision test, indexed [x, y, z] from the
    /// block's minimum corner; TryFindBetterPosition reads them.
    /// </summary>
    bool[,,] m_PartCollisions;
    /// <summary>
    /// Collision flags for the sample points where neighbouring cells meet, kept in 3d, 2d or 1d
    /// depending on which block dimensions are 1.
    /// </summary>
    bool[,,] m_InnerCollisions3d;
    bool[,] m_InnerCollisions2d;
    bool[] m_InnerCollisions1d;
    /// <summary>
    /// Reused buffer for GetComponents in EnableCollider, so no list is allocated per call.
    /// </summary>
    List<Collider> m_ColliderTempList;

    /// <summary>
    /// Index of the cell that holds the final preview parent's position, found in the last grid
    /// collision test.
    /// </summary>
    VectorI3 m_CollisionPivot;

    /// <summary>
    /// Raw translation summed from mouse or key steps. In grid mode m_TranslationOffset is its
    /// cell-rounded form; otherwise the two are equal.
    /// </summary>
    Vector3 m_MouseTranslationOffset = new Vector3();
    Vector3 m_TranslationOffset = new Vector3();
    /// <summary>
    /// World position of the snapped-cell container when it was made, shifted by each row step.
    /// Update adds the translation offset to it.
    /// </summary>
    Vector3 m_SnappedCubeOffsetFromFinalPreviewObject;

    float m_MouseXDelta;
    float m_MouseYDelta;
    float m_MouseZDelta;
    /// <summary>
    /// Rotation deltas summed since the last axis snap. GetAxisAlignedRotation uses them to bias
    /// rounding toward the direction the mouse turned.
    /// </summary>
    float m_MouseXDeltaSum;
    float m_MouseYDeltaSum;
    float m_MouseZDeltaSum;

    /// <summary>
    /// Degrees summed in one direction beyond which axis snapping is biased 20 degrees that way.
    /// </summary>
    const float m_AngleMinLimitToRotate = 25;
    /// <summary>
    /// Also serves as the minimum ray length, so a short m_MaxDist still lets the ray look this
    /// far.
    /// </summary>
    const float m_MaxMouseDeltaToChangeMode = 50f;

    /// <summary>
    /// Items that must stand level get a warning when tilted more than 5 degrees.
    /// </summary>
    bool m_CanBePlacedAskew;
    string m_AskewWarning;

    CPlacingPreviewMode m_PlacingPreviewMode;
    PlacingError m_placingError;
    /// <summary>
    /// Throttles placing warnings so one shows at a time.
    /// </summary>
    PassiveTimer m_PlacingWarningTimer = new PassiveTimer();
    #region Green color
    /// <summary>
    /// Preview transparency for three cases: valid, invalid, and invalid because out of reach.
    /// </summary>
    float ValidCommonItemAlpha = 0.75f;
    float InvalidCommonItemAlpha = 0.25f;
    float InvalidCommonItemAlphaTooFar = 0.15f;
    #endregion
    Vector3 AnchorLastPosition;
    Vector3 AnchorLastOrientation;

    /// <summary>
    /// Fills the layer lists once; Enable makes the preview objects.
    /// </summary>
    public PlaceLogic(CPlacingPreviewMode placingPreviewMode)
    {
      m_PlacingPreviewMode = placingPreviewMode;
      m_snappingLayersCommonObject = new List<int>();
      m_snappingLayersCommonObject.Add(g.Constant.LayerBuildings);
      m_snappingLayersCommonObject.Add(g.Constant.LayerTerrain);
      m_snappingLayersCommonObject.Add(g.Constant.LayerStaticInteractive);
      m_snappingLayersBuildingMaterialObject = new List<int>();
      m_snappingLayersBuildingMaterialObject.Add(g.Constant.LayerBuildings);
      m_snappingLayersBuildingMaterialObject.Add(g.Constant.LayerTerrain);
      m_buildingLayer = new List<int>();
      m_buildingLayer.Add(g.Constant.LayerBuildings);
      m_ColliderTempList = new List<UnityEngine.Collider>();
    }

    /// <summary>
    /// Looks both transparent shaders up by name once; the flat shader being null is the guard.
    /// </summary>
    private void EnsurePreviewShadersLoaded()
		{
			if (_flatShadedTransparent == null)
			{
				_flatShadedTransparent = UnityEngine.Shader.Find("QuantumTheory/VertexColors/IBL/DiffuseWithAlpha");
				_characterTransparent = UnityEngine.Shader.Find("Ylands/CharacterTransparent");
			}
		}

		/// <summary>
		/// Destroys the material instances made for the previous preview, then empties the list.
		/// </summary>
		private void ClearPreviewMaterials()
		{
			foreach (var mat in _previewMaterials)
			{
				UnityEngine.Object.Destroy(mat);
			}

			_previewMaterials.Clear();
		}

		/// <summary>
		/// Recursively switches each renderer's material to a transparent shader and records it for
		/// alpha changes. Particle and sprite renderers keep theirs, as do materials whose name
		/// contains Ice. It does nothing when the placing logic asked to keep materials, so
		/// m_ChangePlacedObjectMaterial must be set first.
		/// </summary>
		private void CollectPreviewMaterials(GameObject go)
		{
			if (!m_ChangePlacedObjectMaterial)
			{
				return;
			}

			var renderer = go.GetComponent<UnityEngine.Renderer>();
			if (renderer && !(renderer is ParticleSystemRenderer) && !(renderer is SpriteRenderer))
			{
				// Reading renderer.material gives this renderer its own material instance, so the
				// shader swap stays off shared assets; that is also why ClearPreviewMaterials
				// destroys them.
				var mat = renderer.material;
				if (!mat.name.Contains("Ice"))
				{
					// Character materials get the character transparent shader; all others get the
					// flat one.
					if (mat.shader.name.Contains("Character"))
					{
						mat.shader = _characterTransparent;
					}
					else
					{
						mat.shader = _flatShadedTransparent;
					}

					_previewMaterials.Add(mat);
				}
			}

			// Children are handled the same way, depth first.
			foreach (Transform child in go.transform)
			{
				CollectPreviewMaterials(child.gameObject);
			}
		}

    /// <summary>
    /// Measures the item in cells from its first collider. Each axis is rounded to the nearest
    /// whole cell, with a minimum of 1. Example: a size of 0.75 gives (0.75 + 0.1875) / 0.375 =
    /// 2.5, truncated to 2; a size of 0.2 gives 1.
    /// </summary>
    private void CreateBlockDimensions()
    {
      Collider logicCollider = GetCollider(m_FinalPreviewObject);
			// A disabled collider reports empty bounds in Unity, so it is enabled just for the
			// measurement and disabled again.
			logicCollider.enabled = true;
      int x = Mathf.Max((int)((logicCollider.bounds.size.x + CUBE_SIDE_SIZE_HALF) / CUBE_SIDE_SIZE), 1);
      int y = Mathf.Max((int)((logicCollider.bounds.size.y + CUBE_SIDE_SIZE_HALF) / CUBE_SIDE_SIZE), 1);
      int z = Mathf.Max((int)((logicCollider.bounds.size.z + CUBE_SIDE_SIZE_HALF) / CUBE_SIDE_SIZE), 1);
      m_InitBlockDimensions = new VectorI3(x, y, z);
      m_BlockDimensions = m_InitBlockDimensions;
      m_PartCollisions = new bool[x, y, z];
      m_InnerCollisions3d = new bool[x, y, z];
			logicCollider.enabled = false;
		}

    /// <summary>
    /// Rotates the initial cell counts by the final copy's rotation relative to the grid, then
    /// takes absolute rounded values. Example: (2, 1, 1) turned 90 degrees about up becomes (1, 1,
    /// -2), which gives (1, 1, 2). The collision arrays are reallocated to match.
    /// </summary>
    private void UpdateBlockDimensions()
    {
      Vector3 temp = m_InitBlockDimensions.ToVector3();
      temp = Quaternion.Inverse(GridOrientation) * m_FinalPreviewObject.transform.rotation * temp;
      m_BlockDimensions = new VectorI3(Mathf.Abs(Mathf.RoundToInt(temp.x)), Mathf.Abs(Mathf.RoundToInt(temp.y)), Mathf.Abs(Mathf.RoundToInt(temp.z)));
      m_PartCollisions = new bool[m_BlockDimensions.x, m_BlockDimensions.y, m_BlockDimensions.z];
      m_InnerCollisions3d = new bool[m_BlockDimensions.x, m_BlockDimensions.y, m_BlockDimensions.z];
    }

    public bool IsBuildingMaterial
    {
      get { return m_BuildingMaterial; }
    }

    public bool BuildInGrid
    {
      get { return m_BuildInGrid; }
    }

    public void DebugLogColliders()
    {
      m_PreviewObjectCollisionComponent.DebugLogColliders();
    }

    /// <summary>
    /// True when the collision copy touches no static object and the last grid Update found no
    /// ground within 0.125 below the block's base cells.
    /// </summary>
    public bool IsItemInTheAir
    {
      get
      {
        Entity prototype;
        bool colliding = m_PreviewObjectCollisionComponent.IsInCollisionWithStaticObject(out prototype);
        return !colliding && !m_IsConnectedWithGround;
      }
    }

    /// <summary>
    /// Rounds to the nearest multiple of the cell size. Example: 0.5 is 1.33 cells, rounded to 1,
    /// so 0.375.
    /// </summary>
    private float RoundToCubeSize(float x)
    {
      int mathRoundToCube = Mathf.RoundToInt(x / CUBE_SIDE_SIZE);
      return mathRoundToCube * CUBE_SIDE_SIZE;
    }

    private Vector3 RoundToCubeSize(Vector3 v)
    {
      return new Vector3(RoundToCubeSize(v.x), RoundToCubeSize(v.y), RoundToCubeSize(v.z));
    }

    /// <summary>
    /// Adds a translation step along grid x. A step bigger than half a cell first rounds the summed
    /// value, so 0.1 followed by a step of 0.375 gives 0 + 0.375. In grid mode the applied offset
    /// is the rounded sum, so two mouse steps of 0.1 give 0.2, rounded to 0.375. The position is
    /// then marked for recomputation.
    /// </summary>
    public void TranslateOffsetX(float delta)
    {
      if (Mathf.Abs(delta) > CUBE_SIDE_SIZE_HALF)
      {
        m_MouseTranslationOffset.x = RoundToCubeSize(m_MouseTranslationOffset.x);
      }
      m_MouseTranslationOffset.x += delta;
      if (BuildInGrid)
      {
        m_TranslationOffset.x = RoundToCubeSize(m_MouseTranslationOffset.x);

        m_ObjectPositionIsDirty = true;
      }
      else
      {
        m_TranslationOffset.x = m_MouseTranslationOffset.x;
      }
    }

    /// <summary>
    /// Same as TranslateOffsetX, along y.
    /// </summary>
    public void TranslateOffsetY(float delta)
    {
      if (Mathf.Abs(delta) > CUBE_SIDE_SIZE_HALF)
      {
        m_MouseTranslationOffset.y = RoundToCubeSize(m_MouseTranslationOffset.y);
      }
      m_MouseTranslationOffset.y += delta;
      if (BuildInGrid)
      {
        m_TranslationOffset.y = RoundToCubeSize(m_MouseTranslationOffset.y);

        m_ObjectPositionIsDirty = true;
      }
      else
      {
        m_TranslationOffset.y = m_MouseTranslationOffset.y;
      }
    }

    /// <summary>
    /// Same as TranslateOffsetX, along z.
    /// </summary>
    public void TranslateOffsetZ(float delta)
    {
      if (Mathf.Abs(delta) > CUBE_SIDE_SIZE_HALF)
      {
        m_MouseTranslationOffset.z = RoundToCubeSize(m_MouseTranslationOffset.z);
      }
      m_MouseTranslationOffset.z += delta;
      if (BuildInGrid)
      {
        m_TranslationOffset.z = RoundToCubeSize(m_MouseTranslationOffset.z);

        m_ObjectPositionIsDirty = true;
      }
      else
      {
        m_TranslationOffset.z = m_MouseTranslationOffset.z;
      }
    }

    /// <summary>
    /// While a preview exists, destroys the copies and helper objects made by Enable, then clears
    /// the references other code uses to detect an active preview.
    /// </summary>
    public void Disable()
    {
      if (m_PreviewObject)
      {
        GameObject.Destroy(m_PreviewObject);
        GameObject.Destroy(m_PreviewObjectParent);
        GameObject.Destroy(m_FinalPreviewObject);
        GameObject.Destroy(m_FinalPreviewObjectParent);
        GameObject.Destroy(m_HelperPreviewObject);
        GameObject.Destroy(m_HelperPreviewObjectParent);
        GameObject.Destroy(m_Helper2PreviewObject);
        GameObject.Destroy(m_Helper2PreviewObjectParent);
        GameObject.Destroy(m_CollisionPreviewObjectParent);
        GameObject.Destroy(m_SnappedCube);
        GameObject.Destroy(m_RayCastHitObject);
        GameObject.Destroy(m_SnappingPlaneParentGridParent);
        GameObject.Destroy(m_SnappingPlaneParent);
        GameObject.Destroy(m_SnappingPlane);
        GameObject.Destroy(m_GizmoCrossesParent);
      }

      // The row wire box exists only for grid and building material items, so it is destroyed on
      // its own.
      if (m_AutomaticOffsetBoundingBoxParent)
      {
        GameObject.Destroy(m_AutomaticOffsetBoundingBoxParent);
      }
      m_AutomaticOffsetBoundingBoxParent = null;
      if (m_AutomaticOffsetBoundingBox)
      {
        GameObject.Destroy(m_AutomaticOffsetBoundingBox);
      }
      m_AutomaticOffsetBoundingBox = null;

      m_PreviewObject = null;
      m_PreviewObjectParent = null;
      m_FinalPreviewObject = null;
      m_FinalPreviewObjectParent = null;
      m_SnappingPlaneParent = null;
      m_SnappingPlane = null;

      // Recombines all meshes through the combined mesh manager and hides the placing hint.
      g.World.Engine.GetCombinedMeshManager().CombineAll();

			YGUICanvas.Instance.PlacerBaseHint.Hide();
    }

    /// <summary>
    /// Builds a placing session from the business logic. It copies the logic's flags, creates the
    /// preview and its hidden copies, sizes the item in cells, sets the distance limits and picks a
    /// start rotation. The previous session's objects under the placing parent are destroyed first.
    /// If the player cannot act, it tears down through Disable instead.
    /// </summary>
    public void Enable(PlacerBusinessLogic logic)
    {
      if (!g.Player.CanAct)
      {
        Disable();
        return;
      }

      // Materials and the snapping axis order are loaded once per PlaceLogic, and later calls
      // reuse them.
      if (!m_ValidMaterial)
      {
        m_InValidMaterial = Base.Assets.AssetManager.Instance.Load<Material>("Materials/PlacerPreviewInvalid");
        m_ValidMaterial = Base.Assets.AssetManager.Instance.Load<Material>("Materials/PlacerPreviewValid");
        m_ValidMaterial.color = ValidOutlineColor;
        m_InValidMaterial.color = InvalidOutlineColor;

        m_HelperMaterial = Base.Assets.AssetManager.Instance.Load<Material>("Materials/PlacerPreviewHelper");
        m_BoundingBoxMaterial = Base.Assets.AssetManager.Instance.Load<Material>("Materials/PlacerPreviewBoundingBox");

        m_SnappingAxesPreferences = new AxisKind[]{AxisKind.AxisX, AxisKind.AxisZ, AxisKind.AxisY};
      }

      // Keeps the previous translation offset when the hotbar changed by cycling variants;
      // otherwise the offset starts at zero.
      if (!UiSpecialInteractionModes.HotbarChangedByCyclingVariants)
      {
        m_MouseTranslationOffset = new Vector3();
        m_TranslationOffset = new Vector3();
      }

      if (m_PlacingObjectsParent)
      {
        foreach (Transform child in m_PlacingObjectsParent.transform)
        {
          GameObject.Destroy(child.gameObject);
        }
      }
      else
      {
        m_PlacingObjectsParent = new GameObject("Placing Objects Parent");
      }

      // A new session starts with no anchor, no snapped cell and no row repetition.
      m_Anchor = null;
      m_SnappedCube = null;

      m_RepeatLastPlace.state = RepeatLastPlaceState.None;
      m_LastSnappedCubeBounds = new Bounds();

      {
        // The prototype comes from either an entity or an item business logic; with neither,
        // m_Entity keeps its previous value.
        EntityBusinessLogic entityLogic = logic as EntityBusinessLogic;
        if (entityLogic != null)
        {
          m_Entity = entityLogic.Entity;
        }
      }

      {
        ItemBusinessLogic itemLogic = logic as ItemBusinessLogic;
        if (itemLogic != null)
        {
          m_Entity = itemLogic.Item.Entity.Prototype;
        }
      }

      // Flags are copied before the preview is made, since CollectPreviewMaterials reads
      // m_ChangePlacedObjectMaterial.
      m_CanHangInTheAir = (logic.CanHangInTheAir);
      m_BuildInGrid = (logic.BuildInGrid);
      m_BuildingMaterial = (logic.BuildingMaterial);
      m_Blueprint = (logic.IsBlueprint);
      m_ChangePlacedObjectMaterial = !logic.DoNotChangeObjectMaterial;
      m_RequiredTerrain = logic.RequiredTerrain;

      m_PreviewObjectParent = new GameObject("Preview object parent");
      m_PreviewObjectParent.transform.parent = m_PlacingObjectsParent.transform;
      m_PreviewObject = logic.CreatePlacedPrefab();

      // Vehicle control and rigidbodies are stripped from the preview so it cannot move on its
      // own.
      YGuiUtility.DestroyAllComponentsInChildren<BoatController>(m_PreviewObject);
      YGuiUtility.DestroyAllComponentsInChildren<Rigidbody>(m_PreviewObject);

      m_CanBePlacedAskew = logic.CanBePlacedAskew;
      m_AskewWarning = logic.GetWarning(PlacerBusinessLogic.WarningTypes.ASKEW);

      GameObjectUtil.SetLayerRecursively(m_PreviewObject, g.Constant.LayerDefault);

      Rigidbody preObjRigitBody = m_PreviewObject.GetComponent<Rigidbody>();
      if (preObjRigitBody != null)
      {
        preObjRigitBody.useGravity = false;
      }

      // Forces the top level of detail, hides children whose name contains _LOD, and removes the
      // LODGroup so Unity stops switching levels.
      LODGroup lodGroup = m_PreviewObject.GetComponent<LODGroup>();
      if (lodGroup)
      {
        lodGroup.ForceLOD(0);
        foreach (Transform child in m_PreviewObject.transform)
        {
          if (child.gameObject.name.Contains("_LOD"))
          {
            child.gameObject.SetActive(false);
          }
        }
        GameObject.Destroy(lodGroup);
      }

      // Materials are set up on the visible preview before it is cloned, so every copy starts from
      // the transparent materials; the copies then have their renderers switched off.
      EnsurePreviewShadersLoaded();
      ClearPreviewMaterials();
			CollectPreviewMaterials(m_PreviewObject);
			EnableCollider(m_PreviewObject, false);

			m_FinalPreviewObjectParent = new GameObject("Final preview object parent");
      m_FinalPreviewObjectParent.transform.parent = m_PlacingObjectsParent.transform;
      // Each hidden copy is cloned from the preview and has its first light, renderer and collider
      // switched off on every object.
      m_FinalPreviewObject = GameObject.Instantiate(m_PreviewObject);
      DisableHelperObject(m_FinalPreviewObject);
      
      m_HelperPreviewObjectParent = new GameObject("Helper preview object parent");
      m_HelperPreviewObjectParent.transform.parent = m_PlacingObjectsParent.transform;
      m_HelperPreviewObject = GameObject.Instantiate(m_PreviewObject);
      DisableHelperObject(m_HelperPreviewObject);

      m_Helper2PreviewObjectParent = new GameObject("Helper 2 preview object parent");
      m_Helper2PreviewObjectParent.transform.parent = m_PlacingObjectsParent.transform;
      m_Helper2PreviewObject = GameObject.Instantiate(m_PreviewObject);
      DisableHelperObject(m_Helper2PreviewObject);

      // The collision copy sits on the placing preview layer and gets a kinematic rigidbody
      // without gravity or rotation, since Unity reports trigger contacts only when one of the
      // objects has a rigidbody.
      m_CollisionPreviewObjectParent = new GameObject("Collision preview object parent");
      m_CollisionPreviewObjectParent.transform.parent = m_PlacingObjectsParent.transform;
      m_CollisionPreviewObject = GameObject.Instantiate(m_PreviewObject);
			m_CollisionPreviewObject.layer = g.Constant.LayerPlacingPreview;
			DisableHelperObject(m_CollisionPreviewObject);

      Rigidbody colPreObjectRigitBody = m_CollisionPreviewObject.GetComponent<Rigidbody>();
      if (colPreObjectRigitBody == null)
      {
        colPreObjectRigitBody = m_CollisionPreviewObject.AddComponent<Rigidbody>();
      }
      colPreObjectRigitBody.freezeRotation = true;
      colPreObjectRigitBody.useGravity = false;
      colPreObjectRigitBody.isKinematic = true;

      // Particle renderers, light intensity modifiers and lights are removed from the four hidden
      // copies.
      DestroyComponentOnHelpObjects<ParticleSystemRenderer>();
      DestroyComponentOnHelpObjects<CLightIntensityModifier>();
      DestroyComponentOnHelpObjects<Light>();

      m_PreviewObjectCollisionComponent = m_CollisionPreviewObject.AddComponent<CollisionComponent>();

      // The face outline renderer sits on the final preview parent, off until the snapped step
      // turns it on.
      m_HelperLineRenderer = m_FinalPreviewObjectParent.AddComponent<LineRenderer>();
      m_HelperLineRenderer.enabled = false;
      // Gizmo sphere scaled to one cell, with its renderer hidden and its collider removed so the
      // placing ray ignores it.
      m_GizmoSphere = GameObject.Instantiate(Base.Assets.AssetManager.Instance.Load<GameObject>("Prefabs/Essentials/uiGizmo"));
      m_GizmoSphere.GetComponent<Renderer>().enabled = false;

      // Cross gizmos for the grid at the hit point are created under the placing parent.
      m_GizmoCrossesParent = new GameObject("Gizmo crosses parent");
      m_GizmoCrossesParent.transform.parent = m_PlacingObjectsParent.transform;
      GridUtil.CreateGridGameObjects(this.m_GizmoCrossesParent, CUBE_SIDE_SIZE);

      m_PreviewObject.transform.parent = m_PreviewObjectParent.transform;

      Vector3 helpPos = new Vector3();
      // Grid and building material items get a cell size and the row wire box. Their preview is
      // shifted by (0.1875, -0.1875, 0.1875) inside its parent, and ObjectPlaced removes the same
      // shift again.
      if (m_BuildInGrid || m_BuildingMaterial)
      {
        CreateBlockDimensions();
        helpPos = new Vector3(m_BlockDimensions.x % 2 == 1 ? 0f : CUBE_SIDE_SIZE_HALF, m_BlockDimensions.y % 2 == 1 ? 0f : CUBE_SIDE_SIZE_HALF, m_BlockDimensions.z % 2 == 1 ? 0f : CUBE_SIDE_SIZE_HALF);
        helpPos = new Vector3(CUBE_SIDE_SIZE_HALF, -CUBE_SIDE_SIZE_HALF, CUBE_SIDE_SIZE_HALF);
        m_AutomaticOffsetBoundingBoxParent = new GameObject("Automatic offset parent");
        m_AutomaticOffsetBoundingBoxParent.transform.parent = m_PlacingObjectsParent.transform;
        // The wire box spans the block's cell counts times the cell size and is centred half a
        // block toward -x, +y and -z.
        m_AutomaticOffsetBoundingBox = GameObjectUtil.CreateWireBlock(
          new Bounds(
            new Vector3(
              -(((float)m_BlockDimensions.x) * CUBE_SIDE_SIZE_HALF),
              ((float)m_BlockDimensions.y) * CUBE_SIDE_SIZE_HALF,
              -((float)m_BlockDimensions.z) * CUBE_SIDE_SIZE_HALF),
              new Vector3(
                ((float)m_BlockDimensions.x) * CUBE_SIDE_SIZE,
                ((float)m_BlockDimensions.y) * CUBE_SIDE_SIZE,
                ((float)m_BlockDimensions.z) * CUBE_SIDE_SIZE)),
          m_PreviewObjectParent.transform, m_BoundingBoxMaterial, AutomaticOffsetBoundingBoxColor, AutomaticOffsetBoundingBoxLineWidth, false);
        m_AutomaticOffsetBoundingBox.transform.parent = m_AutomaticOffsetBoundingBoxParent.transform;
        m_AutomaticOffsetBoundingBox.transform.localPosition = helpPos;
      }

      // Without grid building, the shift stays zero.
      m_PreviewObject.transform.localPosition = helpPos;

      m_GizmoSphere.transform.parent = m_PreviewObjectParent.transform;
      m_GizmoSphere.transform.localScale = new Vector3(CUBE_SIDE_SIZE, CUBE_SIDE_SIZE, CUBE_SIDE_SIZE);
      UnityEngine.Object.Destroy(m_GizmoSphere.GetComponent<Collider>());

      // Small marker at the ray hit point, hidden unless ShowRaycastHitPoint is set; its collider
      // is removed so the ray ignores it.
      m_RayCastHitObject = GameObject.Instantiate(Base.Assets.AssetManager.Instance.Load<GameObject>("Prefabs/Essentials/PlacingHitPoint"));
      m_RayCastHitObject.transform.parent = m_PlacingObjectsParent.transform;
      m_RayCastHitObject.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
      UnityEngine.Object.Destroy(m_RayCastHitObject.GetComponent<Collider>());

      m_ShowRaycastHitPoint = false;
      if (!m_ShowRaycastHitPoint)
      {
        UnityEngine.Renderer ren = m_RayCastHitObject.GetComponent<Renderer>();
        ren.enabled = false;
      }

      // A snapping plane left from an earlier session is destroyed before a new one is made.
      if (m_SnappingPlane)
      {
        UnityEngine.Object.Destroy(m_SnappingPlaneParentGridParent);
        UnityEngine.Object.Destroy(m_SnappingPlaneParent);
        UnityEngine.Object.Destroy(m_SnappingPlane);
      }
      // Grid items get the collider-only snapping plane, first disabled and invisible, on the
      // buildings layer so the snapping ray can hit it. They also get line outlines around the
      // preview in the valid material.
      if (BuildInGrid)
      {
        m_SnappingPlaneParentGridParent = new GameObject("Snapping Plane Grid Parent");
        m_SnappingPlaneParent = new GameObject("Snapping plane parent");
        m_SnappingPlaneParent.transform.parent = m_SnappingPlaneParentGridParent.transform;
        m_SnappingPlane = GameObject.CreatePrimitive(PrimitiveType.Cube);
        m_SnappingPlane.transform.parent = m_SnappingPlaneParent.transform;
        m_SnappingPlane.name = "Colliding plane";
        m_SnappingPlane.GetComponent<Renderer>().enabled = false;
        m_SnappingPlane.GetComponent<Collider>().enabled = false;
        m_SnappingPlane.layer = g.Constant.LayerBuildings;

        m_Outlines = ItemUtils.CreateLineOutlinesForGridItem(m_PreviewObject, m_PreviewObjectParent.transform, m_ValidMaterial, ValidOutlineColor, ValidOutlineLineWidth);
        m_Outlines.transform.localPosition += helpPos;
      }

      // Outlines start in the valid state, so the first Show swaps them only when the item is
      // invalid.
      m_LastShowValid = true;

      // All hidden copies get the same cell shift as the preview inside their parents.
      m_FinalPreviewObject.transform.parent = m_FinalPreviewObjectParent.transform;
      m_FinalPreviewObject.transform.localPosition = helpPos;
      m_HelperPreviewObject.transform.parent = m_HelperPreviewObjectParent.transform;
      m_HelperPreviewObject.transform.localPosition = helpPos;
      m_Helper2PreviewObject.transform.parent = m_Helper2PreviewObjectParent.transform;
      m_Helper2PreviewObject.transform.localPosition = helpPos;
      m_CollisionPreviewObject.transform.parent = m_CollisionPreviewObjectParent.transform;

      // The collision copy needs a trigger collider. A CharacterController is replaced by a
      // vertical capsule with the same radius and height and its centre lowered by the skin width.
      // An item with no collider gets a BoxCollider.
      Collider colider = m_CollisionPreviewObject.GetComponent<Collider>();

      if (colider is CharacterController)
      {
        CharacterController char_contr = (colider as CharacterController);
        CapsuleCollider capCollider = m_CollisionPreviewObject.AddComponent<CapsuleCollider>();
        capCollider.direction = 1;
        capCollider.radius = char_contr.radius;
        capCollider.height = char_contr.height;
        Vector3 center = char_contr.center;
        center.y = center.y - char_contr.skinWidth;
        capCollider.center = center;
        GameObject.Destroy(colider);
        colider = capCollider;
      }
      else if (colider == null)
      {
        colider = m_CollisionPreviewObject.AddComponent<BoxCollider>();
      }

      // Unity only lets convex mesh colliders act as triggers.
      if (colider is MeshCollider)
      {
        (colider as MeshCollider).convex = true;
      }
      colider.enabled = true;
      colider.isTrigger = true;

      //correct collider scale;
      Bounds bounds_for_pos = colider.bounds;
      // The collision copy is scaled up by 1 %, then moved back by however far the collider's
      // bounds centre shifted, so the larger trigger stays centred. Example: if scaling moves the
      // centre up 0.01, the copy goes 0.01 below the cell shift.
      m_CollisionPreviewObject.transform.localScale = new Vector3(m_CollisionPreviewObject.transform.localScale.x * 1.01f, m_CollisionPreviewObject.transform.localScale.y * 1.01f, m_CollisionPreviewObject.transform.localScale.z * 1.01f);

      //correct collider position;
      Bounds bounds_scaled = colider.bounds;
      m_CollisionPreviewObject.transform.localPosition = helpPos - (bounds_scaled.center - bounds_for_pos.center);


      m_HelperLineRenderer.material = m_BoundingBoxMaterial;
      // Five points draw a closed rectangle: the four corners and then the first corner again.
      m_HelperLineRenderer.numPositions = 5;
      m_HelperLineRenderer.startWidth = 0.025f;
      m_HelperLineRenderer.endWidth = 0.025f;

      m_FirstMove = true;

      // The item's own colliders are gathered so the grid collision test can ignore them.
      List<Collider> colliders = new List<Collider>();
      colliders.AddRange(GameObjectUtil.GetAllColliders(m_FinalPreviewObject));
      colliders.AddRange(GameObjectUtil.GetAllColliders(m_HelperPreviewObject));
      colliders.AddRange(GameObjectUtil.GetAllColliders(m_PreviewObject));
      colliders.AddRange(GameObjectUtil.GetAllColliders(m_Helper2PreviewObject));
      colliders.AddRange(GameObjectUtil.GetAllColliders(m_CollisionPreviewObject));

      // Blueprints test overlap with a separate copy scaled to 0.99 and positioned the same way as
      // the collision copy; the other copies have DestroyCollidersOnChildren run on them.
      if (m_Blueprint)
      {
        m_BlueprintCollisionObject = GameObject.Instantiate(m_PreviewObject);
        DisableHelperObject(m_BlueprintCollisionObject);
        colPreObjectRigitBody = m_BlueprintCollisionObject.GetComponent<Rigidbody>();
        if (colPreObjectRigitBody == null)
        {
          colPreObjectRigitBody = m_BlueprintCollisionObject.AddComponent<Rigidbody>();
        }
        colPreObjectRigitBody.freezeRotation = true;
        colPreObjectRigitBody.useGravity = false;
        colPreObjectRigitBody.isKinematic = true;
        m_BlueprintCollisionComponent = m_BlueprintCollisionObject.AddComponent<CollisionComponent>();
        m_BlueprintCollisionObject.transform.parent = m_CollisionPreviewObjectParent.transform;
        colider = m_BlueprintCollisionObject.GetComponent<Collider>();
        colider.enabled = true;
        colider.isTrigger = true;

        //correct collider scale;
        bounds_for_pos = colider.bounds;
        m_BlueprintCollisionObject.transform.localScale = new Vector3(0.99f, 0.99f, 0.99f);

        //correct collider position;
        bounds_scaled = colider.bounds;
        m_BlueprintCollisionObject.transform.localPosition = helpPos - (bounds_scaled.center - bounds_for_pos.center);
        GameObjectUtil.DestroyCollidersOnChildren(m_CollisionPreviewObject.transform);
        GameObjectUtil.DestroyCollidersOnChildren(m_FinalPreviewObject.transform);
        GameObjectUtil.DestroyCollidersOnChildren(m_HelperPreviewObject.transform);
        GameObjectUtil.DestroyCollidersOnChildren(m_PreviewObject.transform);
        GameObjectUtil.DestroyCollidersOnChildren(m_Helper2PreviewObject.transform);
        GameObjectUtil.DestroyCollidersOnChildren(m_CollisionPreviewObject.transform);

        colliders.AddRange(GameObjectUtil.GetAllColliders(m_BlueprintCollisionObject));
      }
      m_OkColliders = colliders.ToArray();

      // Reach grows with item size. Example: a block of (4, 1, 2) cells has a largest side of 1.5,
      // so 1.5 is added to the mode's limit (the snapping-object one for grid items, the common
      // one for building materials), and the hanging limit becomes 4.5 + 1.5 = 6.0.
      if (m_BuildInGrid || m_BuildingMaterial)
      {
        float largestSide = Mathf.Max(new int[] { m_BlockDimensions.x, m_BlockDimensions.y, m_BlockDimensions.z }) * CUBE_SIDE_SIZE;
        m_MaxDist = (m_BuildInGrid ? CGameModeManager.Instance.GetPlacingMaxDistSnappingObject() : CGameModeManager.Instance.GetPlacingMaxDistCommonObject()) + largestSide;
        m_MaxDistBeforeHangingInTheAir = m_MaxDistBeforeHangingInTheAirSnappingObject + largestSide;
      }
      else
      {
        // Other items use the largest side of the preview's visual bounds, with the common hanging
        // limit of 1.75.
        Bounds bounds = GameObjectUtil.GetVisualBounds(m_PreviewObjectParent);

        float largestSide = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
        m_MaxDist = (CGameModeManager.Instance.GetPlacingMaxDistCommonObject()) + largestSide;
        m_MaxDistBeforeHangingInTheAir = m_MaxDistBeforeHangingInTheAirCommonObject + largestSide;
      }

      // When cycling variants, the previous rotation is kept. Otherwise, unless it is a blueprint,
      // the start rotation follows the camera's heading snapped to a quarter turn.
      if (UiSpecialInteractionModes.HotbarChangedByCyclingVariants)
      {
        m_StartRotation = m_LastTargetRotation;
        m_PreviewObjectParent.transform.rotation = m_LastTargetRotation;
        SetHelpersRotation(m_LastTargetRotation);
      }
      else if (!m_Blueprint)
      {
        float bonusAngle = 0;
        if (m_BuildingMaterial && m_BlockDimensions.x < m_BlockDimensions.z)
        {
          bonusAngle = 90f;
        }
        // The camera yaw is shifted by 45 degrees so that truncating it to a quadrant picks the
        // nearest one, and building materials narrower in x than in z get an extra quarter turn.
        // Example: yaw 100 gives (100 + 360 + 45) mod 360 = 145, index 1, so a rotation of 180 +
        // 90 = 270 degrees.
        float rot = (g.Camera.transform.eulerAngles.y + 360 + 45f + bonusAngle) % 360.0f;
        int index = (int)(rot / 90.0f);
        Quaternion q = Quaternion.AngleAxis((180 + (index * 90)), Vector3.up);
        m_StartRotation = q;
        m_PreviewObjectParent.transform.rotation = m_StartRotation;
        SetHelpersRotation(m_StartRotation);
      }
      // Shows the placing hint and refreshes the interaction hint.
      YGUICanvas.Instance.PlacerBaseHint.Show();
			YGUIIneractionHintManager.Instance.RefreshHint();
		}

    /// <summary>
    /// Removes components of type T from the collision, final, helper and helper2 copies and all
    /// their children.
    /// </summary>
    private void DestroyComponentOnHelpObjects<T>() where T : UnityEngine.Object
    {
      GameObjectUtil.DestroyComponentsOnObjectAndChildren<T>(m_CollisionPreviewObject.transform);
      GameObjectUtil.DestroyComponentsOnObjectAndChildren<T>(m_FinalPreviewObject.transform);
      GameObjectUtil.DestroyComponentsOnObjectAndChildren<T>(m_HelperPreviewObject.transform);
      GameObjectUtil.DestroyComponentsOnObjectAndChildren<T>(m_Helper2PreviewObject.transform);
    }

    /// <summary>
    /// Acts only while the position is valid and an anchor exists. A vehicle driven by a player
    /// rejects the placement; otherwise m_CurrentPos must lie inside the box collider of the
    /// vehicle's child named BuildingAreaBounds. A vehicle without that child adds no limit.
    /// </summary>
    private void ChechAnchorPlacingErrors(ref bool positionValid, ref PlacingError placingError)
		{
			if (positionValid && m_Anchor != null)
			{
				{
					// The cast relies on SetAnchor storing only vehicles in m_Anchor.
					Vehicle anchorVehicle = m_Anchor as Vehicle;
					if (anchorVehicle.ControllingPlayer != null)
					{
						positionValid = false;
						placingError = PlacingError.ControlledByPlayer;
					}
					else
					{
						Transform anchorAreaTrans = m_Anchor.Transform.FindChild("BuildingAreaBounds");
						if (anchorAreaTrans != null)
						{
							var anchorAreaCollider = anchorAreaTrans.GetComponent<BoxCollider>();
							
							// The box is tested as an oriented box, so it follows the vehicle's
							// rotation.
							positionValid = GameObjectUtil.TestPointInOABB(m_CurrentPos, anchorAreaCollider);
							if (!positionValid)
							{
								placingError = PlacingError.OutOfVehicleBuildingSpace;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Per-frame placement step. It picks the placement mode, then applies the distance,
		/// hanging, falling-object and vehicle checks in that order. It then moves and rotates the
		/// visible preview and switches off the colliders it switched on. If the player cannot act,
		/// the caller's validity and error are left unchanged.
		/// </summary>
		public void Update(ref bool positionValid, ref PlacingError placingError)
    {
      if (!g.Player.CanAct)
      {
        return;
      }

      Vector3 playerPosition = g.Player.Position;
      // Cleared each frame, so only this frame's ray hit on an entity sets it.
      m_SnappingObject = new Yuid();
			// The snapping plane grid follows the current anchor's offset and orientation.
			if (m_SnappingPlaneParentGridParent != null)
			{
				m_SnappingPlaneParentGridParent.transform.localPosition = GridOffset;
				m_SnappingPlaneParentGridParent.transform.localRotation = GridOrientation;
			}

      // Remembered before placement so SetAnchor can detect a change of vehicle.
      m_LastAnchor = m_Anchor;

			// These copies need colliders this frame for bounds and collision tests; they are
			// switched off again at the end.
			EnableCollider(m_FinalPreviewObject, true);
      EnableCollider(m_PreviewObject, true);
      EnableCollider(m_Helper2PreviewObject, true);

			// Editor-only terrain alignment runs when there is no player character, alignment is
			// on, no translation offset is applied, mouse rotation is off and the prototype is
			// known.
			if (!CGameModeManager.Instance.HasPlayerCharacterForm() && g.Editor.PlacingObjectAlignment && m_TranslationOffset.sqrMagnitude == 0.0f && !g.Placer.MouseRotationModeEnabled && m_Entity != null)
      {
        AlignPlacedObjectWithTerrain();
      }

      if (m_BuildInGrid)
      {
        m_KeepHelperLineRendererEnabled = false;
        // Once two items were placed in a row, the next one goes to the extrapolated position
        // instead of following the ray.
        if (m_RepeatLastPlace.state == RepeatLastPlaceState.BothItems)
        {
          PlaceInRow(playerPosition, ref positionValid, ref placingError);
        }
        else
        {
          if (m_SnappingPlane)
          {
            // The plane collider may catch the ray unless the plane's grid parent hangs under the
            // player while the player is not walking.
            m_SnappingPlaneColliderShouldBeEnabled = (m_SnappingPlaneParentGridParent.transform.parent != g.Player.Transform || g.Player.Motion.Type == MotionType.WALK);
          }
          PlaceCommonSnapped(playerPosition, ref positionValid, ref placingError);
        }

        // The outline stays on only if the snapped step asked for it this frame.
        m_HelperLineRenderer.enabled = m_KeepHelperLineRendererEnabled;


        // Being too far turns an otherwise valid position invalid; ItsToFar is set only when no
        // other error was reported.
        positionValid = positionValid && Vector3.Distance(m_CurrentPos, playerPosition) < m_MaxDist;
        if(!positionValid && placingError == PlaceLogic.PlacingError.NoError)
        {
          placingError = PlaceLogic.PlacingError.ItsToFar;
        }

        // Ground contact is sampled under the base of the block from the final copy's collider.
        m_IsConnectedWithGround = IsConnectedWithGround();

        if (positionValid)
        {
          // Items that cannot hang in the air need contact with a static object or the ground,
          // unless the game mode allows hanging everywhere.
          positionValid = CanHangInTheAir || !IsItemInTheAir || CGameModeManager.Instance.IsHangingInTheAirAlwaysPossible();
          if (!positionValid && placingError == PlaceLogic.PlacingError.NoError)
          {
            placingError = PlaceLogic.PlacingError.ItsInTheAir;
          }
        }
      }
      else
      {
        // Free placement always reports valid; the distance check below can still reject it.
        PlaceCommon(playerPosition, ref positionValid, ref placingError);

        positionValid = positionValid && Vector3.Distance(m_CurrentPos, playerPosition) < m_MaxDist;
        if (!positionValid && placingError == PlaceLogic.PlacingError.NoError)
        {
          placingError = PlaceLogic.PlacingError.ItsToFar;
        }
      }
      // Touching a falling object overrides any earlier error with ThereIsNoSpace.
      if (positionValid)
      {
        positionValid = !m_PreviewObjectCollisionComponent.IsCollidingWithFallingObject();
        if (!positionValid)
        {
          placingError = PlaceLogic.PlacingError.ThereIsNoSpace;
        }
      }

			ChechAnchorPlacingErrors(ref positionValid, ref placingError);

			// The collision copy follows the final copy's position every frame.
			m_CollisionPreviewObjectParent.transform.position = m_FinalPreviewObjectParent.transform.position;

      // On the first frame after Enable, or without a player character, the preview jumps to its
      // target. With a character it eases there through Vector3.Slerp with t = 10 × deltaTime,
      // about 0.17 at 60 frames per second.
      if (m_FirstMove)
      {
        m_FirstMove = false;
        m_PreviewObjectParent.transform.position = m_CurrentPos;
      }
      else
      {
        if (CGameModeManager.Instance.HasPlayerCharacterForm())
        {
          m_PreviewObjectParent.transform.position = Vector3.Slerp(m_PreviewObjectParent.transform.position, m_CurrentPos, 10f * Time.deltaTime);
        }
        else
        {
          m_PreviewObjectParent.transform.position = m_CurrentPos;
        }
      }
      // The snapped-cell container follows the translation offset.
      if(m_SnappedCube)
      {
        m_SnappedCube.transform.position = m_SnappedCubeOffsetFromFinalPreviewObject + m_TranslationOffset;
      }

      // If the visible preview's rotation differs from the target but is within 5 degrees and
      // mouse rotation is off, it is set exactly. Otherwise it slerps from m_StartRotation toward
      // the mouse target or the final copy's rotation.
      if (m_PreviewObjectParent.transform.rotation != m_FinalPreviewObjectParent.transform.rotation && Quaternion.Angle(m_PreviewObject.transform.rotation, m_FinalPreviewObjectParent.transform.rotation) < 5f && !m_PlacingPreviewMode.MouseRotationModeEnabled)
      {
        m_PreviewObjectParent.transform.rotation = m_FinalPreviewObjectParent.transform.rotation;
      }
      else
      {
        m_RotationT += m_RotationSnapSpeed * Time.deltaTime;
        Quaternion target = m_PlacingPreviewMode.MouseRotationModeEnabled ? m_MouseRotationTarget : m_FinalPreviewObjectParent.transform.rotation;
        m_PreviewObjectParent.transform.rotation = Quaternion.Slerp(m_StartRotation, target, m_RotationT);
      }

      // The tilt and terrain checks only show a warning; they do not change positionValid.
      if (!m_CanBePlacedAskew)
      {
        CheckValidityOfAskew();
      }

      if(RequiredTerrain != PlacerBusinessLogic.TerrainRequired.ANY)
      {
        CheckValidityOfTerrain();
      }

      // Colliders go off again so the preview copies block no rays or physics until the next
      // frame.
      EnableCollider(m_FinalPreviewObject, false);
			EnableCollider(m_PreviewObject, false);
			EnableCollider(m_Helper2PreviewObject, false);
      if (m_SnappingPlane)
      {
        EnableCollider(m_SnappingPlane, false);
      }
      // Stored for Show, which dims the preview more when the item is out of reach.
      m_placingError = placingError;
    }

    /// <summary>
    /// Editor only: rotates the preview to follow the terrain normal under the cursor, within the
    /// prototype's alignment parameters. With no hit, the normal is up.
    /// </summary>
    private void AlignPlacedObjectWithTerrain()
    {

      bool _alwaysPlaceUp = false;
      float _allowedDeltaAngle = 0.0f;
      EditorObjectPlacerUtil.Instance.GetAlignementParameters(m_Entity, out _alwaysPlaceUp, out _allowedDeltaAngle);

      //we need to compute a mouse dependent rotation angle, because placementray isn't calculated if mouse is not moved.
      Quaternion quad = Quaternion.AngleAxis((Input.mousePosition.x + Input.mousePosition.y), Vector3.up);
      // In mouse rotation or translation mode the cursor position is frozen, so the ray stays on
      // the same point.
      if (!m_PlacingPreviewMode.MouseRotationModeEnabled && !m_PlacingPreviewMode.MouseTranslationOffsetModeEnabled)
      {
        screenCursorPosition = CGameModeManager.Instance.GetScreenReticlePosition();
      }
      Ray cameraPlacementRay = g.Camera.ViewportPointToRay(screenCursorPosition);
      int layerMask = CGameModeManager.Instance.GetPlacingSnappingLayerMask();
      Vector3 terrainNormal = Vector3.up;
      RaycastHit hit;
      // The ray looks at least 50 units far even when m_MaxDist is shorter.
      bool hitTerrain = Physics.Raycast(cameraPlacementRay, out hit, Mathf.Max(m_MaxDist, m_MaxMouseDeltaToChangeMode), layerMask);

      if (hitTerrain)
      {
        terrainNormal = hit.normal;
      }
      Quaternion rotQ;
      // The editor turns the normal and alignment limits into a rotation, and RotatePreview
      // applies it snapped to the grid.
      g.Editor.AdjustAlignement(quad.eulerAngles, 0f, new Tuple<bool, float>(_alwaysPlaceUp, _allowedDeltaAngle), terrainNormal, out rotQ);
      this.RotatePreview(rotQ);
    }

    /// <summary>
    /// Row mode is active once two placements have defined the step.
    /// </summary>
    public bool IsAutomaticOffsetModeActive()
    {
      return m_RepeatLastPlace.state == RepeatLastPlaceState.BothItems;
    }

    /// <summary>
    /// Sets enabled on every collider of the object and of all its descendants.
    /// </summary>
    public void EnableCollider(GameObject item, bool enable)
    {
      m_ColliderTempList.Clear();
      item.GetComponents(m_ColliderTempList);
      for (int i = 0; i < m_ColliderTempList.Count; i++)
      {
        m_ColliderTempList[i].enabled = enable;
      }

      foreach (Transform child in item.transform)
      {
        EnableCollider(child.gameObject, enable);
      }
    }

    /// <summary>
    /// Hides a copy by switching off the first light, renderer and collider on the object and on
    /// every descendant.
    /// </summary>
    public void DisableHelperObject(GameObject helperObject)
    {
      Light l = helperObject.GetComponent<Light>();
      if (l)
      {
        l.enabled = false;
      }
      Renderer rend = helperObject.GetComponent<Renderer>();
      if (rend)
      {
        rend.enabled = false;
      }

      Collider helperObjectCollider = helperObject.GetComponent<Collider>();
      if (helperObjectCollider)
      {
        helperObjectCollider.enabled = false;
      }

      foreach (Transform child in helperObject.transform)
      {
        DisableHelperObject(child.gameObject);
      }
    }

    /// <summary>
    /// Grid snapping step. The ray first tests the snapping plane and the world, then the end cubes
    /// around the last snapped cell, and one hit is chosen. That hit is clamped to a cell, lifted
    /// off terrain, pushed out of the hit surface and moved to a collision-free cell. The step sets
    /// m_CurrentPos, the final copy's position, the anchor, the snapped cell and its outline, and
    /// reports validity.
    /// </summary>
    private void PlaceCommonSnapped(Vector3 playerPosition, ref bool positionValid, ref PlacingError placingError)
    {
      // True means the position counts as snapped to a cell face and may rebuild the snapped cell.
      // Hits on helper cubes or terrain clear it.
      bool snapped = true;
      // Neighbour cube colliders are switched off so the first ray passes through them.
      if (m_SnappedCubeNeighbours != null)
      {
        for (int i = 0; i < m_SnappedCubeNeighbours.Length; i++)
        {
          if (m_SnappedCubeNeighbours[i] == null)
          {
            continue;
          }
          m_SnappedCubeNeighbours[i].GetComponent<Collider>().enabled = false;
        }
      }

      RaycastHit hitBuildings = new RaycastHit();
      // Outside mouse rotation and translation modes, the ray follows the reticle.
      if (!m_PlacingPreviewMode.MouseRotationModeEnabled && !m_PlacingPreviewMode.MouseTranslationOffsetModeEnabled)
      {
        screenCursorPosition = CGameModeManager.Instance.GetScreenReticlePosition();
      }
      Ray cameraPlacementRay = g.Camera.ViewportPointToRay(screenCursorPosition);
      int layerMask = CGameModeManager.Instance.GetPlacingSnappingLayerMask();

      bool hitBuildingsOk = false;

      if (m_SnappingPlaneColliderShouldBeEnabled)
      {
        m_SnappingPlane.GetComponent<Collider>().enabled = true;
      }

      {
        RaycastHit hit;
        float currentMaxDist = Mathf.Max(m_MaxDist, m_MaxMouseDeltaToChangeMode);
        // When the item can hang in the air, hits beyond the hanging distance are ignored.
        bool hitTerrain = Physics.Raycast(cameraPlacementRay, out hit, currentMaxDist, layerMask) && (!CanHangInTheAir || Vector3.Distance(hit.point, playerPosition) < m_MaxDistBeforeHangingInTheAir);

        if (hitTerrain)
        {
          // A hit from below on the snapping plane, while it hangs under the player, toggles its
          // collider off and on.
          if (hit.collider.gameObject == m_SnappingPlane && m_SnappingPlaneParent.transform.parent == g.Player.Transform)
          {
            if (hit.normal.y < 0)
            {
              m_SnappingPlane.GetComponent<Collider>().enabled = false;
              m_SnappingPlane.GetComponent<Collider>().enabled = true;
            }
          }
          hit.point = hit.point.Round(2);
          realHitNormal = hit.normal;
          realHitPoint = hit.point;
        }
        else if(CanHangInTheAir || CGameModeManager.Instance.IsHangingInTheAirAlwaysPossible())
        {
          // Items that can hang get an air point at 0.8 of the hanging distance, treated as a hit
          // with no collider.
          hit.point = this.GetTargetObjectInTheAirPosition(cameraPlacementRay, playerPosition, 0.8f);
          hitTerrain = true;
        }

        // The plane collider goes off after the first ray; only a later step turns it back on.
        m_SnappingPlane.GetComponent<Collider>().enabled = false;

        // The end cubes beyond the block are switched on so a second ray can hit them; that ray
        // runs only when the first ray did not hit the snapping plane.
        if (m_SnappedCubeNeighboursEnds != null)
        {
          for (int i = 0; i < m_SnappedCubeNeighboursEnds.Length; i++)
          {
            if (m_SnappedCubeNeighboursEnds[i] == null)
            {
              continue;
            }
            m_SnappedCubeNeighboursEnds[i].GetComponent<Collider>().enabled = true;
          }

          if (hit.collider == null || hit.collider.gameObject != m_SnappingPlane)
          {
            if (Physics.Raycast(cameraPlacementRay, out hitBuildings, currentMaxDist, layerMask))
            {
              hitBuildings.point = hitBuildings.point.Round(2);
              for (int i = 0; i < m_SnappedCubeNeighboursEnds.Length; i++)
              {
                GameObject neigh = m_SnappedCubeNeighboursEnds[i];
                // The end cube's slot is its SnapSide. The hit moves onto the face of the snapped
                // cell on that side, at 0.6 of the cell's half size from its centre, and the
                // normal becomes that side's grid axis.
                if (neigh == hitBuildings.collider.gameObject)
                {
                  realHitPoint = hitBuildings.point;
                  realHitNormal = hitBuildings.normal;
                  Vector3 tmpIntPoint = GridUtil.ToLocalGrid(hitBuildings.point, GridOffset, GridOrientation);
                  snapped = false;

                  // Snapped cell bounds are in grid-local coordinates, so each result is converted
                  // back to world space.
                  Bounds snappedCubeBounds = m_SnappedCubeBounds;
                  float lineWidth = InvalidOutlineLineWidth;

                  // An end cube below 0.385 (one cell plus a line width) on both tangent axes is a
                  // single cell, so its centre is used. An end cube stretched along one axis keeps
                  // the hit's coordinate along that axis, so the item can slide along the block.
                  float topBorder = CUBE_SIDE_SIZE + lineWidth;
                  Vector3 neighScale = neigh.transform.localScale;
                  switch ((SnapSide)i)
                  {
                    case SnapSide.Top:
                      {
                        if (neighScale.x < topBorder && neighScale.z < topBorder)
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x, snappedCubeBounds.center.y + snappedCubeBounds.extents.y * 0.6f, snappedCubeBounds.center.z);
                        }
                        else if (neighScale.x > neighScale.z)
                        {
                          hitBuildings.point = new Vector3(tmpIntPoint.x, snappedCubeBounds.center.y + snappedCubeBounds.extents.y * 0.6f, snappedCubeBounds.center.z);
                        }
                        else
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x, snappedCubeBounds.center.y + snappedCubeBounds.extents.y * 0.6f, tmpIntPoint.z);
                        }
                        hitBuildings.point = GridUtil.ToWorldGrid(hitBuildings.point, GridOffset, GridOrientation);
                        hitBuildings.normal = GridOrientation * Vector3.up;
                        break;
                      }
                    case SnapSide.Bottom:
                      {
                        if (neighScale.x < topBorder && neighScale.z < topBorder)
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x, snappedCubeBounds.center.y - snappedCubeBounds.extents.y * 0.6f, snappedCubeBounds.center.z);
                        }
                        else if (neighScale.x > neighScale.z)
                        {
                          hitBuildings.point = new Vector3(tmpIntPoint.x, snappedCubeBounds.center.y - snappedCubeBounds.extents.y * 0.6f, snappedCubeBounds.center.z);
                        }
                        else
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x, snappedCubeBounds.center.y - snappedCubeBounds.extents.y * 0.6f, tmpIntPoint.z);
                        }
                        hitBuildings.point = GridUtil.ToWorldGrid(hitBuildings.point, GridOffset, GridOrientation);
                        hitBuildings.normal = GridOrientation * Vector3.down;
                        break;
                      }
                    case SnapSide.Left:
                      {
                        if (neighScale.y < topBorder && neighScale.z < topBorder)
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x - snappedCubeBounds.extents.x * 0.6f, snappedCubeBounds.center.y, snappedCubeBounds.center.z);
                        }
                        else if (neighScale.z > neighScale.y)
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x - snappedCubeBounds.extents.x * 0.6f, snappedCubeBounds.center.y, tmpIntPoint.z);
                        }
                        else
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x - snappedCubeBounds.extents.x * 0.6f, tmpIntPoint.y, snappedCubeBounds.center.z);
                        }
                        hitBuildings.point = GridUtil.ToWorldGrid(hitBuildings.point, GridOffset, GridOrientation);
                        hitBuildings.normal = GridOrientation * Vector3.left;
                        break;
                      }
                    case SnapSide.Right:
                      {
                        if (neighScale.y < topBorder && neighScale.z < topBorder)
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x + snappedCubeBounds.extents.x * 0.6f, snappedCubeBounds.center.y, snappedCubeBounds.center.z);
                        }
                        else if (neighScale.z > neighScale.y)
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x + snappedCubeBounds.extents.x * 0.6f, snappedCubeBounds.center.y, tmpIntPoint.z);
                        }
                        else
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x + snappedCubeBounds.extents.x * 0.6f, tmpIntPoint.y, snappedCubeBounds.center.z);
                        }
                        hitBuildings.point = GridUtil.ToWorldGrid(hitBuildings.point, GridOffset, GridOrientation);
                        hitBuildings.normal = GridOrientation * Vector3.right;
                        break;
                      }
                    case SnapSide.Back:
                      {
                        if (neighScale.x < topBorder && neighScale.y < topBorder)
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x, snappedCubeBounds.center.y, snappedCubeBounds.center.z - snappedCubeBounds.extents.z * 0.6f);
                        }
                        else if (neighScale.x > neighScale.y)
                        {
                          hitBuildings.point = new Vector3(tmpIntPoint.x, snappedCubeBounds.center.y, snappedCubeBounds.center.z - snappedCubeBounds.extents.z * 0.6f);
                        }
                        else
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x, tmpIntPoint.y, snappedCubeBounds.center.z - snappedCubeBounds.extents.z * 0.6f);
                        }
                        hitBuildings.point = GridUtil.ToWorldGrid(hitBuildings.point, GridOffset, GridOrientation);
                        hitBuildings.normal = GridOrientation * Vector3.back;
                        break;
                      }
                    case SnapSide.Front:
                      {
                        if (neighScale.x < topBorder && neighScale.y < topBorder)
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x, snappedCubeBounds.center.y, snappedCubeBounds.center.z + snappedCubeBounds.extents.z * 0.6f);
                        }
                        else if (neighScale.x > neighScale.y)
                        {
                          hitBuildings.point = new Vector3(tmpIntPoint.x, snappedCubeBounds.center.y, snappedCubeBounds.center.z + snappedCubeBounds.extents.z * 0.6f);
                        }
                        else
                        {
                          hitBuildings.point = new Vector3(snappedCubeBounds.center.x, tmpIntPoint.y, snappedCubeBounds.center.z + snappedCubeBounds.extents.z * 0.6f);
                        }
                        hitBuildings.point = GridUtil.ToWorldGrid(hitBuildings.point, GridOffset, GridOrientation);
                        hitBuildings.normal = GridOrientation * Vector3.forward;
                        break;
                      }
                  }

                  hitBuildingsOk = true;
                }
              }
            }
          }
        }
        // End cubes go off again after the second ray.
        if (m_SnappedCubeNeighboursEnds != null)
        {
          for (int i = 0; i < m_SnappedCubeNeighboursEnds.Length; i++)
          {
            if (m_SnappedCubeNeighboursEnds[i] == null)
            {
              continue;
            }
            m_SnappedCubeNeighboursEnds[i].GetComponent<Collider>().enabled = false;
          }
        }

        if (hitTerrain)
        {
          // The first ray's hit is used when no end cube was hit, and a hit on the snapping plane
          // is always used.
          if (!hitBuildingsOk || (hit.collider != null && hit.collider.gameObject == m_SnappingPlane))
          {
            hitBuildingsOk = hitTerrain;
            hitBuildings = hit;
          }
        }
        // Neighbour cubes stay off for the rest of the step.
        if (m_SnappedCubeNeighbours != null)
        {
          foreach (var neigh in m_SnappedCubeNeighbours)
          {
            if (neigh == null)
            {
              continue;
            }
            neigh.GetComponent<Collider>().enabled = false;
          }
        }
        // A terrain-layer hit, or no usable hit at all, drops snapping: the snapped cell is
        // destroyed and its cache cleared. A hit on a neighbour cube is pulled back 0.01 along the
        // normal instead.
        if (hitBuildingsOk && hitBuildings.collider != null && hitBuildings.collider.gameObject.layer == g.Constant.LayerTerrain && (hitBuildings.collider.gameObject != m_SnappingPlane || m_SnappingPlaneParent.transform.parent == g.Player.Transform) || !hitBuildingsOk)
        {
          snapped = false;
          GameObject.Destroy(m_SnappedCube);
          m_LastSnappedCubeBounds = new Bounds();
        }
        else if (hitBuildingsOk && hitBuildings.collider != null && m_SnappedCubeNeighbours != null)
        {
          foreach (var neigh in m_SnappedCubeNeighbours)
          {
            if (neigh == hitBuildings.collider.gameObject)
            {
              snapped = false;
              hitBuildings.point = hitBuildings.point - hitBuildings.normal * InvalidOutlineLineWidth;
              break;
            }
          }
        }

        // A pending recomputation always counts as snapped.
        if (m_ObjectPositionIsDirty)
        {
          snapped = true;
        }

        // The hit marker shows the raw hit, not the adjusted point.
        m_RayCastHitObject.transform.position = realHitPoint;

        bool isNewHelperPos = false;
        if (hitBuildingsOk)
        {
					SetAnchor(hitBuildings);
					// Fast path for the same point with no pending change and no row mode: the
					// validity and outline state cached by the preview mode are reused and nothing
					// moves.
					if (hitBuildings.point == m_LastHitPoint && !m_ObjectPositionIsDirty && m_RepeatLastPlace.state != RepeatLastPlaceState.BothItems)
          {
            positionValid = m_PlacingPreviewMode.CurrentPosValid;
            placingError = m_PlacingPreviewMode.LastError;
            isNewHelperPos = true;
            m_KeepHelperLineRendererEnabled = m_HelperLineRenderer.enabled;
          }
          else
          {
            // Recomputation: the hit normal in the grid frame gives the side, and the point is
            // clamped to a cell on that side.
            m_ObjectPositionIsDirty = false;
            m_LastHitPoint = hitBuildings.point;
            SnapSide newSide = GridUtil.GetSnapSide(hitBuildings.normal, GridOrientation);
            m_CurrentPos = ClampBlockPosition(hitBuildings.point, newSide, GridOffset, GridOrientation);

            // On terrain the item is raised one cell when something lies within 0.125 below a
            // point half a cell above the clamped position; the marker is raised with it.
            if(hitBuildings.collider != null && hitBuildings.collider.gameObject.layer == g.Constant.LayerTerrain)
            {
              Ray downRay = new Ray(new Vector3(m_CurrentPos.x, m_CurrentPos.y + CUBE_SIDE_SIZE_HALF, m_CurrentPos.z), Vector3.down);
              if(Physics.Raycast(downRay, m_GroundConnectionMaxDistance, CGameModeManager.Instance.GetPlacingSnappingLayerMask()))
              {
                m_CurrentPos = new Vector3(m_CurrentPos.x, m_CurrentPos.y + CUBE_SIDE_SIZE, m_CurrentPos.z);
                realHitPoint = new Vector3(realHitPoint.x, realHitPoint.y + CUBE_SIDE_SIZE, realHitPoint.z);
              }
            }

            // GridUtil offsets the clamped position for the side, and the cross gizmos move to the
            // hit.
            m_CurrentPos = OffsetBlockPosition(hitBuildings.point, m_CurrentPos, newSide, GridOrientation);
            UpdateCrossGizmos(realHitPoint, realHitNormal, m_GizmoCrossesParent, GridOffset, GridOrientation);

            // Snapped cell boxes are drawn at 99 % of a cell, and hits within 5 % of a cell edge
            // build no new snapped cell.
            float tempLowerBound = 0f;
            float snappingCubeScaleUp = 0.99f;
            float border = 0.05f;
            float borderComplement = 1f - border;
            m_SnappingPlane.GetComponent<Collider>().enabled = false;
            RaycastHit tempHit;
            // Snapping holds only if the first ray hit something other than the snapping plane, or
            // if a ray with the plane disabled hits the same surface, with normals within 0.01 and
            // points within half a cell.
            snapped = snapped && (hit.collider != null && hit.collider.gameObject != m_SnappingPlane || (Physics.Raycast(cameraPlacementRay, out tempHit, currentMaxDist, CGameModeManager.Instance.GetPlacingSnappingLayerMask()) && Vector3.Distance(tempHit.normal, hitBuildings.normal) < InvalidOutlineLineWidth && Vector3.Distance(tempHit.point, hitBuildings.point) < CUBE_SIDE_SIZE_HALF));
            m_SnappingPlane.GetComponent<Collider>().enabled = true;
            Bounds cornerPlaneBounds = new Bounds();

            Bounds newBounds = m_SnappedCubeBounds;

            // The snapped cell stays as last built unless a new one is made below.
            m_SnappedCubeBounds = m_LastSnappedCubeBounds;

            // Builds the snapped cell next to m_CurrentPos on the hit side; for Top that is one
            // cell (2 × 0.1875) below the position. The hit's fraction within its cell face must
            // be clear of the edges. Example: local x 0.39 gives (0.39 mod 0.375) / 0.375 = 0.04,
            // below 0.05, so no new cell.
            if (m_RepeatLastPlace.state != RepeatLastPlaceState.BothItems && snapped)
            {
              Color snapFaceColor = new Color(0.5f, 0.5f, 0f, 0.8f);
              Color snappedCubeColor = new Color(0f, 0.5f, 0.5f, 0.8F);
              Vector3 local_hitBuildings = GridUtil.ToLocalGrid(hitBuildings.point, GridOffset, GridOrientation);
              Vector3 local_pos = GridUtil.ToLocalGrid(m_CurrentPos, GridOffset, GridOrientation);
              switch (newSide)
              {
                case SnapSide.Bottom:
                case SnapSide.Top:
                  float yLocalX = Mathf.Abs((local_hitBuildings.x % CUBE_SIDE_SIZE) / CUBE_SIDE_SIZE);
                  float yLocalZ = Mathf.Abs((local_hitBuildings.z % CUBE_SIDE_SIZE) / CUBE_SIDE_SIZE);
                  tempLowerBound = newSide == SnapSide.Top ? -CUBE_SIDE_SIZE_HALF : CUBE_SIDE_SIZE_HALF;
                  newBounds = new Bounds(new Vector3(local_pos.x, local_pos.y + tempLowerBound * 2, local_pos.z), new Vector3(CUBE_SIDE_SIZE * snappingCubeScaleUp, CUBE_SIDE_SIZE * snappingCubeScaleUp, CUBE_SIDE_SIZE * snappingCubeScaleUp));
                  // For Top and Bottom, a cell unchanged from the last build reuses the previous
                  // face, and a hit near an edge leaves no face.
                  if (yLocalX > border && yLocalX < borderComplement && yLocalZ > border && yLocalZ < borderComplement)
                  {
                    if (m_LastSnappedCubeBounds != newBounds)
                    {
                      m_SnappedCubeBounds = newBounds;
                      GameObject.Destroy(m_SnappedCube);
                      m_SnappedCube = new GameObject();
                      // The container hangs under the preview mode's transform until the final
                      // position is known.
                      m_SnappedCube.transform.parent = m_PlacingPreviewMode.transform;
                      if (m_ShowSnappingPlane)
                      {
                        cornerPlaneBounds = new Bounds(new Vector3(local_pos.x, local_pos.y + tempLowerBound, local_pos.z), new Vector3(CUBE_SIDE_SIZE * snappingCubeScaleUp, 0, CUBE_SIDE_SIZE * snappingCubeScaleUp));
                      }
                      if (m_ShowSnappingCube)
                      {
                        m_SnappedCube = GameObjectUtil.CreateWireBlock(m_SnappedCubeBounds, m_PlacingPreviewMode.transform, m_HelperMaterial, snappedCubeColor, InvalidOutlineLineWidth, false);
                        GameObjectUtil.CreateWireBlock(new Bounds(m_SnappedCubeBounds.center + new Vector3(0, -tempLowerBound * 2, 0), m_SnappedCubeBounds.size), m_SnappedCube.transform, m_HelperMaterial, snapFaceColor, InvalidOutlineLineWidth, false);
                      }
                    }
                    else
                    {
                      cornerPlaneBounds = m_SnappedPlane;
                    }
                  }
                  break;
                case SnapSide.Left:
                case SnapSide.Right:
                  float xLocalY = Mathf.Abs((local_hitBuildings.y % CUBE_SIDE_SIZE) / CUBE_SIDE_SIZE);
                  float xLocalZ = Mathf.Abs((local_hitBuildings.z % CUBE_SIDE_SIZE) / CUBE_SIDE_SIZE);
                  tempLowerBound = newSide == SnapSide.Left ? CUBE_SIDE_SIZE_HALF : -CUBE_SIDE_SIZE_HALF;
                  newBounds = new Bounds(new Vector3(local_pos.x + tempLowerBound * 2, local_pos.y, local_pos.z), new Vector3(CUBE_SIDE_SIZE * snappingCubeScaleUp, CUBE_SIDE_SIZE * snappingCubeScaleUp, CUBE_SIDE_SIZE * snappingCubeScaleUp));
                  // For the side faces, the previous face is reused whenever no new cell is built.
                  if (m_LastSnappedCubeBounds != newBounds && xLocalY > border && xLocalY < borderComplement && xLocalZ > border && xLocalZ < borderComplement)
                  {
                    m_SnappedCubeBounds = newBounds;
                    GameObject.Destroy(m_SnappedCube);
                    m_SnappedCube = new GameObject();
                    m_SnappedCube.transform.parent = m_PlacingPreviewMode.transform;
                    if (m_ShowSnappingPlane)
                    {
                      cornerPlaneBounds = new Bounds(new Vector3(local_pos.x + tempLowerBound, local_pos.y, local_pos.z), new Vector3(0, CUBE_SIDE_SIZE * snappingCubeScaleUp, CUBE_SIDE_SIZE * snappingCubeScaleUp));
                    }
                    if (m_ShowSnappingCube)
                    {
                      m_SnappedCube = GameObjectUtil.CreateWireBlock(m_SnappedCubeBounds, m_PlacingPreviewMode.transform, m_HelperMaterial, snappedCubeColor, InvalidOutlineLineWidth, false);
                      GameObjectUtil.CreateWireBlock(new Bounds(m_SnappedCubeBounds.center + new Vector3(-tempLowerBound * 2, 0, 0), m_SnappedCubeBounds.size), m_SnappedCube.transform, m_HelperMaterial, snapFaceColor, InvalidOutlineLineWidth, false);
                    }
                  }
                  else
                  {
                    cornerPlaneBounds = m_SnappedPlane;
                  }
                  break;
                case SnapSide.Front:
                case SnapSide.Back:
                  float zLocalX = Mathf.Abs((local_hitBuildings.x % CUBE_SIDE_SIZE) / CUBE_SIDE_SIZE);
                  float zLocalY = Mathf.Abs((local_hitBuildings.y % CUBE_SIDE_SIZE) / CUBE_SIDE_SIZE);
                  tempLowerBound = newSide == SnapSide.Front ? -CUBE_SIDE_SIZE_HALF : CUBE_SIDE_SIZE_HALF;
                  newBounds = new Bounds(new Vector3(local_pos.x, local_pos.y, local_pos.z + tempLowerBound * 2), new Vector3(CUBE_SIDE_SIZE * snappingCubeScaleUp, CUBE_SIDE_SIZE * snappingCubeScaleUp, CUBE_SIDE_SIZE * snappingCubeScaleUp));
                  if (m_LastSnappedCubeBounds != newBounds && zLocalY > border && zLocalY < borderComplement && zLocalX > border && zLocalX < borderComplement)
                  {
                    m_SnappedCubeBounds = newBounds;
                    GameObject.Destroy(m_SnappedCube);
                    m_SnappedCube = new GameObject();
                    m_SnappedCube.transform.parent = m_PlacingPreviewMode.transform;
                    if (m_ShowSnappingPlane)
                    {
                      cornerPlaneBounds = new Bounds(new Vector3(local_pos.x, local_pos.y, local_pos.z + tempLowerBound), new Vector3(CUBE_SIDE_SIZE * snappingCubeScaleUp, CUBE_SIDE_SIZE * snappingCubeScaleUp, 0));
                    }
                    if (m_ShowSnappingCube)
                    {
                      m_SnappedCube = GameObjectUtil.CreateWireBlock(m_SnappedCubeBounds, m_PlacingPreviewMode.transform, m_HelperMaterial, snappedCubeColor, InvalidOutlineLineWidth, false);
                      GameObjectUtil.CreateWireBlock(new Bounds(m_SnappedCubeBounds.center + new Vector3(0, 0, -tempLowerBound * 2), m_SnappedCubeBounds.size), m_SnappedCube.transform, m_HelperMaterial, snapFaceColor, InvalidOutlineLineWidth, false);
                    }
                  }
                  else
                  {
                    cornerPlaneBounds = m_SnappedPlane;
                  }
                  break;
              }
              // Remembers the container's world position, so Update can add the translation offset
              // to it.
              if (m_SnappedCube)
              {
                m_SnappedCubeOffsetFromFinalPreviewObject = m_SnappedCube.transform.position;
              }
            }
            // The face outline is drawn only when the face has size; a default Bounds hides it.
            // The zero extent tells which plane the face lies in, and the five points trace its
            // rectangle.
            if (m_ShowSnappingPlane)
            {
              if (cornerPlaneBounds.size.x > InvalidOutlineLineWidth || cornerPlaneBounds.size.z > InvalidOutlineLineWidth)
              {
                m_KeepHelperLineRendererEnabled = true;
                m_SnappedPlane = cornerPlaneBounds;
                if (m_SnappedPlane.extents.x == 0)
                {
                  m_HelperLineRenderer.SetPosition(0, new Vector3(m_SnappedPlane.center.x, m_SnappedPlane.min.y, m_SnappedPlane.min.z));
                  m_HelperLineRenderer.SetPosition(1, new Vector3(m_SnappedPlane.center.x, m_SnappedPlane.min.y, m_SnappedPlane.max.z));
                  m_HelperLineRenderer.SetPosition(2, new Vector3(m_SnappedPlane.center.x, m_SnappedPlane.max.y, m_SnappedPlane.max.z));
                  m_HelperLineRenderer.SetPosition(3, new Vector3(m_SnappedPlane.center.x, m_SnappedPlane.max.y, m_SnappedPlane.min.z));
                  m_HelperLineRenderer.SetPosition(4, new Vector3(m_SnappedPlane.center.x, m_SnappedPlane.min.y, m_SnappedPlane.min.z));
                }
                if (m_SnappedPlane.extents.y == 0)
                {
                  m_HelperLineRenderer.SetPosition(0, new Vector3(m_SnappedPlane.min.x, m_SnappedPlane.center.y, m_SnappedPlane.min.z));
                  m_HelperLineRenderer.SetPosition(1, new Vector3(m_SnappedPlane.min.x, m_SnappedPlane.center.y, m_SnappedPlane.max.z));
                  m_HelperLineRenderer.SetPosition(2, new Vector3(m_SnappedPlane.max.x, m_SnappedPlane.center.y, m_SnappedPlane.max.z));
                  m_HelperLineRenderer.SetPosition(3, new Vector3(m_SnappedPlane.max.x, m_SnappedPlane.center.y, m_SnappedPlane.min.z));
                  m_HelperLineRenderer.SetPosition(4, new Vector3(m_SnappedPlane.min.x, m_SnappedPlane.center.y, m_SnappedPlane.min.z));
                }
                if (m_SnappedPlane.extents.z == 0)
                {
                  m_HelperLineRenderer.SetPosition(0, new Vector3(m_SnappedPlane.min.x, m_SnappedPlane.min.y, m_SnappedPlane.center.z));
                  m_HelperLineRenderer.SetPosition(1, new Vector3(m_SnappedPlane.min.x, m_SnappedPlane.max.y, m_SnappedPlane.center.z));
                  m_HelperLineRenderer.SetPosition(2, new Vector3(m_SnappedPlane.max.x, m_SnappedPlane.max.y, m_SnappedPlane.center.z));
                  m_HelperLineRenderer.SetPosition(3, new Vector3(m_SnappedPlane.max.x, m_SnappedPlane.min.y, m_SnappedPlane.center.z));
                  m_HelperLineRenderer.SetPosition(4, new Vector3(m_SnappedPlane.min.x, m_SnappedPlane.min.y, m_SnappedPlane.center.z));
                }
              }
              else
              {
                m_HelperLineRenderer.enabled = false;
              }
            }
            else
            {
              m_HelperLineRenderer.enabled = false;
            }
            // The helper copy goes to the clamped position so its bounds can be measured.
            m_HelperPreviewObjectParent.transform.position = m_CurrentPos;

            // Intelligent snapping on non-terrain hits. The helper copy is turned to grid-aligned
            // orientation so its collider bounds match the grid axes. If the item reaches past the
            // hit surface on the snap side, it is pushed out by that overlap rounded to whole
            // cells. Example: Top, hit at local y 0.75 and min y 0.4 gives 0.35, which is 0.93
            // cells, rounded to one, a lift of 0.375.
            if (m_IntelligentSnapping && hitBuildings.collider != null && hitBuildings.collider.gameObject.layer != g.Constant.LayerTerrain)
            {
              Vector3 local_hitBuildings = GridUtil.ToLocalGrid(hitBuildings.point, GridOffset, GridOrientation);
              Vector3 local_pos = GridUtil.ToLocalGrid(m_CurrentPos, GridOffset, GridOrientation);

              Quaternion helperQuat = m_HelperPreviewObject.transform.rotation;
              m_HelperPreviewObject.transform.rotation = Quaternion.Inverse(GridOrientation) * m_HelperPreviewObject.transform.rotation;
              EnableCollider(m_HelperPreviewObject, true);
              Vector3 minBounds = GridOrientation * (GetCollider(m_HelperPreviewObject).bounds.min - m_HelperPreviewObject.transform.position) + m_HelperPreviewObject.transform.position;
              Vector3 maxBounds = GridOrientation * (GetCollider(m_HelperPreviewObject).bounds.max - m_HelperPreviewObject.transform.position) + m_HelperPreviewObject.transform.position;
              minBounds = GridUtil.ToLocalGrid(minBounds, GridOffset, GridOrientation);
              maxBounds = GridUtil.ToLocalGrid(maxBounds, GridOffset, GridOrientation);
              if (newSide == SnapSide.Top && minBounds.y < local_hitBuildings.y)
              {
                float yOffset = local_hitBuildings.y - minBounds.y;
                yOffset = (int)Math.Round(yOffset / CUBE_SIDE_SIZE) * CUBE_SIDE_SIZE;
                local_pos = new Vector3(local_pos.x, local_pos.y + yOffset, local_pos.z);
              }
              else if (newSide == SnapSide.Bottom && maxBounds.y > local_hitBuildings.y)
              {
                float yOffset = local_hitBuildings.y - maxBounds.y;
                yOffset = (int)Math.Round(yOffset / CUBE_SIDE_SIZE) * CUBE_SIDE_SIZE;
                local_pos = new Vector3(local_pos.x, local_pos.y + yOffset, local_pos.z);
              }
              else if (newSide == SnapSide.Right && minBounds.x < local_hitBuildings.x)
              {
                float xOffset = local_hitBuildings.x - minBounds.x;
                xOffset = (int)Math.Round(xOffset / CUBE_SIDE_SIZE) * CUBE_SIDE_SIZE;
                local_pos = new Vector3(local_pos.x + xOffset, local_pos.y, local_pos.z);
              }
              else if (newSide == SnapSide.Left && maxBounds.x > local_hitBuildings.x)
              {
                float xOffset = local_hitBuildings.x - maxBounds.x;
                xOffset = (int)Math.Round(xOffset / CUBE_SIDE_SIZE) * CUBE_SIDE_SIZE;
                local_pos = new Vector3(local_pos.x + xOffset, local_pos.y, local_pos.z);
              }
              else if (newSide == SnapSide.Front && minBounds.z < local_hitBuildings.z)
              {
                float zOffset = local_hitBuildings.z - minBounds.z;
                zOffset = (int)Math.Round(zOffset / CUBE_SIDE_SIZE) * CUBE_SIDE_SIZE;
                local_pos = new Vector3(local_pos.x, local_pos.y, local_pos.z + zOffset);
              }
              else if (newSide == SnapSide.Back && maxBounds.z > local_hitBuildings.z)
              {
                float zOffset = local_hitBuildings.z - maxBounds.z;
                zOffset = (int)Math.Round(zOffset / CUBE_SIDE_SIZE) * CUBE_SIDE_SIZE;
                local_pos = new Vector3(local_pos.x, local_pos.y, local_pos.z + zOffset);
              }
              // The helper copy's collider state and rotation are restored.
              EnableCollider(m_HelperPreviewObject, false);
              m_HelperPreviewObject.transform.rotation = helperQuat;
              m_CurrentPos = GridUtil.ToWorldGrid(local_pos, GridOffset, GridOrientation);

            }
            // The helper2 copy starts from this position for the collision search below.
            m_Helper2PreviewObjectParent.transform.position = m_CurrentPos;

            // With the plane disabled, a buildings-only ray checks for a real building face on the
            // same side: its normal in the grid frame must point within 0.9 of that side, and the
            // hit must be closer than one cell. Only then are the neighbour cubes rebuilt.
            m_SnappingPlane.GetComponent<Collider>().enabled = false;

            RaycastHit tempBuildingHit = new RaycastHit();
            bool tempBuildingHitOk = false;
            {
              tempBuildingHitOk = Physics.Raycast(cameraPlacementRay, out tempBuildingHit, currentMaxDist, g.Constant.LayerBuildingsMask);
            }
            Vector3 getHitNormalsOrientation = InversedGridOrientation * tempBuildingHit.normal;
            switch (newSide)
            {
              case SnapSide.Top:
                if (tempBuildingHitOk && getHitNormalsOrientation.y > 0.9f && Vector3.Distance(tempBuildingHit.point, hitBuildings.point) < CUBE_SIDE_SIZE)
                {
                  isNewHelperPos = true;
                }
                break;
              case SnapSide.Bottom:
                if (tempBuildingHitOk && getHitNormalsOrientation.y < -0.9f && Vector3.Distance(tempBuildingHit.point, hitBuildings.point) < CUBE_SIDE_SIZE)
                {
                  isNewHelperPos = true;
                }
                break;
              case SnapSide.Front:
                if (tempBuildingHitOk && getHitNormalsOrientation.z > 0.9f && Vector3.Distance(tempBuildingHit.point, hitBuildings.point) < CUBE_SIDE_SIZE)
                {
                  isNewHelperPos = true;
                }
                break;
              case SnapSide.Right:
                if (tempBuildingHitOk && getHitNormalsOrientation.x > 0.9f && Vector3.Distance(tempBuildingHit.point, hitBuildings.point) < CUBE_SIDE_SIZE)
                {
                  isNewHelperPos = true;
                }
                break;
              case SnapSide.Left:
                if (tempBuildingHitOk && getHitNormalsOrientation.x < -0.9f && Vector3.Distance(tempBuildingHit.point, hitBuildings.point) < CUBE_SIDE_SIZE)
                {
                  isNewHelperPos = true;
                }
                break;
              case SnapSide.Back:
                if (tempBuildingHitOk && getHitNormalsOrientation.z < -0.9f && Vector3.Distance(tempBuildingHit.point, hitBuildings.point) < CUBE_SIDE_SIZE)
                {
                  isNewHelperPos = true;
                }
                break;
            }

            // Neighbour cubes are rebuilt for a new snapped cell or a snapped hit, and only while
            // the container exists.
            if (isNewHelperPos && newSide != SnapSide.None)
            {
              if (m_LastSnappedCubeBounds != m_SnappedCubeBounds || snapped)
              {
                if (m_SnappedCube)
                {
                  AddNeighboursToSnappedCube(newSide);
                  m_LastSnappedCubeBounds = m_SnappedCubeBounds;
                }
              }
            }

            // Position before the collision search and the translation offset; the final copy
            // returns to it if the result collides.
            Vector3 currentPosBackUp = m_CurrentPos;
            // If helper2 collides, each axis in preference order proposes a shift away from the
            // colliding cells, starting from the previous proposal. The first free one moves its
            // axis to the front of the order. If none is free, the last proposal stays.
            if (m_IntelligentSnapping && IsPreviewObjectInCollision(m_Helper2PreviewObject))
            {
              for (int i = 0; i < m_SnappingAxesPreferences.Length; ++i)
              {
                m_CurrentPos = TryFindBetterPosition(m_SnappingAxesPreferences[i]);
                m_Helper2PreviewObjectParent.transform.position = m_CurrentPos;
                if (!IsPreviewObjectInCollision(m_Helper2PreviewObject))
                {
                  if (i != 0)
                  {
                    AxisKind temp = m_SnappingAxesPreferences[0];
                    m_SnappingAxesPreferences[0] = m_SnappingAxesPreferences[i];
                    m_SnappingAxesPreferences[i] = temp;
                  }
                  break;
                }
              }
            }

            // Row mode replaces the snapped position with the extrapolated one. Otherwise the
            // translation offset is added, and the snapped-cell container moves under the final
            // preview parent so it follows.
            if (m_RepeatLastPlace.state == RepeatLastPlaceState.BothItems)
            {
              m_CurrentPos = m_RepeatLastPlace.nextPosition;
            }
            else
            {
              if (m_SnappedCube != null)
              {
                m_SnappedCube.transform.parent = m_FinalPreviewObjectParent.transform;
              }
              m_CurrentPos += m_TranslationOffset;
            }
            m_FinalPreviewObjectParent.transform.position = m_CurrentPos;
            // Validity is the final copy's collision result. On collision m_CurrentPos keeps the
            // colliding position while the final copy goes back to the backup.
            bool collidesWithSomething = IsPreviewObjectInCollision(m_FinalPreviewObject);
            positionValid = !collidesWithSomething;
            if (collidesWithSomething)
            {
              m_FinalPreviewObjectParent.transform.position = currentPosBackUp;
              if (placingError == PlaceLogic.PlacingError.NoError)
              {
                placingError = PlaceLogic.PlacingError.ThereIsNoSpace;
              }
            }
          }
        }
        else
        {
          // Nothing usable was hit: anchor, gizmos and snapped cell are cleared, and the item
          // floats at 1.5 times the hanging distance. It is always invalid: ThereIsNoSpace if it
          // collides, otherwise ItsToFar.
          this.SetAnchor(null);

          this.HideCrossGizmos();
          GameObject.Destroy(m_SnappedCube);
          Vector3 pos = this.GetTargetObjectInTheAirPosition(cameraPlacementRay, playerPosition, 1.5f);
          m_FinalPreviewObjectParent.transform.position = m_CurrentPos = pos + m_TranslationOffset;
          m_RayCastHitObject.transform.position = pos;
          if (IsPreviewObjectInCollision(m_FinalPreviewObject))
          {
            positionValid = false;
            placingError = PlaceLogic.PlacingError.ThereIsNoSpace;
          }
          else
          {
            positionValid = false;
            placingError = PlaceLogic.PlacingError.ItsToFar;
          }
        }
      }
    }

    /// <summary>
    /// Thin wrappers that pass the cell size to GridUtil.
    /// </summary>
    private static Vector3 OffsetBlockPosition(Vector3 hitPosition, Vector3 clampedPosition, SnapSide side, Quaternion gridOrientation)
    {
      return GridUtil.OffsetBlockPosition(hitPosition, clampedPosition, side, CUBE_SIDE_SIZE, gridOrientation);
    }

    private static Vector3 ClampBlockPosition(Vector3 position, SnapSide side, Vector3 gridOffset, Quaternion gridOrientation)
    {
      return GridUtil.ClampBlockPosition(position, side, CUBE_SIDE_SIZE, gridOffset, gridOrientation);
    }

    /// <summary>
    /// Row repetition stage: none, one item placed, or two items placed so the step is known.
    /// </summary>
    enum RepeatLastPlaceState
    {
      None,
      FirstItem,
      BothItems
    }

    /// <summary>
    /// Positions of the last two grid placements and the extrapolated next one; itemsPlacedInRow
    /// counts placements after the first two.
    /// </summary>
    struct RepeatLastPlace
    {
      public RepeatLastPlaceState state;
      public Vector3 firstPosition;
      public Vector3 secondPosition;
      public Vector3 nextPosition;
      public int itemsPlacedInRow;
      /// <summary>
      /// Step between the last two items, zero unless both are known.
      /// </summary>
      public Vector3 Offset
      {
        get
        {
          if (state != RepeatLastPlaceState.BothItems)
          {
            return Vector3.zero;
          }
          return secondPosition - firstPosition;
        }
      }
    }

    /// <summary>
    /// Leaves row mode completely and hides its wire box.
    /// </summary>
    public void TurnOffRepeatLastPlaceState()
    {
      if (m_AutomaticOffsetBoundingBoxParent != null)
      {
        m_AutomaticOffsetBoundingBoxParent.SetActive(false);
      }
      m_RepeatLastPlace.itemsPlacedInRow = 0;
      m_RepeatLastPlace.firstPosition = new Vector3();
      m_RepeatLastPlace.secondPosition = new Vector3();
      m_RepeatLastPlace.state = RepeatLastPlaceState.None;
    }

    /// <summary>
    /// Drops from two items back to one, keeping the last placed item as the new first, so the next
    /// placement defines a new step.
    /// </summary>
    private void ResetRepeatLastPlaceState()
    {
      if (m_RepeatLastPlace.state == RepeatLastPlaceState.BothItems)
      {
        m_RepeatLastPlace.state = RepeatLastPlaceState.FirstItem;
        m_RepeatLastPlace.firstPosition = m_RepeatLastPlace.secondPosition;
        m_RepeatLastPlace.secondPosition = new Vector3();
        m_AutomaticOffsetBoundingBoxParent.SetActive(false);
      }
    }

    /// <summary>
    /// Mouse movement counters for MouseMoved. Arming resets them, so values are measured only
    /// since arming.
    /// </summary>
    private struct TearCondition
    {

      private bool m_canBeTeared;

      public bool CanBeTeared
      {
        get
        {
          return m_canBeTeared;
        }
        // Counters reset only when the flag changes from false to true.
        set
        {
          if (m_canBeTeared != value)
          {
            m_canBeTeared = value;
            if (m_canBeTeared)
            {
              this.mouseMoveDelta = 0f;
              this.mouseMoveTime = 0f;
              this.mouseMoveSum = 0f;
            }
          }
        }
      }

      public float mouseMoveSum;

      public float mouseMoveDelta;

      public float mouseMoveTime;

      /// <summary>
      /// Limits: total movement above 20, or movement above 5 within one 0.05 s window, breaks the
      /// row.
      /// </summary>
      public const float mouseMoveSumToTear = 20f;

      public const float mouseMoveDeltaToBreakMode = 5f;

      public const float timeToCheckBreak = 0.05f;
    }

    /// <summary>
    /// Leaves row mode, forces recomputation and disarms the tear check.
    /// </summary>
    void TearIt()
    {
      ResetRepeatLastPlaceState();
      m_ObjectPositionIsDirty = true;
      m_TearCondition.CanBeTeared = false;
    }

    enum AxisKind
    {
      AxisX,
      AxisY,
      AxisZ
    }

    /// <summary>
    /// Scales the snapping plane with its collider briefly enabled, then restores the collider's
    /// previous state.
    /// </summary>
    private void SetSnappingPlaneSize(Vector3 size)
    {
      BoxCollider col = m_SnappingPlane.GetComponent<BoxCollider>();
      bool tbe = col.enabled;
      col.enabled = true;
      m_SnappingPlane.transform.localScale = size;
      col.enabled = tbe;
    }

    /// <summary>
    /// Puts the snapping plane under the player as a 10 × 0.001 × 10 slab 0.15 below the player's
    /// origin; when the player is not walking, it is disabled and hidden.
    /// </summary>
    private void SetSnappingPlanePivotToPlayersFeet()
    {
      if (g.Player.Motion.Type != MotionType.WALK)
      {
        m_SnappingPlane.GetComponent<Collider>().enabled = false;
        m_SnappingPlane.GetComponent<Renderer>().enabled = false;
      }
      m_SnappingPlaneParentGridParent.transform.parent = g.Player.Transform;
      m_SnappingPlane.transform.localEulerAngles = new Vector3();
      SetSnappingPlaneSize(new Vector3(10, 0.001f, 10));
      m_SnappingPlaneParent.transform.localPosition = new Vector3(0, -0.15f, 0);
      m_SnappingPlane.transform.localPosition = new Vector3(0, 0, 0);
    }

    private void SetSnappingPlanePivotToTarget(Bounds snapCubeFace, SnapSide side)
    {
    }

    /// <summary>
    /// Moves the snapping plane grid back under the placing parent and aligns the plane's rotation
    /// with the final copy's local rotation.
    /// </summary>
    private void SetSnappingPlanePivotToTarget(Vector3 target, SnapSide side)
    {
      m_SnappingPlaneParentGridParent.transform.parent = m_PlacingObjectsParent.transform;
      m_SnappingPlaneParent.transform.localEulerAngles = new Vector3();
      m_SnappingPlane.transform.localRotation = m_FinalPreviewObject.transform.localRotation;
    }

    /// <summary>
    /// Null clears the anchor. Otherwise the entity, or the vehicle that stores it, becomes the
    /// anchor only if that vehicle can store entities; any other entity leaves m_Anchor unchanged.
    /// When the found vehicle differs from last frame's anchor, the helper rotation is re-snapped
    /// in the current grid frame.
    /// </summary>
    void SetAnchor(Entity collidedEntity)
    {
      if(collidedEntity == null)
      {
        m_Anchor = null;
        return;
      }
      Vehicle vehicle = collidedEntity as Vehicle;
      if (vehicle == null && collidedEntity.Storage != null)
      {
        vehicle = collidedEntity.Storage as Vehicle;
      }
      if (vehicle != null && vehicle.CanStoreEntities)
      {
        m_Anchor = vehicle;
      }

      if (vehicle != m_LastAnchor)
      {
        SetHelpersRotation(GetAxisAlignedRotation(m_LastTargetRotation));
      }
    }

    /// <summary>
    /// Finds the entity script above the hit collider and anchors to its entity. A hit without one
    /// leaves the anchor unchanged.
    /// </summary>
    private void SetAnchor(RaycastHit hit)
    {
      if (hit.collider != null)
      {
        CEntityScript script = hit.collider.gameObject.GetComponentInParent<CEntityScript>();
        if (script != null)
        {
          m_SnappingObject = script.Uid;
          SetAnchor(script.Entity);
        }
      }
    }

    /// <summary>
    /// Point along the ray, from the active camera, at the hanging distance scaled by the
    /// coefficient.
    /// </summary>
    private Vector3 GetTargetObjectInTheAirPosition(Ray ray, Vector3 playerPosition, float distanceCoef = 1f)
    {
      return g.CameraMgr.activeCamera.GetHangingInTheAirBuildingPosition(ray, playerPosition, m_MaxDistBeforeHangingInTheAir * distanceCoef);
    }

    /// <summary>
    /// Row mode: the final copy goes to the extrapolated position and is checked for collisions.
    /// The cross gizmos move along the row by the step times the row count.
    /// </summary>
    private void PlaceInRow(Vector3 playerPosition, ref bool positionValid, ref PlacingError placingError)
    {
      Vector3 tempPos = m_RepeatLastPlace.nextPosition;
      m_FinalPreviewObjectParent.transform.position = m_CurrentPos = tempPos;

      bool collidesWithSomething = IsPreviewObjectInCollision(m_FinalPreviewObject);
      positionValid = !collidesWithSomething;
      if (collidesWithSomething && placingError == PlaceLogic.PlacingError.NoError)
      {
        placingError = PlaceLogic.PlacingError.ThereIsNoSpace;
      }

      UpdateCrossGizmos(realHitPoint + m_RepeatLastPlace.Offset * m_RepeatLastPlace.itemsPlacedInRow, realHitNormal, m_GizmoCrossesParent, GridOffset, GridOrientation);
    }

    /// <summary>
    /// Free placement: the ray hit, or an air point, plus the translation offset and 0.02 down,
    /// becomes m_CurrentPos. Items that need water may use the water surface if it is nearer than
    /// the physics hit. It always reports valid with NoError; Update applies the distance check.
    /// </summary>
    private void PlaceCommon(Vector3 playerPosition, ref bool positionValid, ref PlacingError placingError)
    {
      if (!m_PlacingPreviewMode.MouseRotationModeEnabled && !m_PlacingPreviewMode.MouseTranslationOffsetModeEnabled)
      {
        screenCursorPosition = CGameModeManager.Instance.GetScreenReticlePosition();
      }
      Ray cameraPlacementRay = g.Camera.ViewportPointToRay(screenCursorPosition);
      int layerMask = CGameModeManager.Instance.GetPlacingSnappingLayerMask();
      RaycastHit hit;
      bool hitTerrain = Physics.Raycast(cameraPlacementRay, out hit, Mathf.Max(m_MaxDist, m_MaxMouseDeltaToChangeMode), layerMask);

      bool hitVoxelSurface = false;

      Vector3 terrainPosition;
      if (hitTerrain && RequiredTerrain == PlacerBusinessLogic.TerrainRequired.ONLY_WATER)
      {
        TerrainEngine.VoxelRaycastHit voxelRaycastHit = new TerrainEngine.VoxelRaycastHit();
        // The voxel ray runs only for water items, and its surface point is used when it is closer
        // to the camera than the physics hit.
        if (TerrainEngine.TerrainRaycaster.Raycast(g.World.Engine, cameraPlacementRay, Mathf.Max(m_MaxDist, m_MaxMouseDeltaToChangeMode), ref voxelRaycastHit, 0.4f, true))
        {
          terrainPosition = TerrainEngine.TerrainSurfaceUtility.GetWorldPosition(voxelRaycastHit.Block, TerrainUtil.GetVoxel(voxelRaycastHit), onlyTopSurface: false);

          if (Vector3.Distance(terrainPosition, cameraPlacementRay.origin) < Vector3.Distance(hit.point, cameraPlacementRay.origin))
          {
            // The point is where the ray crosses the water height, lifted 0.3, with an up normal.
            // Example: origin y 10, direction y -0.5, surface y 2 gives t = 16, so x and z are the
            // origin plus 16 times the direction, and y is 2.3.
            Vector3 newPoint = terrainPosition + Vector3.up * 0.3f;

            float t = (terrainPosition.y - cameraPlacementRay.origin.y) / cameraPlacementRay.direction.y;

            newPoint.x = cameraPlacementRay.origin.x + t * cameraPlacementRay.direction.x;
            newPoint.z = cameraPlacementRay.origin.z + t * cameraPlacementRay.direction.z;

            hit.point = newPoint;
            hit.normal = Vector3.up;
            hitVoxelSurface = true;
          }
        }
      }

      // A hit within hanging distance, an item that can hang, or the editor without a character
      // all place at a hit or an air point. Any other case floats at the air point below.
      if ((hitTerrain && Vector3.Distance(hit.point, playerPosition) < m_MaxDistBeforeHangingInTheAir)
        || m_CanHangInTheAir || !CGameModeManager.Instance.HasPlayerCharacterForm())
      {
        // Hanging items beyond the limit, and any miss, use the air point.
        if (m_CanHangInTheAir && Vector3.Distance(hit.point, playerPosition) > m_MaxDistBeforeHangingInTheAir || !hitTerrain)
        {
          hit.point = GetTargetObjectInTheAirPosition(cameraPlacementRay, playerPosition);
        }
        m_RayCastHitObject.transform.position = hit.point;
        m_FinalPreviewObjectParent.transform.position = m_CurrentPos = hit.point + m_TranslationOffset + Vector3.down * 0.02f;
        // A water surface hit has no collider, so it sets no anchor.
        if (hitVoxelSurface)
        {
          this.SetAnchor(null);
        }
        else
        {
          this.SetAnchor(hit);
        }
      }
      else
      {
        Vector3 pos = this.GetTargetObjectInTheAirPosition(cameraPlacementRay, playerPosition);
        m_FinalPreviewObjectParent.transform.position = m_CurrentPos = pos + m_TranslationOffset;
        m_RayCastHitObject.transform.position = pos;

        Entity entityPrototype;
        // The anchor comes from the static object the collision copy touches, if any.
        m_PreviewObjectCollisionComponent.IsInCollisionWithStaticObject(out entityPrototype);
        this.SetAnchor(entityPrototype);
      }

      positionValid = true;
      placingError = PlaceLogic.PlacingError.NoError;
    }

    /// <summary>
    /// ANY accepts every voxel, ONLY_WATER needs FLUID and ONLY_SOLID needs OPAQUE.
    /// </summary>
    private bool CheckRequiredTerrain(VoxelTypes voxelType)
    {
      switch (RequiredTerrain)
      {
        case PlacerBusinessLogic.TerrainRequired.ONLY_WATER:
          if (voxelType != VoxelTypes.FLUID)
          {
            return false;
          }
          break;
        case PlacerBusinessLogic.TerrainRequired.ONLY_SOLID:
          if (voxelType != VoxelTypes.OPAQUE)
          {
            return false;
          }
          break;
      }

      return true;
    }

    /// <summary>
    /// Proposes a helper2 position shifted along one grid axis so the colliding cells fall outside
    /// the block. Among colliding cells it finds the one nearest the pivot on that axis, as dif =
    /// pivot - index, and shifts the block past it. Example: 3 cells on x, pivot 0, collision at 2:
    /// dif -2, shift (-3 + 2) = -1 cell. Pivot 2 with a collision at 0: shift +1. No collision, or
    /// one in the pivot's column, gives no shift.
    /// </summary>
    private Vector3 TryFindBetterPosition(AxisKind axis)
    {
      // Starting from the dimensions works because |pivot - index| is always smaller.
      VectorI3 dif = m_BlockDimensions;
      bool didCollide = false;
      for (int x = 0; x < m_BlockDimensions.x; x++)
      {
        for (int y = 0; y < m_BlockDimensions.y; y++)
        {
          for (int z = 0; z < m_BlockDimensions.z; z++)
          {
            if (m_PartCollisions[x, y, z])
            {
              switch (axis)
              {
                case AxisKind.AxisX:
                  if (Mathf.Abs(m_CollisionPivot.x - x) < Mathf.Abs(dif.x))
                  {
                    dif.x = (m_CollisionPivot.x - x);
                  }
                  break;
                case AxisKind.AxisY:
                  if (Mathf.Abs(m_CollisionPivot.y - y) < Mathf.Abs(dif.y))
                  {
                    dif.y = (m_CollisionPivot.y - y);
                  }
                  break;
                case AxisKind.AxisZ:
                  if (Mathf.Abs(m_CollisionPivot.z - z) < Mathf.Abs(dif.z))
                  {
                    dif.z = (m_CollisionPivot.z - z);
                  }
                  break;
              }
              didCollide = true;
            }
          }
        }
      }
      if (!didCollide)
      {
        return m_Helper2PreviewObjectParent.transform.position;
      }

      Vector3 resPos = m_Helper2PreviewObjectParent.transform.position;
      Vector3 offset = Vector3.zero;
      switch (axis)
      {
        case AxisKind.AxisX:
          if (dif.x < 0)
          {
            offset.x = (-m_BlockDimensions.x - dif.x) * CUBE_SIDE_SIZE;
          }
          if (dif.x > 0)
          {
            offset.x = (m_BlockDimensions.x - dif.x) * CUBE_SIDE_SIZE;
          }
          break;
        case AxisKind.AxisY:
          if (dif.y < 0)
          {
            offset.y = (-m_BlockDimensions.y - dif.y) * CUBE_SIDE_SIZE;
          }
          if (dif.y > 0)
          {
            offset.y = (m_BlockDimensions.y - dif.y) * CUBE_SIDE_SIZE;
          }
          break;
        case AxisKind.AxisZ:
          if (dif.z < 0)
          {
            offset.z = (-m_BlockDimensions.z - dif.z) * CUBE_SIDE_SIZE;
          }
          if (dif.z > 0)
          {
            offset.z = (m_BlockDimensions.z - dif.z) * CUBE_SIDE_SIZE;
          }
          break;
      }

      // The shift is turned from grid axes into world space.
      return resPos + GridOrientation * offset;
    }

    /// <summary>
    /// Rebuilds the neighbour and end cubes around the snapped cell, sizes them to the block, and
    /// moves the snapping plane onto the block face of the snap side. Positions are set in
    /// grid-local coordinates; at the end the parent gets the grid offset and orientation.
    /// </summary>
    void AddNeighboursToSnappedCube(SnapSide snapSide)
    {
      Color[] colors = new Color[6];
      colors[0] = Color.white;
      colors[1] = Color.cyan;
      colors[2] = Color.green;
      colors[3] = Color.black;
      colors[4] = Color.yellow;
      colors[5] = Color.magenta;
      // Old cubes under the container are destroyed first.
      foreach (Transform child in m_SnappedCube.transform)
      {
        GameObject.Destroy(child.gameObject);
      }
      GameObject borderParentObject = new GameObject("GridRotationObject");
      Transform borderParent = borderParentObject.transform;
      borderParent.parent = this.m_SnappedCube.transform;
      // The grid parent is reset to identity while positions are set, and its offset and
      // orientation are restored at the end.
      m_SnappingPlaneParentGridParent.transform.localPosition = Vector3.zero;
      m_SnappingPlaneParentGridParent.transform.localRotation = Quaternion.identity;
      // Each of the six slots gets a fresh end cube and neighbour cube, hidden and without an
      // active collider.
      m_SnappedCubeNeighboursEnds = new GameObject[6];
      m_SnappedCubeNeighbours = new GameObject[6];
      for (int i = 0; i < m_SnappedCubeNeighboursEnds.Length; i++)
      {
        GameObject neighbourEnd = GameObject.CreatePrimitive(PrimitiveType.Cube);
        neighbourEnd.name = "Cube " + ((SnapSide)i).ToString();
        neighbourEnd.transform.parent = borderParent;
        neighbourEnd.GetComponent<Collider>().enabled = false;
        neighbourEnd.GetComponent<Renderer>().enabled = false;
        neighbourEnd.transform.localScale = new Vector3(CUBE_SIDE_SIZE, CUBE_SIDE_SIZE, CUBE_SIDE_SIZE);
        GameObject.Destroy(m_SnappedCubeNeighboursEnds[i]);
        m_SnappedCubeNeighboursEnds[i] = neighbourEnd;

        GameObject neighbour = GameObject.CreatePrimitive(PrimitiveType.Cube);
        neighbour.transform.parent = borderParent;
        neighbour.GetComponent<Collider>().enabled = false;
        neighbour.GetComponent<Renderer>().enabled = false;
        GameObject.Destroy(m_SnappedCubeNeighbours[i]);
        m_SnappedCubeNeighbours[i] = neighbour;
      }

      // The cell is taken without the translation offset, which the container carries later.
      Bounds tempBounds = m_SnappedCubeBounds;
      tempBounds.center -= m_TranslationOffset;

      int up = m_CollisionPivot.y;
      int down = m_BlockDimensions.y - m_CollisionPivot.y - 1;
      int left = m_BlockDimensions.x - m_CollisionPivot.x - 1;
      int rigt = m_CollisionPivot.x;
      int forward = m_BlockDimensions.z - m_CollisionPivot.z - 1;
      int back = m_CollisionPivot.z;

      float mult = 1;

      int UNIVERSAL_BORDER = 0;

      mult = 1;
      m_SnappedCubeNeighboursEnds[1].transform.position = new Vector3(
        tempBounds.center.x,
        tempBounds.center.y + mult * (CUBE_SIDE_SIZE + up * CUBE_SIDE_SIZE),
        tempBounds.center.z);

      mult = 1;
      m_SnappedCubeNeighboursEnds[0].transform.position = new Vector3(
        tempBounds.center.x,
        tempBounds.center.y - mult * (CUBE_SIDE_SIZE + down * CUBE_SIDE_SIZE),
        tempBounds.center.z);

      mult = (m_CollisionPivot.x > 0) ? 1 : -1;
      m_SnappedCubeNeighboursEnds[(m_CollisionPivot.x > 0) ? 2 : 3].transform.position = new Vector3(
        tempBounds.center.x - mult * (CUBE_SIDE_SIZE + left * CUBE_SIDE_SIZE),
        tempBounds.center.y,
        tempBounds.center.z);

      mult = (m_CollisionPivot.x > 0) ? 1 : -1;
      m_SnappedCubeNeighboursEnds[(m_CollisionPivot.x > 0) ? 3 : 2].transform.position = new Vector3(
        tempBounds.center.x + mult * (CUBE_SIDE_SIZE + rigt * CUBE_SIDE_SIZE),
        tempBounds.center.y,
        tempBounds.center.z);

      mult = (m_CollisionPivot.z > 0) ? 1 : -1;
      m_SnappedCubeNeighboursEnds[(m_CollisionPivot.z > 0) ? 5 : 4].transform.position = new Vector3(
        tempBounds.center.x,
        tempBounds.center.y,
        tempBounds.center.z - mult * (CUBE_SIDE_SIZE + (forward + UNIVERSAL_BORDER) * CUBE_SIDE_SIZE));

      mult = (m_CollisionPivot.z > 0) ? 1 : -1;
      m_SnappedCubeNeighboursEnds[(m_CollisionPivot.z > 0) ? 4 : 5].transform.position = new Vector3(
        tempBounds.center.x,
        tempBounds.center.y,
        tempBounds.center.z + mult * (CUBE_SIDE_SIZE + (back + UNIVERSAL_BORDER) * CUBE_SIDE_SIZE));

      // End cubes sit just past the block on each axis. If the pivot index is 0, the block extends
      // the other way. Example with 3 cells in y and pivot 0: the upper cube is one cell above the
      // cell centre and the lower one three cells below; with any other pivot it is three above
      // and one below.
      m_SnappedCubeNeighboursEnds[1].transform.position = new Vector3(
        tempBounds.center.x,
        tempBounds.center.y + ((m_CollisionPivot.y == 0) ? 1 : m_BlockDimensions.y) * CUBE_SIDE_SIZE,
        tempBounds.center.z);

      m_SnappedCubeNeighboursEnds[0].transform.position = new Vector3(
        tempBounds.center.x,
        tempBounds.center.y + ((m_CollisionPivot.y == 0) ? -m_BlockDimensions.y : -1) * CUBE_SIDE_SIZE,
        tempBounds.center.z);

      m_SnappedCubeNeighboursEnds[3].transform.position = new Vector3(
        tempBounds.center.x + ((m_CollisionPivot.x == 0) ? 1 : m_BlockDimensions.x) * CUBE_SIDE_SIZE,
        tempBounds.center.y,
        tempBounds.center.z);

      m_SnappedCubeNeighboursEnds[2].transform.position = new Vector3(
        tempBounds.center.x + ((m_CollisionPivot.x == 0) ? -m_BlockDimensions.x : -1) * CUBE_SIDE_SIZE,
        tempBounds.center.y,
        tempBounds.center.z);

      m_SnappedCubeNeighboursEnds[4].transform.position = new Vector3(
        tempBounds.center.x,
        tempBounds.center.y,
        tempBounds.center.z + ((m_CollisionPivot.z == 0) ? 1 : m_BlockDimensions.z) * CUBE_SIDE_SIZE);

      m_SnappedCubeNeighboursEnds[5].transform.position = new Vector3(
        tempBounds.center.x,
        tempBounds.center.y,
        tempBounds.center.z + ((m_CollisionPivot.z == 0) ? -m_BlockDimensions.z : -1) * CUBE_SIDE_SIZE);

      // The plane is reparented and reset before it is fitted to the face.
      SetSnappingPlanePivotToTarget(m_CurrentPos, snapSide);
      m_SnappingPlane.transform.localPosition = Vector3.zero;

      m_SnappingPlaneParent.transform.localScale = Vector3.one;

      // For each snap side, the four end cubes on the other sides are stretched across the block
      // (0.37875 is 1.01 cells, 0.37125 is 0.99 cells) and shifted by half of (cells - 1) cells,
      // positive when the pivot index is above 0. The plane is centred between two of them, offset
      // 0.1865 (half a cell less 0.001) along the side's normal, and scaled to the block face with
      // a thickness of 0.001.
      switch (snapSide)
      {
        case SnapSide.Front:
        case SnapSide.Back:
          Vector3 tempMove = new Vector3((CUBE_SIDE_SIZE / 2f) * ((m_CollisionPivot.x > 0) ? (m_BlockDimensions.x - 1) : -(m_BlockDimensions.x - 1)), 0, 0);
          Vector3 tempScale = new Vector3(0.37875f * m_BlockDimensions.x, 0.37875f, 0.37125f);

          m_SnappedCubeNeighboursEnds[0].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[0].transform.localScale = tempScale;
          m_SnappedCubeNeighboursEnds[1].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[1].transform.localScale = tempScale;

          tempMove = new Vector3(0, (CUBE_SIDE_SIZE / 2f) * ((m_CollisionPivot.y > 0) ? (m_BlockDimensions.y - 1) : -(m_BlockDimensions.y - 1)), 0);
          tempScale = new Vector3(0.37875f, 0.37875f * m_BlockDimensions.y, 0.37125f);

          m_SnappedCubeNeighboursEnds[2].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[2].transform.localScale = tempScale;
          m_SnappedCubeNeighboursEnds[3].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[3].transform.localScale = tempScale;

          m_SnappingPlaneParent.transform.position = (m_SnappedCubeNeighboursEnds[1].transform.position + m_SnappedCubeNeighboursEnds[0].transform.position) / 2f;
          m_SnappingPlane.transform.localPosition = Vector3.forward * ((snapSide == SnapSide.Front) ? 0.1865f : -0.1865f);
          m_SnappingPlane.transform.localScale = new Vector3(0.37875f * m_BlockDimensions.x, 0.37875f * m_BlockDimensions.y, 0.001f);
          break;
        case SnapSide.Left:
        case SnapSide.Right:
          tempMove = new Vector3(0, 0, (CUBE_SIDE_SIZE / 2f) * ((m_CollisionPivot.z > 0) ? (m_BlockDimensions.z - 1) : -(m_BlockDimensions.z - 1)));
          tempScale = new Vector3(0.37125f, 0.37875f, 0.37875f * m_BlockDimensions.z);

          m_SnappedCubeNeighboursEnds[0].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[0].transform.localScale = tempScale;
          m_SnappedCubeNeighboursEnds[1].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[1].transform.localScale = tempScale;

          tempMove = new Vector3(0, (CUBE_SIDE_SIZE / 2f) * ((m_CollisionPivot.y > 0) ? (m_BlockDimensions.y - 1) : -(m_BlockDimensions.y - 1)), 0);
          tempScale = new Vector3(0.37125f, 0.37875f * m_BlockDimensions.y, 0.37875f);

          m_SnappedCubeNeighboursEnds[5].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[5].transform.localScale = tempScale;
          m_SnappedCubeNeighboursEnds[4].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[4].transform.localScale = tempScale;

          m_SnappingPlaneParent.transform.position = (m_SnappedCubeNeighboursEnds[0].transform.position + m_SnappedCubeNeighboursEnds[1].transform.position) / 2f;
          m_SnappingPlane.transform.localPosition = Vector3.right * ((snapSide == SnapSide.Right) ? 0.1865f : -0.1865f);
          m_SnappingPlane.transform.localScale = new Vector3(0.001f, 0.37875f * m_BlockDimensions.y, 0.37875f * m_BlockDimensions.z);
          break;
        case SnapSide.Bottom:
        case SnapSide.Top:
          tempMove = new Vector3(0, 0, (CUBE_SIDE_SIZE / 2f) * ((m_CollisionPivot.z > 0) ? (m_BlockDimensions.z - 1) : -(m_BlockDimensions.z - 1)));
          tempScale = new Vector3(0.37875f, 0.37125f, 0.37875f * m_BlockDimensions.z);

          m_SnappedCubeNeighboursEnds[2].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[2].transform.localScale = tempScale;
          m_SnappedCubeNeighboursEnds[3].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[3].transform.localScale = tempScale;

          tempMove = new Vector3((CUBE_SIDE_SIZE / 2f) * ((m_CollisionPivot.x > 0) ? (m_BlockDimensions.x - 1) : -(m_BlockDimensions.x - 1)), 0, 0);
          tempScale = new Vector3(0.37875f * m_BlockDimensions.x, 0.37125f, 0.37875f);

          m_SnappedCubeNeighboursEnds[5].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[5].transform.localScale = tempScale;
          m_SnappedCubeNeighboursEnds[4].transform.position += tempMove;
          m_SnappedCubeNeighboursEnds[4].transform.localScale = tempScale;

          m_SnappingPlaneParent.transform.position = (m_SnappedCubeNeighboursEnds[2].transform.position + m_SnappedCubeNeighboursEnds[3].transform.position) / 2f;
          m_SnappingPlane.transform.localPosition = Vector3.up * ((snapSide == SnapSide.Top) ? 0.1865f : -0.1865f);
          m_SnappingPlane.transform.localScale = new Vector3(0.37875f * m_BlockDimensions.x, 0.001f, 0.37875f * m_BlockDimensions.z);
          break;
      }

      // The snap side and its opposite keep no cubes, so their slots become null.
      SnapSide snapSideOpposite = SnapSide.None;
      switch (snapSide)
      {
        case SnapSide.Back:
          snapSideOpposite = SnapSide.Front;
          break;
        case SnapSide.Front:
          snapSideOpposite = SnapSide.Back;
          break;
        case SnapSide.Left:
          snapSideOpposite = SnapSide.Right;
          break;
        case SnapSide.Right:
          snapSideOpposite = SnapSide.Left;
          break;
        case SnapSide.Bottom:
          snapSideOpposite = SnapSide.Top;
          break;
        case SnapSide.Top:
          snapSideOpposite = SnapSide.Bottom;
          break;
      }
      for (int i = 0; i < m_SnappedCubeNeighboursEnds.Length; i++)
      {
        if ((int)snapSide == i || (int)snapSideOpposite == i)
        {
          GameObject.Destroy(m_SnappedCubeNeighboursEnds[i]);
          GameObject.Destroy(m_SnappedCubeNeighbours[i]);
          m_SnappedCubeNeighboursEnds[i] = null;
          m_SnappedCubeNeighbours[i] = null;
        }
        else
        {
          // The remaining cubes go on the buildings layer so the second ray in PlaceCommonSnapped
          // can hit them.
          m_SnappedCubeNeighboursEnds[i].layer = g.Constant.LayerBuildings;
          if (m_ShowSnappingHelperCubes)
          {
            GameObjectUtil.CreateWireBlock(new Bounds(m_SnappedCubeNeighboursEnds[i].transform.position, Vector3.one), m_SnappedCubeNeighboursEnds[i].transform, m_HelperMaterial, colors[i], ValidOutlineLineWidth, false);
          }
          if (m_SnappedCubeNeighbours[i] != null)
          {
            m_SnappedCubeNeighbours[i].layer = g.Constant.LayerBuildings;
            if (m_ShowSnappingHelperCubes)
            {
              GameObjectUtil.CreateWireBlock(new Bounds(m_SnappedCubeNeighbours[i].transform.position, Vector3.one), m_SnappedCubeNeighbours[i].transform, m_HelperMaterial, colors[i] * 0.9f, ValidOutlineLineWidth, false);
            }
          }
        }
      }
      if (m_ShowSnappingHelperCubes)
      {
        GameObjectUtil.CreateWireBlock(new Bounds(m_SnappingPlane.transform.position, m_SnappingPlane.transform.localScale), m_SnappedCube.transform, m_HelperMaterial, Color.red, 0.008f, false);
      }
      // Applies the grid frame to the cubes and the plane.
      borderParent.localPosition = this.GridOffset;
      borderParent.localRotation = this.GridOrientation;
      m_SnappingPlaneParentGridParent.transform.localPosition = this.GridOffset;
      m_SnappingPlaneParentGridParent.transform.localRotation = this.GridOrientation;
    }

    /// <summary>
    /// Casts one ray down, 0.125 long, from the collider's bottom under the centre of each base
    /// cell in x and z; any hit means the block rests on something.
    /// </summary>
    private bool IsConnectedWithGround()
    {
      Ray downwardsRay = new Ray(Vector3.zero, Vector3.down);
      int layerMask = CGameModeManager.Instance.GetPlacingSnappingLayerMask();

      Bounds bounds = GetCollider(m_FinalPreviewObject).bounds;

      for (int x = 0; x < m_BlockDimensions.x; ++x)
      {
        for (int z = 0; z < m_BlockDimensions.z; ++z)
        {
          downwardsRay.origin = new Vector3(bounds.min.x + x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE_HALF, bounds.min.y, bounds.min.z + z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE_HALF);

          if(Physics.Raycast(downwardsRay, m_GroundConnectionMaxDistance, layerMask))
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// A set of overlaps counts as a collision if any collider is not terrain, not a trigger, not a
    /// helper object and not one of the preview's own colliders.
    /// </summary>
    private bool IsPreviewObjectInCollision(UnityEngine.Collider[] colliders)
    {
      bool collides = false;

      foreach (var col in colliders)
      {
        if (col.gameObject.layer == g.Constant.LayerTerrain || col.isTrigger
          || col.gameObject.layer == g.Constant.LayerHelperObjects)
        {
          continue;
        }

        bool isOkCollider = false;
        foreach (var okCol in m_OkColliders)
        {
          if (col == okCol)
          {
            isOkCollider = true;
            break;
          }
        }
        if (!isOkCollider)
        {
          collides = true;
        }
      }

      return collides;
    }

    /// <summary>
    /// Grid collision test for one copy. It finds the block's minimum corner in grid orientation
    /// and samples an overlap sphere at every cell centre, recording the pivot cell and
    /// m_PartCollisions. It then samples the points where cells meet, since spheres of 0.85 ×
    /// 0.1875 leave gaps there. The copy's collider must be enabled because its bounds are read.
    /// Blueprints instead ask the blueprint copy for overlaps on the buildings layer.
    /// </summary>
    public bool IsPreviewObjectInCollision(GameObject placedObject)
    {
      if (m_Blueprint)
      {
        return m_BlueprintCollisionComponent.GetCollidingGameObject(m_buildingLayer, true) != null;
      }

      // The copy is turned to grid-aligned orientation so its bounds min is the block's corner,
      // and that offset is turned back into the grid frame.
      Quaternion rotationBackup = placedObject.transform.rotation;
      placedObject.transform.rotation = Quaternion.Inverse(GridOrientation) * placedObject.transform.rotation;
      Vector3 centerPos = GridOrientation * (GetCollider(placedObject).bounds.min - placedObject.transform.position) + placedObject.transform.position;
      placedObject.transform.rotation = rotationBackup;
      bool collides = false;
      float reduce = 0.85f;
      // Helper objects are left out of the overlap query.
      int layerMask = ~g.Constant.LayerHelperObjectsMask;

      for (int x = 0; x < m_BlockDimensions.x; x++)
      {
        for (int y = 0; y < m_BlockDimensions.y; y++)
        {
          for (int z = 0; z < m_BlockDimensions.z; z++)
          {
            Vector3 collisionPos = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE_HALF, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE_HALF, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE_HALF);
            collisionPos = GridOrientation * collisionPos + centerPos;

            Collider[] colliders = Physics.OverlapSphere(collisionPos, CUBE_SIDE_SIZE_HALF * reduce, layerMask);

            // The cell holding the final parent's position becomes the pivot for
            // TryFindBetterPosition and the neighbour cubes.
            if (Vector3.Distance(m_FinalPreviewObjectParent.transform.position, collisionPos) < CUBE_SIDE_SIZE_HALF)
            {
              m_CollisionPivot = new VectorI3(x, y, z);
            }

            if (IsPreviewObjectInCollision(colliders))
            {
              collides = true;
              m_PartCollisions[x, y, z] = true;
            }
            else
            {
              m_PartCollisions[x, y, z] = false;
            }
          }
        }
      }
      // A single cell has no inner points.
      if (m_BlockDimensions.x == 1 && m_BlockDimensions.y == 1 && m_BlockDimensions.z == 1)
      {
        m_InnerCollisions2d = new bool[0, 0];
        m_InnerCollisions1d = new bool[0];
        return collides;
      }
      else if (m_BlockDimensions.x == 1 && m_BlockDimensions.y == 1) //Z
      {
        // A line of cells along one axis tests the midpoint between each pair of neighbouring
        // cells.
        m_InnerCollisions1d = new bool[m_BlockDimensions.z];
        //Inner colisions
        for (int z = 0; z < m_BlockDimensions.z - 1; z++)
        {
          Vector3 collisionPos = new Vector3(CUBE_SIDE_SIZE_HALF, CUBE_SIDE_SIZE_HALF, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE);
          collisionPos = GridOrientation * collisionPos + centerPos;

          Collider[] colliders = Physics.OverlapSphere(collisionPos, CUBE_SIDE_SIZE_HALF * reduce, layerMask);

          if (IsPreviewObjectInCollision(colliders))
          {
            collides = true;
            m_InnerCollisions1d[z] = true;
          }
        }
      }
      else if (m_BlockDimensions.x == 1 && m_BlockDimensions.z == 1) //Y
      {
        m_InnerCollisions1d = new bool[m_BlockDimensions.y];
        //Inner colisions
        for (int y = 0; y < m_BlockDimensions.y - 1; y++)
        {
          Vector3 collisionPos = new Vector3(CUBE_SIDE_SIZE_HALF, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, CUBE_SIDE_SIZE_HALF);
          collisionPos = GridOrientation * collisionPos + centerPos;

          Collider[] colliders = Physics.OverlapSphere(collisionPos, CUBE_SIDE_SIZE_HALF * reduce, layerMask);

          if (IsPreviewObjectInCollision(colliders))
          {
            collides = true;
            m_InnerCollisions1d[y] = true;
          }
        }
      }
      else if (m_BlockDimensions.y == 1 && m_BlockDimensions.z == 1) //X
      {
        m_InnerCollisions2d = new bool[0, 0];
        m_InnerCollisions1d = new bool[m_BlockDimensions.x];
        //Inner colisions
        for (int x = 0; x < m_BlockDimensions.x - 1; x++)
        {
          Vector3 collisionPos = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, CUBE_SIDE_SIZE_HALF, CUBE_SIDE_SIZE_HALF);
          collisionPos = GridOrientation * collisionPos + centerPos;

          Collider[] colliders = Physics.OverlapSphere(collisionPos, CUBE_SIDE_SIZE_HALF * reduce, layerMask);

          if (IsPreviewObjectInCollision(colliders))
          {
            collides = true;
            m_InnerCollisions1d[x] = true;
          }
        }
      }
      else if (m_BlockDimensions.x == 1)
      {
        m_InnerCollisions1d = new bool[0];
        // A flat block tests the shared corners inside its face grid.
        m_InnerCollisions2d = new bool[m_BlockDimensions.y, m_BlockDimensions.z];
        //Inner colisions
        for (int y = 0; y < m_BlockDimensions.y - 1; y++)
        {
          for (int z = 0; z < m_BlockDimensions.z - 1; z++)
          {
            Vector3 collisionPos = new Vector3(CUBE_SIDE_SIZE_HALF, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE);
            collisionPos = GridOrientation * collisionPos + centerPos;

            Collider[] colliders = Physics.OverlapSphere(collisionPos, CUBE_SIDE_SIZE_HALF * reduce, layerMask);

            if (IsPreviewObjectInCollision(colliders))
            {
              collides = true;
              m_InnerCollisions2d[y, z] = true;
            }
          }
        }
      }
      else if (m_BlockDimensions.y == 1)
      {
        m_InnerCollisions1d = new bool[0];
        m_InnerCollisions2d = new bool[m_BlockDimensions.x, m_BlockDimensions.z];
        //Inner colisions
        for (int x = 0; x < m_BlockDimensions.x - 1; x++)
        {
          for (int z = 0; z < m_BlockDimensions.z - 1; z++)
          {
            Vector3 collisionPos = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, CUBE_SIDE_SIZE_HALF, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE);
            collisionPos = GridOrientation * collisionPos + centerPos;

            Collider[] colliders = Physics.OverlapSphere(collisionPos, CUBE_SIDE_SIZE_HALF * reduce, layerMask);
            if (IsPreviewObjectInCollision(colliders))
            {
              collides = true;
              m_InnerCollisions2d[x, z] = true;
            }
          }
        }

      }
      else if (m_BlockDimensions.z == 1)
      {
        m_InnerCollisions1d = new bool[0];
        m_InnerCollisions2d = new bool[m_BlockDimensions.x, m_BlockDimensions.y];
        //Inner colisions
        for (int x = 0; x < m_BlockDimensions.x - 1; x++)
        {
          for (int y = 0; y < m_BlockDimensions.y - 1; y++)
          {
            Vector3 collisionPos = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, CUBE_SIDE_SIZE_HALF);
            collisionPos = GridOrientation * collisionPos + centerPos;

            Collider[] colliders = Physics.OverlapSphere(collisionPos, CUBE_SIDE_SIZE_HALF * reduce, layerMask);
            if (IsPreviewObjectInCollision(colliders))
            {
              collides = true;
              m_InnerCollisions2d[x, y] = true;
            }
          }
        }
      }
      else
      {
        // A full 3d block tests its inner corners with a larger radius, 0.9 of half a cell.
        m_InnerCollisions2d = new bool[0, 0];
        m_InnerCollisions1d = new bool[0];
        //Inner colisions
        for (int x = 0; x < m_BlockDimensions.x - 1; x++)
        {
          for (int y = 0; y < m_BlockDimensions.y - 1; y++)
          {
            for (int z = 0; z < m_BlockDimensions.z - 1; z++)
            {
              Vector3 collisionPos = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE);
              collisionPos = GridOrientation * collisionPos + centerPos;

              Collider[] colliders = Physics.OverlapSphere(collisionPos, CUBE_SIDE_SIZE_HALF * 0.9f, layerMask);
              if (IsPreviewObjectInCollision(colliders))
              {
                collides = true;
                m_InnerCollisions3d[x, y, z] = true;
              }
              else
              {
                m_InnerCollisions3d[x, y, z] = false;
              }
            }
          }
        }
      }
      return collides;
    }

    /// <summary>
    /// Applies a rotation to all hidden copies and the row wire box, and restarts the visible
    /// preview's slerp from its current rotation. In grid mode the cell counts are recomputed for
    /// the new rotation.
    /// </summary>
    void SetHelpersRotation(Quaternion rotation)
    {
      m_LastTargetRotation = rotation;
      m_FinalPreviewObjectParent.transform.rotation = rotation;
      m_HelperPreviewObjectParent.transform.rotation = rotation;
      m_Helper2PreviewObjectParent.transform.rotation = rotation;
      m_CollisionPreviewObjectParent.transform.rotation = rotation;
      m_StartRotation = m_PreviewObjectParent.transform.rotation;
      if (m_AutomaticOffsetBoundingBoxParent) m_AutomaticOffsetBoundingBoxParent.transform.rotation = rotation;
      m_RotationT = 0f;
      if (BuildInGrid)
      {
        UpdateBlockDimensions();
      }
    }

    /// <summary>
    /// Starting mouse rotation clears the deltas and aims at the current rotation snapped to the
    /// grid. Ending it snaps the target, applies it and forces a position recomputation.
    /// </summary>
    public void EnableMouseRotation(bool enable)
    {
      if (enable)
      {
        m_MouseXDelta = 0.0f;
        m_MouseYDelta = 0.0f;
        m_MouseZDelta = 0.0f;
        m_NoMouseMoveTime = 0.0f;

        m_MouseRotationTarget = GetAxisAlignedRotation(m_PreviewObjectParent.transform.rotation);
      }
      else
      {
        Quaternion q = GetAxisAlignedRotation(m_MouseRotationTarget);
        SetHelpersRotation(q);
        m_ObjectPositionIsDirty = true;
      }
    }

    /// <summary>
    /// Any offset change leaves row mode and arms the tear check.
    /// </summary>
    public void TranslateOffset(float delta, CPlacingPreviewMode.MouseMode mode)
    {
      ResetRepeatLastPlaceState();
      m_TearCondition.CanBeTeared = true;
      switch (mode)
      {
        case CPlacingPreviewMode.MouseMode.MouseX:
          TranslateOffsetX(delta);
          break;
        case CPlacingPreviewMode.MouseMode.MouseY:
          TranslateOffsetY(delta);
          break;
        case CPlacingPreviewMode.MouseMode.MouseZ:
          TranslateOffsetZ(delta);
          break;
      }
    }

    /// <summary>
    /// After the rotation axis changes, the target restarts from the current rotation snapped to
    /// the grid.
    /// </summary>
    public void OnRotatationAxisChange()
    {
      m_MouseRotationTarget = GetAxisAlignedRotation(m_PreviewObjectParent.transform.rotation);
    }

    /// <summary>
    /// Sets a given rotation on the preview and its copies and clears the translation offset.
    /// </summary>
    public void InitPlacingWithRotation(Vector3 eulerAngles)
    {
      Quaternion rotation = Quaternion.Euler(eulerAngles);
      m_FinalPreviewObjectParent.transform.rotation = m_CollisionPreviewObjectParent.transform.rotation = m_PreviewObjectParent.transform.rotation = m_StartRotation = rotation;

      this.SetHelpersRotation(rotation);
      m_TranslationOffset = Vector3.zero;
    }

    /// <summary>
    /// Sets a rotation snapped to the grid. In grid mode it checks for collisions at once and
    /// stores the result in the preview mode, which the snapped step reuses while the hit point
    /// stays put.
    /// </summary>
    public void RotatePreview(Quaternion rotation)
    {
      m_RotationT = 0f;
      m_StartRotation = m_PreviewObjectParent.transform.rotation;

      m_MouseRotationTarget = GetAxisAlignedRotation(rotation);
      m_CollisionPreviewObjectParent.transform.rotation = m_FinalPreviewObjectParent.transform.rotation = m_MouseRotationTarget;
      this.SetHelpersRotation(m_MouseRotationTarget);
      if (BuildInGrid)
      {
        UpdateBlockDimensions();
        EnableCollider(m_FinalPreviewObject, true);
        if (IsPreviewObjectInCollision(m_FinalPreviewObject))
        {
          m_PlacingPreviewMode.CurrentPosValid = false;
          m_PlacingPreviewMode.LastError = PlaceLogic.PlacingError.ThereIsNoSpace;
        }
        else
        {
          m_PlacingPreviewMode.CurrentPosValid = true;
          m_PlacingPreviewMode.LastError = PlaceLogic.PlacingError.NoError;
        }
        EnableCollider(m_FinalPreviewObject, false);
      }
    }

    /// <summary>
    /// Mouse rotation input. It leaves row mode and treats None as MouseY. A jump larger than 85
    /// resets all accumulators before the delta is applied. After 0.1 s without input with more
    /// than 1 degree summed, the target is snapped to the grid and validity rechecked. The delta
    /// then goes to the per-axis rotator.
    /// </summary>
    public void RotatePreview(float delta, CPlacingPreviewMode.MouseMode mouseMode)
    {
      ResetRepeatLastPlaceState();
      if (!m_PreviewObjectParent)
      {
        return;
      }
      if (mouseMode == CPlacingPreviewMode.MouseMode.None)
      {
        mouseMode = CPlacingPreviewMode.MouseMode.MouseY;
      }

      if (delta == 0f)
      {
        m_NoMouseMoveTime += Time.deltaTime;
      }
      else
      {
        m_NoMouseMoveTime = 0f;
      }

      if (Mathf.Abs(delta) > 85f)
      {
        m_RotationT = 0.0f;
        m_MouseXDelta = 0f;
        m_MouseYDelta = 0f;
        m_MouseZDelta = 0f;

        m_MouseXDeltaSum = 0f;
        m_MouseYDeltaSum = 0f;
        m_MouseZDeltaSum = 0f;
      }
      else if (m_NoMouseMoveTime >= m_NoMouseMoveTimeLimit)
      {
        if (Mathf.Abs(m_MouseXDeltaSum) > 1f || Mathf.Abs(m_MouseYDeltaSum) > 1f || Mathf.Abs(m_MouseZDeltaSum) > 1f)
        {
          m_RotationT = 0.0f;
          m_StartRotation = m_PreviewObjectParent.transform.rotation;
          m_MouseRotationTarget = GetAxisAlignedRotation(m_MouseRotationTarget);
          m_CollisionPreviewObjectParent.transform.rotation = m_FinalPreviewObjectParent.transform.rotation = m_MouseRotationTarget;
          if (BuildInGrid)
          {
            UpdateBlockDimensions();
            EnableCollider(m_FinalPreviewObject, true);
            if (IsPreviewObjectInCollision(m_FinalPreviewObject))
            {
              m_PlacingPreviewMode.CurrentPosValid = false;
              m_PlacingPreviewMode.LastError = PlaceLogic.PlacingError.ThereIsNoSpace;
            }
            else
            {
              m_PlacingPreviewMode.CurrentPosValid = true;
              m_PlacingPreviewMode.LastError = PlaceLogic.PlacingError.NoError;
            }
            EnableCollider(m_FinalPreviewObject, false);
          }
          // Set to -1 so the idle branch cannot fire again until 1.1 s have passed without input.
          m_NoMouseMoveTime = -1.0f;
        }
      }
      switch (mouseMode)
      {
        case CPlacingPreviewMode.MouseMode.MouseX:
          RotatePreviewX(delta, mouseMode);
          break;
        case CPlacingPreviewMode.MouseMode.MouseY:
          RotatePreviewY(delta, mouseMode);
          break;
        case CPlacingPreviewMode.MouseMode.MouseZ:
          RotatePreviewZ(delta, mouseMode);
          break;
      }
    }


    /// <summary>
    /// Accumulates the delta. When this is the active axis and more than 1 degree has collected,
    /// the target turns by that amount around world back, and the slerp starts from the old target.
    /// </summary>
    public void RotatePreviewZ(float delta, CPlacingPreviewMode.MouseMode mouseMode)
    {
      m_MouseZDelta += delta;

      m_MouseZDeltaSum += delta;

      if (mouseMode == CPlacingPreviewMode.MouseMode.MouseZ)
      {
        if (Mathf.Abs(m_MouseZDelta) > 1f)
        {
          m_StartRotation = m_MouseRotationTarget;
          Quaternion quaternion = Quaternion.AngleAxis(m_MouseZDelta, Vector3.back);
          m_MouseZDelta = 0f;
          m_MouseRotationTarget = quaternion * m_MouseRotationTarget;
        }
      }
    }

    /// <summary>
    /// Same as RotatePreviewZ, around world up.
    /// </summary>
    public void RotatePreviewY(float delta, CPlacingPreviewMode.MouseMode mouseMode)
    {
      m_MouseYDelta += delta;
      m_MouseYDeltaSum += delta;

      if (mouseMode == CPlacingPreviewMode.MouseMode.MouseY)
      {
        if (Mathf.Abs(m_MouseYDelta) > 1f)
        {
          m_StartRotation = m_MouseRotationTarget;
          Quaternion quaternion = Quaternion.AngleAxis(m_MouseYDelta, Vector3.up);
          m_MouseYDelta = 0f;
          m_MouseRotationTarget = quaternion * m_MouseRotationTarget;
        }
      }
    }

    /// <summary>
    /// Same as RotatePreviewZ, around world left.
    /// </summary>
    public void RotatePreviewX(float delta, CPlacingPreviewMode.MouseMode mouseMode)
    {
      m_MouseXDelta += delta;
      m_MouseXDeltaSum += delta;

      if (mouseMode == CPlacingPreviewMode.MouseMode.MouseX)
      {
        if (Mathf.Abs(m_MouseXDelta) > 1f)
        {
          m_StartRotation = m_MouseRotationTarget;
          Quaternion quaternion = Quaternion.AngleAxis(m_MouseXDelta, Vector3.left);
          m_MouseXDelta = 0f;
          m_MouseRotationTarget = quaternion * m_MouseRotationTarget;
        }
      }
    }

    /// <summary>
    /// Snaps a rotation to whole quarter turns in the grid frame; without grid building it returns
    /// the input unchanged. The Euler angles, plus 360 to stay positive, are biased 20 degrees
    /// toward any direction the mouse turned past 25, then rounded to quarter turns. Example: y 30
    /// gives 390 / 90 + 0.5 = 4.83, truncated to 4, so 0 degrees; with a sum of 30 the bias gives
    /// 410, so 5, which is 90. Every call resets the sums.
    /// </summary>
    private Quaternion GetAxisAlignedRotation(Quaternion inputRotation)
    {
      if (!m_BuildInGrid)
      {
        return inputRotation;
      }

      inputRotation = Quaternion.Inverse(GridOrientation) * inputRotation;

      Vector3 resVec = inputRotation.eulerAngles + new Vector3(360, 360, 360);

      if (m_MouseXDeltaSum > m_AngleMinLimitToRotate)
      {
        resVec.x += 20;
      }
      else if (m_MouseXDeltaSum < -m_AngleMinLimitToRotate)
      {
        resVec.x -= 20;
      }
      if (m_MouseYDeltaSum > m_AngleMinLimitToRotate)
      {
        resVec.y += 20;
      }
      else if (m_MouseYDeltaSum < -m_AngleMinLimitToRotate)
      {
        resVec.y -= 20;
      }
      if (m_MouseZDeltaSum > m_AngleMinLimitToRotate)
      {
        resVec.z += 20;
      }
      else if (m_MouseZDeltaSum < -m_AngleMinLimitToRotate)
      {
        resVec.z -= 20;
      }
      resVec = resVec / 90;
      resVec += new Vector3(0.5f, 0.5f, 0.5f);

      m_MouseXDeltaSum = 0;
      m_MouseYDeltaSum = 0;
      m_MouseZDeltaSum = 0;

      return GridOrientation * Quaternion.Euler((int)resVec.x * 90, (int)resVec.y * 90, (int)resVec.z * 90);
    }

    /// <summary>
    /// Returns whether the item can be dropped: it can hang or the collision copy touches the
    /// relevant layers, and it is not out of reach. Grid items check buildings and terrain; others
    /// also accept static interactive objects. The rotation comes from PreviewRotation, which in
    /// grid mode snaps and resets the mouse sums.
    /// </summary>
    public bool ConfirmPlaceOrGetDropRotation(out Quaternion dropRotation)
    {
      List<int> snappingLayers;
      if (BuildInGrid)
      {
        snappingLayers = m_snappingLayersBuildingMaterialObject;
      }
      else
      {
        snappingLayers = m_snappingLayersCommonObject;
      }

      dropRotation = PreviewRotation;

      return (m_CanHangInTheAir || m_PreviewObjectCollisionComponent.GetCollidingGameObject(snappingLayers, true)) && m_PlacingPreviewMode.LastError != PlaceLogic.PlacingError.ItsToFar;
    }

    /// <summary>
    /// Records a grid placement for row repetition. The cell shift from Enable is removed first,
    /// rotated by the grid and the given local orientation. The second placement sets the step, and
    /// each later one shifts the pair and extrapolates next = 2 × second - first. Example: first
    /// (0, 0, 0) and second (0.375, 0, 0) give next (0.75, 0, 0).
    /// </summary>
    public void ObjectPlaced(Vector3 worldPosition, Quaternion localOrientation)
    {
      if (m_BuildInGrid)
      {
        worldPosition -= (GridOrientation * localOrientation) * new Vector3(CUBE_SIDE_SIZE_HALF, -CUBE_SIDE_SIZE_HALF, CUBE_SIDE_SIZE_HALF);
      }
      if (m_BuildInGrid)
      {
        switch (m_RepeatLastPlace.state)
        {
          case RepeatLastPlaceState.None:
            m_RepeatLastPlace.itemsPlacedInRow = 0;
            m_RepeatLastPlace.firstPosition = worldPosition;
            m_RepeatLastPlace.state = RepeatLastPlaceState.FirstItem;
            break;
          case RepeatLastPlaceState.FirstItem:
            m_RepeatLastPlace.itemsPlacedInRow = 0;
            m_RepeatLastPlace.secondPosition = worldPosition;
            m_RepeatLastPlace.state = RepeatLastPlaceState.BothItems;
            // The snapped-cell container moves along by the step.
            if (m_SnappedCube)
            {
              m_SnappedCubeOffsetFromFinalPreviewObject = m_SnappedCubeOffsetFromFinalPreviewObject + (m_RepeatLastPlace.secondPosition - m_RepeatLastPlace.firstPosition);
            }
            m_RepeatLastPlace.nextPosition = 2f * m_RepeatLastPlace.secondPosition - m_RepeatLastPlace.firstPosition;
            break;
          case RepeatLastPlaceState.BothItems:
            m_RepeatLastPlace.itemsPlacedInRow++;
            m_RepeatLastPlace.firstPosition = m_RepeatLastPlace.secondPosition;
            m_RepeatLastPlace.secondPosition = worldPosition;
            if (m_SnappedCube)
            {
              m_SnappedCubeOffsetFromFinalPreviewObject = m_SnappedCubeOffsetFromFinalPreviewObject + (m_RepeatLastPlace.secondPosition - m_RepeatLastPlace.firstPosition);
            }
            m_RepeatLastPlace.nextPosition = 2f * m_RepeatLastPlace.secondPosition - m_RepeatLastPlace.firstPosition;
            break;
        }
        // Row mode is dropped unless the step fits the block: in cells it may not exceed the block
        // size on any axis, nor equal it on two axes at once. Example for a 2 × 1 × 1 block: a
        // step of 2 cells on x is kept, while 3 cells, or (2, 1, 0), drops back to one item.
        if (m_RepeatLastPlace.state == RepeatLastPlaceState.BothItems)
        {
          Vector3 pos1 = GridUtil.ToLocalGrid(m_RepeatLastPlace.nextPosition, GridOffset, GridOrientation);
          Vector3 pos2 = GridUtil.ToLocalGrid(m_RepeatLastPlace.secondPosition, GridOffset, GridOrientation);

          int xDif = Mathf.RoundToInt((pos1.x - pos2.x) / CUBE_SIDE_SIZE),
            yDif = Mathf.RoundToInt((pos1.y - pos2.y) / CUBE_SIDE_SIZE),
            zDif = Mathf.RoundToInt((pos1.z - pos2.z) / CUBE_SIDE_SIZE);

          if (Mathf.Abs(xDif) > m_BlockDimensions.x
            || Mathf.Abs(yDif) > m_BlockDimensions.y
            || Mathf.Abs(zDif) > m_BlockDimensions.z
            || (Mathf.Abs(xDif) == m_BlockDimensions.x && (Mathf.Abs(yDif) == m_BlockDimensions.y || Mathf.Abs(zDif) == m_BlockDimensions.z))
            || (Mathf.Abs(yDif) == m_BlockDimensions.y && (Mathf.Abs(xDif) == m_BlockDimensions.x || Mathf.Abs(zDif) == m_BlockDimensions.z))
            || (Mathf.Abs(zDif) == m_BlockDimensions.z && (Mathf.Abs(xDif) == m_BlockDimensions.x || Mathf.Abs(yDif) == m_BlockDimensions.y)))
          {
            this.ResetRepeatLastPlaceState();
          }
          else
          {
            m_TearCondition.CanBeTeared = true;
            // The wire box is placed at first + 3 × step.
            m_AutomaticOffsetBoundingBoxParent.transform.position = 3f * (m_RepeatLastPlace.secondPosition - m_RepeatLastPlace.firstPosition) + m_RepeatLastPlace.firstPosition;
            m_AutomaticOffsetBoundingBoxParent.SetActive(true);
          }
        }
        else
        {
          // After the first item, the camera is pointed at that item.
          g.CameraMgr.activeCamera.LookAt(m_RepeatLastPlace.firstPosition);
        }
      }
      // Forces recomputation on the next snapped step.
      m_ObjectPositionIsDirty = true;
    }

    // stop repeating last action if the user has moved the mouse a lot
    public void MouseMoved(float delta)
    {
      // Counts movement only while armed.
      if (!m_TearCondition.CanBeTeared)
      {
        return;
      }
      m_TearCondition.mouseMoveDelta += delta;
      m_TearCondition.mouseMoveSum += delta;

      m_TearCondition.mouseMoveTime += Time.deltaTime;

      // Each 0.05 s window's movement is compared with 5; between window checks, the total since
      // arming is compared with 20.
      if (m_TearCondition.mouseMoveTime > TearCondition.timeToCheckBreak)
      {
        if (m_TearCondition.mouseMoveDelta > TearCondition.mouseMoveDeltaToBreakMode)
        {
          TearIt();
        }
        m_TearCondition.mouseMoveTime = 0f;
        m_TearCondition.mouseMoveDelta = 0f;
      }
      else if (m_TearCondition.mouseMoveSum > TearCondition.mouseMoveSumToTear)
      {
        TearIt();
      }
    }

    /// <summary>
    /// Updates the preview's visibility and look each frame. It hides the preview while the pointer
    /// is over UI and, in the scenario editor, while the camera rotates and for two frames after.
    /// Grid items swap their outline material when validity changes; other items change their
    /// transparency.
    /// </summary>
    public void Show()
    {
      bool isPointerOverGameObject = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
      if (g.IsScenarioEditorMode)
      {
        bool isCameraRotating = CGameModeManager.Instance.EditMode.Editor.IsCameraRotating;

        isPointerOverGameObject |= isCameraRotating;

        if (m_WasEditorCameraRotating && !isCameraRotating)
        {
          m_HidePreviewAfterCameraRotationNextNFrames = 2;
        }

        // Set to 2 when rotation stops, this counter hides the frame where rotation stops and the
        // one after.
        if (m_HidePreviewAfterCameraRotationNextNFrames-- > 0)
        {
          isPointerOverGameObject = true;
        }

        m_WasEditorCameraRotating = isCameraRotating;
      }

      m_PreviewObjectParent.SetActive(!isPointerOverGameObject);
      m_RayCastHitObject.SetActive(!isPointerOverGameObject && m_ShowRaycastHitPoint);
      if (m_GizmoCrossesParent)
      {
        m_GizmoCrossesParent.SetActive(!isPointerOverGameObject);
      }

      bool showValid = false;

      if (m_BuildInGrid)
      {
        // Grid outlines change only when validity changes, and grid items keep the valid alpha.
        showValid = m_PlacingPreviewMode.CanPlaceGrid;
        if (showValid != m_LastShowValid)
        {
          SetMaterialToGameObject(m_Outlines, showValid ? m_ValidMaterial : m_InValidMaterial);
          SetLineWidth(m_Outlines, showValid ? ValidOutlineLineWidth : InvalidOutlineLineWidth);
        }

        SetPreviewMaterialAlpha(this.ValidCommonItemAlpha);
      }
      else
      {
        // Other items look valid when the position is valid and they can hang or touch a surface.
        // Water items also look valid when the preview sits in a fluid voxel.
        showValid = m_PlacingPreviewMode.CurrentPosValid && (m_CanHangInTheAir || m_PreviewObjectCollisionComponent.GetCollidingGameObject(m_snappingLayersCommonObject, true));
        if (this.RequiredTerrain == PlacerBusinessLogic.TerrainRequired.ONLY_WATER)
        {
          showValid |= TerrainUtil.GetVoxelType(g.World.Engine, PreviewPosition) == VoxelTypes.FLUID;
        }
        // Alpha is 0.75 when valid, 0.15 when out of reach and 0.25 otherwise.
        SetPreviewMaterialAlpha(showValid ? this.ValidCommonItemAlpha : m_placingError == PlacingError.ItsToFar ? this.InvalidCommonItemAlphaTooFar : this.InvalidCommonItemAlpha);
      }

      m_LastShowValid = showValid;
    }

    /// <summary>
    /// Sets _Alpha on every collected preview material.
    /// </summary>
    private void SetPreviewMaterialAlpha(float alpha)
    {
			foreach (var mat in _previewMaterials)
			{
				mat.SetFloat("_Alpha", alpha);
			}
    }

    /// <summary>
    /// Recursively replaces renderer materials. Skinned, particle and sprite renderers are skipped,
    /// as are materials whose name contains CharacterTexture, and nothing changes if materials must
    /// be kept.
    /// </summary>
    void SetMaterialToGameObject(GameObject gameObject, Material material)
    {
      if (!m_ChangePlacedObjectMaterial)
      {
        return;
      }

      Renderer renderer = gameObject.GetComponent<Renderer>();
      if (renderer && !(renderer is SkinnedMeshRenderer) && !(renderer is ParticleSystemRenderer) && !(renderer is SpriteRenderer) && !renderer.material.name.Contains("CharacterTexture"))
      {
        renderer.material = material;
      }
      foreach (Transform child in gameObject.transform)
      {
        SetMaterialToGameObject(child.gameObject, material);
      }
    }

    /// <summary>
    /// Sets the line width on every LineRenderer in the object and its children.
    /// </summary>
    void SetLineWidth(GameObject gameObject, float lineWidth)
    {
      LineRenderer renderer = gameObject.GetComponent<LineRenderer>();
      if (renderer)
      {
        renderer.startWidth = lineWidth;
        renderer.endWidth = lineWidth;
      }
      foreach (Transform child in gameObject.transform)
      {
        SetLineWidth(child.gameObject, lineWidth);
      }
    }

    /// <summary>
    /// Debug purpose only. Should not have any usage in final build.
    /// </summary>
    public void OnDrawGizmos()
    {
      // Draws the grid collision samples: red for collided cells, green when nothing collides,
      // yellow for free cells when others collide, blue for the pivot cell. It uses the same
      // corner and radius math as IsPreviewObjectInCollision, with the final copy's collider
      // enabled around the bounds read.
      if (m_PreviewObject == null || m_PartCollisions == null)
      {
        return;
      }
      if (m_debugSpheres != null)
      {
        Color[] colors = new Color[6];
        colors[0] = Color.white;
        colors[1] = Color.cyan;
        colors[2] = Color.green;
        colors[3] = Color.black;
        colors[4] = Color.yellow;
        colors[5] = Color.magenta;
        for (int i = 0; i < m_debugSpheres.Length; i++)
        {
          if (m_debugSpheres[i] == null)
          {
            continue;
          }
          foreach (var it in m_debugSpheres[i])
          {
            Gizmos.color = colors[i];
            Gizmos.DrawSphere(it.first, it.second);
          }
        }
      }
      Gizmos.color = Color.blue;
      Gizmos.DrawSphere(m_LastHitPoint, 0.02f);

      float reduce = 0.85f;

      EnableCollider(m_FinalPreviewObject, true);

      Quaternion backupQ = m_FinalPreviewObject.transform.rotation;
      m_FinalPreviewObject.transform.rotation = Quaternion.Inverse(GridOrientation) * m_FinalPreviewObject.transform.rotation;
      Vector3 centerPos = GridOrientation * (GetCollider(m_FinalPreviewObject).bounds.min - m_FinalPreviewObject.transform.position) + m_FinalPreviewObject.transform.position;
      m_FinalPreviewObject.transform.rotation = backupQ;
      EnableCollider(m_FinalPreviewObject, false);

      // Scans for any collided cell; the outer loops stop once one is found.
      bool allNo = true;
      for (int x = 0; x < m_BlockDimensions.x && allNo; x++)
      {
        for (int y = 0; y < m_BlockDimensions.y && allNo; y++)
        {
          for (int z = 0; z < m_BlockDimensions.z; z++)
          {
            if (m_PartCollisions[x, y, z])
            {
              allNo = false;
              break;
            }
          }
        }
      }

      for (int x = 0; x < m_BlockDimensions.x; x++)
      {
        for (int y = 0; y < m_BlockDimensions.y; y++)
        {
          for (int z = 0; z < m_BlockDimensions.z; z++)
          {
            if (m_PartCollisions[x, y, z])
            {
              Gizmos.color = Color.red;
            }
            else
            {
              Gizmos.color = allNo ? Color.green : Color.yellow;
            }
            Vector3 temp = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE_HALF, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE_HALF, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE_HALF);
            temp = GridOrientation * temp + centerPos;
            if (Vector3.Distance(m_FinalPreviewObjectParent.transform.position, temp) < CUBE_SIDE_SIZE_HALF)
            {
              Gizmos.color = Color.blue;
            }
            Gizmos.DrawSphere(temp, CUBE_SIDE_SIZE_HALF * reduce);
          }
        }
      }

      if (m_BlockDimensions.x == 1 && m_BlockDimensions.y == 1)
      {
        for (int z = 0; z < m_BlockDimensions.z - 1; z++)
        {
          if (m_InnerCollisions1d[z])
          {
            Gizmos.color = Color.red;
          }
          else
          {
            Gizmos.color = allNo ? Color.green : Color.yellow;
          }
          Vector3 temp = new Vector3(CUBE_SIDE_SIZE_HALF, CUBE_SIDE_SIZE_HALF, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE);
          temp = GridOrientation * temp + centerPos;
          Gizmos.DrawSphere(temp, CUBE_SIDE_SIZE_HALF * reduce);
        }
      }
      else if (m_BlockDimensions.x == 1 && m_BlockDimensions.z == 1)
      {
        for (int y = 0; y < m_BlockDimensions.y - 1; y++)
        {
          if (m_InnerCollisions1d[y])
          {
            Gizmos.color = Color.red;
          }
          else
          {
            Gizmos.color = allNo ? Color.green : Color.yellow;
          }
          Vector3 temp = new Vector3(CUBE_SIDE_SIZE_HALF, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, CUBE_SIDE_SIZE_HALF);
          temp = GridOrientation * temp + centerPos;
          Gizmos.DrawSphere(temp, CUBE_SIDE_SIZE_HALF * reduce);
        }
      }
      else if (m_BlockDimensions.y == 1 && m_BlockDimensions.z == 1)
      {
        for (int x = 0; x < m_BlockDimensions.x - 1; x++)
        {
          if (m_InnerCollisions1d[x])
          {
            Gizmos.color = Color.red;
          }
          else
          {
            Gizmos.color = allNo ? Color.green : Color.yellow;
          }
          Vector3 temp = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, CUBE_SIDE_SIZE_HALF, CUBE_SIDE_SIZE_HALF);
          temp = GridOrientation * temp + centerPos;
          Gizmos.DrawSphere(temp, CUBE_SIDE_SIZE_HALF * reduce);
        }
      }
      else if (m_BlockDimensions.x == 1)
      {
        for (int y = 0; y < m_BlockDimensions.y - 1; y++)
        {
          for (int z = 0; z < m_BlockDimensions.z - 1; z++)
          {
            if (m_InnerCollisions2d[y, z])
            {
              Gizmos.color = Color.red;
            }
            else
            {
              Gizmos.color = allNo ? Color.green : Color.yellow;
            }
            Vector3 temp = new Vector3(CUBE_SIDE_SIZE_HALF, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE);
            temp = GridOrientation * temp + centerPos;
            Gizmos.DrawSphere(temp, CUBE_SIDE_SIZE_HALF * reduce);
          }
        }
      }
      else if (m_BlockDimensions.y == 1)
      {
        for (int x = 0; x < m_BlockDimensions.x - 1; x++)
        {
          for (int z = 0; z < m_BlockDimensions.z - 1; z++)
          {
            if (m_InnerCollisions2d[x, z])
            {
              Gizmos.color = Color.red;
            }
            else
            {
              Gizmos.color = allNo ? Color.green : Color.yellow;
            }
            Vector3 temp = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, CUBE_SIDE_SIZE_HALF, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE);
            temp = GridOrientation * temp + centerPos;
            Gizmos.DrawSphere(temp, CUBE_SIDE_SIZE_HALF * reduce);
          }
        }

      }
      else if (m_BlockDimensions.z == 1)
      {
        for (int x = 0; x < m_BlockDimensions.x - 1; x++)
        {
          for (int y = 0; y < m_BlockDimensions.y - 1; y++)
          {
            if (m_InnerCollisions2d[x, y])
            {
              Gizmos.color = Color.red;
            }
            else
            {
              Gizmos.color = allNo ? Color.green : Color.yellow;
            }
            Vector3 temp = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, CUBE_SIDE_SIZE_HALF);
            temp = GridOrientation * temp + centerPos;
            Gizmos.DrawSphere(temp, CUBE_SIDE_SIZE_HALF * reduce);
          }
        }
      }
      else
      {
        for (int x = 0; x < m_BlockDimensions.x - 1; x++)
        {
          for (int y = 0; y < m_BlockDimensions.y - 1; y++)
          {
            for (int z = 0; z < m_BlockDimensions.z - 1; z++)
            {
              if (m_InnerCollisions3d[x, y, z])
              {
                Gizmos.color = Color.red;
              }
              else
              {
                Gizmos.color = allNo ? Color.green : Color.yellow;
              }
              Vector3 temp = new Vector3(x * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, y * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE, z * CUBE_SIDE_SIZE + CUBE_SIDE_SIZE);
              temp = GridOrientation * temp + centerPos;
              Gizmos.DrawSphere(temp, CUBE_SIDE_SIZE_HALF * reduce);
            }
          }
        }
      }
    }

    /// <summary>
    /// Depth-first search for the first collider on the object or its descendants; returns null
    /// when there is none.
    /// </summary>
    Collider GetCollider(GameObject item)
    {
      Collider collider = item.GetComponent<Collider>();
      if (collider)
      {
        return collider;
      }
      foreach (Transform child in item.transform)
      {
        collider = GetCollider(child.gameObject);
        if (collider)
        {
          return collider;
        }
      }
      return null;
    }

    /// <summary>
    /// Object that the collision copy touches on the buildings or terrain layers.
    /// </summary>
    public GameObject GetCollidingObject()
    {
      return m_PreviewObjectCollisionComponent.GetCollidingGameObject(m_snappingLayersBuildingMaterialObject, true);
    }

    void HideCrossGizmos()
    {
      m_GizmoCrossesParent.SetActive(false);
    }

    /// <summary>
    /// Positions the cross gizmos at the hit through GridUtil.
    /// </summary>
    static private void UpdateCrossGizmos(Vector3 hitPoint, Vector3 hitNormal, GameObject gridParentObject, Vector3 gridOffset, Quaternion gridOrientation)
    {
      GridUtil.UpdateCrossGizmosPlacing(hitPoint, hitNormal, gridParentObject, CUBE_SIDE_SIZE, gridOffset, gridOrientation, false);
    }

    /// <summary>
    /// Turning it off destroys the snapped-cell container.
    /// </summary>
    public bool ShowSnappingCube
    {
      get
      {
        return m_ShowSnappingCube;
      }
      set
      {
        m_ShowSnappingCube = value;
        if (!value)
        {
          GameObject.Destroy(m_SnappedCube);
          m_SnappedCube = null;
        }
      }
    }

    /// <summary>
    /// Turning it off destroys the end cubes, so the second ray has none to hit until they are
    /// rebuilt.
    /// </summary>
    public bool ShowSnappingHelperCubes
    {
      get
      {
        return m_ShowSnappingHelperCubes;
      }
      set
      {
        m_ShowSnappingHelperCubes = value;
        if (!value && m_SnappedCubeNeighboursEnds != null)
        {
          for (int i = 0; i < m_SnappedCubeNeighboursEnds.Length; i++)
          {
            GameObject.Destroy(m_SnappedCubeNeighboursEnds[i]);
            m_SnappedCubeNeighboursEnds[i] = null;
          }
        }
      }
    }

    public bool CanHangInTheAir
    {
      get
      {
        return m_CanHangInTheAir;
      }
    }

    public PlacerBusinessLogic.TerrainRequired RequiredTerrain
    {
      get
      {
        return m_RequiredTerrain;
      }
    }

    public bool ShowSnappingPlane
    {
      get
      {
        return m_ShowSnappingPlane;
      }
      set
      {
        m_ShowSnappingPlane = value;
      }
    }

    public bool ShowRaycastHitPoint
    {
      get
      {
        return m_ShowRaycastHitPoint;
      }
      set
      {
        m_ShowRaycastHitPoint = value;
        if (m_RayCastHitObject)
        {
          UnityEngine.Renderer renderer = m_RayCastHitObject.GetComponent<Renderer>();
          renderer.enabled = value;
        }
      }
    }

    /// <summary>
    /// The final copy in grid mode, since the visible preview eases behind it.
    /// </summary>
    public Vector3 PreviewPosition
    {
      get
      {
        if (m_BuildInGrid)
        {
          return this.m_FinalPreviewObject.transform.position;
        }

        return this.m_PreviewObject.transform.position;
      }
    }

    /// <summary>
    /// In grid mode the getter snaps the rotation to the grid and writes it to the visible preview,
    /// which also resets the mouse sums.
    /// </summary>
    public Quaternion PreviewRotation
    {
      get
      {
        if (m_BuildInGrid)
        {
          m_PreviewObjectParent.transform.rotation = GetAxisAlignedRotation(m_FinalPreviewObjectParent.transform.rotation);
        }
        return m_PreviewObjectParent.transform.rotation;
      }
    }

    /// <summary>
    /// Grid frame: the anchor vehicle's orientation and position, or identity and zero without an
    /// anchor.
    /// </summary>
    public Quaternion InversedGridOrientation
    {
      get
      {
        if (m_Anchor == null)
        {
          return Quaternion.identity;
        }
        return Quaternion.Inverse(m_Anchor.Orientation);
      }
    }

    public Quaternion GridOrientation
    {
      get
      {
        if (m_Anchor == null)
        {
          return Quaternion.identity;
        }
        return m_Anchor.Orientation;
      }
    }

    public Vector3 GridOffset
    {
      get
      {
        if (m_Anchor == null)
        {
          return Vector3.zero;
        }
        return m_Anchor.Position;
      }
    }

    public Entity Anchor
    {
      get
      {
        return m_Anchor;
      }
    }

    public UnityEngine.GameObject GizmoSphere
    {
      get { return m_GizmoSphere; }
    }

    /// <summary>
    /// Shrinks the snapping plane to zero size so it no longer catches rays.
    /// </summary>
    void ResetCollisionPlane()
    {
      if (m_SnappingPlane)
      {
        m_SnappingPlane.transform.localScale = Vector3.zero;
      }
    }

    internal void OnTakeBack()
    {
      this.ResetCollisionPlane();
    }

    /// <summary>
    /// Shows the askew warning when the final copy tilts more than 5 degrees around x or z.
    /// </summary>
    private void CheckValidityOfAskew()
    {
      // Euler angles are 0 to 360, so they are taken as signed: a tilt to 355 is -5, within the limit.
      if (Mathf.Abs(Mathf.DeltaAngle(0f, m_FinalPreviewObjectParent.transform.eulerAngles.x)) > 5f || Mathf.Abs(Mathf.DeltaAngle(0f, m_FinalPreviewObjectParent.transform.eulerAngles.z)) > 5f)
      {
        this.ShowWarning(m_AskewWarning);
      }
    }

    /// <summary>
    /// Checks the voxel at the hit marker against the required terrain. If the database has no
    /// voxel for it, a voxel ray cast downward from the marker decides. A mismatch shows a warning,
    /// but the position stays valid.
    /// </summary>
    private void CheckValidityOfTerrain()
    {
      if (RequiredTerrain == PlacerBusinessLogic.TerrainRequired.ANY)
      {
        return;
      }

      byte voxelWorldType;
      float voxelWorldScale;
      TerrainUtil.GetByteAndFloat(g.World.Engine, m_RayCastHitObject.transform.position, out voxelWorldType, out voxelWorldScale);

      Voxel voxel = g.DB.GetVoxel(voxelWorldType);
      bool rightTypeOfTerrain = false;
      if(voxel != null)
      {
        rightTypeOfTerrain = CheckRequiredTerrain(voxel.VoxelType);
      }
      else
      {
        TerrainEngine.VoxelRaycastHit hit = new TerrainEngine.VoxelRaycastHit();
        bool hitTerrain = TerrainEngine.TerrainRaycaster.Raycast(g.World.Engine, new Ray(m_RayCastHitObject.transform.position, Vector3.down), Mathf.Max(m_MaxDist, m_MaxMouseDeltaToChangeMode), ref hit, 0.5f, true);

        if (hitTerrain)
        {
          rightTypeOfTerrain = CheckRequiredTerrain(hit.VoxelType);
        }
      }
      if (!rightTypeOfTerrain)
      {
        string monitStringBoxKey = string.Empty;
        switch (RequiredTerrain)
        {
          case PlacerBusinessLogic.TerrainRequired.ONLY_SOLID:
            break;
          case PlacerBusinessLogic.TerrainRequired.ONLY_WATER:
            monitStringBoxKey = "placing.generalwarning.onlywater";
            break;
        }
        this.ShowWarning(monitStringBoxKey);
      }
    }

    /// <summary>
    /// Shows a localized warning only when the timer is not running or has expired, then restarts
    /// it with 5, so repeated calls in between are dropped.
    /// </summary>
    void ShowWarning(string warningTextId)
    {
      if (!m_PlacingWarningTimer.IsRunning() || m_PlacingWarningTimer.HasExpired())
      {
        m_PlacingWarningTimer.Start(5);
        ylands.gui.g.ShowWarning(g.LangManager.GetTextValue(warningTextId, false));
      }
    }

    /// <summary>
    /// Validity shown last frame, so outline materials change only on a change.
    /// </summary>
    bool m_LastShowValid;
    bool m_WasEditorCameraRotating;
    /// <summary>
    /// Frames left to hide the preview after the editor camera stops rotating.
    /// </summary>
    int m_HidePreviewAfterCameraRotationNextNFrames = 0;
  }
}
