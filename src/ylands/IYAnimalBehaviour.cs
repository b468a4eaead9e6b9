using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Animal behaviors are responsible for updating animal's AI.
    /// Each animal type instance has its own behavior instance.
    /// </summary>
    public interface IYAnimalBehaviour
    {
        /// <summary>
        /// UnityEngine.MonoBehaviour's Start()
        /// </summary>
        void Start();

        /// <summary>
        /// Run animal behavior (update FSM, movement etc.)
        /// </summary>
        /// <param name="updatedHistoryPosition">
        /// Whether position history was updated in this frame.
        /// Only hosts update position history, not clients.
        /// </param>
        void Update(bool updatedHistoryPosition);

        /// <summary>
        /// Gets the animal behavior's move direction.
        /// </summary>
        Vector3 MoveDirection { get; }

        /// <summary>
        /// Gets the animal behavior's move speed.
        /// </summary>
        float MoveSpeed { get; }

        /// <summary>
        /// Gets the animal behavior's current jump permission.
        /// </summary>
        bool CanJump { get; }

        /// <summary>
        /// Called when GameObject of the animal is also enabled or disabled
        /// </summary>
        void OnGameObjectEnableChanged(bool enable);

        /// <summary>
        /// State the FSM is currently in.
        /// </summary>
        YFSM.States CurrentStateID { get; }

        /// <summary>
        /// Write-only property; sets the state the FSM starts in.
        /// </summary>
        YFSM.States InitState { set; }

        /// <summary>
        /// Name of the current state, intended for display or logging.
        /// </summary>
        string GetCurrentStateName();
    }
}
