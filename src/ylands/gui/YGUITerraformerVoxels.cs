/*
 * Builds and manages the grid of voxel-type buttons for the terraformer and maps voxel names to
 * icon textures. InitVoxelList fills m_VoxelTypes once from
 * YUltraTerraformer.Prototype.SOLID_VOXELS. Each ShowGrid rebuilds the buttons from that list,
 * keeping only the types TerraformerUtil accepts for the active operation, so InitVoxelList must
 * run before ShowGrid for any buttons to appear. Selection, description text and the Any entry are
 * all driven by m_TerraformerGUI's active operation and voxel type. Fading works as in the
 * operations grid: showing the grid cancels a fade in progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUITerraformerVoxels : MonoBehaviour 
	{
		#region public declaration
		public GameObject m_Grid;

		public Texture2D m_TxtrGeneral;
		public Texture2D m_TxtrSand;
		public Texture2D m_TxtrWetSand;
		public Texture2D m_TxtrGrass;
		public Texture2D m_TxtrGravel;
		public Texture2D m_TxtrCoal;
		public Texture2D m_TxtrSandstone;
		public Texture2D m_TxtrCopper;
		public Texture2D m_TxtrSulphur;
		public Texture2D m_TxtrSaltpeter;
		public Texture2D m_TxtrWater;
		public Texture2D m_TxtrIron;
		public Texture2D m_TxtrClay;
		public Texture2D m_TxtrFlint;
		public Texture2D m_TxtrSnow;
		public Texture2D m_TxtrDirt;
		public Texture2D m_TxtrRock;
		public Texture2D m_TxtrGold;
		public YGUITErraformerListButton m_ButtonPrefab;
		public Text m_DescriptionText;
		public YGUITerraformer m_TerraformerGUI;
		
        public CanvasGroup m_CanvasGroup;
        public GameObject m_KeybindsGroup;
        /// <summary>
        /// Guards InitVoxelList so m_VoxelTypes is filled only once; a second pass would duplicate
        /// every entry.
        /// </summary>
        private bool m_VoxelListInited;
        /// <summary>
        /// Starts false, and the setter touches m_KeybindsGroup only on a change, so the group
        /// keeps its scene state until the value first differs.
        /// </summary>
        private bool m_CanBeTriggered = false;
        #endregion

		#region private declaration
		/// <summary>
		/// Holds only the buttons built for the current operation, so its indices need not line up
		/// with m_VoxelTypes.
		/// </summary>
		private List<YGUITErraformerListButton> m_ButtonList = new List<YGUITErraformerListButton>();
		private List<VoxelType> m_VoxelTypes = new List<VoxelType>();
		#endregion
		
		#region public methods and properties
		public bool IsActive { get; set; }
		public bool IsFadingOut { get; set; }

		public void ShowGrid()
		{
			gameObject.SetActive(true);
			StopAllCoroutines();
			m_CanvasGroup.alpha = 1;
            IsFadingOut = false;
			// Buttons are rebuilt on every show because which voxel types are valid depends on the
			// active operation.
			CreateButtons();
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

        public bool CanBeTriggered
        {
            get { return m_CanBeTriggered; }
            set 
            {
                if(value == m_CanBeTriggered)
                    return;
                m_CanBeTriggered = value;
                m_KeybindsGroup.SetActive(m_CanBeTriggered);
            }
        }

		#endregion

		#region private methods
		private IEnumerator FadeOutGridCoro()
		{
			IsFadingOut = true;

			while (m_CanvasGroup.alpha > 0)
			{
				// Same fade as the operations grid: alpha falls by 6 per second of frame time,
				// about 1/6 second from full.
				m_CanvasGroup.alpha -= Time.deltaTime * 6;
				yield return null;
			}

			HideGrid();
			IsFadingOut = false;
		}

		private void ClearButtons()
		{
			for (int i = 0; i < m_ButtonList.Count; i++)
			{
				// Skips entries already destroyed, which Unity's overloaded null comparison
				// reports as null.
				if (m_ButtonList[i] != null)
					Destroy(m_ButtonList[i].gameObject);
			}

			m_ButtonList.Clear();
		}

		private void CreateButtons()
		{
			ClearButtons();

			for (int i = 0; i < m_VoxelTypes.Count; i++)
			{
				// A voxel type gets a button only if TerraformerUtil accepts it with the active
				// operation, so the grid can shrink or grow between shows.
				if (TerraformerUtil.IsValidVoxelTypeModeCombination(m_TerraformerGUI.ActiveOperation, m_VoxelTypes[i].VoxelAssetId))
				{
					CreateButton(i);
				}
			}
		}

		private void CreateButton(int idx)
		{
			GameObject go = Instantiate(m_ButtonPrefab.gameObject);
			go.transform.SetParent(m_ButtonPrefab.transform.parent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			go.name = "Button_" + m_VoxelTypes[idx].VoxelName;

			YGUITErraformerListButton button = go.GetComponent<YGUITErraformerListButton>();
			button.Init(GetVoxelImage(m_VoxelTypes[idx].VoxelName), m_VoxelTypes[idx]);
			m_ButtonList.Add(button);

			// The new button is selected at creation if it is the active type; RefreshSelection
			// does the same for existing buttons.
			if (m_TerraformerGUI.ActiveVoxelType == m_VoxelTypes[idx].VoxelAssetId)
				button.Select();
		}

		public void InitVoxelList()
		{
		    if (m_VoxelListInited)
		        return;
		    m_VoxelListInited = true;

			for (int voxelIdx = 0; voxelIdx < YUltraTerraformer.Prototype.SOLID_VOXELS.Length; voxelIdx++)
			{
				int voxelID = YUltraTerraformer.Prototype.SOLID_VOXELS[voxelIdx];
                // An ID of 0 in SOLID_VOXELS becomes the ANY entry without a DB lookup; its
                // AssetID 0 is what ActiveVoxelName and GetButtonForAssetId treat as Any.
                if(voxelID == 0)
                {
                    m_VoxelTypes.Add(new VoxelType(0, "ANY", new AssetID(0), true));
                }
                else
                {
				Voxel voxel = ylands.g.DB.GetVoxel(new AssetID(voxelID));
				m_VoxelTypes.Add(new VoxelType(voxelID, voxel.Name, new AssetID(voxelID), false));
				}
			}
		    m_VoxelListInited = true;
		}

		public void RefreshSelection()
		{
			for (int i = 0; i < m_ButtonList.Count; i++)
			{
				if (m_ButtonList[i].VoxelAssetID == m_TerraformerGUI.ActiveVoxelType)
					m_ButtonList[i].Select();
				else
					m_ButtonList[i].Deselect();
			}
		}

		public Texture2D GetVoxelImage(string voxelName)
		{
			// Upper-casing makes the match case-insensitive: "Wet Sand" returns m_TxtrWetSand,
			// while "ANY" or an unknown name logs a warning and returns m_TxtrGeneral.
			voxelName = voxelName.ToUpper();
			switch (voxelName)
			{
				case "SAND": return m_TxtrSand;
				case "WET SAND": return m_TxtrWetSand;
				case "GRASS": return m_TxtrGrass;
				case "GRAVEL": return m_TxtrGravel;
				case "COAL": return m_TxtrCoal;
				case "SANDSTONE": return m_TxtrSandstone;
				case "COPPER": return m_TxtrCopper;
				case "SULPHUR": return m_TxtrSulphur;
				case "SALTPETER": return m_TxtrSaltpeter;
				case "WATER": return m_TxtrWater;
				case "ROCK": return m_TxtrRock;
				case "IRON": return m_TxtrIron;
				case "CLAY": return m_TxtrClay;
				case "FLINT": return m_TxtrFlint;
				case "SNOW": return m_TxtrSnow;
				case "DIRT": return m_TxtrDirt;
				case "GOLD": return m_TxtrGold;
				default:
					Debug.LogWarning("Image not found for " + voxelName);
					return m_TxtrGeneral;
			}
		}

		public void RefreshDescription()
		{
			m_DescriptionText.enabled = true;
			m_DescriptionText.text = ActiveVoxelName;
			RectTransform rt = m_DescriptionText.gameObject.GetComponent<RectTransform>();
			// The x position is fixed at 353. y starts at -114 and moves down 65 units per step of
			// ActiveVoxelId / 4; a quotient of 2 gives y = -244.
			rt.anchoredPosition = new Vector2(353, -114 - 65 * (m_TerraformerGUI.ActiveVoxelId / 4));
		}

		private string GetModeText()
		{
			// Flat, Smooth and any unlisted mode give an empty string, and Paint always names the
			// active voxel. Add and Remove name it too, unless the type is Any, when each uses its
			// own terrain text.
			bool isAny = m_TerraformerGUI.IsActiveVoxelTypeAny;
			string voxelName = string.Empty;

			switch (m_TerraformerGUI.ActiveOperation)
			{
				case UltraTerraformingContext.Mode.AddVolume:
					if (isAny)
					{
						voxelName = ylands.g.LangManager.GetTextValue("terraformer.existingTerrain");
					}
					else
					{
						voxelName = ActiveVoxelName;
					}
					break;
					
				case UltraTerraformingContext.Mode.Flat:
					voxelName = string.Empty;
					break;
					
				case UltraTerraformingContext.Mode.RemoveVolume:
					if (isAny)
					{
						voxelName = ylands.g.LangManager.GetTextValue("terraformer.anyTerrain");
					}
					else
					{
						voxelName = ActiveVoxelName;
					}
					break;
					
				case UltraTerraformingContext.Mode.Smooth:
					voxelName = string.Empty;
					break;
				case UltraTerraformingContext.Mode.Paint: 	
					voxelName = ActiveVoxelName;
					break;
			}
			
			return voxelName;
		}

		public string ActiveVoxelNameStructured
		{
			get
			{
				return this.GetModeText();
			}
		}

		public Texture2D ActiveVoxelImage
		{
			get
			{
				if (m_TerraformerGUI.IsActiveVoxelTypeAny)
					return m_TxtrGeneral;

				return GetVoxelImage(ylands.g.DB.GetVoxel(m_TerraformerGUI.ActiveVoxelType).Name);
			}
		}

		public string ActiveVoxelName
		{
			get
			{
				// AssetID 0 is the Any selection and gets the same any-material text that
				// VoxelNameAny returns; other types use the DB's translated name.
				if (m_TerraformerGUI.ActiveVoxelType == new AssetID(0))
					return ylands.g.LangManager.GetTextValue("terraformer.anyTypeofMaterial");

				return ylands.g.DB.GetVoxel(m_TerraformerGUI.ActiveVoxelType).NameTr;
			}
		}

		public List<VoxelType> VoxelTypesList { get { return m_VoxelTypes; } }
		public Texture2D VoxelImageAny { get { return m_TxtrGeneral; } }
		public string VoxelNameAny { get { return ylands.g.LangManager.GetTextValue("terraformer.anyTypeofMaterial"); } }

		public YGUITErraformerListButton GetButtonForAssetId(AssetID assetID)
		{
			// For AssetID 0 the first button is returned without any check, so m_ButtonList must
			// be non-empty. Otherwise buttons are matched by VoxelAssetID, and null is returned
			// when none match.
			if (assetID == new AssetID(0))
			{
				return m_ButtonList[0];
			}

			foreach (YGUITErraformerListButton button in m_ButtonList)
			{
				if (button.VoxelAssetID == assetID)
					return button;
			}
			return null;
		}
		#endregion

		#region helper class
		/// <summary>
		/// Plain record for one entry in the voxel list; InitVoxelList sets IsAnyVoxel true only
		/// for the entry built from ID 0.
		/// </summary>
		public class VoxelType
		{
			public VoxelType(int voxelId, string voxelName, AssetID assetID, bool isAnyVoxel = false)
			{
				VoxelId = voxelId;
				VoxelName = voxelName;
				VoxelAssetId = assetID;
                IsAnyVoxel = isAnyVoxel;
			}
			public int VoxelId { get; set; }
			public string VoxelName { get; set; }
			public AssetID VoxelAssetId { get; set; }
            public bool IsAnyVoxel { get; set; }
		}
		#endregion
	}
}
