/*
 * Plays the object's death animation at very high speed until its current state finishes, waits
 * half a second, then deactivates the object and removes both its Animator and this component.
 */
using System.Collections;
using UnityEngine;

namespace ylands
{
    class CEnterDeathStateHelper : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(SetupDeathTransforms());
        }

        IEnumerator SetupDeathTransforms()
        {
            Animator anim = GetComponent<Animator>();
            // AlwaysAnimate keeps the animator updating while off screen, so the wait on
            // normalizedTime can end.
            anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            anim.speed = 1000f;
            anim.SetBool("Death", true);

            do
            {
                yield return null;
            } while (anim.IsInTransition(0));

            AnimatorStateInfo state;
            do
            {
                yield return null;
                state = anim.GetCurrentAnimatorStateInfo(0);
            } while (state.normalizedTime < 1f);

            yield return YieldersUtil.WaitForSeconds(0.5f);
            gameObject.SetActive(false);
            DestroyImmediate(anim);
            DestroyImmediate(this);
        }
    }
}
