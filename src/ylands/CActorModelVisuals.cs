/*
 * Drives the visible look of a character rig: it fills ten attachment slots with equipment, hair
 * and body-part meshes, controls whether they render and cast shadows, and copies all of this onto
 * "mirror" rigs. Skinned slots swap the mesh and material on an existing SkinnedMeshRenderer of
 * the rig, while linked slots instantiate a prefab under a bone. Each slot change calls
 * PropagateToMirrors, so mirrors receive a copy of whatever the source slot now holds. Body, head,
 * hair and skin-colour setters update _bodyDescriptor, apply the change locally and then repeat it
 * on every entry in _mirrors. Awake must run before any other call, because it builds the slots
 * and fixes the slot order that mirror pairing depends on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public class CActorModelVisuals : MonoBehaviour
    {
        /// <summary>
        /// Common base for one attachment point. It keeps a hide counter and a shadow mode that are
        /// turned into renderer state only when UpdateContentVisibility runs.
        /// </summary>
        private abstract class AttachmentSlot
        {
            /// <summary>
            /// Number of outstanding hide requests. Content is visible only while this is 0.
            /// </summary>
            public int _hideCount;

            public CActorModelVisuals Parent { get; protected set; }

            public abstract void Clear();

            public abstract void PropagateToMirrors(int begin, int end);

            public abstract void AddMirror(AttachmentSlot mirror);

            public abstract void RemoveMirror(AttachmentSlot mirror);

            /// <summary>
            /// Hiding adds one request. Showing removes one, or all of them when bEnforce is set.
            /// For example, two hides give a count of 2, one normal show leaves 1 and the content
            /// stays hidden, and an enforced show drops it to 0. Mathf.Max keeps a show on an
            /// already visible slot at 0. This affects only this slot and not its mirrors.
            /// </summary>
            public void ShowContent(bool bShow, bool bEnforce)
            {
                if (!bShow)
                {
                    _hideCount++;
                }
                else
                {
                    _hideCount = Mathf.Max(0, _hideCount - (bEnforce ? _hideCount : 1));
                }
                UpdateContentVisibility();
            }

            public abstract void UpdateContentVisibility();

            /// <summary>
            /// Converts the slot's RenderMode into Unity's ShadowCastingMode. Any unlisted value
            /// falls back to On.
            /// </summary>
            public UnityEngine.Rendering.ShadowCastingMode UpdateShadowVisibility()
            {
                switch (CurrentShadowMode)
                {
                    case RenderMode.NO_SHADOW:
                        return UnityEngine.Rendering.ShadowCastingMode.Off;
                    case RenderMode.ON:
                        return UnityEngine.Rendering.ShadowCastingMode.On;
                    case RenderMode.ONLY_SHADOW:
                        return UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                    default:
                        return UnityEngine.Rendering.ShadowCastingMode.On;
                }
            }

            public PrefabAdornments Adornments { get; protected set; }

            public bool IsShown => _hideCount == 0;

            /// <summary>
            /// Only read by UpdateContentVisibility, so after changing it, call
            /// UpdateContentVisibility or ShowContent before the renderer reflects the new mode.
            /// </summary>
            public RenderMode CurrentShadowMode { get; set; }

            public enum RenderMode
            {
                ON,
                NO_SHADOW,
                ONLY_SHADOW
            }
        }

        /// <summary>
        /// Adds typed mirror lists so that each slot only mirrors slots of its own kind. Passing a
        /// slot of the other kind makes the cast throw InvalidCastException.
        /// </summary>
        private abstract class AttachmentSlotBase<T> : AttachmentSlot where T : AttachmentSlotBase<T>
        {
            public override void AddMirror(AttachmentSlot mirror)
            {
                Mirrors.Add((T)mirror);
                // Pushes the current content only to the newly added mirror, the range [Count-1,
                // Count), rather than to every mirror again.
                PropagateToMirrors(Mirrors.Count - 1, Mirrors.Count);
            }

            public override void RemoveMirror(AttachmentSlot mirror)
            {
                // The removed mirror keeps whatever content it last received.
                Mirrors.Remove((T)mirror);
            }

            public List<T> Mirrors = new List<T>();
        }

        private static bool IsLinked(VisualSlot slot)
        {
            return slot == VisualSlot._BEGIN || slot == VisualSlot.HEAD || slot == VisualSlot.BACK;
        }

        /// <summary>
        /// Picks the hair model for the current head and hair type. It uses the headgear-compatible
        /// model only while headgear is both present and shown. DoSetHairObject skips the rebuild
        /// when that model is already in place.
        /// </summary>
        private void UpdateHairVisibility()
        {
            var headgearActive = HeadGear.IsShown && HeadGear.Content != null;
            var variant = VariantSet.HeadVariants[BodyDescriptor.HeadType].HairVariants[_bodyDescriptor.HairType];
            var hairObject = headgearActive ? variant.ModelWithHeadgear : variant.Model;
            DoSetHairObject(hairObject);
        }

        public void EnableRenderers(bool show, bool enforce)
        {
            // Changes the hide counter of every slot, including hair and headgear, not just the
            // body meshes.
            foreach (var attachmentSlot in _attachments)
            {
                attachmentSlot.ShowContent(show, enforce);
            }
        }

        public CActorModelVisuals CurrentlyMirroring { get; private set; }

        /// <summary>
        /// Does nothing when the mirror already mirrors this instance. Otherwise the mirror
        /// first leaves whatever it currently mirrors. Slots are paired by index, which relies on
        /// both instances having built _attachments in the same order in Awake.
        /// </summary>
        public void AddMirror(CActorModelVisuals mirror)
        {
            // Joining repeatedly is a no-op, so slots are never paired twice.
            if (mirror.CurrentlyMirroring == this)
            {
                return;
            }
            if (mirror.CurrentlyMirroring != null)
            {
                mirror.CurrentlyMirroring.RemoveMirror(mirror);
            }
            // Each slot-level AddMirror immediately copies this slot's content into the mirror's
            // matching slot, including the hair instance.
            _mirrors.Add(mirror);
            for (int i = 0; i < _attachments.Count; i++)
            {
                _attachments[i].AddMirror(mirror._attachments[i]);
            }
            mirror._bodyDescriptor = _bodyDescriptor;
            // Gives the mirror the same hair model reference before UpdateHairVisibility runs. The
            // mirror's DoSetHairObject then sees no change and keeps the hair it just received
            // through the slot, instead of instantiating another copy.
            mirror._currentHairObject = _currentHairObject;
            mirror.SkinColor = SkinColor;
            mirror.SetBodyType(_bodyDescriptor.BodyType);
            mirror.UpdateHairVisibility();
            mirror.AdjustHeadgearToHeadType();
            // Skin colour is applied explicitly here because the descriptor was copied directly
            // rather than through the setters.
            mirror.ApplyCurrentSkinColor();
            mirror.CurrentlyMirroring = this;
        }

        public void RemoveMirror(CActorModelVisuals mirror)
        {
            // Ignores instances that mirror some other source or nothing at all.
            if (mirror.CurrentlyMirroring != this)
            {
                return;
            }
            _mirrors.Remove(mirror);
            for (int i = 0; i < _attachments.Count; i++)
            {
                _attachments[i].RemoveMirror(mirror._attachments[i]);
            }
            mirror.CurrentlyMirroring = null;
        }

        /// <summary>
        /// Indexed by the stored body type, which SetBodyType keeps within the bounds of Instances.
        /// </summary>
        private BodyPartVariants VariantSet => BodyPartVariants.Instances[BodyDescriptor.BodyType];

        public CharacterBodyDescriptor BodyDescriptor => _bodyDescriptor;

        /// <summary>
        /// Out-of-range indices are clamped rather than rejected. With 3 instances, 7 becomes 2 and
        /// -1 becomes 0. Always returns true. It recurses into each mirror, which in turn recurses
        /// into its own mirrors.
        /// </summary>
        private bool SetBodyType(int index)
        {
            index = MiscExtensions.Clamp(index, 0, BodyPartVariants.Instances.Length - 1);
            _bodyDescriptor.BodyType = index;
            UpdateBodyTypeAnimatorParameter();
            foreach (var cactorModelVisuals in _mirrors)
            {
                cactorModelVisuals.SetBodyType(index);
            }
            return true;
        }

        /// <summary>
        /// Re-applies the animator-driven values each time the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            UpdateBodyTypeAnimatorParameter();
            AdjustHeadgearToHeadType();
        }

        private void UpdateBodyTypeAnimatorParameter()
        {
            // Requires an Animator on the same GameObject. The "Silhouette" parameter follows the
            // Female flag of the current body type's variant set.
            GetComponent<Animator>().SetBool("Silhouette", VariantSet.Female);
        }

        /// <summary>
        /// Returns false only when the clamped index equals the current head and bOnlyIfDifferent
        /// is set. Otherwise it swaps the head mesh, whose Set call also reaches the mirrors.
        /// </summary>
        public bool SetHead(int index, bool bOnlyIfDifferent = true)
        {
            index = MiscExtensions.Clamp(index, 0, VariantSet.HeadVariants.Count - 1);
            if (index == BodyDescriptor.HeadType && bOnlyIfDifferent)
            {
                return false;
            }
            _bodyDescriptor.HeadType = index;
            AdjustHeadgearToHeadType();
            var model = VariantSet.HeadVariants[index].Model;
            var skin = model.GetComponent<SkinnedMeshRenderer>();
            // Mesh and material are taken from the variant model's SkinnedMeshRenderer, with no
            // adornments.
            Head.Set(skin.sharedMesh, skin.sharedMaterial, PrefabAdornments.Empty);
            CActorColorizer.ApplySkinColor(Head.Renderer.material, BodyDescriptor.SkinColor);
            // Hair is always re-applied because the list of hair variants belongs to the head.
            // Re-clamping fits the old hair type to the new head: if the new head has 2 hair
            // variants and HairType was 4, hair 1 is used.
            SetHair(BodyDescriptor.HairType, BodyDescriptor.HairColor, false);
            return true;
        }

        /// <summary>
        /// Returns early only when both the clamped index and the colour are unchanged and
        /// bOnlyIfDifferent is set.
        /// </summary>
        public void SetHair(int index, ETextureColors color, bool bOnlyIfDifferent = true)
        {
            index = MiscExtensions.Clamp(index, 0, VariantSet.HeadVariants[BodyDescriptor.HeadType].HairVariants.Count - 1);
            if (index == BodyDescriptor.HairType && color == BodyDescriptor.HairColor && bOnlyIfDifferent)
            {
                return;
            }
            _bodyDescriptor.HairType = index;
            _bodyDescriptor.HairColor = color;
            var model = VariantSet.HeadVariants[BodyDescriptor.HeadType].HairVariants[index].Model;
            // When the model is already in place, no new instance is made, so only the colour
            // needs refreshing.
            if (!DoSetHairObject(model))
            {
                ApplyHairColor();
            }
            // May swap the plain model just set for the headgear variant when headgear is shown.
            UpdateHairVisibility();
        }

        /// <summary>
        /// Compares against the model reference, not the spawned instance. Returns true when a new
        /// hair object was instantiated and coloured.
        /// </summary>
        private bool DoSetHairObject(GameObject hairObject)
        {
            if (_currentHairObject == hairObject)
                return false;
            _currentHairObject = hairObject;
            // Hair.Set destroys the previous hair instance, spawns the new one under the head bone
            // and copies it to the mirrors.
            Hair.Set(hairObject, Vector3.zero, Vector3.zero, Vector3.one, PrefabAdornments.Empty);
            CActorModelVisualsHelper.AttachToSubtree(Hair.Content, this);
            ApplyHairColor();
            return true;
        }

        /// <summary>
        /// Reading Renderer.material gives that renderer its own material instance, so the colour
        /// does not leak into the shared asset. Recurses through the mirrors' own mirrors too.
        /// </summary>
        private void ApplyHairColor()
        {
            if (Hair.Content)
            {
                var contentRenderer = Hair.Content.GetComponent<Renderer>();
                CActorColorizer.ApplyGeneralColor(contentRenderer.material, _bodyDescriptor.HairColor);
            }
            foreach (var cactorModelVisuals in _mirrors)
            {
                cactorModelVisuals.ApplyHairColor();
            }
        }

        /// <summary>
        /// Order matters: body type selects VariantSet, the head index is clamped against that set,
        /// and hair is clamped against the chosen head. Passing false to SetHead and SetHair forces
        /// a rebuild even when the values match.
        /// </summary>
        public void SetBody(CharacterBodyDescriptor body)
        {
            SetBodyType(body.BodyType);
            SetHead(body.HeadType, false);
            SetHair(body.HairType, body.HairColor, false);
            SkinColor = body.SkinColor;
            foreach (var cactorModelVisuals in _mirrors)
            {
                cactorModelVisuals.SetBody(body);
            }
        }

        public ETextureColorsSkins SkinColor
        {
            get
            {
                return BodyDescriptor.SkinColor;
            }
            set
            {
                // Clamps through a byte to the range 0–3. For example, a value of 7 is stored as
                // 3.
                value = (ETextureColorsSkins)(byte)MiscExtensions.Clamp((int)(byte)value, 0, 3);
                if (value == SkinColor)
                {
                    return;
                }
                _bodyDescriptor.SkinColor = value;
                ApplyCurrentSkinColor();
                foreach (var cactorModelVisuals in _mirrors)
                {
                    cactorModelVisuals.SkinColor = SkinColor;
                }
            }
        }

        private void ApplyCurrentSkinColor()
        {
            foreach (var attachmentSlot in _attachments)
            {
                // Linked slots such as hair or held items are skipped; only skinned body meshes
                // take skin colour.
                var skinnedAttachmentSlot = attachmentSlot as SkinnedAttachmentSlot;
                skinnedAttachmentSlot?.UpdateSkinColor();
            }
        }

        /// <summary>
        /// _BEGIN stands for the hand slot, and bAlternative picks the left hand over the right.
        /// Slots not listed, including INVALID, yield null.
        /// </summary>
        private AttachmentSlot SlotFromVisual(VisualSlot slot, bool bAlternative = false)
        {
            switch (slot)
            {
                case VisualSlot._BEGIN:
                    return bAlternative ? LeftHand : RightHand;
                case VisualSlot.BODY:
                    return Body;
                case VisualSlot.BACK:
                    return Back;
                case VisualSlot.LEGS:
                    return Legs;
                case VisualSlot.FEET:
                    return Feet;
                case VisualSlot.HEAD:
                    return HeadGear;
            }
            return null;
        }

        public void ClearVisualSlot(VisualSlot slot)
        {
            switch (slot)
            {
                case VisualSlot._BEGIN:
                    // The hand slot spans both hands, so both are emptied.
                    RightHand.Clear();
                    LeftHand.Clear();
                    return;
                case VisualSlot.BODY:
                    Body.Clear();
                    return;
                case VisualSlot.BACK:
                    Back.Clear();
                    return;
                case VisualSlot.LEGS:
                    Legs.Clear();
                    return;
                case VisualSlot.FEET:
                    Feet.Clear();
                    return;
                case VisualSlot.HEAD:
                    HeadGear.Clear();
                    // Without headgear the hair can switch back to its normal model.
                    UpdateHairVisibility();
                    return;
                default:
                    return;
            }
        }

        public GameObject GetVisualSlotObject(VisualSlot slot)
        {
            switch (slot)
            {
                case VisualSlot._BEGIN:
                    // Right hand takes precedence when both hands hold content.
                    return RightHand.Content ?? LeftHand.Content;
                case VisualSlot.BACK:
                    return Back.Content;
                case VisualSlot.HEAD:
                    return HeadGear.Content;
            }
            return null;
        }

        /// <summary>
        /// Only the hand, back and head slots are handled; other slots are ignored.
        /// </summary>
        public void EnableVisualSlot(VisualSlot slot, bool bEnabled, bool enforce = false)
        {
            switch (slot)
            {
                case VisualSlot._BEGIN:
                    RightHand.ShowContent(bEnabled, enforce);
                    LeftHand.ShowContent(bEnabled, enforce);
                    break;
                case VisualSlot.BACK:
                    Back.ShowContent(bEnabled, enforce);
                    break;
                case VisualSlot.HEAD:
                    HeadGear.ShowContent(bEnabled, enforce);
                    // Hair choice depends on HeadGear.IsShown, and the headgear animator needs its
                    // head-type value once it is active again.
                    UpdateHairVisibility();
                    AdjustHeadgearToHeadType();
                    break;
            }
        }

        public void EnableHair(bool bEnabled, bool enforce = false)
        {
            Hair.ShowContent(bEnabled, enforce);
        }

        public GameObject SetVisualSlot(VisualSlot slot, VisualSlotContent content)
        {
            if (slot == VisualSlot.INVALID)
            {
                return null;
            }
            // The slot is emptied first, so every early return below leaves it empty.
            ClearVisualSlot(slot);
            var proto = content.Proto;
            if (proto == null)
            {
                return null;
            }
            // Hand items that are not meant to be shown while active leave the hands empty.
            if (slot == VisualSlot._BEGIN && !proto.ShowWhenActive)
            {
                return null;
            }
            // Held items use the entity's first world prefab, while worn items use the dedicated
            // equip prefab.
            var prefab = slot == VisualSlot._BEGIN ? proto.EntityPrototype.WorldPrefabs[0].Prefab : proto.EquipPrefab.Prefab;
            var randomEulers = proto.EquipLinkTranslation;
            var itemEuler = proto.EquipLinkRotEuler;
            var itemScale = proto.EquipLinkScale;
            // Placement is computed only for non-weapon hand items without pointing IK whose
            // configured offset, rotation and scale are all default (zero, zero and one). The
            // rig's x scale is passed as its size.
            if (slot == VisualSlot._BEGIN && !global::ItemUtils.IsClass(proto, KnownTags.Weapon) && proto.EquipPointingIK == 0 && randomEulers == Vector3.zero && itemEuler == Vector3.zero && itemScale == Vector3.one)
            {
                global::ItemUtils.CountEquipVisualParameters(proto, prefab, gameObject.transform.localScale.x, ref randomEulers, ref itemEuler, ref itemScale);
            }
            // Arguments are reordered here: scale, then translation as offset, then Euler angles
            // as rotation.
            return SetVisualSlot(prefab, content.Adornments, slot, proto.EquipAlternativeParent, itemScale, randomEulers, itemEuler);
        }

        /// <summary>
        /// Returns the spawned object for linked slots and null for skinned slots, whose mesh is
        /// swapped in place.
        /// </summary>
        private GameObject SetVisualSlot(GameObject prefab, PrefabAdornments adorments, VisualSlot slot, bool alternative, Vector3 scale, Vector3 offset, Vector3 rotation)
        {
            GameObject content = null;
            var attachmentSlot = SlotFromVisual(slot, alternative);
            if (attachmentSlot is LinkedAttachmentSlot)
            {
                var linkedSlot = (LinkedAttachmentSlot)attachmentSlot;
                linkedSlot.Set(prefab, rotation, offset, scale, adorments);
                if (slot == VisualSlot.HEAD)
                {
                    UpdateHairVisibility();
                    AdjustHeadgearToHeadType();
                }
                content = linkedSlot.Content;
            }
            else
            {
                // Skinned slots require the prefab to carry a SkinnedMeshRenderer, whose shared
                // mesh and material are copied onto the rig's renderer.
                var renderer = prefab.GetComponent<SkinnedMeshRenderer>();
                var skinnedSlot = (SkinnedAttachmentSlot)attachmentSlot;
                skinnedSlot.Set(renderer.sharedMesh, renderer.sharedMaterial, adorments);
            }

            // Head and back content gets extra wiring through
            // CActorModelVisualsHelper.AttachToSubtree. Both are linked slots, so the cast holds.
            if (slot == VisualSlot.HEAD || slot == VisualSlot.BACK)
            {
                var attachmentContent = ((LinkedAttachmentSlot)attachmentSlot).Content;
                CActorModelVisualsHelper.AttachToSubtree(attachmentContent, this);
            }

            return content;
        }

        public GameObject GetObjectInSlot(VisualSlot slot)
        {
            switch (slot)
            {
                case VisualSlot._BEGIN:
                    return RightHand.Content ?? LeftHand.Content;
                case VisualSlot.BACK:
                    return Back.Content;
                case VisualSlot.HEAD:
                    return HeadGear.Content;
            }
            return null;
        }

        /// <summary>
        /// The integer sent to the headgear animator is the variant set's offset plus head type
        /// plus one. An offset of 10 with head type 2 gives 13. Nothing happens while the headgear
        /// is inactive in the hierarchy.
        /// </summary>
        public void AdjustHeadgearToHeadType()
        {
            if (HeadGear.Content)
            {
                var headgearType = VariantSet.HeadgearHeadAnimationOffset + BodyDescriptor.HeadType + 1;
                if (HeadGear.Content.gameObject.activeInHierarchy)
                {
                    var animator = HeadGear.Content.GetComponent<Animator>();
                    if (animator.isInitialized)
                    {
                        AnimatorExts.SetInteger(animator, AnimatorNameHash.HeadgearType, headgearType);
                    }
                    else
                    {
                        // An uninitialised animator is rebound and the call is retried shortly
                        // afterwards. Invoke looks the method up by name, so renaming this method
                        // breaks the retry.
                        animator.Rebind();
                        Invoke("AdjustHeadgearToHeadType", 0.001f);
                    }
                    // Mirrors are only refreshed on this active path.
                    foreach (var cactorModelVisuals in _mirrors)
                    {
                        cactorModelVisuals.AdjustHeadgearToHeadType();
                    }
                }
            }
        }

        /// <summary>
        /// Only runs when the game mode has a player character form. The particle child is looked
        /// up by name and played or stopped only if it is active.
        /// </summary>
        public void _toggleParticleSystem(VisualSlot slot, string particle, bool enable)
        {
            // Mirrors are not visited here, unlike the animation-loop toggles below.
            if (!CGameModeManager.Instance.HasPlayerCharacterForm())
                return;
            var objectInSlot = GetObjectInSlot(slot);
            if (!(objectInSlot == null) && !string.IsNullOrEmpty(particle))
            {
                // Transform.Find takes a child name or path relative to the slot object.
                var child = objectInSlot.transform.Find(particle);
                if (child != null && child.gameObject.activeInHierarchy)
                {
                    var paparticleSystem = child.GetComponent<ParticleSystem>();
                    if (enable)
                        paparticleSystem.Play();
                    else
                        paparticleSystem.Stop();
                }
            }
        }

        /// <summary>
        /// Sets a bool parameter on the slot object's Animator when that Animator exists and is
        /// active. The same call then goes to each non-null mirror, even when this rig's own slot
        /// is empty.
        /// </summary>
        public void _toggleAnimationLoop(VisualSlot slot, string loop, bool enable)
        {
            if (!CGameModeManager.Instance.HasPlayerCharacterForm())
                return;
            var objectInSlot = GetObjectInSlot(slot);
            if (objectInSlot != null && !string.IsNullOrEmpty(loop))
            {
                var silhouetteAnimator = objectInSlot.GetComponent<Animator>();
                if (silhouetteAnimator != null && silhouetteAnimator.isActiveAndEnabled)
                {
                    silhouetteAnimator.SetBool(loop, enable);
                }
            }
            for (int i = 0; i < _mirrors.Count; i++)
            {
                if (_mirrors[i] != null) _mirrors[i]._toggleAnimationLoop(slot, loop, enable);
            }
        }

        /// <summary>
        /// Float counterpart of the bool overload, with the same Animator checks and mirror
        /// forwarding.
        /// </summary>
        public void _toggleAnimationLoop(VisualSlot slot, string loop, float value)
        {
            if (!CGameModeManager.Instance.HasPlayerCharacterForm())
                return;
            var objectInSlot = GetObjectInSlot(slot);
            if (objectInSlot != null && !string.IsNullOrEmpty(loop))
            {
                var silhouetteAnimator = objectInSlot.GetComponent<Animator>();
                if (silhouetteAnimator != null && silhouetteAnimator.isActiveAndEnabled)
                {
                    silhouetteAnimator.SetFloat(loop, value);
                }
            }
            for (int i = 0; i < _mirrors.Count; i++)
            {
                if (_mirrors[i] != null) _mirrors[i]._toggleAnimationLoop(slot, loop, value);
            }
        }

        public void HideHead(bool hide)
        {
            // Skipping repeated values keeps the hide counters balanced: each hide adds exactly
            // one request and the next show removes it.
            if (_headWasHidden == hide)
            {
                return;
            }
            // A hidden head still casts a shadow (shadow-only). A visible head renders normally,
            // except in first-person mode, where it stays shadow-only.
            var currentShadowMode = hide ? AttachmentSlot.RenderMode.ONLY_SHADOW : (FpsMode ? AttachmentSlot.RenderMode.ONLY_SHADOW : AttachmentSlot.RenderMode.ON);
            Head.CurrentShadowMode = currentShadowMode;
            HeadGear.CurrentShadowMode = currentShadowMode;
            Hair.CurrentShadowMode = currentShadowMode;
            Head.ShowContent(!hide, false);
            HeadGear.ShowContent(!hide, false);
            Hair.ShowContent(!hide, false);
            _headWasHidden = hide;
        }

        public bool FpsMode { get; private set; }

        /// <summary>
        /// Repeated calls with the same value return early and refresh nothing.
        /// </summary>
        public void SetFpsMode(bool bFpsMode, bool adapted = false)
        {
            if (FpsMode == bFpsMode)
            {
                return;
            }
            FpsMode = bFpsMode;
            var mainMode = FpsMode ? AttachmentSlot.RenderMode.ONLY_SHADOW : AttachmentSlot.RenderMode.ON;
            // Upper-body parts become shadow-only in first person and render normally otherwise.
            Back.CurrentShadowMode = mainMode;
            Body.CurrentShadowMode = mainMode;
            LeftHand.CurrentShadowMode = mainMode;
            RightHand.CurrentShadowMode = mainMode;
            Hands.CurrentShadowMode = mainMode;
            Head.CurrentShadowMode = mainMode;
            HeadGear.CurrentShadowMode = mainMode;
            Hair.CurrentShadowMode = mainMode;
            // Legs and feet always render normally, shadows included.
            Legs.CurrentShadowMode = AttachmentSlot.RenderMode.ON;
            Feet.CurrentShadowMode = AttachmentSlot.RenderMode.ON;
            // The new modes only reach the renderers through these refresh calls, so every slot is
            // refreshed.
            Legs.UpdateContentVisibility();
            Feet.UpdateContentVisibility();
            Body.UpdateContentVisibility();
            Hands.UpdateContentVisibility();
            Head.UpdateContentVisibility();
            HeadGear.UpdateContentVisibility();
            Hair.UpdateContentVisibility();
            Back.UpdateContentVisibility();
            RightHand.UpdateContentVisibility();
            LeftHand.UpdateContentVisibility();
        }

        /// <summary>
        /// Sets the flag directly, bypassing SetFpsMode. A later SetFpsMode with the same value
        /// therefore returns early. The head's new mode only takes effect at its next visibility
        /// refresh.
        /// </summary>
        public void SetRagdollMode(bool fpsMode)
        {
            FpsMode = fpsMode;
            Head.CurrentShadowMode = FpsMode ? AttachmentSlot.RenderMode.ONLY_SHADOW : AttachmentSlot.RenderMode.ON;
        }

        /// <summary>
        /// The creation order here is the order of _attachments, which AddMirror pairs by index.
        /// Hair and HeadGear both hang under the "Head" bone.
        /// </summary>
        private void Awake()
        {
            Body = NewSkinnedSlot("Body");
            Head = NewSkinnedSlot("Head");
            Hands = NewSkinnedSlot("Hands");
            Legs = NewSkinnedSlot("Legs");
            Feet = NewSkinnedSlot("Feet");
            RightHand = NewLinkedSlot("RightHand");
            LeftHand = NewLinkedSlot("LeftHand");
            Hair = NewLinkedSlot("Head");
            HeadGear = NewLinkedSlot("Head");
            Back = NewLinkedSlot("Spine1");
        }

        private LinkedAttachmentSlot NewLinkedSlot(string parentBone)
        {
            // Bones are searched recursively under the "Hips" child, so the rig must contain that
            // hierarchy.
            var parentSubtree = transform.Find("Hips");
            var result = new LinkedAttachmentSlot(this, MiscExtensions.FindChildRecursive(parentSubtree, parentBone));
            _attachments.Add(result);
            return result;
        }

        private SkinnedAttachmentSlot NewSkinnedSlot(string bodyPart)
        {
            // Skinned parts must be direct children with these names and a SkinnedMeshRenderer.
            var linkedAttachmentSlot = new SkinnedAttachmentSlot(this, transform.Find(bodyPart).gameObject);
            _attachments.Add(linkedAttachmentSlot);
            return linkedAttachmentSlot;
        }

        /// <summary>
        /// Restores leg and foot shadow modes from the current FpsMode and applies them
        /// immediately.
        /// </summary>
        public void InitAfterRagdoll()
        {
            Legs.CurrentShadowMode = FpsMode ? AttachmentSlot.RenderMode.ONLY_SHADOW : AttachmentSlot.RenderMode.ON;
            Feet.CurrentShadowMode = FpsMode ? AttachmentSlot.RenderMode.ONLY_SHADOW : AttachmentSlot.RenderMode.ON;
            Legs.UpdateContentVisibility();
            Feet.UpdateContentVisibility();
        }

        public void InitFPSBody(bool hide = false)
        {
            // Each call adds a hide request, so matching shows are needed later to make these
            // parts visible again.
            Legs.ShowContent(false, false);
            Feet.ShowContent(false, false);
            Head.ShowContent(false, false);
            HeadGear.ShowContent(false, false);
            Hair.ShowContent(false, false);
            Back.ShowContent(false, false);

            // Hands and body lose their shadows entirely in this view.
            var handShadowMode = AttachmentSlot.RenderMode.NO_SHADOW;
            LeftHand.CurrentShadowMode = handShadowMode;
            RightHand.CurrentShadowMode = handShadowMode;
            Hands.CurrentShadowMode = handShadowMode;
            Body.CurrentShadowMode = handShadowMode;

            // A normal show only removes one request. If these parts were not hidden before, their
            // counter stays at 0. Passing hide instead adds a request.
            Hands.ShowContent(!hide, false);
            Hands.UpdateContentVisibility();
            RightHand.UpdateContentVisibility();
            RightHand.ShowContent(!hide, false);
            LeftHand.UpdateContentVisibility();
            LeftHand.ShowContent(!hide, false);
            Body.ShowContent(!hide, false);
            Body.UpdateContentVisibility();
        }

        /// <summary>
        /// Notifies the content's script, if it has one, and then repeats the same call, with the
        /// mirror's own object in that slot, on every mirror.
        /// </summary>
        public void DispatchCallbacks(GameObject visualContent, VisualSlot slot, Item ActiveItem, Player player)
        {
            // GetComponentInChildren also checks visualContent itself, which must not be null.
            var contentScript = visualContent.GetComponentInChildren<VisualSlotContentScript>();
            if (contentScript)
            {
                contentScript.OnActivate(ActiveItem, player);
            }
            foreach (var cactorModelVisuals in _mirrors)
            {
                var mirrorContent = cactorModelVisuals.GetVisualSlotObject(slot);
                if (mirrorContent != null)
                    cactorModelVisuals.DispatchCallbacks(mirrorContent, slot, ActiveItem, player);
            }
        }

        /// <summary>
        /// Swaps the mesh and material of an existing renderer on the rig. Clearing restores the
        /// mesh and material captured at construction.
        /// </summary>
        private class SkinnedAttachmentSlot : AttachmentSlotBase<SkinnedAttachmentSlot>
        {
            public SkinnedAttachmentSlot(CActorModelVisuals parent, GameObject go)
            {
                // Starts out clear because the renderer still holds its original mesh.
                bClear = true;
                Parent = parent;
                Renderer = go.GetComponent<SkinnedMeshRenderer>();
                DefaultSharedMesh = Renderer.sharedMesh;
                DefaultMaterial = Renderer.sharedMaterial;
                // Reads the parent's skin colour, so the colour from the descriptor at Awake time
                // is applied first.
                UpdateSkinColor();
            }

            public readonly SkinnedMeshRenderer Renderer;

            public Mesh DefaultSharedMesh;

            public Material DefaultMaterial;

            public bool bClear { get; private set; }

            /// <summary>
            /// Toggles the renderer rather than its GameObject, because that object is part of the
            /// rig.
            /// </summary>
            public override void UpdateContentVisibility()
            {
                if (!Renderer)
                {
                    return;
                }
                Renderer.enabled = IsShown;
                Renderer.shadowCastingMode = UpdateShadowVisibility();
            }

            public void UpdateSkinColor()
            {
                CActorColorizer.ApplySkinColor(Renderer.material, Parent.SkinColor);
            }

            public void Set(Mesh mesh, Material material, PrefabAdornments adornments)
            {
                Adornments = adornments;
                if (mesh)
                {
                    bClear = false;
                    Renderer.sharedMesh = mesh;
                    if (material)
                    {
                        Renderer.material = material;
                        // Reading material back yields the renderer's own instance, so the
                        // adornment colour is applied to that copy and not to the asset passed in.
                        material = Renderer.material;
                    }
                    ColorableObjectScript.ApplyColor(material, adornments.Color);
                }
                else
                {
                    // A null mesh means clear: the defaults come back and no adornment colour is
                    // applied.
                    bClear = true;
                    Renderer.sharedMesh = DefaultSharedMesh;
                    Renderer.material = DefaultMaterial;
                }

                // The optional hook receives the rig's part object after every swap.
                if (Parent.PostProcessSlotSwap != null)
                {
                    Parent.PostProcessSlotSwap(Renderer.gameObject);
                }
                UpdateSkinColor();
                UpdateContentVisibility();
                // Set on a mirror runs this method there too, so changes travel down chains of
                // mirrors.
                PropagateToMirrors(0, Mirrors.Count);
            }

            public override void PropagateToMirrors(int begin, int end)
            {
                // Mirrors get this renderer's material instance and then take their own copy of it
                // in Set.
                for (var i = begin; i < end; i++)
                    Mirrors[i].Set(Renderer.sharedMesh, Renderer.material, Adornments);
            }

            public override void Clear()
            {
                Set(null, null, default(PrefabAdornments));
            }
        }

        /// <summary>
        /// Holds one instantiated prefab parented to a bone. It also keeps the transform values
        /// used, so mirrors can reproduce them.
        /// </summary>
        private class LinkedAttachmentSlot : AttachmentSlotBase<LinkedAttachmentSlot>
        {
            public LinkedAttachmentSlot(CActorModelVisuals parent, Transform parentTransform)
            {
                Parent = parent;
                ParentTransform = parentTransform;
            }

            public Vector3 Rotation { get; private set; }

            public Vector3 Position { get; private set; }

            public Vector3 Scale { get; private set; }

            public readonly Transform ParentTransform;

            private GameObject _content;

            public GameObject Content
            {
                get
                {
                    return _content;
                }
                protected set
                {
                    _content = value;
                    // Caches the first Renderer found in the content, which gets its shadow mode
                    // set again below along with the others.
                    ContentRenderer = _content ? _content.GetComponentInChildren<Renderer>() : null;
                }
            }

            public Renderer ContentRenderer { get; protected set; }

            private EntityScriptEquipAspect Aspect { get; set; }

            public override void UpdateContentVisibility()
            {
                if (!Content)
                {
                    return;
                }
                // Visibility deactivates the whole content object rather than disabling renderers.
                Content.SetActive(IsShown);
                if (ContentRenderer)
                {
                    ContentRenderer.shadowCastingMode = UpdateShadowVisibility();
                }
                // Inactive children are included. Renderers that also carry a ParticleSystem keep
                // their own shadow mode.
                foreach (var childRenderer in Content.GetComponentsInChildren<Renderer>(true))
                {
                    if (childRenderer.GetComponent<ParticleSystem>() == null)
                    {
                        childRenderer.shadowCastingMode = UpdateShadowVisibility();
                    }
                }
                if (Aspect)
                {
                    Aspect.UpdateContentVisibility(IsShown);
                }
            }

            /// <summary>
            /// Always destroys the current content first. Unity defers the destruction until the
            /// end of the frame. A null prefab leaves the slot empty.
            /// </summary>
            public virtual void Set(GameObject prefab, Vector3 rotation, Vector3 position, Vector3 scale, PrefabAdornments adornments)
            {
                Destroy(Content);
                Content = null;
                Adornments = adornments;
                if (prefab)
                {
                    Rotation = rotation;
                    Position = position;
                    Scale = scale;
                    Content = Instantiate(prefab);
                    Content.transform.parent = ParentTransform;
                    Content.transform.localPosition = position;
                    Content.transform.localEulerAngles = rotation;
                    Content.transform.localScale = scale;
                    // The previous aspect belongs to the content being destroyed and is told it is
                    // hidden before it is replaced.
                    if (Aspect != null)
                        Aspect.UpdateContentVisibility(false);
                    Aspect = Content.GetComponent<EntityScriptEquipAspect>();
                    UpdateContentVisibility();
                    // Equipped objects are made non-colliding and kinematic so they follow the
                    // bone without physics.
                    foreach (var collider in Content.GetComponentsInChildren<Collider>())
                        collider.enabled = false;
                    var rigidBody = Content.GetComponent<Rigidbody>();
                    if (rigidBody)
                    {
                        rigidBody.useGravity = false;
                        rigidBody.isKinematic = true;
                    }

                    if (Parent.PostProcessSlotSwap != null)
                    {
                        Parent.PostProcessSlotSwap(Content);
                    }
                    else
                    {
                        // Without a hook, the content is moved to the units layer instead.
                        GameObjectUtil.SetLayerRecursively(Content, g.Constant.LayerUnits);
                    }
                    Adornments.AdornIfEnabled(Content);
                }
                else
                {
                    if (Aspect != null)
                    {
                        Aspect.UpdateContentVisibility(false);
                    }
                    Aspect = null;
                }
                PropagateToMirrors(0, Mirrors.Count);
            }

            public override void PropagateToMirrors(int begin, int end)
            {
                // A mirror instantiates a copy of this slot's configured instance, not the
                // original prefab, and gets the same local transform. If Content is null, the
                // mirror clears.
                for (var i = begin; i < end; i++)
                    Mirrors[i].Set(Content, Rotation, Position, Scale, Adornments);
            }

            public override void Clear()
            {
                Set(null, Vector3.zero, Vector3.zero, Vector3.one, default(PrefabAdornments));
            }
        }

        /// <summary>
        /// Model reference last chosen for hair, used only for change detection in DoSetHairObject.
        /// </summary>
        private GameObject _currentHairObject;

        /// <summary>
        /// Optional hook run after a slot swap with the new object. For linked slots, leaving it
        /// unset means the content is moved to the units layer.
        /// </summary>
        public Action<GameObject> PostProcessSlotSwap;

        /// <summary>
        /// Rigs that copy this one. Body, hair, skin and slot changes are forwarded to each of
        /// them.
        /// </summary>
        private List<CActorModelVisuals> _mirrors = new List<CActorModelVisuals>();

        [NonSerialized]
        private readonly List<AttachmentSlot> _attachments = new List<AttachmentSlot>();

        private CharacterBodyDescriptor _bodyDescriptor;

        /// <summary>
        /// Last value applied by HideHead, used to ignore repeated requests.
        /// </summary>
        private bool _headWasHidden;

        public bool CareAboutShadowNoMirror = true;

        private LinkedAttachmentSlot RightHand { get; set; }

        private LinkedAttachmentSlot LeftHand { get; set; }

        private LinkedAttachmentSlot Hair { get; set; }

        private LinkedAttachmentSlot HeadGear { get; set; }

        private LinkedAttachmentSlot Back { get; set; }

        private SkinnedAttachmentSlot Body { get; set; }

        private SkinnedAttachmentSlot Head { get; set; }

        private SkinnedAttachmentSlot Hands { get; set; }

        private SkinnedAttachmentSlot Legs { get; set; }

        private SkinnedAttachmentSlot Feet { get; set; }
    }
}
