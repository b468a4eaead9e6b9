/*
 * Shows the script-marked public fields of a game logic object or entity as typed GUI elements and
 * writes edits back on close. Show clones the object, and every element edits that clone. Reset
 * copies the original's content back into the clone, and OnClosePressed copies the clone into the
 * original, adds an undo point unless the panel is nested, and updates meshes and scale listeners.
 * CreatePanelElementFromObjFields and CreatePanelElementForField find fields by reflection and
 * recurse into arrays and class values, while shared fields hold the current array and background
 * parent. Element GameObjects are pooled by prefab name and reused on each rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Base.Assets;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using ylands.gui;
using ylands.scripts;
using ylands.scripts.history;
using Rect = UnityEngine.Rect;

namespace ylands.gui {
	public class YGUIGameLogicObjPanel : CGUIPanel, InputSink {
		public Text m_HeaderLabel;
		public Transform m_ElementContentTr;
		public Transform m_ElementArrayListContentTr;
		/// <summary>
		/// When set, newly placed elements are parented here before the background or root content
		/// is considered; CreatePanelElementForField sets it per field to an array or entry content
		/// transform and clears it after nested entries are built.
		/// </summary>
		public Transform m_ElementArrayListContentTrTemp;
		/// <summary>
		/// Content transform of the array element currently being expanded; it is saved and
		/// restored around each array so a nested array does not leave its own transform behind for
		/// the outer one.
		/// </summary>
		public Transform m_ParentForDynamicClassElement;
		public int m_CurrArrayListContentRecursLvl;
		private IYFieldInfo m_CurrArrayFieldInfo;
		private YGUIGLPanelElement m_PanelNameElement;
		private YGUIGLPanelElement m_PanelEnabledElement;
		/// <summary>
		/// Background entry that receives new elements when no temporary array parent is set; it is
		/// restored to its previous value after each class-typed entry is built.
		/// </summary>
		private YGUIGLPanelElement m_CurrentBackgroundElement;
		private YGUIGLPanelElement m_CurrArrayElement;
		private List<YGUIGLPanelElement> m_PanelElements = new List<YGUIGLPanelElement>();
		private IEditorObject m_ActiveObject;
		/// <summary>
		/// Storage of the original entity, captured on a non-refresh Show and assigned back to the
		/// entity after the clone's content is written into it on close.
		/// </summary>
		private Entity m_ActiveObjectStorage;
		/// <summary>
		/// Working copy that all panel elements edit; the original object changes only in
		/// OnClosePressed.
		/// </summary>
		private IEditorObject m_CloneObject;
		public ScrollRect m_ScrollRect;
		public Button m_ResetButton;
		public InputField m_NameInputField;
		public Text m_IdsText;
		public Toggle m_EnabledToggle;
		public CanvasGroup m_ContentCanvasGroup;
		public GameObject m_RedOutline;
		public Text m_DisabledText;
		public YGUIGLobjSelPanel m_ObjectSelectionArea;
		public Image m_ShadowTop;
		public Image m_ShadowBottom;
		public Scrollbar m_ScrollBar;
		/// <summary>
		/// Every element ever created, keyed to the prefab name it came from, so rebuilds reuse
		/// inactive elements of the same prefab instead of instantiating new ones.
		/// </summary>
		public Dictionary<YGUIGLPanelElement, string> m_PooledElements = new Dictionary<YGUIGLPanelElement, string>();

		/// <summary>
		/// Object passed by Init and shown the next time the panel opens.
		/// </summary>
		private IEditorObject m_ObjectToEdit;

		private bool m_ObjectSelectionActive;

		private IEditorObject m_LastObjectOpened;

		/// <summary>
		/// Field and owner being filled by the current object pick or module edit; OnObjectPicked
		/// writes the picked Uid through them.
		/// </summary>
		private IYFieldInfo m_SelectingObjectFieldInfo;
		private object m_SelectingObjectEGLO;
		private object m_OpenEGLO;

		private bool _nestedPanel;

		#region NestedPanel
		/// <summary>
		/// True for the second panel instance; a nested panel skips the undo history point and
		/// EmitChange when closing.
		/// </summary>
		public bool NestedPanel
		{
			get{
				return _nestedPanel;
			}
			set{
				_nestedPanel = value;
			}
		}
		#endregion

		/// <summary>
		/// Opening cancels the active editor tool and special modes, then builds the elements from
		/// the object given to Init.
		/// </summary>
		protected override void OnOpenOrClose(bool open) {
			base.OnOpenOrClose(open);
			if (open) {
				g.Editor.ToolManager.CancelCurrentTool();
				g.DisableSpecialModes();
				Show(m_ObjectToEdit, ForceJustRefreshOnNextShow);
			} else {
				Hide();
			}
		}
		
		#region Panel Shown/Hidden

		public void Init(IEditorObject obj)
		{
			m_ObjectToEdit = obj;
		}

		public void Refresh(IEditorObject obj)
		{
			Show(obj,true);
		}

		/// <summary>
		/// Unless refreshing, obj becomes the original and a fresh clone is taken, which drops
		/// unsaved edits. A refresh rebuilds from the existing clone even when another object is
		/// passed, and that object then only supplies the header text.
		/// </summary>
		public void Show(IEditorObject obj,bool isRefresh = false) {
			ForceJustRefreshOnNextShow = false;

			if (!isRefresh) {
				m_ActiveObject = obj;

				if (m_ActiveObject.Type == EditorObjectType.Entity)
				{
					var ent = m_ActiveObject as Entity;
					m_ActiveObjectStorage = ent.Storage;
				}
				
				m_CloneObject = m_ActiveObject.Clone();
			}

			gameObject.SetActive(true);
			m_HeaderLabel.text = obj.NameTr;

			YGUICanvas.OnGameLogicPanelToggled.Invoke(true);
			
			ClearPanelElements();
			
			// Prefix for child field identifiers, e.g. "entity[42]" for an entity whose Uid is 42,
			// and "eglo[42]" for any other object with that Uid.
			string parentIdentifier = string.Format("{0}[{1}]", m_CloneObject is Entity? "entity" : "eglo", m_CloneObject.Uid);

			SetPanelName(parentIdentifier);
			SetPanelEnabledState(parentIdentifier);
			
			CreatePanelElementFromObjFields(m_CloneObject, parentIdentifier, 0);
			
			// A refresh leaves the reset button as it was, so pending edits stay resettable.
			if (!isRefresh) 
				ToggleResetButtonInteractable(false);
			
			EnableObjectSelectionArea(false,null,null);
			
			RefreshScrollShadows();

			m_LastObjectOpened = obj;

			// Only a first show resets the scroll position; a refresh keeps the user's scroll.
			if (!isRefresh)
				m_ScrollBar.value = 1;

			YGuiUtility.CloseAnyOpenDropdowns();
		}

		public void Hide() {
			// When the panel is already hidden, return early so the list-changed and panel-toggled
			// events are not raised again.
			if (!gameObject.activeInHierarchy) {
				return;
			}

			ClearPanelElements();
			// Dropping the clone discards any edits that OnClosePressed has not committed.
			m_CloneObject = null;
			g.GameState.EditScenarioScripts.OnGameLogicListChanged.Invoke(null);
			
			YGUICanvas.OnGameLogicPanelToggled.Invoke(false);
			gameObject.SetActive(false);
		}
		#endregion

		/// <summary>
		/// Rebuilds the elements from the current clone without recloning, so edits are kept.
		/// </summary>
		public override void RefreshPanel()
		{
			Show(m_CloneObject,true);
		}

		/// <summary>
		/// Shadows fade in only when the content overflows (size below 1): the bottom shadow while
		/// value is above 0, the top shadow while value is below 1. With size 0.5 and value 1, as
		/// Show sets it, the top shadow fades out and the bottom one fades in.
		/// </summary>
		private void RefreshScrollShadows() {
			m_ShadowBottom.CrossFadeAlpha(m_ScrollBar.size < 1f && (m_ScrollBar.value > 0f) ? 1.0f : 0.0f, 0.5f, true);
			m_ShadowTop.CrossFadeAlpha(m_ScrollBar.size < 1f && (m_ScrollBar.value < 1f) ? 1.0f : 0.0f, 0.5f, true);
		}

		#region Create/Destroy GUI Elements Dynamically

		private YGUIGLPanelElement AddElement(string typ) {
			var element = CreateElement(typ);
			InitElement(element);
			return element;
		}

		/// <summary>
		/// Parent priority is the temporary array content, then the current background entry, then
		/// the root content. Scale and position are reset after reparenting so the element lays out
		/// at its parent's origin.
		/// </summary>
		private void InitElement( YGUIGLPanelElement element ){
			element.Init(this);
			if (m_ElementArrayListContentTrTemp != null) {
				element.transform.SetParent(m_ElementArrayListContentTrTemp);
			} else if (m_CurrentBackgroundElement != null) {
				element.transform.SetParent(m_CurrentBackgroundElement.transform);
			} else {
				element.transform.SetParent(m_ElementContentTr);
			}
			element.transform.localScale = Vector3.one;
			element.transform.localPosition = Vector3.zero;
			m_PanelElements.Add(element);
		}

		private YGUIGLPanelElement CreateElement(string prefabName) {
			// Loads the named prefab from the panel elements folder, instantiates it and returns
			// its element component.
			var go = Instantiate(AssetManager.Instance.Load("Prefabs/GUI/GameLogicPanelElements/" + prefabName)) as GameObject;
			
			return go.GetComponent<YGUIGLPanelElement>();
		}
		
		private IEnumerator RefreshScrollRectDelayed() {
			yield return null;
		}

		private void ToggleRedOutline(bool enable) {
			m_RedOutline.SetActive(enable);
		}
		#endregion
		#region GUI Code


		private void RefreshGUI() {
			// The outline and the disabled label follow the enabled toggle: an unchecked toggle
			// shows both.
			ToggleRedOutline(!m_EnabledToggle.isOn);
			if (!m_EnabledToggle.isOn) {
				m_DisabledText.enabled = true;
				m_DisabledText.text = "(" + LanguageManager.Instance.GetTextValue("gameLogicPanel.disabled", false) + ")";
			} else {
				m_DisabledText.enabled = false;
			}
		}
		
		/// <summary>
		/// Picks a prefab by the field's type, binds it to the field on _object, and recurses for
		/// arrays and class-typed values. Fields without the Script attribute are skipped unless
		/// they use the class name as their label. panelNameSet and panelEnabledSet are shared by
		/// ref across one object's fields, so only the first top-level string and bool are treated
		/// specially. idx and totalElements give the entry's position inside its array.
		/// </summary>
		private void CreatePanelElementForField(object _object, IYFieldInfo field, string parentIdentifier,
		                                        ref bool panelNameSet, ref bool panelEnabledSet,
		                                        int recursionLevel, Transform parentTransform = null, int idx = 0,
		                                        int totalElements = 0) {
			
			bool useClassNameInsteadOfFieldName = ReflectionUtil.HasAttribute<UseClassNameInsteadOfFieldNameAttribute>(field.Info);
            if (!ReflectionUtil.HasAttribute<ScriptAttribute>(field.Info) &&
                !useClassNameInsteadOfFieldName) return;
            
			// Name of panel element
			string fName;			
			if (useClassNameInsteadOfFieldName) {
				// The label comes from the module's script class name; this requires _object to be
				// a module entry, and any other type makes the cast throw.
				Entity.ModuleEntry entry = (Entity.ModuleEntry)_object;
				fName = g.LangManager.GetScriptClassName(entry.Module.GetType());
			} else {
				fName = g.LangManager.GetTextValue(field.Name, false);
			}
			
			// Elements for this field go under the given parent; null lets InitElement fall back
			// to the background or the root content.
			m_ElementArrayListContentTrTemp = parentTransform;

			YGUIGLPanelElement newPanelElement = null;

			// Modules whose own type declares OpenSpecialGenesysEditWindow, rather than inheriting
			// it, get the special module element; DeclaringType equals ModuleType only in that
			// case.
			if (field.FieldType == typeof(EntityModule) && ((Entity.ModuleEntry) _object).ModuleType.GetMethod("OpenSpecialGenesysEditWindow").DeclaringType == ((Entity.ModuleEntry) _object).ModuleType)
			{
				newPanelElement = GetUnusedElement("GL Module Special");
			}
			else if (field.FieldType.IsEnum)
            {
                newPanelElement = GetUnusedElement("GL Enum Element");
			}
            else if (field.FieldType == typeof(EditSoundEffect))
            {
                newPanelElement = GetUnusedElement("GL Array Single Element SFX Particle");
            }
            // this is called for the array itself
            else if (field.FieldType.IsArray) {
				newPanelElement = GetUnusedElement("GL Array Entry Element");
					
				var entryParentTr = newPanelElement.ContentTransform;
				
				//Create an element for each array entry
				var array = (Array) field.GetValue(_object);

				// The current array state is saved, pointed at this array while its entries are
				// built, then restored so an enclosing array continues with its own state.
				var oldArrayFieldInfo = m_CurrArrayFieldInfo;
				var oldArrayListElement = m_CurrArrayElement;
				var oldParentForDynamicElement = m_ParentForDynamicClassElement;

				m_CurrArrayFieldInfo = field;
				m_CurrArrayElement = newPanelElement;
				m_ParentForDynamicClassElement = entryParentTr;
				
				for (int i = 0; i < array.Length; i++) {
					// Each entry is visited through an ArrayElementFieldInfo for index i, one
					// level deeper and parented to the array element's content; for a three-entry
					// array, idx runs 0 to 2 and totalElements is 3.
					CreatePanelElementForField(_object, new ArrayElementFieldInfo(field.Info as FieldInfo, i, field.FullIdentifier), parentIdentifier,
					                           ref panelNameSet, ref panelEnabledSet,
					                           recursionLevel + 1, entryParentTr, i, array.Length);
				}

				m_CurrArrayFieldInfo = oldArrayFieldInfo;
				m_CurrArrayElement = oldArrayListElement;
				m_ParentForDynamicClassElement = oldParentForDynamicElement;

				AddSpace(5);
			}
			// this is called for every element of the array
			else {

				if (field.FieldType.FullName.StartsWith("System.Action")) return; //Do not show events in Genesys
				
				if (field.FieldType == typeof(PlayerLoadoutPreset)) {
					newPanelElement = GetUnusedElement("GL Loadout");
				} else if (typeof(DataDefinition).IsAssignableFrom(field.FieldType)) {
					newPanelElement = GetUnusedElement("GL DataDefinition Element");
				} else if (typeof(EditGameLogicObject).IsAssignableFrom(field.FieldType)) {
					newPanelElement = GetUnusedElement("GL ObjectList Element");
				} else if (field.FieldType == typeof(string)) {
					//Hide the panel's name field
					if (!panelNameSet && recursionLevel == 0) {
						newPanelElement = m_PanelNameElement;
						panelNameSet = true;
						return;
					}
					// Later string fields, and all those below the top level, get a String
					// element; the first top-level string returns above without one.
					newPanelElement = GetUnusedElement("GL String Element");
				} else if (field.FieldType == typeof(float)) {
					newPanelElement = GetUnusedElement("GL Float Element");
				} else if (field.FieldType == typeof(bool)) {
					//Hide the panel's enabled state field
					if (!panelEnabledSet && recursionLevel == 0) {
						newPanelElement = m_PanelEnabledElement;
						panelEnabledSet = true;
						return;
					}
					// As with strings, only the first top-level bool is consumed without an
					// element.
					newPanelElement = GetUnusedElement("GL Toggle Element");
				} else if (field.FieldType == typeof(int)) {
					newPanelElement = GetUnusedElement("GL Int Element");
				} else if (field.FieldType == typeof(uint)) {
					newPanelElement = GetUnusedElement("GL UInt Element");
				} else if (field.FieldType == typeof(Vector3)) {
					EditGameLogicObject eglo = _object as EditGameLogicObject;
					// Top-level position vectors are hidden when the game logic object says not to
					// show them.
					if (recursionLevel == 0 && eglo != null && !eglo.ShowPositionAndOrientationInGUI()) {
						return;
					}
					newPanelElement = GetUnusedElement("GL V3 Element");
				} else if (field.FieldType == typeof(Boolean)) {
					newPanelElement = GetUnusedElement("GL Bool Element");
				} else if (field.FieldType == typeof(Suid)) {
					newPanelElement = GetUnusedElement("GL SUID Element");
				} else if (field.FieldType == typeof(Yuid)) {
					newPanelElement = GetUnusedElement("GL YUID Element");
				}
				else {
					// Primitive types without a branch above, such as double, get no element.
					if (!field.FieldType.IsPrimitive) {

						// Sealed types, and fields marked to be handled as sealed, are drawn as
						// one framed entry whose value's fields are listed inside it; a null value
						// shows nothing.
						var handleAsSealed =
							ReflectionUtil.GetAttribute<HandleAsSealedScriptAttribute>(field.Info);

						//It's anything fancy
						if (field.FieldType.IsSealed || handleAsSealed != null) {
							
							var val = field.GetValue(_object);
							
							// An empty element
							if (val == null) return;

							AddSpace(2);
							
							m_CurrentBackgroundElement = newPanelElement = GetUnusedElement("GL Array Single Element");
							
							newPanelElement.InitElement(field, _object, fName);
							m_ElementArrayListContentTrTemp = newPanelElement.ContentTransform;
							
							AddSpace(15);
							
							var contentTr = newPanelElement.ContentTransform;								
							
							// Entry controls are set to position 0 of 0 because this value is not
							// part of an array.
							newPanelElement.GetComponent<YGUIGLPanelElementArraySingleEntry>().SetupEntryControls(0,0);
							
							m_CurrArrayListContentRecursLvl = recursionLevel + 1;
							CreatePanelElementFromObjFields(field.GetValue(_object), field.FullIdentifier, recursionLevel + 1,contentTr);
							m_CurrentBackgroundElement = null;
							m_ElementArrayListContentTrTemp = null;
							
							return;
						}
						//Else it may be a class type
						var val_ = field.GetValue(_object);
						if (val_ == null) return;
						
						// Public fields of the value's runtime type decide the frame: with none,
						// the empty-entry prefab is used and the dropdown shows its own
						// background.
						var fieldsOfClass = ReflectionUtil.GetPublicFields(field.GetValue(_object).GetType());
						// Saved so the outer background is restored once this nested class entry
						// is finished.
						var backgroundElement = m_CurrentBackgroundElement;
						// let's draw a background for eveything other then empty element
						if (fieldsOfClass.Length > 0){
							AddSpace(222);
							m_CurrentBackgroundElement = newPanelElement = GetUnusedElement("GL Array Single Element");
						} else {
							m_CurrentBackgroundElement = newPanelElement = GetUnusedElement("GL Array Single Element Empty");
						}
						newPanelElement.InitElement(field, _object, string.Empty);
						
						// Array entries are linked back to the array element that holds them.
						if (field is ArrayElementFieldInfo && m_CurrArrayElement != null && m_CurrArrayElement as YGUIGLPanelElementArrayEntry != null) {
							newPanelElement.ParentArrayElement = (YGUIGLPanelElementArrayEntry)m_CurrArrayElement;							
						}
						
						// Remembers the first object that owns a class-typed value with more than
						// one public field.
						if (m_OpenEGLO == null && fieldsOfClass.Length > 1) {
							m_OpenEGLO = _object;
						}

						newPanelElement.GetComponent<YGUIGLPanelElementArraySingleEntry>().SetupEntryControls(idx,totalElements);
						
						m_ElementArrayListContentTrTemp = newPanelElement.ContentTransform;
						
						Transform trigAnimContent = newPanelElement.ContentTransform;
						
						m_CurrArrayListContentRecursLvl = recursionLevel + 1;
						//Scroll area for the single entrie's members
						m_PanelElements.Add(newPanelElement); //to clear it
						
						

						// Array entries are labelled as numbered events; for example, idx 2 gives
						// the localized Event text followed by " #2". Other fields use fName.
						if (field is ArrayElementFieldInfo) {
							newPanelElement.SetElementDescription(LanguageManager.Instance.GetTextValue("gameLogicPanel.Event", false)+" #"+idx);
							newPanelElement.GetComponent<YGUIGLPanelElementArraySingleEntry>().SetEventHeaderColor();
						} else {
							newPanelElement.SetElementDescription(fName);
						}
						
						// Points the array list content at the enclosing array's content
						// transform.
						m_ElementArrayListContentTr = m_ParentForDynamicClassElement;
						
						
						// Dropdown element for the value's class; when it is minimized, the
						// value's fields are not built.
						newPanelElement = GetUnusedElement("GL Dynamic Class Element");
						newPanelElement.InitElement(field, _object, LanguageManager.Instance.GetTextValue("general.numberedTypePrefix", false));
						
						newPanelElement.GetComponent<YGUIGLPanelElementDynClass>().ShowBcg(fieldsOfClass.Length == 0);
						newPanelElement.GetComponent<YGUIGLPanelElementDynClass>().RepositionDropDown(m_CurrentBackgroundElement, fieldsOfClass.Length);						
						
						if (fieldsOfClass.Length > 0 && !newPanelElement.IsMinimized) {
							AddSpace(16);
						}
						// Saved because the nested build may change the temporary parent.
						var parentTrigTemp = m_ElementArrayListContentTrTemp;
						if (!newPanelElement.IsMinimized) {
							CreatePanelElementFromObjFields(field.GetValue(_object), field.FullIdentifier, recursionLevel + 1,trigAnimContent);
						}
						m_ElementArrayListContentTrTemp = parentTrigTemp;
						
						// Spacing separates entries within an array but is not added after the
						// last one: with totalElements 3, idx 0 and 1 add a divider and idx 2 does
						// not.
						if (totalElements > 0 && idx < totalElements-1 && !newPanelElement.IsMinimized) {
							AddSpace(33);
						}
						
						m_CurrentBackgroundElement = backgroundElement;
						
						m_ElementArrayListContentTrTemp = null;
						
						AddSpace(1);
						
						return;
					}
					else {
						return;
					}
				}
			}
			// Simple value elements are bound here, after the type branches, and followed by a
			// divider.
			if (newPanelElement != null) {
				newPanelElement.InitElement(field, _object, fName);
				AddSpace(9);
			}
		}

		/// <summary>
		/// Dividers are pooled like other elements; the name only tags the spacing amount.
		/// </summary>
		private void AddSpace(int t=0) {
			YGUIGLPanelElement myPanelElement = GetUnusedElement("GL Empty Divider Element");
			myPanelElement.gameObject.name = "---"+t;
		}
		
		/// <summary>
		/// Builds elements for every public field and property of editorObject in declaration
		/// order. For entities it then does the same for each non-null module whose type has the
		/// Script attribute. The name and enabled flags start false on each call, but they only
		/// take effect at level 0.
		/// </summary>
		private void CreatePanelElementFromObjFields(object editorObject, string parentIdentifier, int recursionLevel=0, Transform parentTr = null) {
			var members = ReflectionUtil.GetPublicMembers(editorObject.GetType());

			ReflectionUtil.SortByDeclarationOrder(members);

			bool panelNameSet = false;
			bool panelEnabledSet = false;
			
			foreach (var member in members) {

				IYFieldInfo fieldInfo = null;
					
				if (member is FieldInfo) {
					var fInfo = member as FieldInfo;
					fieldInfo = new SystemFieldInfo(fInfo, parentIdentifier);
					
				} else if (member is PropertyInfo) {
					var pInfo = member as PropertyInfo;
					fieldInfo = new SystemPropertyInfo(pInfo, parentIdentifier);
					
				} else {
					continue;
				}
				CreatePanelElementForField(editorObject, fieldInfo, parentIdentifier, ref panelNameSet, ref panelEnabledSet, recursionLevel, parentTr);
			}
			
			if (editorObject is Entity) {
				Entity entity = editorObject as Entity;
				foreach(Entity.ModuleEntry moduleEntry in entity.ModuleEntries) {
					if (moduleEntry.Module == null) {
						continue;
					}
					if(ReflectionUtil.HasAttribute<ScriptAttribute>(moduleEntry.ModuleType)){
						// Modules are shown through ModuleEntry.Module, so the module entry is the
						// owner that the element edits.
						FieldInfo field = typeof(Entity.ModuleEntry).GetField("Module");
						SystemFieldInfo fieldInfo = new SystemFieldInfo(field, parentIdentifier);
						CreatePanelElementForField(moduleEntry, fieldInfo, parentIdentifier, ref panelNameSet, ref panelEnabledSet, recursionLevel, parentTr);
					}
				}
			}
		}

		/// <summary>
		/// Sets up a hidden String element bound to the clone's IEditorObject.EName and swaps in
		/// the header's name input, so typing there edits the clone's name. A null name is first
		/// replaced with the translated name.
		/// </summary>
		private void SetPanelName(string parentIdentifier) {
			if (m_CloneObject.EName == null) {
				m_CloneObject.EName = m_CloneObject.NameTr;
			}
			var panelNameElement = GetUnusedElement("GL String Element");
			panelNameElement.gameObject.SetActive(false);
				
			// The third argument is this panel's Unity object name.
			panelNameElement.InitElement(new SystemPropertyInfo(m_CloneObject.GetType().GetInterface("IEditorObject").GetProperty("EName"), parentIdentifier), m_CloneObject, name);
			
			panelNameElement.m_InputField = m_NameInputField;
			m_PanelNameElement = panelNameElement;
			m_NameInputField.text = m_CloneObject.EName;
			m_IdsText.text = string.Format("ID:{0}",m_CloneObject.Uid.ToString());
		}

		/// <summary>
		/// Works like SetPanelName, but for EEnabled and the header toggle; entities never show the
		/// toggle.
		/// </summary>
		private void SetPanelEnabledState(string parentIdentifier) {
			var panelEnabledElement = GetUnusedElement("GL Toggle Element");
			panelEnabledElement.gameObject.SetActive(false);
			
			panelEnabledElement.InitElement(new SystemPropertyInfo(m_CloneObject.GetType().GetInterface("IEditorObject").GetProperty("EEnabled"), parentIdentifier), m_CloneObject, name);		
			
			panelEnabledElement.m_Toggle = m_EnabledToggle;
			m_PanelEnabledElement = panelEnabledElement;
			m_EnabledToggle.isOn = m_CloneObject.EEnabled;
			if (m_CloneObject is Entity) {
				m_EnabledToggle.gameObject.SetActive(false);
			} else {
				m_EnabledToggle.gameObject.SetActive(true);
			}
			RefreshGUI();
		}

		private void InitElement() {
			
		}

		#endregion
		#region Object Selection
		public void EnableObjectSelectionArea(bool enable, IYFieldInfo fInfo, object glObject) {
			m_ObjectSelectionArea.gameObject.SetActive(enable);
			if(enable) {
				m_ObjectSelectionArea.Show(fInfo, glObject, this);
			}
		}
		#endregion
		#region Reset Values
		public void ToggleResetButtonInteractable(bool interactable) {
			m_ResetButton.interactable = interactable;
		}
		#endregion

		private void ClearPanelElements() {
			m_CurrentBackgroundElement = null;
			m_CurrArrayElement = null;
			m_CurrArrayFieldInfo = null;
			HidePooledElements();
			m_PanelElements.Clear();
		}

		private void ResetPanelElementsValues() {
			// Discards edits by copying the original's serialized content into the clone.
			m_CloneObject.RestoreContentOfObject(m_ActiveObject.StoreContentOfObject());
			ToggleResetButtonInteractable(false);
		}

		#region GUI Events
		public void OnScrollBarChanged() {
			RefreshScrollShadows();
		}

		/// <summary>
		/// Commits the clone to the original. The clone's bytes are captured first, and the undo
		/// point pairs them with the original's bytes, taken before those are overwritten.
		/// </summary>
		public void OnClosePressed() {

			var editor = CGameModeManager.Instance.EditMode.Editor;
			byte[] current = m_CloneObject.StoreContentOfObject();

			// If this isn't a nested panel, add a history point
			if (!NestedPanel)
			{
				// The original's content must be read here, before RestoreContentOfObject below,
				// or the history point would hold the new content twice.
				HistoryPoint historyPoint = new HistoryPoint ("genesys.history.changeEglo", new ChangeEditorObjectPropertyAtomic (m_ActiveObject, m_ActiveObject.StoreContentOfObject (), current));
				editor.AddHistoryPoint (historyPoint);
			}

			List<EnergyNetworkConnection> connections = null;

			// Energy network port connections are read before the restore and written back after
			// it, so the original keeps the connections it had before closing.
			if (m_ActiveObject.Type == EditorObjectType.Entity)
			{
				var ent = m_ActiveObject as Entity;
				EnergyNetworkNode enn = ent.GetModule<EnergyNetworkNode>();
				if (enn != null)
				{
					connections = enn.GetPortConnections ();
				}
			}

			
			m_ActiveObject.RestoreContentOfObject(current);

			// Assigns back the storage captured when the panel first showed this entity.
			if(m_ActiveObject.Type == EditorObjectType.Entity){
				((Entity)m_ActiveObject)._storage = m_ActiveObjectStorage;
			}

			if (connections != null) 
			{
				((Entity)m_ActiveObject).GetModule<EnergyNetworkNode> ().SetPortConnections (connections);
			}


			// If this ISN'T a nested panel, force update of object
			if (!NestedPanel) {
				m_ActiveObject.EmitChange ();
			}

			// Update scale
			if (editor.OnScaleChanged != null)
				editor.OnScaleChanged.Invoke(m_ActiveObject);
			
			// For objects with a pivot, the combined meshes containing their entities are
			// dissolved and then recombined after the change.
			if (m_ActiveObject.PivotTransform != null) {
				List<Entity> entities = new List<Entity>(m_ActiveObject.Entities());
				CombinedMeshManager combiner = g.World.Engine.GetCombinedMeshManager();
				combiner.DissolveContainingMeshes(entities);
				combiner.RecombineDissolved();
			}			
			g.PanelManager.GoBackInPanelSuccession();
		}
		
		public void OnResetPressed() {
			ResetPanelElementsValues();
			RefreshPanel();
		}

		public void OnToggleChanged() {
			// Edits go to the clone only and make the reset button usable.
			m_CloneObject.EEnabled = m_EnabledToggle.isOn;
			ToggleResetButtonInteractable(true);
			RefreshGUI();
		}

		public void OnNameChanged() {
			m_CloneObject.EName = m_NameInputField.text;
			ToggleResetButtonInteractable(true);
		}

		public void OnExitPressed() {
			g.PanelManager.GoBackInPanelSuccession();
		}
		#endregion


		// Hides pooled Elements
		private void HidePooledElements() {
			// Every pooled element is detached, deactivated and marked unused; all of them stay in
			// the pool for the next rebuild.
			foreach (KeyValuePair<YGUIGLPanelElement, string> pair in m_PooledElements) {
				pair.Key.transform.SetParent(null);
				pair.Key.gameObject.SetActive(false);
				pair.Key.IsUsed = false;
			}
		}
		
		// Gets an Element from the pool and marks it as used
		private YGUIGLPanelElement GetUnusedElement(string typ) {
			// Searches linearly for an unused element with the same prefab name; a match is
			// reactivated and reparented through InitElement, otherwise a new element is created
			// and added to the pool.
			foreach (KeyValuePair<YGUIGLPanelElement, string> pair in m_PooledElements) {
				if (!pair.Key.IsUsed && pair.Value.Equals(typ)) {
					pair.Key.gameObject.SetActive(true);
					pair.Key.IsUsed = true;
					InitElement(pair.Key);
					return pair.Key;
				}
			}
			YGUIGLPanelElement newElement = AddElement(typ);
			m_PooledElements.Add(newElement, typ);
			newElement.IsUsed = true;
			return newElement;
		}
		
		/// <summary>
		/// A module edit hides this panel and remembers the field and owner;
		/// OnModuleEditDeactivated reopens the panel by refreshing the last opened object.
		/// </summary>
		public void OnModuleEditActivated(IYFieldInfo fieldInfo, object eglo) {
			m_SelectingObjectFieldInfo = fieldInfo;
			m_SelectingObjectEGLO = eglo;
			m_ObjectSelectionActive = true;

			gameObject.SetActive(false);

			YGUIIneractionHintManager.Instance.ForceRefresh ();
		}

		public void OnModuleEditDeactivated()
		{
			m_ObjectSelectionActive = false;
			// Refresh rebuilds from the existing clone, so edits made before the module edit are
			// kept.
			Refresh (m_LastObjectOpened);
			m_ObjectSelectionActive = false;

			YGUIIneractionHintManager.Instance.ForceRefresh ();
		}

		public void OnObjectPickActivated(IYFieldInfo fieldInfo, object eglo) {
			m_SelectingObjectFieldInfo = fieldInfo;
			m_SelectingObjectEGLO = eglo;
			m_ObjectSelectionActive = true;

			g.YCanvasGUI.Editor.ToggleGUI(false);
			gameObject.SetActive(false);
			YGUIClickBlocker.Instance.Hide();

			YGUIIneractionHintManager.Instance.ForceRefresh ();

			// Yuid fields pick entities; any other field type picks game logic objects.
			ylands.scripts.PickingTool.Mode pickingMode = ylands.scripts.PickingTool.Mode.All;
			if(fieldInfo.FieldType == typeof(Yuid)) {
				pickingMode = ylands.scripts.PickingTool.Mode.OnlyEntities;
			} else {
				pickingMode = ylands.scripts.PickingTool.Mode.OnlyGameLogics;
			}

			// The panel manager's input sink is removed while picking and pushed back in
			// TerminateObjectPick.
			g.InputFocus.PopSink(g.PanelManager);
			g.Editor.StartPicking(OnObjectPicked, pickingMode);
		}

		public void TerminateObjectPick()
		{
			g.InputFocus.PushSink(g.PanelManager);
			m_ObjectSelectionActive = false;
			g.EditorGUI.ToggleGUI(true);
			Refresh (m_LastObjectOpened);
			m_ObjectSelectionActive = false;

			YGUIIneractionHintManager.Instance.ForceRefresh ();
		}

		private void OnObjectPicked(IEditorObject obj) {		
			if(obj != null) {
				// A null pick leaves the field unchanged but still ends picking.
				m_SelectingObjectFieldInfo.SetValue(m_SelectingObjectEGLO, new Yuid(obj.Uid));
			}

			TerminateObjectPick();
		}
		
		public bool ObjectSelectionActive {
			get { return m_ObjectSelectionActive; }
		}

		#region InputSink

		/// <summary>
		/// Consumes no input, so it passes on, while still claiming a cursor.
		/// </summary>
		bool InputSink.ProcessInput(FrameInput input) {
			return false;
		}

		bool InputSink.HasCursor {
			get { return true; }
		}
		
		void InputSink.OnFocusChange(InputSinkFocusChange change) {}

		#endregion

		/// <summary>
		/// Read when the panel opens, so it rebuilds from the current clone instead of recloning;
		/// Show clears it.
		/// </summary>
		public bool ForceJustRefreshOnNextShow {
			get; set;
		}
	}
}
