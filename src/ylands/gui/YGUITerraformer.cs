/*
 * Drives the terraformer HUD by reading the terraformer from the active hotbar item and
 * subscribing to its shape, size, voxel-type and operation change events. Each change opens the
 * matching selection grid and closes the other two. Update ticks a countdown per grid, and when a
 * countdown runs out the grid closes and RefreshAllActiveTools brings back the compact preview
 * icons and the background. The three grid components read the current brush, voxel and operation
 * back through this class's properties, which forward to the terraformer captured in OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using ylands;

namespace ylands.gui {
	public class YGUITerraformer : MonoBehaviour {

		// *** Editor fields

		public YGUITerraformerVoxels m_VoxelsList;
		
		public RawImage m_ActiveVoxelPreviewImage;
		public Text m_ActiveVoxelPreviewText;

		public CanvasGroup m_ActiveVoxelCanvasGroup; // used for darkening in case operation does not support voxels

		public YGUITerraformerBrushes m_BrushesList;

		public RawImage m_ActiveBrushPreviewImage;
		public Text m_ActiveBrushPreviewText;
		public Text m_SizeText;

		public YGUITerraformerOperations m_OperationsList;

		public RawImage m_ActiveOperationPreviewImage;
		public Text m_ActiveOperationPreviewText;
		

		// *** 

		private YUltraTerraformer m_Terraformer;
		public Image m_Background;
		private bool m_IsActive;

		/// <summary>
		/// Countdown in seconds for a grid that was closed when the change arrived; the shorter
		/// values below apply when another change arrives while the grid is already open, so
		/// repeated scrolling keeps it up for one more second after the latest change.
		/// </summary>
		private const float VOXEL_LIST_INACTIVITY_HIDE_TIME_INIT = 2.0f;
		private const float BRUSH_LIST_INACTIVITY_HIDE_TIME_INIT = 2.0f;
		private const float OPERATIONS_LIST_INACTIVITY_HIDE_TIME_INIT = 2.0f; 

		private const float VOXEL_LIST_INACTIVITY_HIDE_TIME = 1.0f; 
		private const float BRUSH_LIST_INACTIVITY_HIDE_TIME = 1.0f; 
		private const float OPERATIONS_LIST_INACTIVITY_HIDE_TIME = 1.0f;

		/// <summary>
		/// A countdown at or below zero is not ticked, so an expired grid is not hidden again until
		/// its Show method resets the value.
		/// </summary>
		private float m_VoxelListHideCountDown = BRUSH_LIST_INACTIVITY_HIDE_TIME;
		private float m_BrushListHideCountDown = BRUSH_LIST_INACTIVITY_HIDE_TIME;
		private float m_OperationsListHideCountDown = OPERATIONS_LIST_INACTIVITY_HIDE_TIME;

		/// <summary>
		/// Hint elements created by CreateKeybindingImage; this list owns them and RemoveElements
		/// destroys each one and empties it.
		/// </summary>
		private List<YGuiInteractionHintElement> m_DisplayedElements = new List<YGuiInteractionHintElement>();

		
		/// <summary>
		/// Builds the voxel grid's entries once, before OnEnable or Show can ask the grid for
		/// images or names.
		/// </summary>
		private void Awake() {
			m_VoxelsList.InitVoxelList();
		}

        private void OnEnable()
        {
            // The active hotbar slot's item must yield a terraformer whenever the panel is
            // enabled; the reference is kept so OnDisable unsubscribes from this same instance.
            var hotbarSlot = g.Player.GetActiveHotbarSlot();
            m_Terraformer = hotbarSlot.Item.GetUltraTerraformer();

            m_Terraformer.OnShapeChanged += HandleBrushChange;
            m_Terraformer.OnShapeSizeChanged += HandleSizeChange;
			m_Terraformer.OnVoxedlTypeChanged += HandleVoxelChange;
			m_Terraformer.OnOperationTypeChanged += HandleOperationChange;
		}

		/// <summary>
		/// Detaches from the instance captured in OnEnable, so a later enable with another item
		/// does not leave these handlers on the old terraformer.
		/// </summary>
		private void OnDisable() {
			m_Terraformer.OnShapeChanged -= HandleBrushChange;
			m_Terraformer.OnShapeSizeChanged -= HandleSizeChange;
			m_Terraformer.OnVoxedlTypeChanged -= HandleVoxelChange;
			m_Terraformer.OnOperationTypeChanged -= HandleOperationChange;
		}

		public bool IsActive {
			get { return m_IsActive; }
		}

		public void Show() {
            // In either editor mode the panel is never shown, and a second Show while active
            // returns early, so the fades are not restarted.
            if (g.IsGameEditorMode || g.IsScenarioEditorMode) return;
            if (m_IsActive) return;

            m_IsActive = true;
            gameObject.SetActive(true);
	
			// Sets the voxel dimming and restores the previews without fade, then the three calls
			// below run again with fade, so each icon and label snaps to transparent and fades in.
			RefreshAllActiveTools();

			ToggleActiveVoxelPreview(true, true);
			ToggleActiveBrushPreview(true, true);
			ToggleActiveOperationsPreview(true, true);
		}

		public void Hide() {
			if (!m_IsActive) return;

			m_IsActive = false;
			gameObject.SetActive(false);
		}

		private void Update() {
			EvaluateVoxelTypeCD();
			EvaluateBrushShapeCD();
			EvaluateOperationsShapeCD();
		}

		// *** 

		private void RemoveElements() {
			foreach(YGuiInteractionHintElement element in m_DisplayedElements) {
				Destroy(element.gameObject);
			}
			m_DisplayedElements.Clear();
		}

		// *** 

		private void CreateKeybindingImage(string text, Transform posTr) {
			// Asks the hint manager singleton for a fixed button element, puts it at the origin of
			// posTr at 65% scale, and records it for later removal.
			YGuiInteractionHintElement guiElement = global::CSingleton<YGUIIneractionHintManager>.Instance.CreateNewElement(YGuiInteractionHintElement.EELementType.ButtonFixed, true);
			guiElement.ElementText = text;
            guiElement.NeedsHolding = false;
			guiElement.transform.SetParent(posTr);
            guiElement.transform.localScale = Vector3.one * 0.65f;
            guiElement.transform.localPosition = Vector3.zero;
            guiElement.gameObject.SetActive(true);
			m_DisplayedElements.Add(guiElement);
		}

		// *** 

		public UltraTerraformingContext.Mode ActiveOperation {
			get { return Terraformer.MorphMode; }
		}

		private void EvaluateOperationsShapeCD() {
			// Example: a grid opened at 0 s gets 2.0 s; a further change at 1.5 s resets it to 1.0
			// s, so it hides at about 2.5 s, and the value is then pinned at -1.
			if (m_OperationsList.IsActive && m_OperationsListHideCountDown > 0) {
				m_OperationsListHideCountDown -= Time.deltaTime;
				if (m_OperationsListHideCountDown < 0) {
					m_OperationsListHideCountDown = -1;
					HideOperationsList();
				}
			}
		}

		private void ShowOperationsList() {
			bool isAlreadyActive = m_OperationsList.IsActive;

			// A grid that is still fading out counts as active, so it is reopened here instead of
			// being left to finish fading and disappear.
			if (!m_OperationsList.IsActive || m_OperationsList.IsFadingOut) {
				ToggleActiveOperationsPreview(false);
				m_OperationsList.ShowGrid();
			}
			m_OperationsList.RefreshDescription();
			m_OperationsList.RefreshSelection();
			

			// The background stays off while any grid is open; RefreshAllActiveTools fades it back
			// only once all three grids are closed.
			m_Background.enabled = false;
			m_Background.CrossFadeAlpha(0, 0, true);

			m_OperationsListHideCountDown = (!isAlreadyActive) ? OPERATIONS_LIST_INACTIVITY_HIDE_TIME_INIT : OPERATIONS_LIST_INACTIVITY_HIDE_TIME;

			// Only one grid is open at a time, so opening this one closes the other two.
			m_VoxelsList.HideGrid();
			m_BrushesList.HideGrid();
		}

		private void HideOperationsList() {
			m_OperationsList.HideGrid();
			RefreshAllActiveTools();
		}

		private IEnumerator OperationsListHideCoro() {
			m_OperationsList.FadeOutGrid();
			yield return YieldersUtil.WaitForSeconds(0.1f);
			ToggleActiveOperationsPreview(true);
		}

		/// <summary>
		/// Hiding only deactivates the icon and label; showing first pulls the current texture and
		/// name from the grid, then with fade snaps both to alpha 0 and cross-fades to 1 over 0.35
		/// s. The tint is applied with or without fade.
		/// </summary>
		public void ToggleActiveOperationsPreview(bool show, bool fade = true) {
			m_ActiveOperationPreviewImage.gameObject.SetActive(show);
			m_ActiveOperationPreviewText.gameObject.SetActive(show);
			
			if (show) {				
				m_ActiveOperationPreviewImage.texture = m_OperationsList.ActiveOperationImage;
				m_ActiveOperationPreviewText.text = m_OperationsList.ActiveOperationName;
				
				if (fade) {
					m_ActiveOperationPreviewImage.CrossFadeAlpha(0, 0, true);
					m_ActiveOperationPreviewImage.CrossFadeAlpha(1, 0.35f, true);

					m_ActiveOperationPreviewText.CrossFadeAlpha(0, 0, true);
					m_ActiveOperationPreviewText.CrossFadeAlpha(1, 0.35f, true);
				}
				m_OperationsList.ColorOperationImage(m_ActiveOperationPreviewImage);
			}
		}
		
		public UltraTerraformingContext.Shape ActiveBrushShape {
			get { return Terraformer.MorphShape; }
		}

		private void EvaluateBrushShapeCD() {
			if (m_BrushesList.IsActive && m_BrushListHideCountDown > 0) {
				m_BrushListHideCountDown -= Time.deltaTime;
				if (m_BrushListHideCountDown < 0) {
					m_BrushListHideCountDown = -1;
					HideBrushesList();
				}
			}
		}

		private void ShowBrushesList() {
			bool isAlreadyActive = m_BrushesList.IsActive;

			if (!m_BrushesList.IsActive || m_BrushesList.IsFadingOut) {
				ToggleActiveBrushPreview(false);
				m_BrushesList.ShowGrid();
			}
			m_BrushesList.RefreshDescription();
			m_BrushesList.RefreshSelection();
			
			
			m_Background.enabled = false;
			m_Background.CrossFadeAlpha(0, 0, true);

			m_BrushListHideCountDown = (!isAlreadyActive) ? BRUSH_LIST_INACTIVITY_HIDE_TIME_INIT : BRUSH_LIST_INACTIVITY_HIDE_TIME;

			m_VoxelsList.HideGrid();
			m_OperationsList.HideGrid();
		}

		private void HideBrushesList() {
			m_BrushesList.HideGrid();
			RefreshAllActiveTools();
		}

		private IEnumerator BrushesListHideCoro() {
			m_BrushesList.FadeOutGrid();
			yield return YieldersUtil.WaitForSeconds(0.1f);
			ToggleActiveBrushPreview(true);
		}

		public void ToggleActiveBrushPreview(bool show, bool fade = true) {
			m_ActiveBrushPreviewImage.gameObject.SetActive(show);
			m_ActiveBrushPreviewText.gameObject.SetActive(show);
			
			if (show) {				
				m_ActiveBrushPreviewImage.texture = m_BrushesList.ActiveBrushImage;
				m_ActiveBrushPreviewText.text = m_BrushesList.ActiveBrushName;
				
				if (fade) {
					m_ActiveBrushPreviewImage.CrossFadeAlpha(0, 0, true);
					m_ActiveBrushPreviewImage.CrossFadeAlpha(1, 0.5f, true);

					m_ActiveBrushPreviewText.CrossFadeAlpha(0, 0, true);
					m_ActiveBrushPreviewText.CrossFadeAlpha(1, 0.5f, true);
				}
				m_BrushesList.ColorBrushImage(m_ActiveBrushPreviewImage);
                // Format "0.0#" keeps one to two decimals: 2 becomes "2.0m", 1.25 stays "1.25m"
                // and 1.256 rounds to "1.26m".
                m_SizeText.text = Terraformer.MorphSize.ToString("0.0#") + "m";
			}
		}

		public UltraTerraformingContext.Shape ActiveBrush {
			get { return Terraformer.MorphShape; }
		}

		// *** 

		public int ActiveVoxelId { get; set; }
	
		public bool IsActiveVoxelTypeAny {
			// An asset ID of 0 is treated as the any-type selection.
			get { return ActiveVoxelType == new AssetID(0); }
		}

		public AssetID ActiveVoxelType {
			get { return Terraformer.MorphVoxelType; }
		}

		private void EvaluateVoxelTypeCD() {
			if (m_VoxelsList.IsActive && m_VoxelListHideCountDown > 0) {
				m_VoxelListHideCountDown -= Time.deltaTime;
				if (m_VoxelListHideCountDown < 0) {
					m_VoxelListHideCountDown = -1;
					HideVoxelList();
				}
			} 
		}

		private void ShowVoxelList() {
			bool isAlreadyActive = m_VoxelsList.IsActive;
			
			if (!m_VoxelsList.IsActive || m_VoxelsList.IsFadingOut) {
				ToggleActiveVoxelPreview(false);
				m_VoxelsList.ShowGrid(); 
			}
			// The brush preview is also hidden, without fade, while the voxel grid is open;
			// RefreshAllActiveTools re-shows it only once both the brush and voxel grids are
			// closed.
			ToggleActiveBrushPreview(false, false);
			m_VoxelsList.RefreshDescription();
			m_VoxelsList.RefreshSelection();
			m_BrushesList.HideGrid();
			m_OperationsList.HideGrid();
			
			m_Background.enabled = false;
			m_Background.CrossFadeAlpha(0, 0, true);

			m_VoxelListHideCountDown = (!isAlreadyActive) ? VOXEL_LIST_INACTIVITY_HIDE_TIME_INIT : VOXEL_LIST_INACTIVITY_HIDE_TIME;
		}

		private void HideVoxelList() {
			m_VoxelsList.HideGrid();
			RefreshAllActiveTools();
		}

		private IEnumerator VoxelListHideCoro() {
			m_VoxelsList.FadeOutGrid();
			yield return YieldersUtil.WaitForSeconds(0.1f);
            ToggleActiveVoxelPreview(true);
		}

		public void ToggleActiveVoxelPreview(bool show, bool fade = true) {
			m_ActiveVoxelPreviewImage.gameObject.SetActive(show);
			m_ActiveVoxelPreviewText.gameObject.SetActive(show);
			
			if (show) {
                // When voxel selection is off (Flat or Smooth operation) the preview shows the
                // generic any-voxel image and name instead of the active voxel.
                if (m_VoxelsList.CanBeTriggered) {
					m_ActiveVoxelPreviewImage.texture = m_VoxelsList.ActiveVoxelImage;
					m_ActiveVoxelPreviewText.text = m_VoxelsList.ActiveVoxelNameStructured;
                }
                else {
					m_ActiveVoxelPreviewImage.texture = m_VoxelsList.VoxelImageAny;
					m_ActiveVoxelPreviewText.text = m_VoxelsList.VoxelNameAny;
                }
				
				if (fade) {
					m_ActiveVoxelPreviewImage.CrossFadeAlpha(0, 0, true);
					m_ActiveVoxelPreviewImage.CrossFadeAlpha(1, 0.5f, true);

					m_ActiveVoxelPreviewText.CrossFadeAlpha(0, 0, true);
					m_ActiveVoxelPreviewText.CrossFadeAlpha(1, 0.5f, true);
				}
			}
		}

        public string ActiveVoxelTypeName {
            get { return m_VoxelsList.ActiveVoxelName; }
        }

		private void RefreshAllActiveTools() {
            // Flat and Smooth do not use a voxel type, so the voxel grid cannot be triggered and
            // its preview group is dimmed to 25% opacity.
            if (ActiveOperation == UltraTerraformingContext.Mode.Flat || ActiveOperation == UltraTerraformingContext.Mode.Smooth) {
                m_VoxelsList.CanBeTriggered = false;
				m_ActiveVoxelCanvasGroup.alpha = 0.25f;
            } else {
                m_VoxelsList.CanBeTriggered = true;
				m_ActiveVoxelCanvasGroup.alpha = 1.0f;
            }

			// Each preview is restored without fade, and only for a grid that is not currently
			// open, so an open grid keeps its preview hidden.
			if (!m_VoxelsList.IsActive) {
				ToggleActiveVoxelPreview(true, false);
			}
			if (!m_BrushesList.IsActive && !m_VoxelsList.IsActive) {
				ToggleActiveBrushPreview(true, false);
			}
			if (!m_OperationsList.IsActive) {
				ToggleActiveOperationsPreview(true, false);
			}
			if (!m_VoxelsList.IsActive && !m_BrushesList.IsActive && !m_OperationsList.IsActive) {
				m_Background.enabled = true;
				// The background fades back in over 1 s.
				m_Background.CrossFadeAlpha(1, 1, true);
			}
		}
		
		

		/// <summary>
		/// Show runs fully after Hide because Hide clears m_IsActive; in editor modes Show returns
		/// early and the panel stays hidden.
		/// </summary>
		private void HandleTerraformerSettingsChange() {
			// update size indicator
			// update icon inidcators
			Hide();
			Show();
		}

		/// <summary>
		/// Each change handler first opens its grid, then refreshes the rest. This refresh matters
		/// for operation changes that switch into or out of Flat or Smooth, which toggles the voxel
		/// dimming.
		/// </summary>
		private void HandleBrushChange() {
			ShowBrushesList();
			RefreshAllActiveTools();
		}

		private void HandleVoxelChange() {
			ShowVoxelList();
			RefreshAllActiveTools();
		}

		private void HandleOperationChange() {
			ShowOperationsList();
			RefreshAllActiveTools();
		}

		/// <summary>
		/// A size change opens no grid; the size text only updates when the brush preview is
		/// re-shown, which needs both the brush and voxel grids closed.
		/// </summary>
		private void HandleSizeChange() {
			RefreshAllActiveTools();
		}

		public YUltraTerraformer Terraformer {
			get { return m_Terraformer; }
		}
	}
}
