/*
 * Simulates a tree trunk after it starts falling. Each frame it reloads the entity's data from its
 * transform. After a 3-second grace period it plays one impact sound the first time the speed
 * drops. Once the speed is under 0.1, it moves the trunk to the static-interactive layer. On the
 * master it then broadcasts the resting pose through WuSynchronizeTreeTrunk and schedules the
 * removal of the stump collider, the rigidbody and itself. Receivers blend to that pose in
 * SynchronizePositionAndRotation and schedule the same removal. Init must run before the first
 * Update, because Update reads _tree and _rb.
 */
using UnityEngine;

namespace ylands
{
  public class CFallingTree : MonoBehaviour
  {
    private Entity _tree;
    private Transform _treeTransform;
    /// <summary>
    /// Real seconds accumulated from YTime.RealDt since this component began updating.
    /// </summary>
    private float _sumDeltaTime;
    private Rigidbody _rb;
    private float _previousSpeed;
    private bool _impactSoundPlayed;
    private const float INITIAL_TIMEOUT = 3;
    /// <summary>
    /// Set only on the master once the pose has been broadcast, so the rest check fires the update
    /// and the removal coroutine only once.
    /// </summary>
    private bool _treeDone;

    public void Init(Entity tree)
    {
      _tree = tree;
      _treeTransform = tree.GO.transform;
      _rb = _treeTransform.GetComponent<Rigidbody>();
    }

    private void Update()
    {
      _tree._LoadDataFromTransform();

      _sumDeltaTime += YTime.RealDt;
      float currentSpeed = _rb.velocity.magnitude;

      // The first 3 seconds are skipped, while the trunk is still gathering speed from the initial
      // impulse.
      if (_sumDeltaTime >= INITIAL_TIMEOUT && !_treeDone)
      {
        // A speed lower than the previous frame's, for example 4.2 falling to 3.1, counts as the
        // first impact; the flag limits the sound to one play.
        if (!_impactSoundPlayed && _previousSpeed > currentSpeed)
        {
          PlayImpactSound();
          _impactSoundPlayed = true;
        }

        if (currentSpeed < 0.1f)
        {
          _treeTransform.gameObject.SetLayerRecursively(g.Constant.LayerStaticInteractive);

          if (g.IsMaster)
          {
            WuSynchronizeTreeTrunk.Fire(_tree);
            _treeDone = true;
            StartCoroutine(DestroyAfterTime(2));
          }
        }
      }

      // Stored after the checks, so the next frame compares its speed against this frame's.
      _previousSpeed = currentSpeed;
    }

    private System.Collections.IEnumerator DestroyAfterTime(float time)
    {
      yield return YieldersUtil.WaitForSeconds(time);

      Destroy(_tree.GetModule<TreeModule>().StumpColliderGO);
      Destroy(_rb);
      Destroy(this);
    }

    private void PlayImpactSound()
    {
      Bounds bounds = gameObject.GetBounds();
      Vector3 treeCenter = bounds.center;

      RaycastHit hit;

      // The sound plays only if a ray straight down from the bounds center hits the
      // terrain-or-building mask. It is played at the transform position, not at the hit point.
      if (Physics.Raycast(treeCenter, Vector3.down, out hit, float.MaxValue, g.Constant.LayerTerrainOrBuildingMask))
      {
        ArtKitBundle artKitBundle = g.DB.ArtPresets.TreeFallImpact;
        EffectUtility.SoundLocal(_treeTransform.position, artKitBundle.Default.AudioEffectPoint);
      }
    }

    Quaternion _startRot;
    Vector3 _startPos;

    public System.Collections.IEnumerator SynchronizePositionAndRotation(Vector3 position, Quaternion rotation)
    {
      _startRot = _treeTransform.rotation;
      _startPos = _treeTransform.position;

      _syncTime = 0;

      // _syncTime grows by real frame time, so the blend takes about one second. The assignments
      // after the loop place the trunk exactly on the target, because the last step can pass 1.
      while (_syncTime < 1)
      {
        _syncTime += YTime.RealDt;
        _treeTransform.position = Vector3.Lerp(_startPos, position, _syncTime);
        _treeTransform.rotation = Quaternion.Slerp(_startRot, rotation, _syncTime);
        yield return null;
      }
      _treeTransform.position = position;
      _treeTransform.rotation = rotation;

      StartCoroutine(DestroyAfterTime(2));
    }

    float _syncTime = 0;
  }
}
