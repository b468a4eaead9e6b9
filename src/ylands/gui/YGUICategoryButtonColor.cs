using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// Sets category button visual state depending on if some element from of the category is selected.
    /// </summary>
    public class YGUICategoryButtonColor : MonoBehaviour {

        public static void SetVisualState(Button button, bool enable) {
            Color backgroundEnabled = Color.white;
            // Grey used as the selected state; despite the names, enable picks this colour and
            // disabled picks white.
            Color backgroundDisabled = new Color(150 / 255.0f, 150 / 255.0f, 150 / 255.0f); //default highlighted

            //button color
            ColorBlock colorBlock = new ColorBlock();
            colorBlock= button.colors;
            colorBlock.normalColor = enable ? backgroundDisabled : backgroundEnabled;        
            colorBlock.highlightedColor = enable ? backgroundDisabled : backgroundEnabled;        
            button.colors = colorBlock;

            // Tell YGUIPanelButton
            var button_ = button.gameObject.GetComponent<YGUIPanelButton>();
            if(button_)
                button_.ColorSetExternally = enable;

            //icon color
            Transform image = button.gameObject.transform.FindChild("Image");
            // Selected categories tint the child named "Image" orange; otherwise it goes back to
            // white.
            if (image) image.GetComponent<Image>().color = enable ? new Color(0xfe / 255.0f, 0xa4 / 255.0f, 0x44 / 255.0f): Color.white;           
        }

    }
}
