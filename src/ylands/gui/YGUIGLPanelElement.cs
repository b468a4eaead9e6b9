/*
 * Binds one reflected member, through IYFieldInfo, and the object that owns it to a row in the
 * game-logic editor panel. Init links the owning panel, and InitElement binds the member, sets the
 * label and reads from the editor's GUI memory whether the row was left open. Setting ValueChanged
 * to true enables the panel's reset button. It also invokes any callback named by an
 * OnFieldChangedCallback attribute on the member, and asks the panel to refresh when the member
 * carries RefreshGUI. Init must run before any value change or refresh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui {
	public class YGUIGLPanelElement : MonoBehaviour {

		protected YGUIGameLogicObjPanel _parentPanel;
		public Text m_DescriptionLabel;
		public IYFieldInfo m_Field;
		public object m_ParentObject;

		public InputField m_InputField;
		public Dropdown m_DropDown;
		public Toggle m_Toggle;

		public Transform m_ContentTransform;
		protected YGUIGLPanelElementArrayEntry m_ParentArrayElement;
		protected bool m_ValueChanged;
		protected bool m_IsMinimized;

		private bool m_IsUsed;

		public void Init(YGUIGameLogicObjPanel parentPanel) {
			_parentPanel = parentPanel;
		}

		public void SetElementDescription(string labelText) {
			// Labels that start with '_', as the field-info classes return when no translation
			// exists, are shown as they are; the rest get spaces added and are upper-cased.
			if (m_DescriptionLabel != null && !string.IsNullOrEmpty(labelText) && labelText[0] != '_') {
				m_DescriptionLabel.text = BeautifyText(labelText);
			}
			else {
				m_DescriptionLabel.text = labelText;
			}
		}

		private string BeautifyText(string text) {
			return CTools.AddSpacesToSentence(text, false).ToUpper();
		}

		public void InitElement(System.Reflection.FieldInfo fieldInfo, object parentObject, string name, string parentIdentifier) {
			// Wraps a raw FieldInfo so every element works through IYFieldInfo; parentIdentifier
			// becomes the prefix of the dotted FullIdentifier.
			InitElement(new SystemFieldInfo(fieldInfo, parentIdentifier), parentObject, name);
		}

		public virtual void InitElement(IYFieldInfo fieldInfo, object parentObject, string name) {
			FieldInfo = fieldInfo;
			ParentObject = parentObject;
			if (!string.IsNullOrEmpty(name)) {
				SetElementDescription(name);
			}
			gameObject.name += " " + name;

			// Open state is stored per field in GUI memory, so a collapsed row stays collapsed
			// when the panel is rebuilt.
			m_IsMinimized = !g.Editor.GUIMemory.GetOpen(fieldInfo);
		}

		void ToggleResetButtonInteractable(bool interactable) {
			_parentPanel.ToggleResetButtonInteractable(interactable);
		}

		public IYFieldInfo FieldInfo {
			get {
				return m_Field;
			}
			set {
				m_Field = value;
			}
		}

		public object ParentObject {
			get {
				return m_ParentObject;
			}
			set {
				m_ParentObject = value;
			}
		}

		public bool ValueChanged {
			get {
				return m_ValueChanged;
			}
			set {
				m_ValueChanged = value;
				// Setting false only clears the flag; the reset button, the callback and the
				// refresh are left alone.
				if (value) {
					ToggleResetButtonInteractable(true);

					// The callback is found by name on the member's declaring type and invoked
					// with no arguments on ParentObject.
					var callbackAttribute = FieldInfo.Info.GetAttribute<OnFieldChangedCallbackAttribute>(false);
					if (callbackAttribute != null) {
						var mehtod = FieldInfo.Info.DeclaringType.GetMethod(callbackAttribute.CallbackName);
						mehtod.Invoke(ParentObject, new object[0]);
					}

					// Only members marked RefreshGUI trigger a panel refresh on change.
					if (FieldInfo.Info.HasAttribute<RefreshGUI>(false)) {
						RefreshPanel();
					}
				}
			}
		}

		protected void RefreshPanel() {
			_parentPanel.RefreshPanel();
		}

		public YGUIGLPanelElementArrayEntry ParentArrayElement {
			get {
				return m_ParentArrayElement;
			}

			set {
				m_ParentArrayElement = value;
			}
		}

		public Transform ContentTransform {
			get {
				return m_ContentTransform;
			}
		}

		public bool IsMinimized {
			get {
				return m_IsMinimized;
			}
		}

		public bool IsUsed {
			get {
				return m_IsUsed;
			}
			set {
				m_IsUsed = value;
			}
		}
	}
}
