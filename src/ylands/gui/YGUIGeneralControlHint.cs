/*
 * Keeps a fixed pool of control hint slots, each pairing an icon Image with a Text taken from the
 * parallel arrays m_Icons and m_Texts. The pool is built in Awake. Each register call turns a
 * mouse key, gamepad button or stick/d-pad control into a sprite, fills the first free slot with
 * it and a localized text, and returns that slot as a handle. The canvas group is hidden on
 * registration and shown again one frame later. A slot is visible only while its gamepad flag
 * matches the active controller type, and this is rechecked when the controller type changes.
 * Every slot is freed when the panel manager reports that all panels have closed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GamepadInput;
using UnityEngine.UI;

namespace ylands.gui {
	public class YGUIGeneralControlHint : CSingleton <YGUIGeneralControlHint> {
		/// <summary>
		/// Parallel to m_Texts: InitStructs reads both arrays at the same index, so m_Texts needs
		/// at least as many entries as m_Icons, and m_Icons.Length sets the number of slots.
		/// </summary>
		public					Image[] 			m_Icons;
		public					Text[]				m_Texts;
		public					CanvasGroup			m_CanvasGroup;
		public					Sprite				m_SpriteMouseRMB;
		public					Sprite				m_SpriteMouseLMB;
		public					Sprite				m_SpriteMouseMMB;
		public					Sprite				m_SpriteLeftStick;
		public					Sprite				m_SpriteRightStick;
		public					Sprite				m_SpriteDpadUp;
		public					Sprite				m_SpriteDpadDown;
		public					Sprite				m_SpriteDpadLeft;
		public					Sprite				m_SpriteDpadRight;
		/// <summary>
		/// One ControlElement per icon, created in Awake; no shown code adds or removes entries
		/// after that, so free slots are reused rather than new ones created.
		/// </summary>
		private					List <ControlElement>	m_ElementList = new List <ControlElement>();
																   
		private					void				Awake()
													{
														// The slots are built in Awake, which runs before
														// any Start, so they already exist when other
														// scripts register controls from their Start
														// methods.
														InitStructs();
														SingletonInit(this,true,true);
													}
		
		private					void				Start()
													{
														// These subscriptions are paired with the
														// unsubscriptions in OnDestroy, so a destroyed
														// instance stops receiving callbacks.
														CControls.OnControllerTypeChanged	+= HandleControlChange;
														YGUIPanelManager.OnFirstPanelOpened	+= HandlePanelsOpened;
														YGUIPanelManager.OnAllPanelsClosed	+= HandleAllPanelsClosed;
													}
		private					void				InitStructs()
													{
														for(int i = 0; i < m_Icons.Length; i++)
														{
															m_ElementList.Add(new ControlElement(m_Icons[i],m_Texts[i]));
														}
													}

		private					void				OnDestroy()
													{
														CControls.OnControllerTypeChanged	-= HandleControlChange;
														YGUIPanelManager.OnFirstPanelOpened	-= HandlePanelsOpened;
														YGUIPanelManager.OnAllPanelsClosed	-= HandleAllPanelsClosed;
														SingletonDestroy();
													}
														
		/// <summary>
		/// Only occupied slots are re-evaluated; free slots stay hidden because Deregister
		/// deactivated their icon and text.
		/// </summary>
		private					void				HandleControlChange()
													{
														foreach(ControlElement elem in m_ElementList)
														{
															if(elem.HasValue)
															{
																elem.RefreshVisibility();
															}
														}																		
													}
		/// <summary>
		/// Only the three mouse buttons have sprites, so any other KeyCode gives a null sprite; the
		/// slot is flagged non-gamepad and appears only when the gamepad is not the active
		/// controller.
		/// </summary>
		public					ControlElement		RegisterControl(string textDbId, KeyCode keycode, GameObject buttonGO, bool showAlways = false)
													{
														return RegisterControl(textDbId,GetSpriteForKeycode(keycode),buttonGO,false,showAlways);
													}	
		public					ControlElement		RegisterGamepadControl(string textDbId, GamePad.Button button, GameObject buttonGO, bool showAlways = false)
													{
														// The sprite for a gamepad button comes from the
														// YGUIGamepadIcons singleton, so that instance has
														// to exist before this is called.
														return RegisterControl(textDbId, YGUIGamepadIcons.Instance.GetSpriteForGamepadControl(button), buttonGO, true, showAlways);
													}
		public					ControlElement		RegisterGamepadNonButtonControl(string textDbId, ENonButtonGamepadControl control, GameObject buttonGO, bool showAlways = false)
													{
														return RegisterControl(textDbId, GetSpriteForGamePadNonButton(control), buttonGO, true, showAlways);
													}
		/// <summary>
		/// Shared end point of all the register overloads: it zeroes the group alpha, rejects
		/// duplicates, takes a free slot, fills it and schedules the fade-in.
		/// </summary>
		public					ControlElement		RegisterControl(string textDbId, Sprite img, GameObject buttonGO, bool isGamepad = true, bool showAlways = false)
													{					
														// The alpha is zeroed before either early return, so
														// a rejected call still leaves the group at zero
														// unless an earlier ShowHintsDelayed is still
														// pending.
														m_CanvasGroup.alpha = 0;

														// primarily we check, if the given button has not been registered already (only for non-null gameObjects, used for registering additional elements)
														if (buttonGO != null && ControlRegistered (buttonGO, textDbId)) 
														{
															return null;
														}

														ControlElement currentElem;
														// Returns null once every slot is occupied, so
														// callers have to allow for a null handle.
														if(!GetUnusedElement(out currentElem))
														{
															return null;
														}
														currentElem.RegisterControl(textDbId,img, buttonGO, isGamepad, showAlways);	
														// Restarting the coroutine means several
														// registrations in the same frame produce a single
														// reveal on the following frame.
														StopAllCoroutines();
														StartCoroutine(ShowHintsDelayed());
														return currentElem;
													}
		/// <summary>
		/// Handle handed back to callers. Slots are reused, so a handle kept after unregistering
		/// can later point to an unrelated hint.
		/// </summary>
		public					class				ControlElement
													{
															private	Image		Icon;
															private	Text 		Text;
															public	string		TextId;
															public	bool		HasValue;
															public	bool		IsGamepad;
															public	bool		ShowAlways;
															public 	GameObject	ButtonGO;

															public				ControlElement(Image icon, Text text)
																				{
																					HasValue = false;	
																					Icon = icon;
																					Text = text;			
																					IsGamepad = false;
																					TextId = string.Empty;
																				}
															/// <summary>
															/// The text is refreshed before visibility is set, so
															/// the label already holds the new string when it is
															/// activated.
															/// </summary>
															public	void		RegisterControl(string textDbId, Sprite img,GameObject buttonGO, bool isGamepad = true, bool showAlways = false)
																				{
																					TextId = textDbId;
																					IsGamepad = true;
																					Icon.sprite = img;
																					HasValue = true;	
																					IsGamepad = isGamepad;
																					ShowAlways = showAlways;
																					ButtonGO = buttonGO;
																					RefreshTextValue();	
																					RefreshVisibility();													
																				}
															public	void		RefreshTextValue()
																				{																		
																					// Reads the localized string for TextId; a free slot
																					// still keeps its last TextId.
																					Text.text = LanguageManager.Instance.GetTextValue(TextId, false);
																				}
															/// <summary>
															/// TextId is left in place, so the string-based
															/// UnRegisterControl can still match a freed slot;
															/// UnregisterElement skips it because HasValue is
															/// false.
															/// </summary>
															public	bool		Deregister()
																				{
																					Icon.gameObject.SetActive(false);
																					Text.gameObject.SetActive(false);	
																					HasValue = false;			
																					ButtonGO = null;
																					return true;
																				}
															/// <summary>
															/// Example: with a gamepad active, a slot with
															/// IsGamepad true is shown and a mouse slot is
															/// hidden; with any other controller type the reverse
															/// holds.
															/// </summary>
															public	void		RefreshVisibility()
																				{
																					bool isGamepadEnabled = CControls.Instance.ActiveControllerType == ControllerType.GAMEPAD;
																					Icon.gameObject.SetActive(IsGamepad == isGamepadEnabled);
																					Text.gameObject.SetActive(IsGamepad == isGamepadEnabled);
																				}	
													}
		/// <summary>
		/// Waits one frame before making the group opaque.
		/// </summary>
		private					IEnumerator			ShowHintsDelayed()
													{
														yield return null;
														m_CanvasGroup.alpha = 1;
													}
		private					void				RefreshTexts()
													{
														foreach(ControlElement elem in m_ElementList)
														{
															elem.RefreshTextValue();
														}
													}
		/// <summary>
		/// Picks the first free slot in list order. When it returns false, ce is a placeholder with
		/// no icon or text, so callers have to check the bool and not use ce.
		/// </summary>
		private					bool				GetUnusedElement(out ControlElement ce)
													{
														ce = new ControlElement(null,null);
														foreach(ControlElement elem in m_ElementList)
														{
															if(!elem.HasValue)
															{
																ce = elem;
																return true;
															}
														}
														return false;
													}
		public					void				UnRegisterAllControls()
													{
														foreach(ControlElement elem in m_ElementList)
														{
															UnregisterElement(elem);
														}
													}
		/// <summary>
		/// Matches by reference against the pool, so a handle that does not come from this pool has
		/// no effect.
		/// </summary>
		public					void				UnRegisterControl(ControlElement _ce)
													{
														foreach(ControlElement elem in m_ElementList)
														{
															if(elem == _ce)
															{
																UnregisterElement(elem);
															}
														}
													}
		/// <summary>
		/// Frees every occupied slot with this text ID, whatever button it was registered with.
		/// </summary>
		public					void				UnRegisterControl(string textDbId)
													{
														foreach(ControlElement elem in m_ElementList)
														{
															if(elem.TextId.Equals(textDbId))
															{
																UnregisterElement(elem);
															}
														}
													}
		/// <summary>
		/// Both the button and the text ID have to match; a null buttonGO matches slots registered
		/// without a button.
		/// </summary>
		public					void				UnRegisterControl(GameObject buttonGO, string textDBId)
													{
														foreach(ControlElement elem in m_ElementList)
														{
															if(elem.ButtonGO == buttonGO && elem.TextId.Equals(textDBId))
															{
																UnregisterElement(elem);
															}
														}
													}

		/// <summary>
		/// Free slots are ignored even when their stale ButtonGO and TextId would match.
		/// </summary>
		public					bool				ControlRegistered(GameObject buttonGO, string textDbId)
													{											
														foreach(ControlElement elem in m_ElementList)
														{											
															if (elem.HasValue && (elem.ButtonGO == buttonGO) && elem.TextId.Equals(textDbId)) 
															{												
																return true;
															}
														}
														
														return false;
													}
																						
		/// <summary>
		/// The HasValue guard means Deregister runs only on occupied slots, so unregistering twice
		/// is harmless.
		/// </summary>
		private					void				UnregisterElement(ControlElement ce)
													{
														if(ce.HasValue)
														{
															ce.Deregister();
														}
													}

		public					int					RegisteredCount()
													{
														int registeredCount = 0;
														foreach(ControlElement elem in m_ElementList)
														{
															if(elem.HasValue)
															{
																registeredCount++;
															}
														}
														return registeredCount;
													}
		/// <summary>
		/// Maps the left, right and middle mouse buttons to their sprites; any other key returns
		/// null.
		/// </summary>
		private					Sprite				GetSpriteForKeycode(KeyCode keycode)
													{
														switch (keycode) 
														{
															case KeyCode.Mouse0:		return m_SpriteMouseLMB;
															case KeyCode.Mouse1:		return m_SpriteMouseRMB;
															case KeyCode.Mouse2:		return m_SpriteMouseMMB;
															default:					return null;
														}
													}
		private					Sprite				GetSpriteForGamePadNonButton(ENonButtonGamepadControl control)
													{
														switch (control) 
														{
															case ENonButtonGamepadControl.LEFT_STICK_AXIS:	return m_SpriteLeftStick;
															case ENonButtonGamepadControl.RIGHT_STICK_AXIS:	return m_SpriteRightStick;
															
															case ENonButtonGamepadControl.DPAD_LEFT:		return m_SpriteDpadLeft;
															case ENonButtonGamepadControl.DPAD_RIGHT:		return m_SpriteDpadRight;
															case ENonButtonGamepadControl.DPAD_UP:			return m_SpriteDpadUp;
															case ENonButtonGamepadControl.DPAD_DOWN:		return m_SpriteDpadDown;
															default:					return null;
														}
													}

		public					void				HandlePanelsOpened()
													{
													}
		/// <summary>
		/// Closing the last panel clears every hint.
		/// </summary>
		public					void				HandleAllPanelsClosed()
													{
														UnRegisterAllControls();	
													}


		public					enum				ENonButtonGamepadControl
													{
														/// <summary>
														/// NONE has no case in GetSpriteForGamePadNonButton,
														/// so it falls to the default and yields a null
														/// sprite.
														/// </summary>
														NONE,
														LEFT_STICK_AXIS,
														RIGHT_STICK_AXIS,

														DPAD_UP,
														DPAD_LEFT,
														DPAD_RIGHT,
														DPAD_DOWN
													}
	}
}
