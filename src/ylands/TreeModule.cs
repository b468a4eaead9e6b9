/*
 * Tracks a tree as STANDING, FALLEN or DESTROYED and reacts to the zero-HP and saw events. A
 * standing tree spawns a new entity from its prototype with the matching top prefab and fires
 * WuCreateFallingTree on it; that update marks the new entity FALLEN and gives it physics. A
 * fallen trunk hit by the same events plays the destroy effect, drops its source elements and is
 * removed from the world. The state is saved as one int. StumpColliderGO is set by
 * WuCreateFallingTree and destroyed by CFallingTree.
 */
using ylands.persistence;
using UnityEngine;

namespace ylands
{
  public class TreeModule : PermanentModuleBase
  {
    const int BinaryFormatVersion = 3;

    public enum TreeState
    {
      STANDING,
      FALLEN,
      DESTROYED
    };

    private GameObject _stumpCollider;
    public GameObject StumpColliderGO { get { return _stumpCollider; } set { _stumpCollider = value; } }

    private TreeState _state;
    public TreeState State { get { return _state; } set { _state = value; } }

    public TreeModule()
    {
    }

    public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
    {
      // For format version 1, one int is skipped. The state is read only for versions above 2, so
      // versions 0 to 2 leave _state at STANDING.
      if (selfFormatVersion > 0 && selfFormatVersion < 2)
      {
        s.ReadInt();
      }
      if (selfFormatVersion > 2)
      {
        _state = (TreeState)s.ReadInt();
      }

      this.RemoveModuleIfObsolete<TreeFacet>(0);
    }

    public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
    {
      s.Write((int)_state);
    }

    public override bool HandleEvent(string type, object data)
    {
      if (type == "_int.zeroHp" || type == "saw")
      {
        switch (_state)
        {
          case TreeState.STANDING:

            // Sets the fall impulse. With a DamageInstance both axes equal the damage, so 30
            // damage pushes along world (30, 0, 30). Otherwise the direction is random, with a
            // length of at most 0.5.
            Vector2 circle = new Vector2();

            if (data is DamageInstance)
            {
              DamageInstance damageInstance = data as DamageInstance;
              circle = new Vector2(damageInstance.Damage, damageInstance.Damage);
            }
            else
            {
              circle = UnityEngine.Random.insideUnitCircle * 0.5f;
            }

            var treeFacet = Entity.Prototype.GetFacet<TreeFacet>();

            // The new entity takes the original's prototype, position and orientation; its
            // SpawnChainBehaviorModule is removed before it is spawned immediately.
            Entity entity = CreateFallingTreePrefab(Entity, treeFacet.TreeTops[EntityUtility.GetPrototypePrefabIndex(Entity)], true);

            WuCreateFallingTree.Fire(entity, circle);
            break;

          case TreeState.FALLEN:
            BreakTree();
            // Only FALLEN returns true here; the other states fall through to base.HandleEvent.
            return true;
        }
      }
      return base.HandleEvent(type, data);
    }

    void BreakTree()
    {
      var facet = Entity.Prototype.GetFacet<TreeFacet>();
      Bounds bounds = Entity.GO.GetBounds();
      Vector3 position = bounds.center;

      // The effect is scaled to a third of the bounds diagonal; a size of (3, 6, 2) has length 7,
      // giving about 2.33.
      EntityUtility.PlayAndReplicateEffect(Entity, g.DB.ArtPresets.DestroyArt, ArtCategory.DEFAULT, position, bounds.size.magnitude / 3.0f);
      ItemUtils.SpawnDropListContents(facet.SourceElements, facet.SourceElements.Length, position, Vector3.zero, 0f);
      Entity.URemoveGO();
      Entity.RemoveFromWorld();
    }

    private Entity CreateFallingTreePrefab(Entity entity, PrefabReference prefab, bool master)
    {
      Entity fallingTreeEntity =
        Entity.Create(entity.Prototype, entity.Position, entity.Orientation, prefab, new PrefabAdornments(), null, uid: default(Yuid));
      fallingTreeEntity.RemoveModule(fallingTreeEntity.GetModule<SpawnChainBehaviorModule>());

      g.SpawnStaticEntity(new SpawnJob(fallingTreeEntity), bSpawnImmediate: true);

      return fallingTreeEntity;
    }

    public override void OnAttach(Entity parent, ref int propertyBufferOffset)
    {
      _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
    }
  }
}
