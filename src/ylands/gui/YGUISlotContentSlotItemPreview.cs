/*
 * Shows a single model built from a SlotGoKey, scaled up and centred for a larger preview, with a
 * name label and the parent slot's size text. RemoveContent clears the label and the size text,
 * and needs a parent slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
    public class YGUISlotContentSlotItemPreview : YGUISlotContent
    {

        public Text m_NameLabelText;
        private const float SCALE = 3.5f;

        public void SetContent(SlotGoKey key, string label, string sizeText)
        {
            RemoveContent();

            // A falsy key leaves the slot cleared.
            if(!key)
            {
                return;
            }

            AssignSanitizedContentGo(key);

            ParentSlot.SizeText = sizeText;
            m_NameLabelText.text = label;
         
            SetupScale();
            ToggleDragIfPossible(true);
        }

        public override void RemoveContent()
        {
            base.RemoveContent();
            m_NameLabelText.text = string.Empty;

            ParentSlot.SizeText = string.Empty;

            ToggleDragIfPossible(false);
        }

        /// <summary>
        /// Removes any _animation component, then rescales: the current local scale is divided by
        /// 1.2 for skinned meshes and multiplied by 3.5, so 1 becomes about 2.92. The model is then
        /// shifted by minus its bounds centre times that scale; a centre y of 0.5 at scale 3.5
        /// moves it down 1.75.
        /// </summary>
        private void SetupScale()
        {
            if (_animation)
            {
                Destroy(_animation);
                _animation = null;
            }

            Vector3 scale = _contentGo.transform.localScale;
            if (GameObjectUtil.HasSkinnedMeshRenderer(_contentGo))
            {
                scale /= 1.2f;
            }

            if (_contentGo)
            {
                _contentGo.transform.localScale = scale*SCALE;
                YGUIParticleScaler particleScaler = _contentGo.GetComponent<YGUIParticleScaler>();
                if (particleScaler != null)
                {
                    particleScaler.UpdateScale();
                }

                Bounds bounds = GetContentBounds(_contentGo);

                _contentGo.transform.localPosition += new Vector3(-bounds.center.x * _contentGo.transform.localScale.x,
                                                        -bounds.center.y * _contentGo.transform.localScale.y,
                                                        -bounds.center.z * _contentGo.transform.localScale.z);
            }
        }


    }
}
