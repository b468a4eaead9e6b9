/*
 * Shows the brush-shape selection grid and reports the active brush's image and name. ShowGrid
 * tints every shape icon, cancels any running fade and marks the grid active. It shows the four
 * volume shapes only for AddVolume and RemoveVolume, and the two flat shapes for every other mode.
 * FadeOutGrid lowers the canvas alpha frame by frame and then hides the grid. Selection, preview
 * texture and localized name all follow the owning YGUITerraformer's ActiveBrushShape, and an
 * unmatched shape falls back to the cube.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ylands;

namespace ylands.gui {
	public class YGUITerraformerBrushes : MonoBehaviour {

		/// <summary>
		/// IsActive stays true while a fade-out runs until HideGrid clears it; IsFadingOut lets the
		/// panel reopen a grid that is mid-fade.
		/// </summary>
		public bool IsActive { get; set; }
		public bool IsFadingOut { get; set; }
		
		public Text m_DescriptionText;
		public YGUITerraformer m_TerraformerGUI;
		public CanvasGroup m_CanvasGroup;

		public YGUITErraformerListButton[] m_Buttons;

		public Texture2D m_BrushTextureCube;
		public Texture2D m_BrushTextureSphere;
		public Texture2D m_BrushTextureCylinder;
		public Texture2D m_BrushTexturePyramid;
		public Texture2D m_BrushTextureCircle;
		public Texture2D m_BrushTextureSquare;

		public YGUITErraformerListButton m_ButtonCube;
		public YGUITErraformerListButton m_ButtonSphere;
		public YGUITErraformerListButton m_ButtonCylinder;
		public YGUITErraformerListButton m_ButtonPyramid;
		public YGUITErraformerListButton m_ButtonSquare;
		public YGUITErraformerListButton m_ButtonCircle;
		
		public void ShowGrid() {
			gameObject.SetActive(true);
			ColorBrushImage(m_ButtonCube.m_TypeImage);
			ColorBrushImage(m_ButtonSphere.m_TypeImage);
			ColorBrushImage(m_ButtonCylinder.m_TypeImage);
			ColorBrushImage(m_ButtonPyramid.m_TypeImage);
			ColorBrushImage(m_ButtonSquare.m_TypeImage);
			ColorBrushImage(m_ButtonCircle.m_TypeImage);

			m_ButtonCube.gameObject.SetActive(!Is2DMode);
			m_ButtonSphere.gameObject.SetActive(!Is2DMode);
			m_ButtonCylinder.gameObject.SetActive(!Is2DMode);
			m_ButtonPyramid.gameObject.SetActive(!Is2DMode);

			m_ButtonSquare.gameObject.SetActive(Is2DMode);
			m_ButtonCircle.gameObject.SetActive(Is2DMode);

			// Stops a running fade so it cannot hide the grid that was just shown, then restores
			// full opacity.
			StopAllCoroutines();
			m_CanvasGroup.alpha = 1f;
			IsFadingOut = false;
			IsActive = true;
		}

		public void HideGrid() {
			IsActive = false;
			gameObject.SetActive(false);
		}

		public void FadeOutGrid() {
			StopAllCoroutines();
			StartCoroutine(FadeOutGridCoro());
		}

		private IEnumerator FadeOutGridCoro() {
			IsFadingOut = true;
			while(m_CanvasGroup.alpha > 0) {
				// Alpha drops by 6 per second, so a fade from 1 to 0 takes about 1/6 s of frames.
				m_CanvasGroup.alpha -= Time.deltaTime * 6;
				yield return null;
			}
			HideGrid();
			IsFadingOut = false;
		}

		private bool Is2DMode {
			// Every mode other than AddVolume and RemoveVolume counts as 2D, including Flat and
			// Smooth.
			get { return m_TerraformerGUI.ActiveOperation != UltraTerraformingContext.Mode.AddVolume && 
					m_TerraformerGUI.ActiveOperation != UltraTerraformingContext.Mode.RemoveVolume; }
		}

		public void RefreshSelection() {
			DeselectAll();

			switch(m_TerraformerGUI.ActiveBrushShape) {
				case UltraTerraformingContext.Shape.Cube:		m_ButtonCube.Select(); break;
				case UltraTerraformingContext.Shape.Sphere:		m_ButtonSphere.Select(); break;
				case UltraTerraformingContext.Shape.Cylinder:	m_ButtonCylinder.Select(); break;
				case UltraTerraformingContext.Shape.Diamond:	m_ButtonPyramid.Select(); break;

				case UltraTerraformingContext.Shape.Circle:		m_ButtonCircle.Select(); break;
				case UltraTerraformingContext.Shape.Square:		m_ButtonSquare.Select(); break;

                default:										m_ButtonCube.Select(); break;
			}
			
			// The description moves to x 215 in 2D mode and to x 348 otherwise, and its y stays as
			// it is.
			var tr = m_DescriptionText.GetComponent<RectTransform>();
			if (Is2DMode) {
				tr.anchoredPosition = new Vector2(215, tr.anchoredPosition.y);
			} else {
				tr.anchoredPosition = new Vector2(348, tr.anchoredPosition.y);
			}
			m_DescriptionText.text = ActiveBrushName;

		}

		private void DeselectAll() {
			 m_ButtonCube.Deselect();
			m_ButtonSphere.Deselect();
			m_ButtonCylinder.Deselect(); 
			m_ButtonPyramid.Deselect();
			m_ButtonSquare.Deselect();
			m_ButtonCircle.Deselect();
		}

		public void RefreshDescription() {
			m_DescriptionText.enabled = true;
		}
		
		// ***

		public Texture2D ActiveBrushImage {
			get { switch(m_TerraformerGUI.ActiveBrushShape) {
					case UltraTerraformingContext.Shape.Cube:		return m_BrushTextureCube;
					case UltraTerraformingContext.Shape.Sphere:		return m_BrushTextureSphere;
					case UltraTerraformingContext.Shape.Cylinder:	return m_BrushTextureCylinder;
					case UltraTerraformingContext.Shape.Diamond:	return m_BrushTexturePyramid;

					case UltraTerraformingContext.Shape.Square:		return m_BrushTextureSquare;
					case UltraTerraformingContext.Shape.Circle:		return m_BrushTextureCircle;

                    default:										return m_BrushTextureCube;
				} }
		}

		public void ColorBrushImage(RawImage image) {
			// A single fixed yellow tint is used for every grid icon and for the preview image.
			image.color = new Color(250/255.0f, 229/255.0f, 120/255.0f);
		}

		public string ActiveBrushName {
			// Inserts the localized shape name into the localized format text for the brush
			// action.
			get { return string.Format(g.LangManager.GetTextValue("terraformer.doActionWithSpecificBrushShape", false), TerraformerUtil.GetLocalizedStrForShape(m_TerraformerGUI.ActiveBrushShape)); }
		}

	}
}
