/*
 * Base behaviour for anything shown inside a GUI slot. It places a 3D model under an "ItemPivot"
 * child, sizes and turns it to fit, and slides it in or out. It also turns pointer clicks,
 * hovering and drag-and-drop into calls that subclasses override. Drag state is shared across all
 * instances through static fields: the source records itself on drag start, the drop target's
 * OnDrop stores the interaction result, and the source's OnEndDrag reads it before both reset
 * methods clear it. Models come either pooled through a SlotGoKey or as raw GameObjects, and
 * DestroyContent either returns them to the pool or destroys them. Every animation start goes
 * through StopRunningAnimationCoro, so an interrupted slide-out still frees the model it took
 * over.
 */
namespace ylands.gui
{
    using System;
    using System.Collections;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    // base class for every item that can be inside a slot
    //
    // Extended by buttons, toggles, items
    //
    public abstract class YGUISlotContent : MonoBehaviour,
        IBeginDragHandler, IDragHandler, IEndDragHandler, // drag n drop
        IPointerClickHandler, IDropHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler // basic events
    {
        /// <summary>
        /// Shared by every slot content. A drop target's OnDrop writes the interaction result here,
        /// and the dragged source's OnEndDrag reads it to pick an immediate or a deferred return.
        /// Both reset methods set it back to false.
        /// </summary>
        private static bool s_ContentChangedSlots = false;
        /// <summary>
        /// The content being dragged right now. It is set in OnBeginDrag and cleared by either
        /// reset method or when that content is destroyed. OnDrop and OnPointerEnter on other
        /// contents compare against it.
        /// </summary>
        protected  static YGUISlotContent s_ContentDragged;
        protected static YGUISlotContent s_ContentHoveredOver;
        /// <summary>
        /// The last content that received a drop; ShouldShowPopAnim reads it and clears it again.
        /// </summary>
        public static YGUISlotContent DragNDroppedOverContent;
        /// <summary>
        /// When false and the canvas is not ScreenSpaceCamera, OnDrag moves the content by the
        /// pointer delta instead of jumping to the pointer.
        /// </summary>
        protected bool m_SnapWhenDragging = true;
        // position relative to slot when in slot
        protected Vector3 m_BasePos = new Vector3(0, 0, SlotZPos);

        // position offset when transitioning in
        protected Vector3 m_BasePosOffseted = new Vector3(0, 65, SlotZPos);
        /// <summary>
        /// Enabled only while the content is expandable. If it is not assigned, it is looked up
        /// lazily from a child named "ExpandSymbol".
        /// </summary>
        public UnityEngine.UI.Text m_ExpandSymbolText;

        // local + child
        private YGUISlot _parentSlot;

        // positions
        protected Vector3 m_DragStartPosition;
        /// <summary>
        /// Parent, sibling index and world position are captured at drag start so that
        /// ResetToStartPos can put the content back exactly where it was.
        /// </summary>
        protected int m_DragStartHierarchyIdx;
        protected Transform m_DragStartParentTr;
        /// <summary>
        /// Added in Awake when missing. Its blocksRaycasts is turned off while dragging so that
        /// pointer events pass through to the slot underneath.
        /// </summary>
        protected CanvasGroup m_CanvasGroup;
        protected Transform m_ItemPivotLinkTr;
        /// <summary>
        /// The model currently shown, parented under the pivot. It is null when the slot is empty
        /// and while an out-animation owns the previous model.
        /// </summary>
        protected GameObject _contentGo;

        /// <summary>
        /// Set on drag start and cleared 0.1 s after drag end by ClearRecentlyDraggedFlag.
        /// </summary>
        private static bool s_ContentDraggedRecently = false;

        /// <summary>
        /// Added to the pivot on the first assignment. It keeps the pivot's starting rotation and
        /// whether rotation is allowed.
        /// </summary>
        protected YGUISlotContentModelAnim _animation;

        protected bool m_IsExpandable;
        protected bool m_IsBelowPointer;
        protected bool m_IsSelected;
        protected UnityEngine.UI.Image m_SlotContentBcgImage;


        private const float DEFAULT_MODEL_SCALE = 175f;
        /// <summary>
        /// Target size passed as squareSize to RefreshItemModelSizeAndRot each time a model is
        /// assigned.
        /// </summary>
        private const float MAX_MODEL_SIDE_SIZE = 0.17f;
        public const float SELECTED_ITEM_SCALE = 4f;
        private bool m_DragActive = false;
        /// <summary>
        /// Pivot depth while resting in a slot. SetScaleAnimatedCor moves the pivot to
        /// SlotZoomedZPos when scaling above 1 and back here when scaling to 1 or less.
        /// </summary>
        private const float SlotZPos = -30f;
        private const float SlotZoomedZPos = -180f;

        /// <summary>
        /// True from a drop onto this content until the drag ends. OnEndDrag and ReturnDraggedInst
        /// both clear it.
        /// </summary>
        protected bool m_DroppedOverSt;


        /// <summary>
        /// Finds the nearest YGUISlot on an ancestor. The walk starts at the parent, so a slot
        /// component on this object itself is never found.
        /// </summary>
        public YGUISlot m_ParentSlot
        {
            get
            {
                // The cast to object makes this a plain reference check that skips Unity's
                // destroyed-object equality, so once a slot is found the search never runs again.
                // If no ancestor has a YGUISlot, the walk repeats on every access and returns
                // null.
                if ((object)_parentSlot == null)
                {
                    Transform ancestor = gameObject.transform.parent;
                    while (ancestor != null)
                    {
                        _parentSlot = ancestor.GetComponent<YGUISlot>();

                        // if the looked for component is null, repeat for the new transform
                        if ((object)_parentSlot == null)
                        {
                            ancestor = ancestor.parent;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                return _parentSlot;
            }
        }



        public UnityEngine.UI.Image BackGroundImage { get { return m_SlotContentBcgImage; } }
        public UnityEngine.UI.Image KnownIndicator { get { return m_IsKnownIndicator; } }

        /// <summary>
        /// Setup order: canvas group, background image, then the prefabs (loaded before anything
        /// can create overlays), the button listener and the known indicator. Subclass Init runs
        /// last so that overrides see all of these ready.
        /// </summary>
        protected  virtual void Awake()
        {
            m_CanvasGroup = GetComponent<CanvasGroup>();
            if (!m_CanvasGroup)
            {
                m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            m_SlotContentBcgImage = GetComponent<UnityEngine.UI.Image>();

            LoadPrefabs();

            var button = gameObject.GetComponent<UnityEngine.UI.Button>();

            if (button)
            {
                // A Button's onClick also fires for mouse clicks; OnButtonClicked filters those
                // out.
                button.onClick.AddListener(OnButtonClicked);
            }

            var known = gameObject.transform.FindChild("Known");

            if (known)
            {
                m_IsKnownIndicator = known.GetComponent<UnityEngine.UI.Image>();
            }

            Init();
        }

        protected virtual void Init() { }

        /// <summary>
        /// Clears the shared dragged reference so that other contents never keep pointing at a
        /// destroyed one.
        /// </summary>
        private void OnDestroy()
        {
            if (s_ContentDragged == this)
            {
                s_ContentDragged = null;
            }
        }

        private void Start()
        {
            // this is a safety in case descendent classes do not properly implement the interface
            if (!m_ParentSlot || !m_ParentSlot.ParentGrid)
            {
                return;
            }

            EnsureExpandableImageSet();
            RefreshExpandableImage();

            var isHotbar = false;

            if (g.YHotbar != null)
            {
                isHotbar = m_ParentSlot.ParentGrid == g.YHotbar.HotbarGrid;
            }

            // Hotbar slots rest 15 units up and slide in from 65; other grids rest at 0 and slide
            // in from 50. Either way the in-animation drops the model by 50 units.
            if (isHotbar)
            {
                m_BasePos = new Vector3(0, 15, SlotZPos);
                m_BasePosOffseted = new Vector3(0, 65, SlotZPos);
            }
            else
            {
                m_BasePos = new Vector3(0, 0, SlotZPos);
                m_BasePosOffseted = new Vector3(0, 50, SlotZPos);
            }
        }

        /// <summary>
        /// ClearContent runs first, so the previous model is either handed to an out-animation or
        /// released before the new one is parented. The new model is scaled by 100 and the pivot
        /// gets its base rotation. InitRot is captured only after the optional extra turn, so the
        /// rotation animation starts from the final pose. CurrentModelChangeAnim is consumed here:
        /// MoveIn plays the slide-in, and any value ends as None.
        /// </summary>
        protected void AssignSanitizedContentGo(GameObject contentGo)
        {
            ClearContent();

            _contentGo = contentGo;
            // parent under slot to have relative position
            _contentGo.transform.SetParent(_pivotLinkTransform, false);
            _contentGo.transform.localPosition = Vector3.zero;
            _contentGo.transform.localScale = Vector3.one * 100;

            Vector3 euler = new Vector3(SlotZPos, 90, -45);
            _pivotLinkTransform.localEulerAngles = euler;


            Bounds bounds = GameObjectUtil.GetVisualBounds(_contentGo);

            // && binds before ||. The turn applies when the model is thinner along z than along
            // both x and y by more than 0.01, or when all three sides are under 0.385. Example:
            // size (1, 0.5, 0.2) turns, since 0.2 < 0.99 and 0.2 < 0.49. Size (0.5, 0.5, 0.5) does
            // not turn, because z is not thinner and 0.5 ≥ 0.385. Models with an Animator never
            // turn.
            if (bounds.size.z < (bounds.size.x - 0.01f) && bounds.size.z < (bounds.size.y - 0.01f) ||
                bounds.size.x < 0.385f && bounds.size.y < 0.385f && bounds.size.z < 0.385f)
            {
                if (_contentGo.GetComponent<Animator>() == null)
                {
                    // This composes the extra turn into the pivot's local rotation. Parent rotation
                    // does not affect the result.
                    _pivotLinkTransform.localRotation = _pivotLinkTransform.localRotation * Quaternion.AngleAxis(90, Vector3.up);
                }
            }

            _pivotLinkTransform.localPosition = m_BasePos;

            if (!_animation)
            {
                _animation = _pivotLinkTransform.gameObject.AddMissingComponent<YGUISlotContentModelAnim>();
            }
            _animation.InitRot = _pivotLinkTransform.localRotation;
            RefreshContentScaleAndOrientation(1f, MAX_MODEL_SIDE_SIZE);

            if (CurrentModelChangeAnim == EModelChangeAnimation.MoveIn)
            {
                ShowInAnimation(false);
            }
            CurrentModelChangeAnim = EModelChangeAnimation.None;
        }

        public void AssignSanitizedContentGo(SlotGoKey key)
        {
            CachedSlotGo go = YGuiSlotGoCache.AcquireSanitized(key);
            AssignSanitizedContentGo(go.Go);
            // _animation exists once the inner call returns. Rotation follows the key's
            // SlotRotationDisabled flag.
            _animation.EnableRotation = !key.SlotRotationDisabled;
            // The entry is stored only after the inner call, because that call's ClearContent
            // releases whatever _activeCacheEntry still holds. Storing it first would release the
            // new model.
            _activeCacheEntry = go;
        }

        protected void AssignContentGo(GameObject contentGo)
        {
            // A raw object is sanitized here before use. It carries no cache entry, so
            // DestroyContent destroys it rather than pooling it.
            YGuiUtility.SanitizeGuiGo(contentGo);
            AssignSanitizedContentGo(contentGo);
            _animation.EnableRotation = true;
        }

        #region item indication logic
        public bool IsCatalogShortcut
        {
            get { return _catalogShortcut; }
            protected set
            {
                // Setting the same value does nothing. The overlay is created at x -55 on the
                // first real change and is only enabled or disabled after that.
                if (value == _catalogShortcut) return;
                if (!m_CatalogShrtcutIndicatorImage)
                {
                    m_CatalogShrtcutIndicatorImage = CreateOverlayImg(m_CatalogShrtcutImagePrefab, new Vector3(-55, 0, 0));
                }

                _catalogShortcut = value;

                if (_catalogShortcut)
                {
                    m_CatalogShrtcutIndicatorImage.enabled = true;
                }
                else
                {
                    m_CatalogShrtcutIndicatorImage.enabled = false;
                }
            }
        }

        public enum EContentImageIndicator
        {
            /// <summary>
            /// _COUNT is a bound marker; the indicator setter treats it like None.
            /// </summary>
            None, Parts, _COUNT
        }

        public EContentImageIndicator ContentImageIndicator
        {
            get { return _contentImageIndicatorType; }

            set
            {
                if (_contentImageIndicatorType == value) return;
                _contentImageIndicatorType = value;

                // The old overlay is destroyed on every change and a new one is built from the
                // prefab array indexed by enum value. That array has two entries and only Parts
                // gets a prefab, so index 0 stays null and is never read.
                if (m_ContentIndicatorImage)
                {
                    Destroy(m_ContentIndicatorImage.gameObject);
                    m_ContentIndicatorImage = null;
                }

                if (_contentImageIndicatorType != EContentImageIndicator.None
                    && _contentImageIndicatorType != EContentImageIndicator._COUNT)
                {
                    m_ContentIndicatorImage = CreateOverlayImg(m_ContentImageIndicPrefabs[(int)_contentImageIndicatorType], Vector3.zero);
                }
            }
        }

        private UnityEngine.UI.Image m_ContentIndicatorImage;
        private UnityEngine.UI.Image m_CatalogShrtcutIndicatorImage;
        private GameObject[] m_ContentImageIndicPrefabs = new GameObject[2];
        private UnityEngine.UI.Image m_IsKnownIndicator;
        private GameObject m_CatalogShrtcutImagePrefab;

        /// <summary>
        /// Runs once per instance from Awake. The `as` cast gives null if the loaded asset is not a
        /// GameObject.
        /// </summary>
        private void LoadPrefabs()
        {
            m_ContentImageIndicPrefabs[(int)EContentImageIndicator.Parts] = Base.Assets.AssetManager.Instance.Load("Prefabs/GUI/ContentPartsIndicator") as GameObject;
            m_CatalogShrtcutImagePrefab = Base.Assets.AssetManager.Instance.Load("Prefabs/GUI/CatalogShrtcutOverlay") as GameObject;
        }

        // called for example if something is removed or changed from from a shared inventory
        public virtual void RemoveContent() { ClearSlot(); ToggleDragIfPossible(false); }

        // lays the groundwork for where necessary info like the model and item instance are set up
        public GameObject AssignStandardItem(ItemPrototype proto)
        {
            // Only the first world prefab is used. If the key converts to false, no model is
            // assigned, but the indicator is still updated and the model already shown, if any, is
            // returned.
            var key = new SlotGoKey { Prefab =  proto.EntityPrototype.WorldPrefabs[0]};
            if (key)
            {
                AssignSanitizedContentGo(key);
            }
            ContentImageIndicator = GetContentImageIndicator(proto);
            return _contentGo;
        }

        public GameObject AssignStandardItem(Item item)
        {
            // Same flow as the prototype overload, but the key is built from the item instance.
            var key = SlotGoKey.ForItem(item);
            if (key)
            {
                AssignSanitizedContentGo(key);
            }
            ContentImageIndicator = GetContentImageIndicator(item.Prototype);
            return _contentGo;
        }
        public static void SanitizeContentGo(GameObject contentGo)
        {
            YGuiUtility.SanitizeGuiGo(contentGo);
        }

        /// <summary>
        /// Returns the visual bounds with the center replaced by the BoxCollider center when one
        /// exists; the size stays visual.
        /// </summary>
        protected static Bounds GetContentBounds(GameObject item)
        {
            Bounds bounds = GameObjectUtil.GetVisualBounds(item);

            var coll = item.GetComponent<BoxCollider>();

            if (coll != null)
            {
                bounds.center = coll.center;
            }

            return bounds;
        }

        protected void RefreshContentScaleAndOrientation(float defaultScale, float squareSize)
        {
            // A skinned renderer anywhere under the model adds the 1.3 factor in
            // RefreshItemModelSizeAndRot.
            bool skin = _contentGo.GetComponentInChildren<SkinnedMeshRenderer>() != null;
            RefreshItemModelSizeAndRot(_contentGo, _pivotLinkTransform.gameObject, defaultScale, squareSize, skin);
        }

        static private void RefreshItemModelSizeAndRot(GameObject previewItem, GameObject pivotGo, float defaultScale, float squareSize, bool animal)
        {
            // The model's own rotation is cleared, so its orientation comes only from the pivot.
            // The pivot scale becomes defaultScale, which is 1 in the only call shown.
            previewItem.transform.localRotation = Quaternion.identity;
            pivotGo.transform.localScale = Vector3.one * defaultScale;

            var coll = previewItem.GetComponent<BoxCollider>();
            Bounds bounds;
            // Objects on the game-logic layer use fixed bounds: a 0.4 cube centered 0.3 up.
            if (previewItem.layer == g.Constant.LayerGameLogic)
            {
                bounds = new Bounds(new Vector3(0, 0.3f, 0), new Vector3(0.4f, 0.4f, 0.4f));
            }
            else
            {
                bounds = GameObjectUtil.GetVisualBounds(previewItem);
            }


            // The half-diagonal is never smaller than extents.y, so max equals it. The one
            // exception is all-zero extents, where 0.3 is used to avoid dividing by zero.
            float diagonal = Mathf.Sqrt(bounds.extents.x * bounds.extents.x + bounds.extents.z * bounds.extents.z + bounds.extents.y * bounds.extents.y);

            float max = Mathf.Max(diagonal, bounds.extents.y);
            if (max == 0)
            {
                max = 0.3f;
            }

            bool hasSkinnedMesh = GameObjectUtil.HasSkinnedMeshRenderer(previewItem);

            // The collider center replaces the bounds center only after max is taken, so it moves
            // the model but never changes its size.
            if (coll != null)
            {
                bounds.center = coll.center;
            }

            //This is to handle oranges and apples (that are not skinned meshes and are also quite small)
            float skinnedScaleDown = (hasSkinnedMesh || animal ? 1.3f : 1);
            // The current local scale, 100 from assignment, is multiplied by squareSize/max*1.5,
            // and by 1.3 more when skinned. Example: extents of 0.1 on each axis give max ≈
            // 0.1732, and 0.17/0.1732*1.5 ≈ 1.472, so the scale is ≈ 147.2, or ≈ 191.4 when
            // skinned. The fixed game-logic bounds give max ≈ 0.3464 and a factor of ≈ 0.736.
            previewItem.transform.localScale = previewItem.transform.localScale * squareSize / max * 1.5f * skinnedScaleDown;

            // Offsetting by the negated center times the scale puts the bounds center on the
            // pivot.
            previewItem.transform.localPosition = new Vector3(-bounds.center.x * previewItem.transform.localScale.x,
                                                              -bounds.center.y * previewItem.transform.localScale.y,
                                                              -bounds.center.z * previewItem.transform.localScale.z);

            previewItem.AddMissingComponent<YGUIParticleScaler>().UpdateScale();
        }

        protected void ClearContent()
        {
            if (_contentGo)
            {
                // Only a MoveOut request on an active model animates; any other case frees the
                // model at once. Either way _contentGo ends up null.
                if (CurrentModelChangeAnim == YGUISlotContent.EModelChangeAnimation.MoveOut && _contentGo.activeInHierarchy)
                {
                    ShowRemoveAnimation(false);
                    CurrentModelChangeAnim = YGUISlotContent.EModelChangeAnimation.None;
                }
                else
                {
                    DestroyContent();
                }
            }
        }

        /// <summary>
        /// Resets everything the slot shows for its content: the model, a transparent background,
        /// the size text, both indicator overlays, and the slot's overlay and highlight.
        /// </summary>
        protected void ClearSlot()
        {
            ClearContent();
            if (m_SlotContentBcgImage != null)
            {
                m_SlotContentBcgImage.color = UnityEngine.Color.clear;
            }
            ParentSlot.SizeText = string.Empty;
            IsCatalogShortcut = false;
            ParentSlot.OverlayEnabled = false;
            ParentSlot.HighlightEnabled = false;
            ContentImageIndicator = EContentImageIndicator.None;
        }

        /// <summary>
        /// Clears both fields so that nothing keeps pointing at a pooled or destroyed model.
        /// </summary>
        protected void DestroyContent() { DestroyContent(_activeCacheEntry, _contentGo); _activeCacheEntry = null; _contentGo = null; }

        protected static void DestroyContent(CachedSlotGo cacheEntry, GameObject _contentGo)
        {
            // release to pool
            if (cacheEntry != null)
            {
                // Pooled models go back to YGuiSlotGoCache instead of being destroyed, so they can
                // be handed out again.
                YGuiSlotGoCache.ReleaseSanitized(cacheEntry);
            }
            else
            {
                Destroy(_contentGo);
            }
        }

        /// <summary>
        /// The overlay is sized 26x26 and made the last sibling, so it draws above earlier
        /// children. It is placed at the anchored position pos and faded to half alpha immediately,
        /// with zero duration.
        /// </summary>
        private UnityEngine.UI.Image CreateOverlayImg(GameObject go, Vector3 pos)
        {
            var overlayObject = Instantiate(go);
            overlayObject.transform.SetParent(this.transform);
            var transform = overlayObject.GetComponent<RectTransform>();
            transform.sizeDelta = new Vector2(26, 26);
            overlayObject.transform.localScale = Vector3.one;
            overlayObject.transform.SetAsLastSibling();
            transform.transform.localPosition = Vector3.zero;
            transform.anchoredPosition = Vector3.zero;
            transform.anchoredPosition3D = pos;
            var img = overlayObject.GetComponent<UnityEngine.UI.Image>();
            img.CrossFadeAlpha(.5f, 0.0f, true);
            return img;
        }
        #endregion
        #region react on user input (including item drag n drop)
        public void SetScaleAnimated(float scale = 1.0f)
        {
            // Stopping first also runs the pending release of any out-animation in progress.
            StopRunningAnimationCoro();
            StartCoroutine(SetScaleAnimatedCor(scale));
        }

        public void ResetContentAnimation()
        {
            _pivotLinkTransform.localScale = Vector3.one;
            _pivotLinkTransform.localPosition = m_BasePos;
        }

        private IEnumerator SetScaleAnimatedCor(float scale)
        {
            if (ParentSlot.Overlay != null)
            {
                var overlayPosition = ParentSlot.Overlay.transform.localPosition;
                // The slot overlay sits at z -114 when the scale is exactly 1 and at -10 for any
                // other scale.
                overlayPosition.z = (scale == 1.0f) ? -114 : -10;
                ParentSlot.Overlay.transform.localPosition = overlayPosition;
            }

            Vector3 initScale = _pivotLinkTransform.localScale;
            bool scaleDown = scale <= 1.0f;

            Vector3 initLocPos = _pivotLinkTransform.localPosition;
            Vector3 targetLocPos = initLocPos;
            targetLocPos.z = scaleDown ? SlotZPos : SlotZoomedZPos;

            // Scaling up waits 0.2 s before zooming; scaling down starts at once.
            if (!scaleDown) yield return YieldersUtil.WaitForSeconds(0.2f);

            // i grows by 8×deltaTime per frame, so the lerp takes about 0.125 s, roughly 8 frames
            // at 60 fps. The final values are set after the loop because i stops short of 1.
            for (float i = 0; i < 1; i += Time.deltaTime * 8)
            {
                _pivotLinkTransform.localScale = Vector3.Lerp(initScale, Vector3.one * scale, i);
                _pivotLinkTransform.localPosition = Vector3.Lerp(initLocPos, targetLocPos, i);

                yield return null;
            }
            _pivotLinkTransform.localPosition = targetLocPos;
            _pivotLinkTransform.localScale = Vector3.one * scale;
        }

        public void ShowInAnimation(bool addToExisting = false)
        {
            // The pivot is reset first so that a half-finished zoom does not carry into the slide.
            // StartCoroutine cannot run on an inactive object, so an inactive content simply stays
            // at its base position.
            ResetContentAnimation();
            StopRunningAnimationCoro();
            if (isActiveAndEnabled)
            {
                StartCoroutine(InAnimCor(addToExisting));
            }
            CurrentModelChangeAnim = EModelChangeAnimation.None;
        }

        private IEnumerator InAnimCor(bool addToExisting = false)
        {
            float duration = 0.2f;
            // Slides over 0.2 s from m_BasePosOffseted down to m_BasePos.
            for (float i = 0; i < 1; i += Time.deltaTime / duration)
            {
                _pivotLinkTransform.localPosition = Vector3.Lerp(m_BasePosOffseted, m_BasePos, i);
                yield return null;
            }
            _pivotLinkTransform.localPosition = m_BasePos;
        }

        public void ShowRemoveAnimation(bool KeepExisting = false)
        {
            // The previous animation is stopped and its pending release runs before the
            // out-animation takes over the current model.
            StopRunningAnimationCoro();
            StartCoroutine(OutAnimCor(KeepExisting));
            CurrentModelChangeAnim = EModelChangeAnimation.None;
        }

        public void ShowItemPopAnimation(bool show = true)
        {
            // With show false, this only ensures the pop component exists. The pop itself plays
            // only on an active model.
            if (_contentGo == null) return;
            var animComponent = _contentGo.GetComponent<YGUIContentModelPopAnim>();
            if (animComponent == null)
            {
                animComponent = _contentGo.AddComponent<YGUIContentModelPopAnim>();
            }

            if (show && _contentGo.activeInHierarchy)
            {
                animComponent.ShowPop();
            }
        }

        /// <summary>
        /// A static delegate with no captured instance lets a stopped out-animation release the
        /// model and cache entry it took over. Both arguments arrive as object and are cast back.
        /// </summary>
        private static readonly System.Action<object, object> StopOutAnimationCoro = (content, cachedGo) =>
        {
            DestroyContent((CachedSlotGo)cachedGo, (GameObject)content);
        };

        private void ClearCoroStopData()
        {
            _stopRunningCoro = null;
            _stopRunningCoroUserdata = null;
            _stopRunningCoroUserdata2 = null;
        }

        private void StopRunningAnimationCoro()
        {
            // StopAllCoroutines halts every coroutine on this component, including the drag-reset
            // and recently-dragged ones. The stored release callback then runs, so an interrupted
            // out-animation still frees its model.
            StopAllCoroutines();
            if (_stopRunningCoro != null) {
                _stopRunningCoro(_stopRunningCoroUserdata, _stopRunningCoroUserdata2);
                ClearCoroStopData();
            }
        }

        private IEnumerator OutAnimCor(bool KeepExisting = false)
        {
            // StartCoroutine runs this body up to its first yield straight away. The model and
            // cache entry therefore move into the stop data and the fields clear before the caller
            // continues. A new model can be assigned while the old one slides up over 0.1 s and is
            // freed at the end.
            _stopRunningCoro = StopOutAnimationCoro;
            _stopRunningCoroUserdata = _contentGo;
            _stopRunningCoroUserdata2 = _activeCacheEntry;
            _contentGo = null;
            _activeCacheEntry = null;


            float duration = 0.1f;
            for (float i = 0; i < 1; i += Time.deltaTime / duration)
            {
                _pivotLinkTransform.localPosition = Vector3.Lerp(m_BasePos, m_BasePosOffseted, i);
                yield return null;
            }
            _stopRunningCoro(_stopRunningCoroUserdata, _stopRunningCoroUserdata2);
            ClearCoroStopData();
        }

        private bool m_ControlIsHeld;

        private void OnButtonClicked()
        {
            if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(0))
            {
                return; // Mouse 0 clicks are already handled by IPointerClickHandler so we ignore OnClick() if it was a mouse 0 click
            }

            EvaluateGamepadOrEnterClick();
        }

        protected virtual void EvaluateGamepadOrEnterClick()
        {
            // Gamepad and Enter use id -1, the same as a left mouse click, so OnExecute treats
            // them alike.
            OnExecute(-1);
        }

        public void OnPointerDown(PointerEventData eventData) { }

        public virtual void GamepadButtonPressedEquip() { Debug.Log("GamepadButtonPressedEquip " + this); }

        private IEnumerator HoldCor()
        {
            // After 0.3 s it calls OnHeld, whose flag makes the next pointer click be swallowed.
            yield return YieldersUtil.WaitForSeconds(0.3f);
            OnHeld();
        }

        protected virtual void OnHeld()
        {
            m_ControlIsHeld = true;
        }

        protected virtual void OnExecute(int controlId)
        {
            // The base version only selects the parent slot, and only when the grid allows
            // selection.
            if (ParentSlotGrid && ParentSlotGrid.SlotsAreSelectable)
            {
                ParentSlotGrid.SelectedSlot = m_ParentSlot;
            }
        }

        // IBeginDragHandler, IDragHandler, IEndDragHandler
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // A non-draggable slot ignores the whole drag. m_DragActive stays false, so OnDrag and
            // OnEndDrag return at once.
            if (!m_ParentSlot.ContentDraggable) { return; }

            YGUICanvas.OnGUIItemDragStart.Invoke();

            s_ContentDraggedRecently = true;
            m_DragActive = true;

            // Clears any zoom so the model is dragged at its normal size.
            ResetContentAnimation();
            m_DroppedOverSt = false;

            s_ContentDragged = this;
            // Turning raycasts off lets the slot under the pointer receive OnPointerEnter and
            // OnDrop.
            m_CanvasGroup.blocksRaycasts = false;

            m_DragStartParentTr = transform.parent;
            // Recorded before reparenting, so this is the index under the original parent.
            m_DragStartHierarchyIdx = transform.GetSiblingIndex();

            m_DragStartPosition = transform.position;

            // GLGEnabled is switched off for the drag and back on in both reset methods.
            if (ParentSlotGrid != null)
                ParentSlotGrid.GLGEnabled = false;

            if (ParentSlotGrid != null)
            {
                // Reparenting under the grid and making the content the last sibling draws it
                // above the other slots.
                transform.SetParent(ParentSlotGrid.transform, false);
                transform.SetAsLastSibling();
            }

            // The shared dragged-item overlay follows this content at z -130 and scale 75.
            g.YCanvasGUI.DraggedItemOverlay.transform.SetParent(this.transform);
            g.YCanvasGUI.DraggedItemOverlay.transform.localPosition = new Vector3(0, 0, -130);
            g.YCanvasGUI.DraggedItemOverlay.transform.localScale = Vector3.one * 75;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_DragActive) { return; }

            // ScreenSpaceCamera converts the mouse point to canvas-local space and then to world
            // space, and pins the anchored depth at -170. The other modes either jump to the raw
            // mouse position or add the event delta.
            if (ParentCanvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                Vector2 localPointerPosition;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(ParentCanvas.transform as RectTransform, Input.mousePosition, ParentCanvas.worldCamera, out localPointerPosition);
                Vector3 worldPointerPosition = ParentCanvas.transform.TransformPoint(localPointerPosition);
                RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
                transform.position = worldPointerPosition;
                rectTransform.anchoredPosition3D = new Vector3(rectTransform.anchoredPosition3D.x, rectTransform.anchoredPosition3D.y, -170);
            }
            else if (m_SnapWhenDragging)
            {
                transform.position = Input.mousePosition;
            }

            else
            {
                transform.position += new Vector3(eventData.delta.x, eventData.delta.y, 0);
            }


            // The overlay is visible only off the GUI, where releasing the drag drops the content
            // to the ground.
            g.YCanvasGUI.DraggedItemOverlay.SetActive(!DragsOverGUI());
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (!m_DragActive) { return; }
            m_DragActive = false;

            YGUICanvas.OnGUIItemDragEnd.Invoke();

            // Unity's event system sends OnDrop to the target before OnEndDrag to the source, so
            // s_ContentChangedSlots already holds the target's result here.
            bool dumpOnGround = !DragsOverGUI();

            // If nothing changed slots and the pointer is over the GUI, the content snaps back
            // now. Otherwise the reset is deferred so the new arrangement can settle. When
            // dumping, the immediate reset also runs before DropContent.
            if (!s_ContentChangedSlots && !dumpOnGround)
            {
                ResetToStartPos();
            }
            else
            {
                StartCoroutine(ResetToStartPosDel());
            }

            g.YCanvasGUI.DraggedItemOverlay.SetActive(false);
            m_DroppedOverSt = false;

            if (dumpOnGround)
            {
                ResetToStartPos();
                DropContent();
            }
            // Keeps ContentDraggedRecently true for 0.1s, so clicks that follow right after a
            // drop can tell a drag from a click.
            StartCoroutine(ClearRecentlyDraggedFlag());
        }

        private IEnumerator ClearRecentlyDraggedFlag() { yield return YieldersUtil.WaitForSeconds(0.1f); s_ContentDraggedRecently = false; }

        public void ReturnDraggedInst()
        {
            // Cancels a drag from outside with the same restore as an unchanged drop. It fires no
            // drag-end event and starts no recently-dragged timer.
            m_DragActive = false;
            ResetToStartPos();
            g.YCanvasGUI.DraggedItemOverlay.SetActive(false);
            m_DroppedOverSt = false;
        }

        private bool DragsOverGUI()
        {
            // With no pointer id this refers to the mouse pointer. It is true over any object the
            // event system raycasts against.
            return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
        }

        protected virtual void DropContent()
        {
        }

        protected void Drop(Item item)
        {
            if (item != null)
            {
                // Opens the count panel from 1 to item.Count, starting at item.Count. The callback
                // fires CmdDrop only for a positive amount.
                g.YCanvasGUI.ItemCountPanel.Init(1, item.Count, item.Count, item, (x, y) => { if (y > 0) { CmdDrop.Fire(x, y); } }, false, 1, true);
            }
        }

        public virtual void RefreshFavoriteSymbol() { }

        public virtual void ToggleFavorite() { RefreshFavoriteSymbol(); }

        public virtual void DroppedContentToGround() { }

        public virtual void OnDrop(PointerEventData eventData)
        {
            // The flag is set even when the target is immutable and the drop is refused.
            CvarBase<bool, CvarEverDidDragNDrop>.Value = true;
            if (m_ParentSlot.ContentImmutable) { return; }

            YGUISlotContent.DragNDroppedOverContent = this;

            // In a drag n drop event, we need to know for both of the involved slots if the other was a drag n drop
            m_DroppedOverSt = true;

            // Dropping onto itself is skipped. The result tells the source's OnEndDrag whether
            // content changed slots.
            if (s_ContentDragged != null && s_ContentDragged != this)
            {
                s_ContentChangedSlots = YGUISlotContentInteractions.Evaluate(s_ContentDragged, this, false);
            }
        }

        protected bool ShouldShowPopAnim()
        {
            // Reading consumes the value. The result is true unless this content was the last drop
            // target or the grid is being populated.
            var itemDraggedOver = YGUISlotContent.DragNDroppedOverContent;
            YGUISlotContent.DragNDroppedOverContent = null;
            return itemDraggedOver != this && !YGUISlotGrid.PopulatingGrid;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A click right after a hold is swallowed once, and the flag is reset.
            if (m_ControlIsHeld) { m_ControlIsHeld = false; return; }

            StopCoroutine("HoldCor");
            OnExecute(eventData.pointerId);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            // Set before the slot check, so it tracks the pointer even when no slot exists.
            m_IsBelowPointer = true;
            if (m_ParentSlot == null)
            {
                return;
            }

            // While dragging, the hover effect and highlight appear only when Evaluate accepts the
            // pair with true. Without a drag, hovering always highlights.
            if (s_ContentDragged)
            {
                if (YGUISlotContentInteractions.Evaluate(s_ContentDragged, this, true))
                {
                    m_ParentSlot.ToggleDragOverEffect(true);
                    HighlightTargetSlot();
                }
            }
            else
            {
                HighlightTargetSlot();
            }

            g.Tooltip.Show(ContentHintName, m_ParentSlot.TooltipPos, -1f, true, 0f, false);
            CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            // Leaving the content cancels a hold, so the next click is not swallowed.
            m_ControlIsHeld = false;
            m_IsBelowPointer = false;
            g.Tooltip.Hide();

            if (CSingleton<YGUISlotPreview>.Instance != null)
            {
                CSingleton<YGUISlotPreview>.Instance.HideSlotPreview(false);
            }
            CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();

            if (m_ParentSlot != null)
            {
                m_ParentSlot.ToggleDragOverEffect(false);
            }

            UnHighlightTargetSlot();
        }

        // These methods are here so different entities arent dependant of knowing about the existence of the ItemSlotGridContentListener
        protected virtual void HighlightTargetSlot() { }

        protected virtual void UnHighlightTargetSlot() { }
        #endregion

        #region selection
        public virtual void OnSlotSelect() { m_IsSelected = true; }
        public virtual void OnSlotDeselect() { m_IsSelected = false; }

        private void RefreshExpandableImage()
        {
            EnsureExpandableImageSet();
            // Logs an error when the content is expandable but has no symbol. Otherwise the
            // symbol's enabled state mirrors the flag.
            if (m_IsExpandable && m_ExpandSymbolText == null)
            {
                Debug.LogError("No Expand Symbol found for slot " + m_ParentSlot.name, m_ParentSlot.gameObject);
                return;
            }

            if (m_ExpandSymbolText)
                m_ExpandSymbolText.enabled = m_IsExpandable;
        }

        private void EnsureExpandableImageSet()
        {
            if (m_ExpandSymbolText == null)
            {
                var tr = transform.FindChild("ExpandSymbol");
                if (tr)
                {
                    m_ExpandSymbolText = tr.GetComponent<Text>();
                }
            }
        }

        protected virtual void ToggleDragIfPossible(bool canBeDragged)
        {
            // m_DragContent is changed only once the slot has m_DragContentInit set.
            if (m_ParentSlot.m_DragContentInit)
            {
                m_ParentSlot.m_DragContent = canBeDragged;
            }
        }
        #endregion

        #region dragndrop
        // bring to starting pos immediately, no questions asked
        protected void ResetToStartPos()
        {
            if (ParentSlotGrid != null)
                ParentSlotGrid.GLGEnabled = true;

            // The parent is restored first, then the world position, then the sibling index, which
            // refers to the original parent. Raycasts come back on and both statics are cleared so
            // the next drag starts clean.
            transform.SetParent(m_DragStartParentTr, false);
            transform.position = m_DragStartPosition;
            transform.SetSiblingIndex(m_DragStartHierarchyIdx);
            m_CanvasGroup.blocksRaycasts = true;
            s_ContentDragged = null;
            s_ContentChangedSlots = false;
        }

        // this gets around issues if it has a different parent than original, in case something
        // is dragged from slotgrid to outside of it, or when drag cancelled in same frame as activated
        protected System.Collections.IEnumerator ResetToStartPosDel()
        {
            // The statics are cleared at once, so other contents see no active drag during the
            // three-frame wait. The transform is restored after the wait.
            s_ContentDragged = null;
            s_ContentChangedSlots = false;

            yield return null;
            yield return null;
            yield return null;

            if (ParentSlotGrid != null)
                ParentSlotGrid.GLGEnabled = true;

            transform.SetParent(m_DragStartParentTr, false);
            transform.position = m_DragStartPosition;
            transform.SetSiblingIndex(m_DragStartHierarchyIdx);
            m_CanvasGroup.blocksRaycasts = true;
        }
        #endregion

        #region getters setters
        // called when content is assigned to a slot
        public static EContentImageIndicator GetContentImageIndicator(Item item) { return GetContentImageIndicator(item.Prototype); }

        /// <summary>
        /// Returns None for every prototype, so AssignStandardItem removes any indicator overlay.
        /// </summary>
        public static EContentImageIndicator GetContentImageIndicator(ItemPrototype prototype)
        {
            return EContentImageIndicator.None;
        }

        public virtual bool ButtonListenerValidForEvent(string eventName) { return true; }

        private EContentImageIndicator _contentImageIndicatorType;

        public static YGUISlotContent ContentHoveredOver { get { return s_ContentHoveredOver; } set { s_ContentHoveredOver = value; } }

        public static YGUISlotContent ContentDragged { get { return s_ContentDragged; } set { s_ContentDragged = value; } }

        // easy access parent canvas
        public Canvas ParentCanvas { get { return ParentSlotGrid.ParentCanvas; } }

        // displays the known indicator, if it is has one
        public void ShowKnownFlagImage(bool show)
        {
            if (KnownIndicator != null)
            {
                KnownIndicator.enabled = show;
            }
        }

        public Transform _pivotLinkTransform
        {
            get
            {
                // The first time the pivot is found, its z is pushed to -40; after that it is
                // cached. While it is missing, every access logs a warning and returns null.
                if (!m_ItemPivotLinkTr)
                {
                    m_ItemPivotLinkTr = transform.FindChild("ItemPivot");
                    if (m_ItemPivotLinkTr)
                    {
                        Vector3 pos = m_ItemPivotLinkTr.localPosition;
                        pos.z = -40;
                        m_ItemPivotLinkTr.localPosition = pos;
                    }
                }

                if (!m_ItemPivotLinkTr)
                {
                    Debug.LogWarning("Slot has no ItemPivot " + gameObject, gameObject);
                }

                return m_ItemPivotLinkTr;
            }
        }

        /// <summary>
        /// Forwards to the slot's ScrolledGridIndex. This getter, like the ones below, needs
        /// m_ParentSlot to be non-null.
        /// </summary>
        public int SlotIdx { get { return m_ParentSlot.ScrolledGridIndex; } }

        protected YGUISlotGrid ParentSlotGrid { get { return m_ParentSlot.ParentGrid; } }

        public YGUISlot ParentSlot { get { return m_ParentSlot; } }

        public bool IsExpandable
        {
            get { return m_IsExpandable; }
            set
            {
                // Refreshes the symbol only when the value actually changes.
                if (value == m_IsExpandable)
                {
                    return;
                }

                m_IsExpandable = value;

                RefreshExpandableImage();
            }
        }

        public void ToggleInteraction(bool enable)
        {
            // Only a Button on this object is affected; without one, nothing happens.
            var interaction = GetComponent<UnityEngine.UI.Button>();

            if (interaction)
            {
                interaction.interactable = enable;
            }
        }

        public static bool ContentDraggedRecently { get { return s_ContentDraggedRecently; } }

        public bool IsImmutable { get { return m_ParentSlot.ContentImmutable; } }

        // for compatibility with the tutorial
        public virtual bool IsEmpty { get { return true; } }

        public virtual string ContentHintName { get { return string.Empty; } }

        #endregion

        protected CachedSlotGo _activeCacheEntry;

        /// <summary>
        /// Control ids that OnExecute receives: a click passes its pointer id (-1 the left mouse
        /// button, which a gamepad or Enter press stands for, -2 the right one).
        /// </summary>
        protected const int OnClickIndexEventIndicator = -1;
        /// <summary>
        /// These share the values -1 and -2 with the left and right pointer ids, so OnExecute
        /// cannot tell them apart by value.
        /// </summary>
        protected const int ActionIdAddContent = -1;
        protected const int ActionIdRemoveContent = -2;
        /// <summary>
        /// A held primary activation, an id no pointer has.
        /// </summary>
        protected const int OnPrimaryActivationHoldIndexEventIndicator = -10;

        /// <summary>
        /// MoveIn is read in AssignSanitizedContentGo and MoveOut in ClearContent. Both methods set
        /// the value back to None after acting, and so do the show animations.
        /// </summary>
        public enum EModelChangeAnimation { None, MoveIn, MoveOut }

        protected EModelChangeAnimation m_CurrentModelChangeAnim;

        public EModelChangeAnimation CurrentModelChangeAnim { get { return m_CurrentModelChangeAnim; } set { m_CurrentModelChangeAnim = value; } }

        protected virtual void RefreshSelection() { }

        protected bool _catalogShortcut;
        /// <summary>
        /// The release callback and its two arguments are set only by OutAnimCor and cleared right
        /// after the callback runs.
        /// </summary>
        private System.Action<object, object> _stopRunningCoro;
        private object _stopRunningCoroUserdata;
        private object _stopRunningCoroUserdata2;
    }
}
