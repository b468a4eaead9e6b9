/*
 * Shows, fades and highlights a grid of terraformer operation buttons, and supplies the active
 * operation's texture and localized description. Selection and text come from
 * m_TerraformerGUI.ActiveOperation and, for add and remove, from whether the active voxel type is
 * Any. ShowGrid and FadeOutGrid both stop running coroutines first, so showing the grid during a
 * fade cancels the fade and restores full opacity.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUITerraformerOperations : MonoBehaviour 
	{
		public Text m_DescriptionText;
		public YGUITerraformer m_TerraformerGUI;
		public CanvasGroup m_CanvasGroup;
		public YGUITErraformerListButton[] m_Buttons;
		
		#region variables declaration
		public Texture2D m_OperationTextureAdd;
		public Texture2D m_OperationTextureRemove;
		public Texture2D m_OperationTextureSmooth;
		public Texture2D m_OperationTextureFlat;
		public Texture2D m_OperationTexturePush;
		public Texture2D m_OperationTexturePull;
		public Texture2D m_OperationTexturePaint;

		public YGUITErraformerListButton m_ButtonAdd;
		public YGUITErraformerListButton m_ButtonRemove;
		public YGUITErraformerListButton m_ButtonSmooth;
		public YGUITErraformerListButton m_ButtonFlat;
		public YGUITErraformerListButton m_ButtonPush;
		public YGUITErraformerListButton m_ButtonPull;
		public YGUITErraformerListButton m_ButtonPaint;
		#endregion

		#region public methods and properties
		/// <summary>
		/// Flags read from outside: IsActive follows ShowGrid and HideGrid, and IsFadingOut is set
		/// while FadeOutGridCoro runs and cleared when it finishes or when ShowGrid interrupts it.
		/// </summary>
		public bool IsActive { get; set; }
		public bool IsFadingOut { get; set; }

		public void ShowGrid()
		{
			gameObject.SetActive(true);
			// All seven type images get the same light-blue tint from ColorOperationImage each
			// time the grid is shown.
			ColorOperationImage(m_ButtonAdd.m_TypeImage);
			ColorOperationImage(m_ButtonRemove.m_TypeImage);
			ColorOperationImage(m_ButtonSmooth.m_TypeImage);
			ColorOperationImage(m_ButtonFlat.m_TypeImage);
			ColorOperationImage(m_ButtonPush.m_TypeImage);
			ColorOperationImage(m_ButtonPull.m_TypeImage);
			ColorOperationImage(m_ButtonPaint.m_TypeImage);
			StopAllCoroutines();
			m_CanvasGroup.alpha = 1;
			IsFadingOut = false;
			IsActive = true;
		}

		public void HideGrid()
		{
			IsActive = false;
			gameObject.SetActive(false);
		}

		public void FadeOutGrid()
		{
			StopAllCoroutines();
			StartCoroutine(FadeOutGridCoro());
		}

		/// <summary>
		/// Alpha drops by 6 per second of frame time, so from 1 the grid vanishes after about 1/6
		/// second; HideGrid then deactivates it.
		/// </summary>
		private IEnumerator FadeOutGridCoro()
		{
			IsFadingOut = true;
			while (m_CanvasGroup.alpha > 0)
			{
				m_CanvasGroup.alpha -= Time.deltaTime * 6;
				yield return null;
			}
			HideGrid();
			IsFadingOut = false;
		}

		public void RefreshSelection()
		{
			DeselectAll();
			// Buttons are deselected first so only one ends up selected; any mode outside the five
			// cases selects the Add button.
			switch (m_TerraformerGUI.ActiveOperation)
			{
				case UltraTerraformingContext.Mode.AddVolume:
					m_ButtonAdd.Select();
					break;

				case UltraTerraformingContext.Mode.RemoveVolume:
					m_ButtonRemove.Select();
					break;

				case UltraTerraformingContext.Mode.Smooth:
					m_ButtonSmooth.Select();
					break;

				case UltraTerraformingContext.Mode.Flat:
					m_ButtonFlat.Select();
					break;

				case UltraTerraformingContext.Mode.Paint:
					m_ButtonPaint.Select();
					break;

				default:
					m_ButtonAdd.Select();
					break;
			}

			// The description uses the same ActiveOperation, so it matches the selected button.
			m_DescriptionText.text = this.ActiveOperationName;
		}

		private void DeselectAll()
		{
			m_ButtonAdd.Deselect();
			m_ButtonRemove.Deselect();
			m_ButtonSmooth.Deselect();
			m_ButtonFlat.Deselect();
			m_ButtonPush.Deselect();
			m_ButtonPull.Deselect();
			m_ButtonPaint.Deselect();
		}

		/// <summary>
		/// Only re-enables the text; its content is set by RefreshSelection.
		/// </summary>
		public void RefreshDescription()
		{
			m_DescriptionText.enabled = true;
		}
		#endregion


		#region private methods
		/// <summary>
		/// Modes without their own case fall back to the Add texture, just as RefreshSelection
		/// falls back to the Add button.
		/// </summary>
		public Texture2D ActiveOperationImage
		{
			get
			{
				switch (m_TerraformerGUI.ActiveOperation)
				{
					case UltraTerraformingContext.Mode.AddVolume:
						return m_OperationTextureAdd;

					case UltraTerraformingContext.Mode.RemoveVolume:
						return m_OperationTextureRemove;

					case UltraTerraformingContext.Mode.Smooth:
						return m_OperationTextureSmooth;

					case UltraTerraformingContext.Mode.Flat:
						return m_OperationTextureFlat;

					case UltraTerraformingContext.Mode.Paint:
						return m_OperationTexturePaint;

					default:
						return m_OperationTextureAdd;
				}
			}
		}

		public void ColorOperationImage(RawImage image)
		{
			// RGB 150, 230, 255 scaled to Unity's 0–1 range, with alpha 1.
			image.color = new Color(150/255f, 230/255f, 255/255f);
		}

		private string Trnslt(string text)
		{
			// Trnslt and the direct GetTextValue calls below go through the same g.LangManager.
			return g.LangManager.GetTextValue(text);
		}

		public string ActiveOperationName
		{
			get
			{
				// Add and Remove have separate texts depending on whether the active voxel type is
				// Any; the other modes ignore it, and an unlisted mode gets the enlarge-existing
				// hint through Trnslt.
				bool isAny = m_TerraformerGUI.IsActiveVoxelTypeAny;
				switch (m_TerraformerGUI.ActiveOperation)
				{
					case UltraTerraformingContext.Mode.AddVolume:
						if (isAny)
							return g.LangManager.GetTextValue("terraformer.enlargeTerrain");
						else
							return g.LangManager.GetTextValue("terraformer.addTerrain");

					case UltraTerraformingContext.Mode.RemoveVolume:
						if (isAny)
							return g.LangManager.GetTextValue("terraformer.removeTerrain");
						else
							return g.LangManager.GetTextValue("terraformer.removeOnlyFollowedByTerrainType");

					case UltraTerraformingContext.Mode.Smooth:
						return g.LangManager.GetTextValue("terraformer.smoothTerrain");

					case UltraTerraformingContext.Mode.Flat:
						return g.LangManager.GetTextValue("terraformer.flattenTerrain");

					case UltraTerraformingContext.Mode.Paint:
						return g.LangManager.GetTextValue("terraformer.paintTerrain");

					default:
						return Trnslt("interactionHint.terraformer.enlargeExisting");
				}
			}
		}
		#endregion
	}
}
