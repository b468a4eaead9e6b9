/*
 * Turns a flag to trail behind the wind each frame and feeds the wind strength to the flag's
 * animator.
 */
using UnityEngine;
using ylands;

namespace ylands
{
    public class WindIndicator : MonoBehaviour
    {
        public Transform FlagTransform;

        private Animator _flagAnimator;
        public const float MAX_WIND = 2;


        private void Start()
        {
            _flagAnimator = FlagTransform.GetComponent<Animator>();
        }

        private void Update()
        {
            if (CSingleton<WindManager>.Instance != null)
            {
                // Points the flag opposite the wind's forward direction.
                FlagTransform.forward = -CSingleton<WindManager>.Instance.transform.forward;
                SetWindParams(1f);
            }
        }

        internal void SetWindParams(float movingCoef)
        {
            // Maps wind force from 0 to MAX_WIND onto 0.1 to 1, then scales it. A force of 1 with
            // coefficient 1 gives 0.55.
            var wind = Mathf.Lerp(0.1f, 1, Mathf.InverseLerp(0, MAX_WIND, CSingleton<WindManager>.Instance.WindForce)) * movingCoef;
            _flagAnimator.SetFloat("Wind", wind);
        }
    }
}
