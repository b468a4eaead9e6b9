/*
 * A list button for one voxel type in the terraformer panel. Init sets its picture and type,
 * Select and Deselect switch the highlight image and IsSelectd, and the properties return the
 * type's asset ID, display name and picture.
 */
using UnityEngine;
using ylands.gui;

namespace ylands.gui
{
    public class YGUITErraformerListButton : MonoBehaviour
    {
        public UnityEngine.UI.Image m_Highlight;
        public UnityEngine.UI.RawImage m_TypeImage;

        private YGUITerraformerVoxels.VoxelType m_VoxelType;
        private bool m_IsAny;

        public bool IsSelectd
        {
            get; set;
        }

        public void Init(Texture2D image, YGUITerraformerVoxels.VoxelType voxelType)
        {
            // SetActive makes the highlight object itself active; it is then shown and hidden by
            // enabling the Image component.
            if (!m_Highlight.gameObject.activeInHierarchy)
            {
                m_Highlight.gameObject.SetActive(true);
            }
            m_TypeImage.texture = image;
            m_Highlight.enabled = false;
            m_VoxelType = voxelType;
            m_IsAny = voxelType.IsAnyVoxel;
            IsSelectd = false;
            
        }

        public void Select()
        {
            m_Highlight.enabled = true;
            IsSelectd = true;
        }

        public void Deselect()
        {
            m_Highlight.enabled = false;
            IsSelectd = false;
        }

        public AssetID VoxelAssetID
        {
            get { return m_VoxelType.VoxelAssetId; }
        }

        public string VoxelName
        {
            get
            {
                // The any-voxel type returns the fixed text ANY without a database lookup; other
                // types read their translated name by asset ID.
                if (m_IsAny)
                {
                    return "ANY";
                }
                return ylands.g.DB.GetVoxel(VoxelAssetID).NameTr;
            }
        }

        public Texture2D ImageTexture
        {
            get { return (Texture2D)m_TypeImage.texture; }
        }
    }
}
