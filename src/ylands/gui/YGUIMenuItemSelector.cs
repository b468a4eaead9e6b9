/*
 * Drives the highlight, focus and navigation behaviour of one UI element when it is selected,
 * deselected or hovered. On enable it waits one frame, then spawns two prefab overlays: an outer
 * selection frame and an inner flash image. It parents them under the element, an override image
 * or a slider handle, and keeps them hidden. OnSelect and OnDeselect are called by the Unity
 * EventSystem. They show or hide the overlays, send optional named messages to a receiver, animate
 * an optional label's font size and pick explicit navigation neighbours from candidate lists.
 * Static fields share across all instances whether keyboard selection is active, the last selected
 * object and the element to refocus when a gamepad becomes active.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Events;

namespace ylands.gui
{
    public class YGUIMenuItemSelector : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.ISelectHandler, UnityEngine.EventSystems.IDeselectHandler, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.IEventSystemHandler
    {
        /// <summary>
        /// Invoked with true from OnSelect and false from OnDeselect; the empty default delegate
        /// lets it be called without a null check.
        /// </summary>
        public Action<bool> OnItemSelectionChange = delegate ( bool a) 
        {
        };
        /// <summary>
        /// Set when an arrow key, Return or keypad Enter is held during a select; together with
        /// gamepad mode it decides whether overlays are shown for every selector. Nothing in this
        /// class sets it back to false.
        /// </summary>
        public static bool KeyboarSelectionActive;

        /// <summary>
        /// Set by each OnSelect that is not a left mouse press, even when overlays are suppressed,
        /// so SelectionAnGUIElement can later restore focus to it.
        /// </summary>
        public static GameObject ElementToBeSelected;

        public bool m_ShowWholeDropdownList = true;

        /// <summary>
        /// Candidate neighbours per direction, read by RefreshNavigationLinks; when all four lists
        /// are empty the Selectable's navigation is left untouched.
        /// </summary>
        public List<UnityEngine.UI.Selectable> m_PossibleNavTargetsDown = new List<UnityEngine.UI.Selectable>();

        public List<UnityEngine.UI.Selectable> m_PossibleNavTargetsUp = new List<UnityEngine.UI.Selectable>();

        public List<UnityEngine.UI.Selectable> m_PossibleNavTargetsLeft = new List<UnityEngine.UI.Selectable>();

        public List<UnityEngine.UI.Selectable> m_PossibleNavTargetsRight = new List<UnityEngine.UI.Selectable>();
        
        /// <summary>
        /// Outer frame overlay, instantiated once in CreateSelectionObjects and toggled by
        /// ShowSelectionObj and HideSelectionObj.
        /// </summary>
        private GameObject m_OnSelectObject;
        /// <summary>
        /// Inner image flashed only on a fresh select, fading from alpha 0.65 to 0.
        /// </summary>
        private Image m_OnSelectObjectInside;
        /// <summary>
        /// When set, overlays are parented under this image instead of this object, and
        /// FixSelObjPosInHierarchy is skipped. Awake fills it with a slider's handle image when
        /// left empty.
        /// </summary>
        public Image m_SelectionParentOverride;

        public const float ANIM_SCALE_UP_SPEED = 6;

        public const float ANIM_SCALE_DOWN_SPEED = 3;
        /// <summary>
        /// Frame scale targets for PlaySelectionAnim, chosen per element by GetAnimScaleSize.
        /// </summary>
        public const float ANIM_SCALE_BASE = 1.05f;
        public const float ANIM_SCALE_LARGER = 1.15f;
        /// <summary>
        /// Shared across instances so OnSelect can recognise a repeated select of the same object;
        /// only the object that holds it clears it in OnDeselect.
        /// </summary>
        public static GameObject LastSelectedGO;

        /// <summary>
        /// Last instance to receive a select that was not a left mouse press; cleared in OnDestroy
        /// when it is this one.
        /// </summary>
        public static  YGUIMenuItemSelector FocusedObject = null;
      
        /// <summary>
        /// Method names sent via SendMessage to m_EventReceiver with this GameObject as the
        /// argument; a null or empty name sends nothing, and a receiver without the method is
        /// ignored.
        /// </summary>
        public string EventOnSelected;
        public string EventOnDeselected;

        public string EventOnMouseEnter;
        public string EventOnMouseLeft;

        /// <summary>
        /// Defaults to this GameObject in Awake when not assigned.
        /// </summary>
        public GameObject m_EventReceiver;
        /// <summary>
        /// When true the frame overlay is tinted with m_ForcedSelColor, otherwise it is set to
        /// white.
        /// </summary>
        public bool m_OverrideSelColor;
        public Color m_ForcedSelColor;
        public bool m_NoInnerHilite;

        /// <summary>
        /// Dropdown on this object, if any; Update resizes its list to the height of its content.
        /// </summary>
        private Dropdown m_DropdownElement;
        /// <summary>
        /// Looked up by name on each Update until found, because the child may not exist yet.
        /// </summary>
        private RectTransform m_DropdonListTr;
        private RectTransform m_DropdonListContentTr;

        /// <summary>
        /// Optional label whose font size moves between m_BaseTextSize and m_ScaledTextSize on
        /// select, hover and deselect.
        /// </summary>
        public UnityEngine.UI.Text m_TextToScale;
        public int m_BaseTextSize = 40;
        public int m_ScaledTextSize = 55;
        /// <summary>
        /// Running font-size animation; stopped before any new one starts, so two never write
        /// fontSize at once.
        /// </summary>
        Coroutine m_TextScaleCoroutine;
        public Color m_HoverColor = Color.white;

        /// <summary>
        /// True while the frame overlay is shown; OnExit checks it before dropping the highlight.
        /// </summary>
        private bool m_IsSelected = false;


        private Selectable m_Selectable;
        private GameObject m_MouseHighlightGO;

        /// <summary>
        /// Frame in which OnEnable last ran. For example, if it ran in frame 100, a select in frame
        /// 101 does not notify YGUICanvas, but one in frame 102 does.
        /// </summary>
        private int m_EnabledFrame = -1;

        /// <summary>
        /// Caches components and subscribes to controller-type changes; OnDestroy removes the
        /// subscription.
        /// </summary>
        void Awake()
        {
            if (m_EventReceiver == null)
            {
                m_EventReceiver = gameObject;
            }
            m_Selectable = GetComponent<Selectable>();
            CControls.OnControllerTypeChanged += HandleControllerChange;

            m_DropdownElement = gameObject.GetComponent<Dropdown>();

            // Sliders without an explicit override get their selection overlay on the handle
            // image.
            if (m_SelectionParentOverride == null && GetComponent<Slider>() != null)
            {
                OverrideSelParentForSlider();
            }
        }

        void OnEnable()
        {
            StartCoroutine(CreateSelObjectsDelayed());
            m_EnabledFrame = Time.frameCount;

            if (m_TextToScale)
            {               
                // Snaps the label back to base size so an enlarged size does not survive a disable
                // and re-enable.
                ResetButtonTextScale(instant:true);
            }
        }

        /// <summary>
        /// For a dropdown, finds the list and its Viewport/Content child. Whenever the content has
        /// positive height, the list is set to that height while its width is kept; for example,
        /// content 240 high makes the list 240 high.
        /// </summary>
        void Update()
        {
            if ( m_DropdownElement)
            {
		         if(m_DropdonListTr == null)
		         {
		            Transform t = transform.Find("Dropdown List");		            
                    if(t)
                    m_DropdonListTr = t.GetComponent<RectTransform>();      
		         }
		         
                 if (m_DropdonListTr && m_DropdonListContentTr == null)
		         {
                    Transform t = m_DropdonListTr.Find("Viewport/Content");
                    if (t)
                        m_DropdonListContentTr = t.GetComponent<RectTransform>();
		         }


		        if(m_DropdonListContentTr && m_DropdonListTr)
		        {
			        if(m_DropdonListContentTr.sizeDelta.y >0)
			        {
			            m_DropdonListTr.sizeDelta = new Vector2(m_DropdonListTr.sizeDelta.x,m_DropdonListContentTr.sizeDelta.y);
				        m_DropdonListContentTr.gameObject.transform.localScale = m_DropdonListContentTr.gameObject.transform.localScale ;
			        }
		        }

            }

	    }

        void OnDestroy()
        {
            if ( FocusedObject == this)
            {
                FocusedObject = null;
            }

            if (ElementToBeSelected == this)
            {
                ElementToBeSelected = null;
            }


            // Pairs with the subscription in Awake; without it the static event would keep calling
            // a destroyed component.
            CControls.OnControllerTypeChanged -= HandleControllerChange;
        }

        /// <summary>
        /// Builds the overlays one frame after enable instead of immediately.
        /// </summary>
        IEnumerator CreateSelObjectsDelayed()
        {
            yield return null;
            CreateSelectionObjects();
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Any held navigation or confirm key switches keyboard selection on, which enables
            // overlays for all selectors from then on.
            if ( Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.RightArrow) ||    Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
            {
                KeyboarSelectionActive = true;
            }

            Button b = gameObject.GetComponent<Button>();
            if( b != null)
            {
            }

            // A select caused by a left mouse press in this frame stops here: focus, overlays,
            // events and tooltips are all skipped.
            if (Input.GetMouseButtonDown(0))
            {
                return;
            }
            FocusedObject = this;
            // Hides any open tooltip first; panel-button and slot tooltips are shown again further
            // down.
            CSingleton<YGUITooltip>.Instance.Hide();


            if (m_TextToScale)
            {
                ScaleButtonText();
            }

            if (m_EnabledFrame > -1 && Time.frameCount > m_EnabledFrame + 1) // +1 because of preselected elem in startmenu
            {
                 YGUICanvas.OnGUIElementSelected();
            }

            // Stored before the highlight check so a later switch to gamepad can still restore
            // this element.
            ElementToBeSelected = gameObject;
            // With mouse-only input and no gamepad, no overlay, message or navigation refresh
            // happens.
            if (!ShouldSelElementsBeHilighted())
                return;
            // Cancels a hide still pending from a deselect in the previous frame, so a deselect
            // followed by a reselect does not flicker the frame off.
            StopCoroutine("HideSelectionObjDelayed");
            ShowSelectionObj();

            // A repeated select of the same object with no deselect in between keeps the frame
            // visible but skips the inner flash, the events and the navigation refresh.
            if (LastSelectedGO == gameObject)
                return;
            ShowSelectionObjInside(); 
            LastSelectedGO = gameObject;
            if (!string.IsNullOrEmpty(EventOnSelected))
            {
                m_EventReceiver.SendMessage(EventOnSelected, gameObject, SendMessageOptions.DontRequireReceiver);
            }
            EnableMouseHighlightGO(false);
            OnItemSelectionChange(true);
            ToggleVisualHighlight(true);

            // Re-evaluates explicit neighbours on each fresh select, since candidate targets may
            // have been activated or deactivated since the last one.
            RefreshNavigationLinks();

            if (g.PanelManager.Current != null && g.GamepadActive)
            {
                g.PanelManager.Current.RefreshButtonHints();
            }

            YGUIPanelButton pb = GetComponent<YGUIPanelButton>();
            // The panel-button tooltip is shown only for an interactable button with a non-empty
            // tooltip id.
            if (pb != null && pb.UnityButton != null && pb.UnityButton.interactable && !string.IsNullOrEmpty(pb.TooltipId))
            {
                g.Tooltip.ShowID(pb.TooltipId, transform.position, 0f, false, pb.TooltipOffset, false);
            }

            YGUISlotContent invItem = GetComponent<YGUISlotContent>();
            if (invItem != null)
            {
                g.Tooltip.Show(invItem.ContentHintName, invItem.ParentSlot.TooltipPos);
            }

        }

        /// <summary>
        /// Hides both overlays and drops EventSystem focus when it is on this object, so a disabled
        /// element does not stay selected; the mouse highlight child is restored.
        /// </summary>
        public void OnDisable()
        {
            OnExit();
            if ( m_OnSelectObject)
            {
                m_OnSelectObject.SetActive(false);
            }

            if (m_OnSelectObjectInside)
            {
                m_OnSelectObjectInside.gameObject.SetActive(false);
            }

            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            EnableMouseHighlightGO(true);
        }

        /// <summary>
        /// Overlays are shown only once keyboard selection has been detected or while the active
        /// controller is a gamepad.
        /// </summary>
        public static bool ShouldSelElementsBeHilighted()
        {
            return KeyboarSelectionActive || CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.GAMEPAD;
        }

        /// <summary>
        /// The mouse highlight child is hidden while the keyboard or gamepad frame is shown and
        /// restored on deselect or disable; a missing child is ignored.
        /// </summary>
        void EnableMouseHighlightGO(bool enable)
        {
            if (MouseHighlightGO)
            {
                MouseHighlightGO.SetActive(enable);
            }
        }

        void OverrideSelParentForSlider()
        {
            Slider slider = gameObject.GetComponent<Slider>();
            if (slider && m_SelectionParentOverride == null && slider.handleRect != null)
            {
                Image img = slider.handleRect.transform.GetComponent<Image>();
                m_SelectionParentOverride = img;
            }
        }

        public static float GetAnimScaleSize(GameObject go)
        {
            RectTransform tr = go.GetComponent<RectTransform>(); 
            float defVal = ANIM_SCALE_BASE;
            // Narrow elements get the larger pulse: width 40 gives 1.15, while width 50 or 200
            // gives 1.05.
            if( tr.rect.width < 50)
            {
                defVal = ANIM_SCALE_LARGER;
            }
            return defVal;
        }

        /// <summary>
        /// After one frame, reselects the object if it is still active in the hierarchy, muting the
        /// selection sound for just that call.
        /// </summary>
        IEnumerator ReselectDelayed(GameObject go)
        {
            yield return null;
            if (go.activeInHierarchy)
            {
                CSingleton<CSFXManager>.Instance.IgnoreNextSelectionSound = true;
                EventSystem.current.SetSelectedGameObject(go);
                CSingleton<CSFXManager>.Instance.IgnoreNextSelectionSound = false;
            }
        }

        /// <summary>
        /// Two-phase pulse on the frame. It grows from its current scale toward GetAnimScaleSize at
        /// rate 6 per second, about 1/6 s, then shrinks toward 1 at rate 3, about 1/3 s. The final
        /// assignment lands exactly on 1, because the lerp loop exits before i reaches 1.
        /// </summary>
        IEnumerator PlaySelectionAnim()
        {
            float val = GetAnimScaleSize(m_OnSelectObject);

            float initScale = m_OnSelectObject.transform.localScale.x;
            float i = 0;
            while (i < 1)
            {
                m_OnSelectObject.transform.localScale = Vector3.Lerp(Vector3.one * initScale,  Vector3.one * val , i);
                yield return null;
                i += Time.deltaTime * 6;
            }

            initScale = m_OnSelectObject.transform.localScale.x;
             i = 0;
            while (i < 1)
            {
                m_OnSelectObject.transform.localScale = Vector3.Lerp(Vector3.one * initScale, Vector3.one, i);
                yield return null;
                i += Time.deltaTime * 3;
            }
            m_OnSelectObject.transform.localScale = Vector3.one;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            
            // Started by name so OnSelect can cancel it with StopCoroutine(string) if the element
            // is reselected before the next frame.
            StartCoroutine("HideSelectionObjDelayed");
            StartCoroutine(CheckReselectOnClickEmpty());

            // Only the holder clears it, so a newer selection made by another object is not wiped.
            if (LastSelectedGO == gameObject)
            {
                LastSelectedGO = null;
            }

            if (!string.IsNullOrEmpty(EventOnDeselected))
            {
                m_EventReceiver.SendMessage(EventOnDeselected, gameObject, SendMessageOptions.DontRequireReceiver);
            }
            EnableMouseHighlightGO(true);
            OnItemSelectionChange(false);
            

            ToggleVisualHighlight(false);

            StartCoroutine(ReselectAfterClick());

            if (m_TextToScale)
            {
                ResetButtonTextScale();
            }

            CSingleton<YGUITooltip>.Instance.Hide();
        }

        IEnumerator ReselectAfterClick()
        {
            yield return null;
        }

        /// <summary>
        /// Moves the overlay to the nearest transform with a CGUIPanel, starting from the element
        /// itself, or to the root when none is found. World position is kept, and the overlay
        /// becomes the last sibling so it draws above that level's content. Children of the element
        /// marked with CGUIForceObjUnderButtonSelectionRect are then moved to the end of the
        /// element's own children.
        /// </summary>
        public static void FixSelObjPosInHierarchy(Transform objTr, Transform guiParentTr)
        {
            Transform tr = GetParrentPanelTr(guiParentTr);
            if (tr == null)
            {
                objTr.SetParent(guiParentTr.parent,true);
            }
            else
            {
                objTr.SetParent( tr,true);
            }
          
            objTr.SetAsLastSibling();

            foreach (Transform t in guiParentTr)
            {
                if (t.GetComponent<CGUIForceObjUnderButtonSelectionRect>() != null)
                {
                    t.SetAsLastSibling();
                }
            }

        }

        /// <summary>
        /// Walks up from tr, returning the first transform that has a Canvas component.
        /// </summary>
        static Transform GetParrentCanvasTr(Transform tr)
        {
            Canvas c = tr.GetComponent<Canvas>();
            if (c)
            {
                return tr;
            }
            return GetParrentCanvasTr(tr.parent);
        }

        /// <summary>
        /// Returns the first transform, from tr upward, that has a CGUIPanel; when none has one it
        /// returns the root.
        /// </summary>
        static Transform GetParrentPanelTr(Transform tr)
        {
            CGUIPanel pan = tr.GetComponent<CGUIPanel>();
            if (pan != null || tr.parent == null)
            {
                return tr;
            }
            return GetParrentPanelTr(tr.parent);
        }

        /// <summary>
        /// Each overlay is instantiated only when missing, so repeated enables reuse it. Every call
        /// re-parents both overlays, stretches them over the target rect and leaves them hidden.
        /// </summary>
        private void CreateSelectionObjects()
        {
            Transform t = m_SelectionParentOverride != null ? m_SelectionParentOverride.transform : transform;
            RectTransform trans = t.gameObject.GetComponent<RectTransform>();
            
            if (!m_OnSelectObject)
            {
                m_OnSelectObject = GameObject.Instantiate(Base.Assets.AssetManager.Instance.Load("Prefabs/GUI/ButtonSelectionImg")) as GameObject;
            }

            // The frame gets a back-reference to this selector on every call.
            m_OnSelectObject.GetComponent<YGUISelectionFrame>().ParentSelector = this;

            if (!m_OnSelectObjectInside)
            {
                GameObject go = GameObject.Instantiate(Base.Assets.AssetManager.Instance.Load("Prefabs/GUI/ButtonSelectionImgInside")) as GameObject;
                m_OnSelectObjectInside = go.GetComponent<Image>();
            }
                       
            // For a slider with a Handle Slide Area/Handle child, both overlays are attached to
            // the handle instead.
            Transform slideHandleTr = t.FindChild("Handle Slide Area");
            if (slideHandleTr)
            {
                Transform tt = slideHandleTr.FindChild("Handle");
                if (tt)
                {
                    t = tt.transform;
                    trans = tt.GetComponent<RectTransform>();
                }
            }

            m_OnSelectObjectInside.transform.SetParent(trans);
            m_OnSelectObjectInside.transform.localScale = Vector3.one;
            m_OnSelectObjectInside.gameObject.SetActive(false);
            m_OnSelectObjectInside.transform.localPosition = Vector3.zero;
            m_OnSelectObjectInside.transform.SetAsLastSibling();
            RectTransform trIn = m_OnSelectObjectInside.GetComponent<RectTransform>();
            // Anchors 0 to 1 with zero offsets make the image cover exactly the parent rect at any
            // size.
            trIn.anchorMax = Vector2.one;
            trIn.anchorMin = Vector2.zero;
            trIn.offsetMin = new Vector2(0,0);//bottom left
            trIn.offsetMax = new Vector2(0,0);//top right
            trIn.anchoredPosition3D = Vector3.zero;

            m_OnSelectObject.transform.SetParent(trans);
           

            if (m_OverrideSelColor)
            {
                m_OnSelectObject.GetComponent<Image>().color = m_ForcedSelColor;
            }else
            {
                m_OnSelectObject.GetComponent<Image>().color = Color.white;
            }
            

            m_OnSelectObject.transform.localScale = Vector3.one;
            m_OnSelectObject.SetActive(false);

            trIn = m_OnSelectObject.GetComponent<RectTransform>();
            m_OnSelectObject.transform.SetAsLastSibling();
            trIn.anchorMax = Vector2.one;
            trIn.anchorMin = Vector2.zero;
            trIn.offsetMin = new Vector2(0,0);//bottom left
            trIn.offsetMax = new Vector2(0,0);//top right
            trIn.anchoredPosition3D = Vector3.zero;

            // A Text child is moved after the overlays so the label draws above them when they
            // share its parent.
            Transform text = transform.FindChild("Text");
            if ( text)
            {
                text.transform.SetAsLastSibling();
            }
            
            // With an override parent the frame stays under that image; otherwise it is lifted to
            // panel level.
            if(m_SelectionParentOverride == null)
            FixSelObjPosInHierarchy(m_OnSelectObject.transform,transform);


        }

        /// <summary>
        /// Shows the inner image at alpha 0.65 at once, then fades it to 0 over 0.5 s in unscaled
        /// time; it stays active at zero alpha until HideSelectionObj.
        /// </summary>
        private void ShowSelectionObjInside()
        {
            if (m_OnSelectObjectInside  && !m_NoInnerHilite)
            {
                m_OnSelectObjectInside.gameObject.SetActive(true);
                m_OnSelectObjectInside.CrossFadeAlpha(0.65f, 0f, true);
                m_OnSelectObjectInside.CrossFadeAlpha(0f, 0.5f, true);
            }
        }

        bool IsBaseButton()
        {
            // True only when this object's Image uses a sprite named exactly Button_BCG.
            Image butImg = GetComponent<Image>(); // Its not only for button but also base image behind button
            if ( butImg && butImg.sprite != null && butImg.sprite.name.Equals("Button_BCG"))
            {
                return true;
            }
            return false;
        }

        public void ShowSelectionObj()
        {
            if (m_OnSelectObject)
            {
                m_OnSelectObject.SetActive(true);
            }
            m_IsSelected = true;
        }

        IEnumerator HideSelectionObjDelayed()
        {
            yield return null;
            HideSelectionObj();
        }

        /// <summary>
        /// Hides both overlays and clears m_IsSelected; also reached one frame after OnDeselect via
        /// HideSelectionObjDelayed.
        /// </summary>
        public void HideSelectionObj(bool cancelLock = false)
        {
            if (m_OnSelectObject)
            {
                m_OnSelectObject.SetActive(false);
            }
            if (m_OnSelectObjectInside)
            {
                m_OnSelectObjectInside.gameObject.SetActive(false);                
            }
            m_IsSelected = false;           
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { m_IsSelected = value; }
        }

        IEnumerator CheckReselectOnClickEmpty()
        {
            yield return null;
        }

        /// <summary>
        /// Looks up a child named Mouse Highlight on first use; while none exists, every access
        /// repeats the lookup and returns null.
        /// </summary>
        GameObject MouseHighlightGO
        {
            get
            {
                if ( m_MouseHighlightGO == null)
                {
                    Transform t = transform.Find("Mouse Highlight");
                    if (t)
                    {
                        m_MouseHighlightGO = t.gameObject;
                    }
                }
                return m_MouseHighlightGO;        
            }
        }

        /// <summary>
        /// Hover enlarges the label and sends the enter message regardless of keyboard or gamepad
        /// mode.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (m_TextToScale)
            {
                ScaleButtonText();
            }
           
            if (!string.IsNullOrEmpty(EventOnMouseEnter))
            {
                m_EventReceiver.SendMessage(EventOnMouseEnter, gameObject, SendMessageOptions.DontRequireReceiver);
            }
           ToggleVisualHighlight(true);
        }

        void ToggleVisualHighlight(bool enable)
        {
            if (enable)
            {
            }
            else
            {
                if (m_Selectable != null)
                {
                }

            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            
            if (m_TextToScale)
            {
                ResetButtonTextScale();
            }
           
            if (!string.IsNullOrEmpty(EventOnMouseLeft))
            {
                m_EventReceiver.SendMessage(EventOnMouseLeft, gameObject, SendMessageOptions.DontRequireReceiver);
            }

            OnExit();
        }

        /// <summary>
        /// Calls ToggleVisualHighlight(false) only when the element is not currently selected.
        /// </summary>
        void OnExit()
        {
            if (!m_IsSelected)
            {
                ToggleVisualHighlight(false);
            }
        }

        /// <summary>
        /// Stops any running size animation, then either sets the scaled size at once or animates
        /// toward it.
        /// </summary>
        public void ScaleButtonText( bool instant = false)
        {
            StopScaleCoroutine();
            if (instant)
            {
                m_TextToScale.fontSize = m_ScaledTextSize;
            }
            else
            {
                m_TextScaleCoroutine = StartCoroutine(ScaleButtonText(m_ScaledTextSize));
            }
        }

        public void ResetButtonTextScale(bool instant = false)
        {
            StopScaleCoroutine();
            if (instant)
            {
                m_TextToScale.fontSize = m_BaseTextSize;
            }
            else
            {
                m_TextScaleCoroutine = StartCoroutine(ScaleButtonText(m_BaseTextSize));
            }
        }

        private void StopScaleCoroutine()
        {
            if (m_TextScaleCoroutine != null)
            {
                StopCoroutine(m_TextScaleCoroutine);
                m_TextScaleCoroutine = null;
            }
        }

        /// <summary>
        /// Lerps the font size from its current value to size. Shrinking uses rate 10 per second
        /// and growing uses 12, so the change takes about 0.1 s or 0.08 s. Each step truncates to
        /// int; for example, 40 toward 55 at i = 0.5 gives 47. The last line sets the exact target.
        /// </summary>
        IEnumerator ScaleButtonText(int size)
        {
            if (m_TextToScale != null)
            {
                float val = m_TextToScale.fontSize;
                int initSize = m_TextToScale.fontSize;
                float speed = size < m_TextToScale.fontSize ? 10 : 12;
                float i = 0;
                while (i < 1)
                {
                    m_TextToScale.fontSize = (int)Mathf.Lerp( (float)initSize, (float)size, i);
                    yield return null;
                    i += Time.deltaTime * speed;
                }
            }
            m_TextToScale.fontSize = size;

        }

        public static void RefreshElementsHighlightColor()
        {
        }

        /// <summary>
        /// Gives EventSystem focus to ElementToBeSelected when it exists and is not already
        /// selected; EventSystem.current is expected to be present.
        /// </summary>
        public static void SelectionAnGUIElement()
        {

            if ( ElementToBeSelected && EventSystem.current.currentSelectedGameObject != ElementToBeSelected)
            {
                EventSystem.current.SetSelectedGameObject(ElementToBeSelected);
            }        
        }

        public void MouseSelectionActivated()
        {
            if (m_TextToScale)
            {
                ResetButtonTextScale();
            }
        }
   

        /// <summary>
        /// On a switch to gamepad, refocuses the remembered element so gamepad navigation has a
        /// starting point.
        /// </summary>
        void HandleControllerChange()
        {
            if( CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.GAMEPAD && ElementToBeSelected)
            {
                SelectionAnGUIElement();
            }
        }

        /// <summary>
        /// Sets navigation to Explicit with one validated target per direction. Navigation is a
        /// struct, so the edited copy has to be assigned back at the end for the change to apply.
        /// </summary>
        public void RefreshNavigationLinks()
        {
            Navigation nav = gameObject.GetComponent<Selectable>().navigation;
            if (m_PossibleNavTargetsDown.Count == 0 && m_PossibleNavTargetsUp.Count == 0 && m_PossibleNavTargetsLeft.Count == 0 && m_PossibleNavTargetsRight.Count == 0)
            {
                return;
            }

            nav.mode = Navigation.Mode.Explicit;

            nav.selectOnRight = GetValidNavLink(nav.selectOnRight, m_PossibleNavTargetsRight);
            nav.selectOnLeft = GetValidNavLink(nav.selectOnLeft, m_PossibleNavTargetsLeft);
            nav.selectOnUp = GetValidNavLink(nav.selectOnUp, m_PossibleNavTargetsUp);
            nav.selectOnDown = GetValidNavLink(nav.selectOnDown, m_PossibleNavTargetsDown);
                         
            gameObject.GetComponent<Selectable>().navigation = nav;
        }

        /// <summary>
        /// With an empty list the current link is kept. Otherwise the current link is kept when
        /// listed and active, else the first non-null active candidate is returned, else null. For
        /// example, current B inactive with list A inactive, B, C active gives C.
        /// </summary>
        private Selectable GetValidNavLink(Selectable defGo, List<Selectable> links)
        {
            if ( links == null || links.Count == 0)
            {
                return defGo;
            }

            if ( defGo != null && links.Contains(defGo) && defGo.gameObject.activeInHierarchy)
            {
                return defGo;
            }
            
            foreach(Selectable s in links)
	        {
                if(s != null && s.gameObject.activeInHierarchy)
                {
		            return s;
                }
	        }
            return null;
        }

    }
}
