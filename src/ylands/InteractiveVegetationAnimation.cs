using UnityEngine;

namespace ylands
{
    /// <summary>
    /// A plant that sways through its animator. It registers with the vegetation controller,
    /// which turns the animation on and off with the dynamic foliage setting; while the plant is
    /// out of sight its animator rests.
    /// </summary>
    public class InteractiveVegetationAnimation : MonoBehaviour
    {
        public bool visible { get; private set; }

        private Animator _animator;

        void Awake()
        {
            _animator = GetComponentInChildren<Animator>();
        }

        void OnEnable()
        {
            if (VegetationAnimationController.Instance != null)
                VegetationAnimationController.Instance._interactive.Add(this);
            EnableAnimation(visible && VegetationAnimationController.bEnabled);
        }

        void OnDisable()
        {
            if (VegetationAnimationController.Instance != null)
                VegetationAnimationController.Instance._interactive.Remove(this);
        }

        void OnBecameVisible()
        {
            visible = true;
            EnableAnimation(VegetationAnimationController.bEnabled);
        }

        void OnBecameInvisible()
        {
            visible = false;
            EnableAnimation(false);
        }

        public void EnableAnimation(bool enable)
        {
            if (_animator != null)
                _animator.enabled = enable;
        }
    }
}
