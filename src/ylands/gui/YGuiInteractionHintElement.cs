/*
 * Holds the parts of one interaction hint widget (its texts, images and width-control object) and
 * exposes setters that style them. The Used flag drives the GameObject's active state, so owners
 * show and release an element just by setting it. GetWidth reports how much horizontal room the
 * element needs, choosing the measure by element type.
 */
namespace ylands.gui
{
	using UnityEngine;
	using UnityEngine.UI;

	// YGuiInteractionHintElement
	//--------------------------------------------------------------------------------
	public class YGuiInteractionHintElement : MonoBehaviour {
		public Text m_Text;
		public Text m_Text2;
		public Text m_HoldText;
		public GameObject m_WidthControlObj;
		public Image m_OverrideImage;
		public Image m_ImageOverlay;

		public enum EELementType
		{
			None = 0,
			Text,
			ButtonFixed,
			ButtonFlexible,
			Image,
			ButtonFixedDouble,
			ImageGamepad,
			ImageGamepadWModifier,
		}
		/// <summary>
		/// Selects which part GetWidth measures and how owners lay the element out.
		/// </summary>
		public EELementType m_ElementType = EELementType.None;

		private bool m_Used = false;
		public bool HasModifier { get; set; }
		public bool UsedOutsideHintManager { get; set; }

		private void Awake()
		{
		}

		/// <summary>
		/// Sets the rect size and places the element vertically at 10 plus yOffset, so an offset of
		/// 5 gives y 15.
		/// </summary>
		public void SetSize(float x, float y, float yOffset = 0)
		{
			Vector2 size = new Vector2( x, y );

			RectTransform rt = base.GetComponent<RectTransform>();
			if( rt )
				rt.sizeDelta = size;

			Vector3 pos = rt.anchoredPosition3D;
			pos.y = 10 + yOffset;
			rt.anchoredPosition3D = pos;
		}

		public float GetWidth()
		{
			// Falls back to this element's own object and keeps it in m_WidthControlObj for later
			// calls.
			m_WidthControlObj = m_WidthControlObj == null ? this.gameObject : m_WidthControlObj;
			// Gamepad icons with a modifier get 15 extra units, so a 40-wide rect reports 55.
			float offset = m_ElementType == EELementType.ImageGamepadWModifier ? 15 : 0;
			var img = m_WidthControlObj.GetComponent<Image>(); 
			var txt = m_WidthControlObj.GetComponent<Text>();
			if ( img != null ){
				if( m_ElementType == EELementType.ButtonFlexible ) // NOTE: used to create VR-friendly button
					return img.gameObject.GetComponent<RectTransform>().sizeDelta.x + offset;
				else
					return m_WidthControlObj.GetComponent<RectTransform>().rect.width + offset;
			}
			else if ( txt != null)
				return txt.preferredWidth + offset;
			else
			 return base.GetComponent<RectTransform>().rect.width + offset;
		}

		public Text ElementTextObj
		{
			get {
				return m_Text;
			}
		}

		/// <summary>
		/// Setting the text resets its color to dark grey, so a custom ElementTextColor must be
		/// applied after the text.
		/// </summary>
		public string ElementText
		{
			set {
				m_Text.color = new Color(0.2f, 0.2f, 0.2f);
				m_Text.text = value;
			}
		}

		public Color ElementTextColor {
			get {
				return m_Text.color;
			}
			set {
				m_Text.color = value;
			}
		}

		public string ElementText2
		{
			set {
				m_Text2.color = new Color(0.2f, 0.2f, 0.2f);
				m_Text2.text = value;
			}
		}

		public Color Element2TextColor {
			get {
				return m_Text2.color;
			}
			set {
				m_Text2.color = value;
			}
		}

		public Sprite OverlayImageSprite
		{
			get {
				if (m_ImageOverlay == null)
					return null;

				return m_ImageOverlay.sprite;
			}
			set {
				if (m_ImageOverlay)
				{
					// A sprite enables the overlay and sends Blink to the overlay object and its
					// children; null hides the overlay.
					if (value != null) {
						m_ImageOverlay.enabled = true;
						m_ImageOverlay.sprite = value;
						m_ImageOverlay.gameObject.BroadcastMessage("Blink");
					}
					else {
						m_ImageOverlay.enabled = false;
					}
				}
			}
		}

		public bool NeedsHolding
		{
			set {
				m_HoldText.enabled = value;
			}
		}

		public bool Used
		{
			get {
				return m_Used;
			}
			set {
				// Only a real change has any effect: releasing clears the overlay sprite, and the
				// GameObject's active state follows the new value.
				if(value != m_Used){
					m_Used = value;
					if(!m_Used){
						OverlayImageSprite = null;
					}
					this.gameObject.SetActive(value);
				}
			}
		}

		public EELementType ElementType
		{
			get {
				return m_ElementType;
			}
			set {
				m_ElementType = value;            
			}
		}

		/// <summary>
		/// Puts the sprite on the override image when one is set, otherwise on this object's Image,
		/// and fixes that image's height at 30.
		/// </summary>
		public void OverrideSprite( Sprite sprite )
		{
			Image targetImage;
			if( m_OverrideImage == null )
				targetImage = this.GetComponent<Image>();
			else
				targetImage = m_OverrideImage.GetComponent<Image>(); 
			
			if( targetImage ){
				targetImage.overrideSprite = sprite;
				var rtr = targetImage.GetComponent<RectTransform>();
				rtr.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical,30 );
			}
		}

	}
}
