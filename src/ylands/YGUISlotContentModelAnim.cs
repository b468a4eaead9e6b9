/*
 * Rocks a model back and forth around its local up axis while rotation is enabled, or sets it and
 * its descendants to fixed angles when rotation is off. OnEnable and the EnableRotation setter
 * make the same choice: start the Rotate coroutine or call ResetRotation. The coroutine takes the
 * current local rotation as the rest pose, then keeps slerping toward a new yaw offset from that
 * pose. m_t is the shared progress value, and assigning InitRot sets it to 1 so the running loop
 * ends its swing and picks a new target.
 */
using System.Collections;
using UnityEngine;

namespace ylands
{
  public class YGUISlotContentModelAnim : MonoBehaviour
  {
    private Quaternion m_InitRot;
    private bool enabledRotation = true;
    private Transform m_Transform;
    private Quaternion m_TargetRot;
    private float m_t;
    private float m_lastRot;

    public Quaternion InitRot
    {
      set
      {
        // Assigning the pose it already has does nothing, so repeated assignments do not interrupt
        // the swing in progress.
        if (!(this.m_InitRot != value))
          return;
        if (this.enabledRotation)
        {
          this.m_InitRot = value;
          this.m_TargetRot = this.m_InitRot;
          if ((Object) this.m_Transform == (Object) null)
            this.m_Transform = this.transform;
          this.m_Transform.localRotation = this.m_InitRot;
        }
        else
        {
          this.m_Transform.localRotation = Quaternion.identity;
          this.ResetChildrenRotation(this.m_Transform);
        }
        // With m_t at 1, a running Rotate loop leaves its slerp on the next frame. It snaps to
        // m_TargetRot, which the enabled branch set to the new pose, and starts a fresh swing from
        // there.
        this.m_t = 1f;
      }
    }

    private void OnEnable()
    {
      // Any running swing is stopped first, so switching modes cannot leave two Rotate coroutines
      // writing the same transform.
      this.StopAllCoroutines();
      if (this.enabledRotation)
        this.StartCoroutine(this.Rotate());
      else
        this.ResetRotation();
    }

    private void OnDisable()
    {
      this.StopAllCoroutines();
    }

    public bool EnableRotation
    {
      set
      {
        if (this.enabledRotation == value)
          return;
        this.enabledRotation = value;
        this.OnEnable();
      }
    }

    /// <summary>
    /// The rest pose becomes identity. The root gets zero angles, direct children get a 180° yaw,
    /// and every deeper descendant gets zero angles.
    /// </summary>
    private void ResetRotation()
    {
      this.m_TargetRot = this.m_InitRot = Quaternion.identity;
      if ((Object) this.m_Transform == (Object) null)
        this.m_Transform = this.transform;
      this.m_Transform.localEulerAngles = Vector3.zero;
      foreach (Transform transform in this.m_Transform)
      {
        transform.localEulerAngles = new Vector3(0.0f, 180f, 0.0f);
        this.ResetChildrenRotation(transform);
      }
    }

    private void ResetChildrenRotation(Transform parent)
    {
      foreach (Transform transform in parent)
      {
        transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        this.ResetChildrenRotation(transform);
      }
    }

    private IEnumerator Rotate()
    {
      this.m_Transform = this.transform;
      this.m_InitRot = this.m_Transform.localRotation;
      this.m_t = Random.value;
      while (true)
      {
        Quaternion init = this.m_Transform.localRotation;
        // The integer Random.Range excludes its upper bound, so rot starts in -15..14. Pushing it
        // 10 away from zero gives -25..-10 or 10..24 degrees; for example, -3 becomes -13 and 0
        // becomes 10.
        float rot = (float) Random.Range(-15, 15);
        rot = rot >= 0.0f ? rot + 10f : rot - 10f;
        // The sign is flipped against the previous swing so the model alternates sides. On the
        // first pass m_lastRot is 0, so either side is kept.
        if (this.m_lastRot > 0.0f && rot > 0.0f)
          rot = -rot;
        if (this.m_lastRot < 0.0f && rot < 0.0f)
          rot = -rot;
        this.m_lastRot = rot;
        this.m_TargetRot = this.m_InitRot;
        this.m_TargetRot = Quaternion.AngleAxis(rot, Vector3.up) * this.m_TargetRot;
        // m_t grows by half the frame time, so a swing from 0 to 1 takes about two seconds. The
        // first swing starts at a random m_t, so slots do not move in step.
        while (this.m_t < 1.0f)
        {
          this.m_Transform.localRotation = Quaternion.Slerp(init, this.m_TargetRot, this.m_t);
          this.m_t += Time.deltaTime * 0.5f;
          yield return (object) null;
        }
        this.m_Transform.localRotation = this.m_TargetRot;
        this.m_t = 0.0f;
      }
    }
  }
}
