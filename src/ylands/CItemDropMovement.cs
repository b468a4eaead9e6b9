/*
 * Animates an object dropping onto the surface below it without physics, by attaching a temporary
 * component that applies a simple gravity step every frame. Both SimulateFall overloads set the
 * component up through InitializeGameobject. On its first Update the component raycasts down for a
 * rest point, which may be raised for light sources and offset by the item's render bounds. Update
 * then moves the object until it passes that point, snaps it there and, unless told otherwise,
 * casts again so it can follow a surface that moved more than 0.1 units. On landing it syncs the
 * entity, may play contact effects, invokes the callback, clears the entity's SimulateFall flag
 * and destroys itself.
 */
using System;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
  public class CItemDropMovement : MonoBehaviour
  {
    private const float c_VelocityStartY = 3f;
    /// <summary>
    /// Vertical speed in units per second, positive upward; Update lowers it by 9.8 every second.
    /// </summary>
    private float _velocityY;
    private Entity _entity;
    /// <summary>
    /// Stays false until a rest point is found; until then Update retries the cast each frame and
    /// the object does not move.
    /// </summary>
    public bool _castedInitialPosition;
    private bool _elevateLightSources;
    /// <summary>
    /// World point the object stops at, before the offset is added; Update replaces it when the
    /// surface below has moved.
    /// </summary>
    public Vector3 _restPosition;
    /// <summary>
    /// Added to _restPosition when snapping; it is zero unless item bounds were found, in which
    /// case SnapToSurface fills it from the hit normal.
    /// </summary>
    private Vector3 _restPositionOffset;
    private bool _bHaveItemBounds;
    private Bounds _itemBounds;
    private Vector3 _itemPrefabBase;
    private Callback _onLanded;
    /// <summary>
    /// When true, the object stops at the first cast point and never re-checks the surface below.
    /// </summary>
    public bool _onlyFallToInitialRestPosition;
    public bool _ommitContactFeedback;
    /// <summary>
    /// Height when the rest point was first found; it is compared with the landing height to decide
    /// whether contact effects play.
    /// </summary>
    private float _startingY;

    public bool IsFalling
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Returns null and adds nothing when the object has a gravity-driven rigidbody (logged as an
    /// error) or already carries this component, so callers must check for null. Otherwise it sets
    /// the starting state: an optional random lift of 0.1 to 1.0 units (0.6 plus a value from -0.5
    /// to 0.4), an upward speed of 3 unless bOnlyFall is set, and the item's render bounds when
    /// snapping by bounds was requested.
    /// </summary>
    private static CItemDropMovement InitializeGameobject(
      PrefabReference basePrefab,
      GameObject go,
      bool bOnlyFall,
      bool bElevateInitialPosition,
      bool bSnapBasedOnItemBounds,
      Callback onLanded)
    {
      Rigidbody rigidBody = go.GetComponentInChildren<Rigidbody>();
      if ((UnityEngine.Object) rigidBody != (UnityEngine.Object) null && rigidBody.useGravity)
      {
        UnityEngine.Debug.LogErrorFormat("SimulatedFall on rigid body object: {0}", (object) go.name);
        return (CItemDropMovement) null;
      }
      CItemDropMovement existingMovement = go.GetComponent<CItemDropMovement>();
      if ((bool) (UnityEngine.Object) existingMovement)
        return (CItemDropMovement) null;
      CItemDropMovement movement = go.AddComponent<CItemDropMovement>();
      movement._onLanded = onLanded;
      if (bElevateInitialPosition)
        movement.transform.position += Vector3.up * (0.6f + UnityEngine.Random.Range(-0.5f, 0.4f));
      movement._velocityY = 0.0f;
      if (!bOnlyFall)
      {
        movement._velocityY = 3f;
        if ((double) movement._restPosition.y > 500.0)
          movement._velocityY += 1f / 1000f;
      }
      if (bSnapBasedOnItemBounds)
        movement._bHaveItemBounds = ItemUtils.GetTransformRelativeRenderBounds(basePrefab.Prefab, out movement._itemBounds, out movement._itemPrefabBase);
      return movement;
    }

    public static CItemDropMovement SimulateFall(
      PrefabReference basePrefab,
      GameObject go,
      bool bOnlyFall = false,
      bool bElevateInitialPosition = true,
      bool bSnapBasedOnItemBounds = false,
      Callback onLanded = default (Callback))
    {
      CItemDropMovement movement = CItemDropMovement.InitializeGameobject(basePrefab, go, bOnlyFall, bElevateInitialPosition, bSnapBasedOnItemBounds, onLanded);
      if (!(bool) (UnityEngine.Object) movement)
        return (CItemDropMovement) null;
      // Light elevation is used only when a Light exists among the object's children.
      movement._elevateLightSources = (UnityEngine.Object) go.GetComponentInChildren<Light>() != (UnityEngine.Object) null;
      return movement;
    }

    public static CItemDropMovement SimulateFall(
      Entity entity,
      bool bOnlyFall = false,
      bool bElevateInitialPosition = true,
      bool bSnapBasedOnItemBounds = false,
      Callback onLanded = default (Callback))
    {
      // The entity overload also marks the entity with SimulateFall, which Update clears on
      // landing, and reads light elevation from the prototype's HasLightSources.
      CItemDropMovement movement = CItemDropMovement.InitializeGameobject(entity.Prefab, entity.GO, bOnlyFall, bElevateInitialPosition, bSnapBasedOnItemBounds, onLanded);
      if (!(bool) (UnityEngine.Object) movement)
        return (CItemDropMovement) null;
      entity._SetFlag(EntityFlags.SimulateFall, true);
      movement._entity = entity;
      movement._elevateLightSources = entity.Prototype.HasLightSources;
      return movement;
    }

    /// <summary>
    /// Returns false, leaving the object in place this frame, only when RaycastRestPosition reports
    /// no hit.
    /// </summary>
    private bool CastInitialPosition()
    {
      RaycastHit hit;
      if (this.RaycastRestPosition(out hit))
      {
        this._restPosition = hit.point;
        this._castedInitialPosition = true;
      }
      else
        return false;
      // The rest point is raised for lights before SnapToSurface computes the bounds offset.
      this.ElevateLightSources(this._restPosition, out this._restPosition);
      this._restPositionOffset = Vector3.zero;
      if (this._bHaveItemBounds)
      {
        Quaternion rotation;
        ItemUtils.SnapToSurface(this._itemBounds, this._itemPrefabBase, hit.normal, ref this._restPositionOffset, out rotation);
      }
      // Recorded after the initial lift, so that lift counts toward the drop height checked on
      // landing.
      this._startingY = this.transform.position.y;
      return true;
    }

    private void ElevateLightSources(Vector3 position, out Vector3 elevatedPosition)
    {
      elevatedPosition = position;
      if (!this._elevateLightSources)
        return;
      ItemUtils.ElevateLightSourcesAboveTerrain(this.gameObject, position, out elevatedPosition);
    }

    /// <summary>
    /// Casts 500 units down from 0.1 above the object against terrain and static interactive
    /// layers, skipping the object's own children. On a miss it tries the terrain engine's own
    /// downward ray, and failing that it uses height 0 under the object with an up normal, so an
    /// empty space below still yields a rest point.
    /// </summary>
    private bool RaycastRestPosition(out RaycastHit hit)
    {
      Vector3 position = this.transform.position + Vector3.up * 0.1f;
      int mask = g.Constant.LayerTerrainMask | g.Constant.MaskAllStaticInteractive;
      hit = new RaycastHit();
      bool hitSurface = RaycastUtility.RaycastFirstNotChildOf(position, Vector3.down, 500f, mask, true, this.transform, ref hit);
      if (!hitSurface)
      {
        WorldEngine engine = g.World.Engine;
        Vector3 intersectionPoint;
        Vector3 intersectionNormal;
        if (engine != null && TerrainRaycaster.RaycastVectorDown(engine, position, out intersectionPoint, out intersectionNormal, false))
        {
          hit.point = intersectionPoint;
          hit.normal = intersectionNormal;
          return true;
        }
        hit.point = new Vector3(position.x, 0.0f, position.z);
        hit.normal = Vector3.up;
        return true;
      }
      return hitSurface;
    }

    private void Update()
    {
      if (!this._castedInitialPosition && !this.CastInitialPosition())
        return;
      // Speed is updated before position. Starting at 3 with gravity 9.8, the object rises for
      // about 0.31 s before it starts falling.
      this._velocityY += Time.deltaTime * -9.8f;
      Vector3 position = this.transform.position;
      position.y += this._velocityY * Time.deltaTime;
      this.transform.position = position;
      Collider collider = (Collider) null;
      // Falling continues while the object is still above the rest point plus its offset.
      if ((double) position.y >= (double) this._restPosition.y + (double) this._restPositionOffset.y)
        return;
      // Snapping onto the target removes any overshoot from the last frame's step.
      this.transform.position = this._restPosition + this._restPositionOffset;
      // If the fresh surface point is more than 0.1 away from the stored one, the target is
      // replaced and the method returns without landing. The object then keeps falling from the
      // old target on later frames.
      if (!this._onlyFallToInitialRestPosition)
      {
        RaycastHit hit;
        if (this.RaycastRestPosition(out hit))
        {
          Vector3 elevatedPosition = hit.point;
          this.ElevateLightSources(elevatedPosition, out elevatedPosition);
          if ((double) Vector3.Distance(elevatedPosition, this._restPosition) > 0.100000001490116)
          {
            this._restPosition = elevatedPosition;
            if (this._bHaveItemBounds)
            {
              this._restPositionOffset = Vector3.zero;
              Quaternion rotation;
              ItemUtils.SnapToSurface(this._itemBounds, this._itemPrefabBase, hit.normal, ref this._restPositionOffset, out rotation);
            }
            return;
          }
        }
        else
          UnityEngine.Debug.LogError((object) "No object below entity");
      }
      // The final transform is copied into the entity's data only while its game object still
      // exists.
      if (this._entity != null && (UnityEngine.Object) this._entity.GO != (UnityEngine.Object) null)
        this._entity._LoadDataFromTransform();
      // Contact effects play only when they are not suppressed and the object ended more than 0.1
      // below its starting height, so a hop back to the same level plays nothing.
      if (!this._ommitContactFeedback && (double) this._startingY - (double) this.transform.position.y > 0.1)
      {
        ArtKitBundle dropContactArt = g.DB.ArtPresets.DropContactArt;
        ArtCategory fromArtCategory = this._entity != null ? this._entity.Prototype.ArtCategory : ArtCategory.DEFAULT;
        ArtCategory toArtCategory = ArtCategory.DEFAULT;
        // With no collider recorded, the target art category comes from the terrain at the rest
        // point, or stays DEFAULT when there is no terrain engine.
        if ((UnityEngine.Object) collider == (UnityEngine.Object) null || collider.gameObject.layer == g.Constant.LayerTerrain)
        {
          WorldEngine engine = g.World.Engine;
          if (engine != null)
            toArtCategory = TerrainUtil.GetArtCategoryAt(engine, this._restPosition);
        }
        else
          toArtCategory = EntityUtility.GetEntityArt(collider.GetComponent<CEntityScript>().Entity);
        // The particle and sound effects are chosen by the pair of categories: the dropped item's
        // and the surface's.
        ArtKit artKit = dropContactArt.Get(fromArtCategory, toArtCategory);
        EffectUtility.ParticlesLocal(this._restPosition, artKit.ParticlesEffectPoint, null, 1f);
        EffectUtility.SoundLocal(this._restPosition, artKit.AudioEffectPoint, -1, this._entity, 0.25f);
      }
      // The component is disabled before Destroy so Update stops at once; Destroy removes it at
      // the end of the frame.
      this._onLanded.Invoke();
      if (this._entity != null)
        this._entity._SetFlag(EntityFlags.SimulateFall, false);
      this.enabled = false;
      UnityEngine.Object.Destroy((UnityEngine.Object) this);
    }
  }
}
