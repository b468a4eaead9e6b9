/*
 * Holds the button and trigger sprites assigned in the inspector. A static Instance is set in
 * Awake and cleared in OnDestroy, and YGUIGamepadButtonImage.SetType reads sprites through it. Two
 * lookups map a button or a trigger value to its sprite.
 */
using UnityEngine;

namespace ylands.gui
{
	public class YGUIGamepadIcons : MonoBehaviour
	{
		/// <summary>
		/// Holds the component that ran Awake last and becomes null once that component is
		/// destroyed.
		/// </summary>
		public static YGUIGamepadIcons Instance;

		public Sprite m_A;
		public Sprite m_B;
		public Sprite m_X;
		public Sprite m_Y;

		public Sprite m_RB;
		public Sprite m_LB;
		public Sprite m_RT;
		public Sprite m_LT;

		public Sprite m_DpadLeft;
		public Sprite m_DpadRight;
		public Sprite m_DpadUp;
		public Sprite m_DpadDown;

		public Sprite m_Start;
		public Sprite m_Back;

		public Sprite m_RStick;
		public Sprite m_LStick;

		public Sprite m_LTrigger;
		public Sprite m_RTrigger;

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			Instance = null;
		}

		/// <summary>
		/// Buttons not listed in the switch return null, which leaves an Image without a sprite.
		/// </summary>
		public Sprite GetSpriteForGamepadControl(GamepadInput.GamePad.Button button)
		{
			switch(button)
			{
				case	GamepadInput.GamePad.Button.A:
					return m_A;
				case	GamepadInput.GamePad.Button.B:
					return m_B;
				case	GamepadInput.GamePad.Button.X:
					return m_X;
				case	GamepadInput.GamePad.Button.Y:
					return m_Y;

				case	GamepadInput.GamePad.Button.Back:
					return m_Back;
				case	GamepadInput.GamePad.Button.LeftShoulder:
					return m_LB;
				case	GamepadInput.GamePad.Button.RightShoulder:
					return m_RB;
				case	GamepadInput.GamePad.Button.Start:
					return m_Start;
				case	GamepadInput.GamePad.Button.RightStick:
					return m_RStick;
				case	GamepadInput.GamePad.Button.LeftStick:
					return m_LStick;
			}
			return null;
		}

		/// <summary>
		/// Covers the four D-pad directions and the two triggers; any other value returns null.
		/// </summary>
		public Sprite GetSpriteForGamepadTrigger(GamepadTrigger trigger)
		{		
			switch(trigger)
			{
				case	GamepadTrigger.DpadDown:
					return m_DpadDown;
				case	GamepadTrigger.DpadLeft:
					return m_DpadLeft;
				case	GamepadTrigger.DpadRight:
					return m_DpadRight;
				case	GamepadTrigger.DpadUp:
					return m_DpadUp;
				case	GamepadTrigger.LeftTrigger:
					return m_LTrigger;
				case	GamepadTrigger.RightTrigger:
					return m_RTrigger;
			}
			return null;
		}
	}
}
