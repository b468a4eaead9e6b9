/*
 * Drives a ship's visuals from its Boat model. The script swaps hull damage meshes as HP falls and
 * animates masts, spars and the helm. It also warns the player about missing parts. Mast animators
 * and their "Rot_Spar" transforms live in two dictionaries that share the same entity Uid keys.
 * These are filled from objects on the deck surface and updated every frame from the wind.
 * Sail-speed changes reach the script through an event that is subscribed while a model is
 * attached.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands;
using Entity = ylands.Entity;

namespace ylands
{
    public class ShipScript : BoatScript
    {
        private Animator _helmAnimator;

        /// <summary>
        /// Keyed by mast entity Uid. Every entry added here gets an entry with the same key in
        /// _spars, and removal drops both.
        /// </summary>
        private readonly Dictionary<Yuid, Animator> _mastAnimators = new Dictionary<Yuid, Animator>();
        private ShipScriptData _data;

        private readonly Dictionary<Yuid, Transform> _spars = new Dictionary<Yuid, Transform>();
        private const float MIN_SPAR_Y_ROTATION = -25.0f;
        private const float MAX_SPAR_Y_ROTATION = 25.0f;

        /// <summary>
        /// Calls base.Awake first and then caches ShipScriptData, which UpdateHealth reads.
        /// </summary>
        protected new void Awake()
        {
            base.Awake();
            _data = GetComponent<ShipScriptData>();
        }

        protected override void OnModelAttached()
        {
            base.OnModelAttached();
            // Paired with the unsubscribe in OnModelDetached, so a model swap never leaves a
            // second handler attached.
            Boat.OnSailSpeedChange += OnSailSpeedChange;
        }

        protected override void OnModelDetached()
        {
            Boat.OnSailSpeedChange -= OnSailSpeedChange;
            base.OnModelDetached();
        }

        public override void RecalculateObjectsOnSurface()
        {
            // Only adds masts and never removes stale ones. Removal happens in
            // RemoveEntityFromSurface.
            foreach (var entity in Boat.ObjectsOnSurface)
            {
                AddAnimatorToList(entity);
            }
        }

        private void SetDamagedModel(int index)
        {
            // Does nothing if the wanted model is already shown. Otherwise it hides every damage
            // model and then shows the chosen one, so exactly one stays active.
            if (!_data.HullDamageTransforms[index].gameObject.activeInHierarchy)
            {
                for (var i = 0; i < _data.HullDamageTransforms.Length; i++)
                {
                    _data.HullDamageTransforms[i].gameObject.SetActive(false);
                }
                
                _data.HullDamageTransforms[index].gameObject.SetActive(true);
            }
        }

        internal override void UpdateHealth()
        {
            base.UpdateHealth();

            if (!Boat.IsAlive)
            {
                // A dead boat always shows the last, most damaged model.
                if (!_data.HullDamageTransforms[_data.HullDamageTransforms.Length - 1].gameObject.activeInHierarchy)
                    SetDamagedModel(_data.HullDamageTransforms.Length - 1);
                return;
            }
            // Splits MaxHP into equal bands, one per damage model. With 4 models, MaxHP 100 and HP
            // 60: a band is 25, so 4 - 2.4 = 1.6, which truncates to index 1. Full HP gives 0.
            // Very low HP gives 4, which the clamp turns into 3.
            var healthPa = Boat.MaxHP*(1.0f/_data.HullDamageTransforms.Length);
            var damagedModelIndex = (int) (_data.HullDamageTransforms.Length - (Boat.HP/healthPa));
            damagedModelIndex = Mathf.Clamp(damagedModelIndex, 0, _data.HullDamageTransforms.Length - 1);
            SetDamagedModel(damagedModelIndex);
        }

        private void OnSailSpeedChange()
        {
            const int numberOfSpeedCategories = 5;
            
            // Avoid reseting parameters when resetting from speed 1 to 0
            var anim = Boat.Prototype.GetAnimatorParams((ShipMovementType) Motion.SpeedCategoryIndex);
            // Checks only the first enumerated mast animator. If it already has the current
            // category's flag set, all masts are assumed to be up to date.
            if (_mastAnimators.Count > 0 && !string.IsNullOrEmpty(anim) &&
                _mastAnimators.First().Value.GetBool(anim))
                return;

            // Clears all five category flags before setting the current one, so an animator never
            // has two speed states true at once.
            foreach (var animator in _mastAnimators.Values)
            {
                for (var i = 0; i < numberOfSpeedCategories; i++)
                {
                    anim = Boat.Prototype.GetAnimatorParams((ShipMovementType) i);
                    if (!anim.IsNullOrWhitespaces())
                        animator.SetBool(anim, false);
                }
                anim = Boat.Prototype.GetAnimatorParams((ShipMovementType) Motion.SpeedCategoryIndex);
                if (!anim.IsNullOrWhitespaces())
                    animator.SetBool(anim, true);
            }
        }

        private void Update()
        {
            if (_helmAnimator != null)
                UpdateHelmAnimations();
            UpdateMastsRotation();
            UpdateMastsWindParameter();

            if (Boat.IsCurrentlyAvailableToDrive())
            {
            }

            HandleSounds();
            UpdateCurrentVoxel();
        }

        private void UpdateMastsWindParameter()
        {
            foreach (var anim in _mastAnimators)
            {
                // Maps wind force from 0 to 2 onto 0.1 to 1. A force of 1 gives 0.55, and forces
                // above 2 stay at 1.
                anim.Value.SetFloat("Wind", Mathf.Lerp(0.1f, 1, Mathf.InverseLerp(0, 2, CSingleton<WindManager>.Instance.WindForce)));
            }
        }

        private void UpdateMastsRotation()
        {
            foreach (var spar in _spars)
            {
                var trans = spar.Value;
                // Only the Y axis changes. The input is the ship's heading plus the wind
                // direction.
                trans.localEulerAngles = new Vector3(trans.localEulerAngles.x,
                    GetMastRotationY(Boat.Transform.localEulerAngles.y +
                                     CSingleton<WindManager>.Instance.transform.localEulerAngles.y), trans.localEulerAngles.z);
            }
        }

        private float GetMastRotationY(float y)
        {
            // Both euler angles range from 0 to 360, so their sum is below 720 and this reduces it
            // to 0 to 360.
            y %= 360;
            // Between 155 and 205 the spar angle falls linearly from +25 to -25. For example, 170
            // gives 25 - 15 = 10.
            if (y >= 180 - MAX_SPAR_Y_ROTATION && y <= 180 + MAX_SPAR_Y_ROTATION)
                return MAX_SPAR_Y_ROTATION - (y - (180 - MAX_SPAR_Y_ROTATION));
            // Below 25 or above 335 the angle is passed through unchanged, because it already lies
            // within ±25 of zero.
            if ((y + 180)%360 >= 180 - MAX_SPAR_Y_ROTATION && (y + 180)%360 <= 180 + MAX_SPAR_Y_ROTATION)
                return y;
            // Any other angle snaps to the nearer limit: +25 for angles under 180, and 335 (that
            // is, -25) for the rest.
            if (y - MAX_SPAR_Y_ROTATION < 360 - MAX_SPAR_Y_ROTATION - y)
                return MAX_SPAR_Y_ROTATION;

            return 360 - MAX_SPAR_Y_ROTATION;
        }

        public override void HandleMovementStart()
        {
        }

        public override void HandleMovementEnd()
        {
            if (Boat.Helm != null)
            {
                // Checking Helm first matters, because GetHelmAnimator reads Boat.Helm without its
                // own check.
                GetHelmAnimator().SetBool(AnimatorNameHash.IsMoving, false);
            }
        }

        public void UpdateHelmAnimations()
        {
            // Runs only once _helmAnimator has been cached by a GetHelmAnimator call, since Update
            // checks it first. It copies the driver's facing-relative travel velocity into the
            // helm blend parameters.
            if (Boat.ControllingPlayer != null)
            {
                var faceViewVerticalAxis = Boat.ControllingPlayer.FacingRelativeTravelVelocity.y;
                var faceViewHorizontalAxis = Boat.ControllingPlayer.FacingRelativeTravelVelocity.x;
                var animator = GetHelmAnimator();
                animator.SetFloat(AnimatorNameHash.FaceViewVertical, faceViewVerticalAxis);
                animator.SetFloat(AnimatorNameHash.FaceViewHorizontal, faceViewHorizontalAxis);
            }
        }

        private Animator GetHelmAnimator()
        {
            // Fetched on first use and kept afterwards.
            if (_helmAnimator.IsNull())
                _helmAnimator = Boat.Helm.Entity.GO.GetComponent<Animator>();
            return _helmAnimator;
        }

        public override void StartControlAnimation(Player player)
        {
            base.StartControlAnimation(player);
            // Rescans the deck so masts placed since the last scan get animated while the ship is
            // driven.
            RecalculateObjectsOnSurface();
            if (Boat.Helm != null)
            {
                GetHelmAnimator().SetBool(AnimatorNameHash.IsMoving, true);
            }

            Boat.CanMove = true;
        }

        public override void UpdateVehicleControls()
        {
            // Replaces the controls object with a new ShipControls every time it is called.
            Boat.VehicleControls = new ShipControls(Boat);
        }

        private void AddAnimatorToList(Entity entity)
        {
            var partModule = entity.GetModule<ShipPartModule>();
            if (partModule == null)
                return;

            // Only masts are tracked. A duplicate Uid or a missing GameObject is skipped, so Add
            // never throws on a key that already exists.
            if (partModule.Facet.BoatPart != BoatPrototype.Boat_Part.MAST)
                return;

            if (_mastAnimators.ContainsKey(entity.Uid))
                return;

            if (partModule.Entity.GO == null)
                return;
            _mastAnimators.Add(entity.Uid, partModule.Entity.GO.GetComponent<Animator>());
            // The spar is searched for under the mast animator's own transform.
            _spars.Add(entity.Uid, _mastAnimators[entity.Uid].transform.FindChildRecursive("Rot_Spar"));
        }

        public override void OnEntityStored(Entity entity)
        {
            AddAnimatorToList(entity);
            base.OnEntityStored(entity);
        }

        public override void RemoveEntityFromSurface(Entity entity)
        {
            if (!_mastAnimators.ContainsKey(entity.Uid))
                return;
            _mastAnimators.Remove(entity.Uid);
            _spars.Remove(entity.Uid);
        }

        internal Transform DefaultRudderPosition()
        {
            return GetCharacterAnchor();
        }

        #region VehicleMissingPartIWarning

        /// <summary>
        /// Returns true only when a warning was shown. Mandatory parts are checked before suggested
        /// ones. A null MandatoryParts map stops the check entirely, and a part absent from a map
        /// is not treated as missing.
        /// </summary>
        private bool CheckMissingPartAndNotify(BoatPrototype.Boat_Part part)
        {
            if (Boat.MandatoryParts == null)
                return false;

            if (Boat.MandatoryParts.ContainsKey(part) && Boat.MandatoryParts[part] < 1)
            {
                var lm = LanguageManager.Instance;
                string warningText = string.Format(lm.GetTextValue("vehicle.warning.mandatoryPartIsMissing"), lm.GetTextValue(part.GetDescription()));
                ylands.gui.g.ShowWarning(warningText);
                return true;
            }
            if (Boat.SuggestedParts == null)
                return false;

            if (Boat.SuggestedParts.ContainsKey(part) && Boat.SuggestedParts[part] < 1)
            {
                var lm = LanguageManager.Instance;
                string warningText = string.Format(lm.GetTextValue("vehicle.warning.suggestedPartIsMissing"), lm.GetTextValue(part.GetDescription()));
                ylands.gui.g.ShowWarning(warningText);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows at most one warning, in priority order: missing mast, then anchor down, then wind
        /// indicator.
        /// </summary>
        internal override void NotifyAboutMissingParts()
        {
            base.NotifyAboutMissingParts();

            if (CheckMissingPartAndNotify(BoatPrototype.Boat_Part.MAST))
                return;

            if (Boat.IsAnchored)
            {
                ylands.gui.g.ShowWarning(LanguageManager.Instance.GetTextValue("vehicle.warning.anchorIsDown"));
                return;
            }

            if (CheckMissingPartAndNotify(BoatPrototype.Boat_Part.WIND_INDICATOR))
                return;
        }

        #endregion

        protected override Vector2 SetSailorSpeedValues()
        {
            var facingDirection = Boat.FacingDirection;
            return facingDirection;
        }
    }
}
