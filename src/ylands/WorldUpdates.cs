/*
 * Two world updates drive falling trees. WuCreateFallingTree applies itself on the firing side and
 * is dispatched with the impulse. Each receiver repeats Apply, which marks the tree FALLEN, plays
 * the fall effects, changes its layer, adds a rigidbody with an impulse high on the trunk, builds
 * a stump collider and attaches CFallingTree. WuSynchronizeTreeTrunk sends the master's resting
 * pose so receivers blend to it. Each update writes its data after the base fields and reads it
 * back in the same order.
 */
using ylands.persistence;
using UnityEngine;

namespace ylands
{
  public class WuCreateFallingTree : EntityScopedWorldUpdateBase
  {
    private Vector2 _circle;
    private Entity _entity;
    private TreeModule _treeModule;

    public static void Fire(Entity tree, Vector2 circle)
    {
      WuCreateFallingTree wu = new WuCreateFallingTree();
      // Only the id and the impulse are set here; Init resolves the entity and its TreeModule from
      // the id.
      wu._entityId = tree.Uid;
      wu._circle = circle;

      wu.Apply();

      WorldUpdate.Dispatch(wu);
    }

    private bool Init()
    {
      _entity = g.World.GetEntity(_entityId);
      if (_entity != null)
      {
        _treeModule = _entity.GetModule<TreeModule>();
        _treeModule.State = TreeModule.TreeState.FALLEN;
        return true;
      }
      // Apply does nothing when the id no longer resolves to an entity.
      return false;
    }

    void Apply()
    {
      if (!Init())
      {
        return;
      }

      PlayEffects(_entity);
      _entity.GO.SetLayerRecursively(g.Constant.LayerFallingTree);
      CreateRigidBody(_entity, _circle);
      FreezeTimeHelper.OnEntityModelAttached(_entity.GO.GetComponent <CEntityScript>());
      CreateStumpCollider();

      CFallingTree cFallingTree = _entity.GO.AddComponent<CFallingTree>();
      cFallingTree.Init(_entity);
    }

    private void CreateStumpCollider()
    {
      GameObject stumpCollider = new GameObject("Stump Collider");
      stumpCollider.transform.parent = _entity.Transform.parent;
      stumpCollider.transform.position = _entity.Transform.position;

      var sphereCollider = stumpCollider.AddComponent<SphereCollider>();
      Bounds treeBounds = _entity.GO.GetBounds();
      // With extents x 0.6 and z 0.4, size is 0.4, so the radius is 0.2 and the sphere starts 0.4
      // above the trunk origin. It is then lowered in 0.01 steps until its bounds no longer touch
      // the tree's bounds.
      float size = Mathf.Min(treeBounds.extents.x, treeBounds.extents.z);

      sphereCollider.radius = size / 2;
      stumpCollider.transform.Translate(Vector3.up * size);
      stumpCollider.SetLayerRecursively(g.Constant.LayerTerrain);

      while (treeBounds.Intersects(stumpCollider.GetBounds()))
      {
        stumpCollider.transform.Translate(Vector3.down * 0.01f);
      }

      _treeModule.StumpColliderGO = stumpCollider;
    }

    public override bool UpdateClientState(ClientGameState state)
    {
      // Receivers run the same Apply as the firing side, so every peer builds the rigidbody, stump
      // and CFallingTree.
      Apply();

      return base.UpdateClientState(state);
    }

    void CreateRigidBody(Entity fallingTreeEntity, Vector2 force)
    {
      Rigidbody rigidbody = fallingTreeEntity.GO.AddComponent<Rigidbody>();
      rigidbody.ResetCenterOfMass();

      //MASS: 1000
      //DRAG: 0.5
      //ANGULAR DRAG: 2.5
      //USE GRAVITY: TRUE
      //IS KINETIC: FALSE
      //INTERPOLATE: NONE
      //COLLISION DETECTION: DISCRETE
      //FORCE PUSH CONSTRAINTS: NONE
      //SLEEP THRESHOLD: 0.005
      //MAX DEPENETRATION VELOCITY: 0.2
      //MAX ANGULAR VELOCITY: 3
      rigidbody.mass = 1000;
      rigidbody.drag = 0.5f;
      rigidbody.angularDrag = 2.5f;
      rigidbody.maxDepenetrationVelocity = 0.2f;
      rigidbody.maxAngularVelocity = 3;
      // The horizontal impulse is applied at 80% of the bounds height above the entity position,
      // which gives a torque that tips the trunk over.
      rigidbody.AddForceAtPosition(new Vector3(force.x, 0, force.y), fallingTreeEntity.Position + Vector3.up * fallingTreeEntity.GO.GetBounds().size.y * 0.8f, ForceMode.Impulse);
    }

    private void PlayEffects(Entity entity)
    {
      ArtKitBundle artKitBundle = g.DB.ArtPresets.FallingTree;
      EffectUtility.ParticlesLocal(entity.Position, artKitBundle.Default.ParticlesEffectPoint);
      EffectUtility.SoundLocal(entity.Position, artKitBundle.Default.AudioEffectPoint);
    }

    protected override void DoDeserialize(BinaryDeserializer d)
    {
      base.DoDeserialize(d);
      _circle = d.ReadVector2();
    }

    protected override void DoSerialize(BinarySerializer s)
    {
      base.DoSerialize(s);
      s.Write(_circle);
    }
  }

  public class WuSynchronizeTreeTrunk : EntityScopedWorldUpdateBase
  {
    private Vector3 _position;
    private Quaternion _rotation;

    public static void Fire(Entity tree)
    {
      WorldUpdate.Dispatch(new WuSynchronizeTreeTrunk()
      {
        _entityId = tree.Uid,
        _position = tree.Transform.position,
        _rotation = tree.Transform.rotation
      });
    }

    public override bool UpdateClientState(ClientGameState state)
    {
      Entity entity = g.World.GetEntity(_entityId);
      // Assumes the entity id still resolves. The update returns false whether or not the script
      // was found.
      CFallingTree fallingTree = entity.GO.GetComponent<CFallingTree>();

      if (fallingTree != null)
      {
        // The coroutine runs on the CFallingTree component, so it stops if that component is
        // destroyed.
        fallingTree.StartCoroutine(fallingTree.SynchronizePositionAndRotation(_position, _rotation));
      }
      else
      {
        Debug.LogErrorFormat("Unable to resolve CFallingTree script");
      }
      return false;
    }

    protected override void DoSerialize(BinarySerializer s)
    {
      base.DoSerialize(s);
      s.Write(_position);
      s.Write(_rotation);
    }

    protected override void DoDeserialize(BinaryDeserializer d)
    {
      base.DoDeserialize(d);
      // Read in the same order DoSerialize writes them: position, then rotation.
      _position = d.ReadVector3();
      _rotation = d.ReadQuat();
    }
  }
}
