/*
 * Binds an animal entity to its Unity object. Awake makes sure the controller, sound, animation
 * and particle components exist and adds a sleep particle. Attaching a model initialises history,
 * sounds and animation, respawns the animal when this is not a client, fetches the network setup
 * and places four bound marker transforms. A static list of enabled instances, kept dense by
 * end-swap removal with each instance holding its own index, lets UpdateAnimalsWithEnabledScript
 * call Animal.Update for unfrozen animals only. Death coroutines play the animation, wait for
 * landing, and on the master swap the animal for a corpse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands.mp;

namespace ylands
{
    public class CAnimalScript : CEntityScript
    {
        public enum ParticleType {
            ZZZ
        }
        /// <summary>
        /// Shared by all animals; the invariant is that slot i holds a script whose
        /// _enabledListIndex is i, so a script can find and remove itself without searching.
        /// </summary>
        protected static List<CAnimalScript> _enabledInstances = new List<CAnimalScript>();
        /// <summary>
        /// -1 means the script is not in the list; OnEnable sets it and OnDisable resets it.
        /// </summary>
        protected int _enabledListIndex = -1;
        
        /// <summary>
        /// Explicit cast of the base entity, so a non-Animal entity throws InvalidCastException
        /// here.
        /// </summary>
        public Animal Animal => (Animal) Entity;



        public CharacterController Controller
        {
            get { return m_Controller; }
        }

        public CAnimalAnimation Animation
        {
            get { return m_Animations; }
        }
        public Transform BackTransform { get; private set; }

        public Transform FrontTransform { get; private set; }

        public Transform FrontLeftTransform { get; private set; }

        public Transform FrontRightTransform { get; private set; }

        protected void OnEnable()
        {
            // The index is read before Add, so it equals the slot the new element lands in.
            _enabledListIndex = _enabledInstances.Count;
            _enabledInstances.Add(this);
        }

        protected void OnDisable()
        {
            // The old slot is kept because whichever instance now fills it must be told its new
            // index.
            var thisIndex = _enabledListIndex;
            if (thisIndex >= 0)
            {
                // After removal the instance now at thisIndex is re-indexed below; e.g. disabling
                // A in [A,B,C] leaves [C,B] and C gets index 0.
                _enabledInstances.RemoveAtViaEndSwap(_enabledListIndex);
                _enabledListIndex = -1;
                // The fix-up is skipped when the removed script was last; e.g. removing slot 2 of
                // three leaves two entries and nothing moved.
                if (_enabledInstances.Count > thisIndex)
                {
                    _enabledInstances[thisIndex]._enabledListIndex = thisIndex;
                }
            }
        }

        /// <summary>
        /// Last state passed to SetFrozen, used so the entity is notified only on a real change.
        /// </summary>
        bool _bFrozen;

        public void SetFrozen(bool bFrozen)
        {
            // Disabling the component fires OnDisable, which takes this animal out of the update
            // list.
            enabled = !bFrozen;

            if (bFrozen != _bFrozen)
            {
                Animal.OnGameObjectEnableChanged(!bFrozen);
            }
            _bFrozen = bFrozen;

            // Runs on every call even if the state is unchanged; NetworkController is assigned in
            // OnModelAttached and cleared on detach, so this needs an attached model.
            NetworkController.entity.Freeze(bFrozen);
        }

        /// <summary>
        /// Must be run with StartCoroutine; after the delay it sets the opposite of the given flag,
        /// not the state that held before the call.
        /// </summary>
        public IEnumerator ToggleFrozenForSeconds(bool bFrozen, float seconds)
        {
            SetFrozen(bFrozen);
            yield return new WaitForSeconds(seconds);
            SetFrozen(!bFrozen);
        }

        IEnumerator _disableCoro = null;

        /// <summary>
        /// Any running timer is stopped first, so only the latest call's restore step runs.
        /// </summary>
        public void DisableAIForSeconds(bool enable, float seconds)
        {
            if (_disableCoro != null)
                StopCoroutine(_disableCoro);

            _disableCoro = DisableAIForSecondsCoro(enable, seconds);
            StartCoroutine(_disableCoro);
        }

        /// <summary>
        /// Sets DisableAI to the given flag, then to its negation after the delay; e.g. (true, 3)
        /// sets it true for three seconds, then false.
        /// </summary>
        IEnumerator DisableAIForSecondsCoro(bool enable, float seconds)
        {
            Animal.DisableAI = enable;
            yield return new WaitForSeconds(seconds);
            Animal.DisableAI = !enable;
        }

        /// <summary>
        /// Only scripts in the enabled list, that is unfrozen animals, get their entity updated.
        /// </summary>
        public static void UpdateAnimalsWithEnabledScript()
        {
            for (var i = 0; i < _enabledInstances.Count; i++ )
                _enabledInstances[i].Animal.Update();
        }

        /// <summary>
        /// In scenario editor mode without a player character form, the editor's show-animals
        /// setting replaces the argument.
        /// </summary>
        public void ShowModel(bool bShow)
        {
            if (g.IsScenarioEditorMode && !CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                bShow = g.Editor.View.ShowAnimals;
            }
        }

        /// <summary>
        /// Taken from the same GameObject in OnModelAttached and set to null in OnModelDetached.
        /// </summary>
        public BoltNpcSetup NetworkController { get; private set; }

        protected override void OnModelAttached()
        {
            base.OnModelAttached();
            // Seeds the position history with the position at attach time.
            Animal.InitHistoryPositions(transform.position);
            m_Sounds.OnModelAttached(Animal);// audio
            Animation.Init();

            // Respawn runs only when this instance is not a client.
            if (!g.IsClient)
                Animal.Respawn();

            NetworkController = GetComponent<ylands.mp.BoltNpcSetup>();

            // The animator starts paused if world time is currently freezing animals.
            Animation.m_Animator.enabled = !g.GameState.World.Time.FreezeAnimals;

            // Measured again on every attach; an existing HelperBounds child is reused and
            // repositioned.
            CountAnimalBounds();

            if (Animal.Prototype.CanDive)
            {
                // Diving animals turn off the CharacterController's collision detection with other
                // bodies.
                m_Controller.detectCollisions = false;
            }
        }

        /// <summary>
        /// Places four markers on the animal's bounding box relative to its root: x and y come from
        /// the box centre, z from its near or far face. E.g. root at origin, bounds (-1,0,-2) to
        /// (1,1,2): Front (0,0.5,2), FrontLeft (-1,0.5,2), FrontRight (1,0.5,2), Back (0,0.5,-2).
        /// </summary>
        protected void CountAnimalBounds()
        {
            Transform transform = this.transform;
            // Bounds are measured with the animal unrotated, so the world offsets match its
            // local axes.
            Quaternion savedRotation = transform.rotation;
            transform.rotation = Quaternion.identity;
            Bounds bounds = GameObjectUtil.GetBounds(gameObject);
            transform.rotation = savedRotation;
            Vector3 agentPos = transform.position;
            Vector3 agentMiddleToBack = new Vector3(bounds.center.x - agentPos.x, bounds.center.y - agentPos.y, bounds.min.z - agentPos.z);
            Vector3 agentMiddleToFront = new Vector3(bounds.center.x - agentPos.x, bounds.center.y - agentPos.y, bounds.max.z - agentPos.z);
            Vector3 agentMiddleToFrontLeft = new Vector3(bounds.min.x - agentPos.x, bounds.center.y - agentPos.y, bounds.max.z - agentPos.z);
            Vector3 agentMiddleToFrontRight = new Vector3(bounds.max.x - agentPos.x, bounds.center.y - agentPos.y, bounds.max.z - agentPos.z);

            // FindChild looks only at direct children by name, which is where the helper is
            // created.
            Transform helperBoundsTransform = transform.FindChild("HelperBounds");
            if (helperBoundsTransform == null)
            {
                GameObject helperBoundsGameObject = new GameObject("HelperBounds");
                // The helper copies the root's rotation before parenting, so its local axes match
                // the animal and the offsets, measured unrotated, land on the right sides.
                helperBoundsGameObject.transform.rotation = this.transform.rotation;
                helperBoundsGameObject.transform.parent = this.transform;
                helperBoundsGameObject.transform.localPosition = Vector3.zero;


                GameObject frontGO = new GameObject("Front");
                FrontTransform = frontGO.transform;
                FrontTransform.parent = helperBoundsGameObject.transform;
                FrontTransform.localPosition = agentMiddleToFront;
                
                GameObject frontLeftGO = new GameObject("FrontLeft");
                FrontLeftTransform = frontLeftGO.transform;
                FrontLeftTransform.parent = helperBoundsGameObject.transform;
                FrontLeftTransform.localPosition = agentMiddleToFrontLeft;

                GameObject frontRightGO = new GameObject("FrontRight");
                FrontRightTransform = frontRightGO.transform;
                FrontRightTransform.parent = helperBoundsGameObject.transform;
                FrontRightTransform.localPosition = agentMiddleToFrontRight;

                GameObject backGO = new GameObject("Back");
                BackTransform = backGO.transform;
                BackTransform.parent = helperBoundsGameObject.transform;
                BackTransform.localPosition = agentMiddleToBack;
            }
            else
            {
                // This branch requires all four named markers to exist under HelperBounds.
                var frontTransform = helperBoundsTransform.FindChild("Front");
                frontTransform.localPosition = agentMiddleToFront;
                FrontTransform = frontTransform;

                var frontLeftTransform = helperBoundsTransform.FindChild("FrontLeft");
                frontLeftTransform.localPosition = agentMiddleToFrontLeft;
                FrontLeftTransform = frontLeftTransform;

                var frontRightTransform = helperBoundsTransform.FindChild("FrontRight");
                frontRightTransform.localPosition = agentMiddleToFrontRight;
                FrontRightTransform = frontRightTransform;

                var backTransform = helperBoundsTransform.FindChild("Back");
                backTransform.localPosition = agentMiddleToBack;
                BackTransform = backTransform;
            }
        }

        /// <summary>
        /// Draws a white line to Front and black lines to the other markers; it needs
        /// CountAnimalBounds to have set the marker transforms.
        /// </summary>
        protected void OnDrawGizmos()
        {
            Gizmos.color = Color.white;

            var zeroPos = transform.position;
            Gizmos.DrawLine(zeroPos, FrontTransform.position);

            Gizmos.color = Color.black;
            Gizmos.DrawLine(zeroPos, FrontLeftTransform.position);
            Gizmos.DrawLine(zeroPos, FrontRightTransform.position);
            Gizmos.DrawLine(zeroPos, BackTransform.position);
        }

        protected override void OnModelDetached()
        {
            // Sound handlers are unhooked before the base detach runs.
            m_Sounds.OnModelDetached(Animal);
            NetworkController = null;

            base.OnModelDetached();
        }

        #region Unity Messages

        protected void Awake()
        {
            m_Controller = gameObject.AddMissingComponent<CharacterController>();
            m_Sounds = gameObject.AddMissingComponent<CAnimalSounds>();
            m_Animations = gameObject.AddMissingComponent<CAnimalAnimation>();

            // Each animal gets its own ZZZ particle instance under it, with emission off until
            // EnableParticle turns it on.
            GameObject zzzParticleGO = Instantiate(Base.Assets.AssetManager.Instance.Load<GameObject>("Prefabs/Particles/ZZZ"));
            zzzParticleGO.name = "ZZZ";
            zzzParticleGO.transform.parent = transform;

            m_zzzParticle = zzzParticleGO.GetComponent<ParticleSystem>();
            var emission = m_zzzParticle.emission;
            emission.enabled = false;

            m_Particles = gameObject.AddMissingComponent<CAnimalParticle>();
            // The particle helper's list is cleared before the ZZZ system is registered.
            m_Particles.ClearParticles();
            m_Particles.AddParticle(m_zzzParticle);


            // Applied after the ZZZ object is parented, so it is moved to the units layer too.
            GameObjectUtil.SetLayerRecursively(gameObject, g.Constant.LayerUnits);
        }

        #endregion Unity Messages

        #region IEnumerators

        /// <summary>
        /// The collider is turned off on every peer; only the master then waits on the animator and
        /// creates the corpse.
        /// </summary>
        protected IEnumerator TransitionToCorpse()
        {
            Animal animalEntity = Animal;

            // Turn off collider
            Collider.enabled = false;

            if (g.IsMaster)
            {

                // wait for transition if it was initiated
                Animator anim = GetComponent<Animator>();
                // The do-while yields at least one frame before the first transition check.
                do
                {
                    yield return null;
                }
                while (anim.IsInTransition(0));

                // wait for the new state to finish
                AnimatorStateInfo state;
                // normalizedTime reaches 1 when one full play of the state ends, so the wait ends
                // after the first pass even if the state loops.
                do
                {
                    yield return null;
                    state = anim.GetCurrentAnimatorStateInfo(0);
                }
                while (state.normalizedTime < 1);

                AnimalPrototype myPrototype = Animal.Prototype;
                if (g.IsMaster)
                {
                    animalEntity.CreateCorpseAndRemove();
                }
            }
        }

        /// <summary>
        /// Distance straight down to terrain or static interactive geometry; positive infinity when
        /// nothing is hit.
        /// </summary>
        private float GetHeightAboveGround()
        {
            Ray r = new Ray(Animal.Transform.position, Vector3.down);
            RaycastHit hit;
            if (Physics.Raycast(r, out hit, float.PositiveInfinity, g.Constant.LayerTerrainMask | g.Constant.MaskAllStaticInteractive))
            {
                return hit.distance;
            }

            return float.PositiveInfinity;
        }

        private IEnumerator DeathCoroutine()
        {
            // This is generally run from OnAnimalDeath, which is called from a handler to OnRestartRequest, hence the GameState is incomplete.  Wait for the next update before operating.
            yield return null;

            m_Animations.PlayDeathAnim();

            // Swimming and diving animals skip the wait for landing.
            if (Animal.CurrentMotionType != Animal.MotionType.Diving && Animal.CurrentMotionType != Animal.MotionType.Swimming)
            {
                // Wait until we're on the ground
                var height = GetHeightAboveGround();
                // Polls every 0.3 s until within 1 unit of the ground; an infinite height, with
                // nothing below, ends the wait at once instead of looping forever.
                while (height > 1f && height != float.PositiveInfinity)
                {
                    height = GetHeightAboveGround();
                    yield return YieldersUtil.WaitForSeconds(0.3f);
                }
            }

            yield return YieldersUtil.WaitForSeconds(0.3f);
            // Only prototypes with a corpse chain turn into a corpse.
            if (Animal.Prototype.CorpseChain != null)
            {
                StartCoroutine(TransitionToCorpse());
            }
        }

        #endregion IEnumerators

        #region Events

        public void OnAnimalDeath()
        {
            StartCoroutine(DeathCoroutine());
        }

        public void OnAIStateChanged(YFSM.States oldState, YFSM.States currentState)
        {
        }

        #endregion Events

        #region Methods



        /// <summary>
        /// Only ZZZ exists; toggling emission leaves particles already emitted to live out their
        /// lifetime.
        /// </summary>
        public void EnableParticle(ParticleType type, bool enabled)
        {
            switch (type) {
                case ParticleType.ZZZ:
                    var emission = m_zzzParticle.emission;
                    emission.enabled = enabled;
                    break;
            }
        }
        #endregion Methods

        private CharacterController m_Controller;
        private CAnimalSounds m_Sounds;
        private CAnimalAnimation m_Animations;
        private ParticleSystem m_zzzParticle;
        private CAnimalParticle m_Particles;
    }
}
