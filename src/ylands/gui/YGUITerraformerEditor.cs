/*
 * Keeps the terraformer editor panel's mode, brush-shape, voxel-type and size controls in step
 * with the shared ylands.g.Editor.Terraformer object. Button handlers and the slider write a mode,
 * shape, voxel type or size into that object. RefreshTerraformerState then reads it back to decide
 * which buttons are selected and which are interactable. Show subscribes the refresh to the
 * terraformer's change events and the language handler to LanguageManager, and Hide removes the
 * same handlers, so the two calls must alternate or the refresh runs once per extra subscription.
 * Voxel buttons are rebuilt from YUltraTerraformer.Prototype.SOLID_VOXELS and are matched to voxel
 * types through their upper-cased GameObject names.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ylands.gui
{
	public class YGUITerraformerEditor : MonoBehaviour
	{
		#region public declaration
		public YGUIEditorButton m_ButtonAdd;
		public YGUIEditorButton m_ButtonRemove;
		public YGUIEditorButton m_ButtonSmooth;
		public YGUIEditorButton m_ButtonFlat;
		public YGUIEditorButton m_ButtonPaint;
		public YGUIEditorButton m_ButtonBrushCube;
		public YGUIEditorButton m_ButtonBrushSphere;
		public YGUIEditorButton m_ButtonBrushCylinder;
		public YGUIEditorButton m_ButtonBrushDiamond;
		public YGUIEditorButton m_ButtonBrushSquare;
		public YGUIEditorButton m_ButtonBrushCircle;
		/// <summary>
		/// These arrays are the sets cleared before one button is selected. Brush entries are
		/// mapped back to shapes by reference in GetShapeForButton, so a brush button that is not
		/// also one of the individual brush fields ends up non-interactable.
		/// </summary>
		public YGUIEditorButton[] m_ModeButtons;
		public YGUIEditorButton[] m_BrushButtons;
		public Slider m_SizeSlider;
		/// <summary>
		/// Hidden template cloned once per entry in SOLID_VOXELS; the clones are placed under the
		/// template's parent.
		/// </summary>
		public YGUIEditorButton m_VoxelTypeTemplateButton;
		public Text m_ScaleText;
		public YGUITerraformerVoxels m_VoxelList;
		#endregion

		#region private declaration
		/// <summary>
		/// Clones currently shown, destroyed and refilled by CreateVoxelTypeButtons; index i
		/// corresponds to SOLID_VOXELS[i], with index 0 being the ANY button.
		/// </summary>
		private List<YGUIEditorButton> m_VoxelTypeButtons = new List<YGUIEditorButton>();
		#endregion

		#region monobehaviour
		private void Awake()
		{
			InitSlider();
		}

		/// <summary>
		/// The brush size range is 1.5 to 5; OnSliderChange copies the slider value into MorphSize
		/// unchanged, so these bounds are the only limits this panel puts on it.
		/// </summary>
		private void InitSlider()
		{
			m_SizeSlider.minValue = 1.5f;
			m_SizeSlider.maxValue = 5;
		}
		#endregion

		#region public methods
		/// <summary>
		/// Buttons are rebuilt and state refreshed before subscribing, so the panel is correct on
		/// first display even if no change event arrives.
		/// </summary>
		public void Show()
		{
			gameObject.SetActive(true);
			CreateVoxelTypeButtons();
			RefreshTerraformerState();
			Terraformer.OnShapeChanged += RefreshTerraformerState;
			Terraformer.OnShapeSizeChanged += RefreshTerraformerState;
			Terraformer.OnVoxedlTypeChanged += RefreshTerraformerState;
			Terraformer.OnOperationTypeChanged += RefreshTerraformerState;
			LanguageManager.Instance.OnLanguageChanged += HandleLanguageChange;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			Terraformer.OnShapeChanged -= RefreshTerraformerState;
			Terraformer.OnShapeSizeChanged -= RefreshTerraformerState;
			Terraformer.OnVoxedlTypeChanged -= RefreshTerraformerState;
			Terraformer.OnOperationTypeChanged -= RefreshTerraformerState;
			LanguageManager.Instance.OnLanguageChanged -= HandleLanguageChange;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Voxel buttons are rebuilt because CreateVoxelTypeButtons reads the translated hint text
		/// (voxel.NameTr or the terrainAny key) only at creation; rebuilt buttons start unselected,
		/// so the active one is toggled again.
		/// </summary>
		private void HandleLanguageChange()
		{
			CreateVoxelTypeButtons();
			ToggleActiveVoxelButton();
		}

		/// <summary>
		/// The two TerraformerUtil calls run first so the toggles below read the terraformer as
		/// those calls leave it; the size text is refreshed last.
		/// </summary>
		private void RefreshTerraformerState()
		{
			TerraformerUtil.FindValidShape(Terraformer);
			TerraformerUtil.FindValidVoxelType(Terraformer, true);
			ToggleActiveModeButton();
			ToggleActiveBrushButton();
			ToggleActiveVoxelButton();
			UpdateSizeText();
		}

		/// <summary>
		/// Clears every mode button, then selects the one for MorphMode; a mode the switch does not
		/// handle leaves none selected.
		/// </summary>
		private void ToggleActiveModeButton()
		{
			UnselectModeButtons();
			switch (ylands.g.Editor.Terraformer.MorphMode)
			{
				case UltraTerraformingContext.Mode.AddVolume:
					m_ButtonAdd.ToggleButton(true);
					break;

				case UltraTerraformingContext.Mode.RemoveVolume:
					m_ButtonRemove.ToggleButton(true);
					break;

				case UltraTerraformingContext.Mode.Smooth:
					m_ButtonSmooth.ToggleButton(true);
					break;

				case UltraTerraformingContext.Mode.Flat:
					m_ButtonFlat.ToggleButton(true);
					break;

				case UltraTerraformingContext.Mode.Paint:
					m_ButtonPaint.ToggleButton(true);
					break;
			}
		}

		private void UnselectModeButtons()
		{
			foreach(YGUIEditorButton button in m_ModeButtons)
			{
				button.ToggleButton(false);
			}
		}

		/// <summary>
		/// Same pattern for MorphShape. UnselectBrushButtons also recomputes interactability, so a
		/// mode change alone enables or disables shapes once this runs.
		/// </summary>
		private void ToggleActiveBrushButton()
		{
			UnselectBrushButtons();
			switch (ylands.g.Editor.Terraformer.MorphShape)
			{
				case UltraTerraformingContext.Shape.Cube:
					m_ButtonBrushCube.ToggleButton(true);
					break;

				case UltraTerraformingContext.Shape.Sphere:
					m_ButtonBrushSphere.ToggleButton(true);
					break;

				case UltraTerraformingContext.Shape.Cylinder:
					m_ButtonBrushCylinder.ToggleButton(true);
					break;

				case UltraTerraformingContext.Shape.Diamond:
					m_ButtonBrushDiamond.ToggleButton(true);
					break;

				case UltraTerraformingContext.Shape.Circle:
					m_ButtonBrushCircle.ToggleButton(true);
					break;

				case UltraTerraformingContext.Shape.Square:
					m_ButtonBrushSquare.ToggleButton(true);
					break;
			}
		}

		/// <summary>
		/// Maps a brush button to its shape by reference equality and returns false for any other
		/// button; shape is left at Cube only to satisfy the out parameter.
		/// </summary>
		private bool GetShapeForButton(YGUIEditorButton button,out UltraTerraformingContext.Shape shape)
		{
			shape = UltraTerraformingContext.Shape.Cube;
			if (button == m_ButtonBrushCube)
				shape = UltraTerraformingContext.Shape.Cube;
			else if (button == m_ButtonBrushSphere)
				shape = UltraTerraformingContext.Shape.Sphere;
			else if (button == m_ButtonBrushCylinder)
				shape = UltraTerraformingContext.Shape.Cylinder;
			else if (button == m_ButtonBrushDiamond)
				shape = UltraTerraformingContext.Shape.Diamond;
			else if (button == m_ButtonBrushCircle)
				shape = UltraTerraformingContext.Shape.Circle;
			else if (button == m_ButtonBrushSquare)
				shape = UltraTerraformingContext.Shape.Square;
			else
				return false;
			return true;
		}

		private void UnselectBrushButtons()
		{
			UltraTerraformingContext.Shape shape;
			foreach (YGUIEditorButton button in m_BrushButtons)
			{
				button.ToggleButton(false);
				bool isInteractable = false;
				// A button is enabled only when it maps to a shape and TerraformerUtil accepts
				// that shape with the current MorphMode, so an unmapped button is always disabled.
				if (GetShapeForButton(button, out shape) && TerraformerUtil.IsValidShapeModeCombination(ylands.g.Editor.Terraformer.MorphMode, shape))
				{
					isInteractable = true;
				}
				button.IsInteractable = isInteractable;
			}
		}

		private void ToggleActiveVoxelButton()
		{
			UnselectVoxelButtons();
			string targetVoxelName;
			// AssetID 0 is treated as the ANY entry; other types are looked up in the DB and
			// upper-cased to match the names set in CreateVoxelTypeButtons.
			if (ylands.g.Editor.Terraformer.MorphVoxelType == new AssetID(0))
			{
				targetVoxelName = "ANY";
			} else
			{
				targetVoxelName = ylands.g.DB.GetVoxel(ylands.g.Editor.Terraformer.MorphVoxelType).Name.ToUpper();
			}

			foreach (YGUIEditorButton button in m_VoxelTypeButtons)
			{
				// Every button whose name matches is toggled on, so two voxel types with the same
				// upper-cased name would both show as selected.
				if (button.gameObject.name.ToUpper().Equals(targetVoxelName))
				{
					button.ToggleButton(true);
				}
			}
		}

		private void UnselectVoxelButtons()
		{
			foreach (YGUIEditorButton button in m_VoxelTypeButtons)
			{
				button.ToggleButton(false);
				// Interactability comes from the current MorphMode and the AssetID recovered from
				// the button's name, so this depends on the names set at creation.
				if (TerraformerUtil.IsValidVoxelTypeModeCombination(ylands.g.Editor.Terraformer.MorphMode, AssetIDForVoxelName(button.gameObject.name)))
				{
					button.IsInteractable = true;
				} else
				{
					button.IsInteractable = false;
				}
			}
		}

		/// <summary>
		/// Reverses the naming done in CreateVoxelTypeButtons by comparing upper-cased names. Index
		/// 0 of SOLID_VOXELS is skipped because its button is named ANY, and a name matching
		/// nothing also yields AssetID 0, so it is treated like ANY.
		/// </summary>
		private AssetID AssetIDForVoxelName(string voxelName)
		{
			voxelName = voxelName.ToUpper();

			if (voxelName.Equals("ANY"))
			{
				return new AssetID(0);
			}

			for (int i = 1; i < YUltraTerraformer.Prototype.SOLID_VOXELS.Length; i++)
			{
				int voxelID = YUltraTerraformer.Prototype.SOLID_VOXELS[i];
				if (ylands.g.DB.GetVoxel(new AssetID(voxelID)).Name.ToUpper().Equals(voxelName))
				{
					return new AssetID(voxelID);
				}
			}
			return new AssetID(0);
		}

		private void CreateVoxelTypeButtons()
		{
			// Old clones are destroyed before the list is cleared; otherwise repeated Show calls
			// or language changes would pile up buttons.
			foreach (YGUIEditorButton button in m_VoxelTypeButtons)
			{
				Destroy(button.gameObject);
			}
			m_VoxelTypeButtons.Clear();
			for (int i = 0; i < YUltraTerraformer.Prototype.SOLID_VOXELS.Length; i++)
			{
				m_VoxelTypeButtons.Add(CreateVoxelTypeButtons(i));
			}
		}

		private YGUIEditorButton CreateVoxelTypeButtons(int buttonIdx)
		{
			int voxelID = YUltraTerraformer.Prototype.SOLID_VOXELS[buttonIdx];

			GameObject go = Instantiate(m_VoxelTypeTemplateButton.gameObject);
			go.transform.SetParent(m_VoxelTypeTemplateButton.transform.parent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.SetActive(true);

			Transform voxelImage = go.transform.FindChild("Image");

			RawImage image = voxelImage.GetComponent<RawImage>();
			Voxel voxel = ylands.g.DB.GetVoxel(new AssetID(voxelID));

			// Index 0 is always labelled ANY, whatever voxel ID sits there. The name picks the
			// icon through YGUITerraformerVoxels.GetVoxelImage (ANY falls to its default, the
			// general texture) and becomes the upper-cased GameObject name used for later lookups.
			string voxelName = buttonIdx == 0 ? "ANY" : voxel.Name;
			image.texture = m_VoxelList.GetVoxelImage(voxelName);

			go.name = voxelName.ToUpper();

			YGUIEditorButton ybutton = go.GetComponent<YGUIEditorButton>();
			// Names VoxelButtonPressed as the event and this panel's GameObject as the listener,
			// matching the public handler below.
			ybutton.m_EventNames = new string[] { "VoxelButtonPressed" };
			ybutton.m_EventsListener = gameObject;
			ybutton.HintTextDirect = buttonIdx == 0 ? LanguageManager.Instance.GetTextValue("interactionHint.terraformer.terrainAny", false) : voxel.NameTr;
			return ybutton;
		}

		/// <summary>
		/// Each mode and brush setter writes straight to the terraformer and refreshes at once,
		/// without waiting for the change events subscribed in Show.
		/// </summary>
		public void SelectModeAdd()
		{
			ylands.g.Editor.Terraformer.MorphMode = UltraTerraformingContext.Mode.AddVolume;
			RefreshTerraformerState();
		}
		public void SelectModeRemove()
		{
			ylands.g.Editor.Terraformer.MorphMode = UltraTerraformingContext.Mode.RemoveVolume;
			RefreshTerraformerState();
		}
		public void SelectModeSmooth()
		{
			ylands.g.Editor.Terraformer.MorphMode = UltraTerraformingContext.Mode.Smooth;
			RefreshTerraformerState();
		}
		public void SelectModeFlat()
		{
			ylands.g.Editor.Terraformer.MorphMode = UltraTerraformingContext.Mode.Flat;
			RefreshTerraformerState();
		}
		public void SelectModePaint()
		{
			ylands.g.Editor.Terraformer.MorphMode = UltraTerraformingContext.Mode.Paint;
			RefreshTerraformerState();
		}

		public void SelectBrushSphere()
		{
			ylands.g.Editor.Terraformer.MorphShape = UltraTerraformingContext.Shape.Sphere;
			RefreshTerraformerState();
		}
		public void SelectBrushCube()
		{
			ylands.g.Editor.Terraformer.MorphShape = UltraTerraformingContext.Shape.Cube;
			RefreshTerraformerState();
		}
		public void SelectBrushCylinder()
		{
			ylands.g.Editor.Terraformer.MorphShape = UltraTerraformingContext.Shape.Cylinder;
			RefreshTerraformerState();
		}
		public void SelectBrushDiamond()
		{
			ylands.g.Editor.Terraformer.MorphShape = UltraTerraformingContext.Shape.Diamond;
			RefreshTerraformerState();
		}

		public void SelectBrushCircle()
		{
			ylands.g.Editor.Terraformer.MorphShape = UltraTerraformingContext.Shape.Circle;
			RefreshTerraformerState();
		}
		public void SelectBrushSquare()
		{
			ylands.g.Editor.Terraformer.MorphShape = UltraTerraformingContext.Shape.Square;
			RefreshTerraformerState();
		}
			
		public void VoxelButtonPressed()
		{
			// Identifies the pressed button through YGUIEditorButton.EventInstigator and compares
			// its upper-cased name with DB names from index 1 onward, as AssetIDForVoxelName does.
			for (int i = 1; i < YUltraTerraformer.Prototype.SOLID_VOXELS.Length; i++)
			{
				string targetName = YGUIEditorButton.EventInstigator.name.ToUpper();
				int voxelID = YUltraTerraformer.Prototype.SOLID_VOXELS[i];
				if (YGUIEditorButton.EventInstigator.name.ToUpper().Equals("ANY"))
				{
					ylands.g.Editor.Terraformer.MorphVoxelType = new AssetID(0);
					RefreshTerraformerState();
					return;
				}
				if (ylands.g.DB.GetVoxel(new AssetID(voxelID)).Name.ToUpper().Equals(targetName))
				{
					ylands.g.Editor.Terraformer.MorphVoxelType = new AssetID(voxelID);
					RefreshTerraformerState();
					return;
				}
			}
			// Reached when no DB name matches the button's name; the terraformer's voxel type is
			// left unchanged.
			Debug.Log("Error: uknown voxel type clicked " + YGUIEditorButton.EventInstigator);
		}

		/// <summary>
		/// Unlike the button handlers, this updates only the size text and does not run
		/// RefreshTerraformerState.
		/// </summary>
		public void OnSliderChange()
		{
			ylands.g.Editor.Terraformer.MorphSize = m_SizeSlider.value;
			UpdateSizeText();
		}
		#endregion

		#region private methods
		private void UpdateSizeText()
		{
			// Shows at most one decimal: 3.14 displays as "3.1" and 5 as "5".
			m_ScaleText.text = string.Format("{0:0.#}", ylands.g.Editor.Terraformer.MorphSize);
		}

		/// <summary>
		/// Shorthand for the global editor terraformer, used by RefreshTerraformerState and the
		/// event subscriptions.
		/// </summary>
		private scripts.EditorUltraTerraformer Terraformer { get { return ylands.g.Editor.Terraformer; } }
		#endregion
	}
}
