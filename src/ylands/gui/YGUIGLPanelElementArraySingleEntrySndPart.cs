/*
 * Edits a sound-effect array entry with two dropdowns: one picks a SoundEffect definition from the
 * database, the other picks a single clip or random when the effect holds several clips.
 * InitElement builds parallel label and definition arrays, with a leading "none" slot when the
 * field allows null. It then selects the stored sound in the first dropdown and shows or hides the
 * clip dropdown to match. The dropdown handlers write the choice back into the EditSoundEffect
 * held by the field and set ValueChanged. PlayClip previews a clip through the row's AudioSource
 * and posts a system chat line naming it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ylands.scripts;

namespace ylands.gui {
	public class YGUIGLPanelElementArraySingleEntrySndPart : YGUIGLPanelElementArraySingleEntry {

		public Dropdown m_SoundDropDown;
		public Dropdown m_SoundClipDropDown;
		public GameObject m_SoundClipGO;

		private string[] m_DataDefinitionStringList;
		private AudioSource m_AudioSource;
		private IDataDefinition[] m_DataDefinitionsList;

		/// <summary>
		/// Next clip index for each list entry when PlayClip steps through a group in order.
		/// </summary>
		List<int> m_ClipIdxToPlay = new List<int>();

		public override void InitElement(IYFieldInfo fieldInfo, object parentObject, string name) {
			// Repeats the base setup instead of calling it. The following steps must keep this
			// order: the dropdown fill reads the lists, and the clip row reads the dropdown value.
			FieldInfo = fieldInfo;
			ParentObject = parentObject;
			if (!string.IsNullOrEmpty(name)) {
				SetElementDescription(name);
			}
			gameObject.name += " " + name;

			m_IsMinimized = !g.Editor.GUIMemory.GetOpen(fieldInfo);

			m_AudioSource = GetComponent<AudioSource>();
			CreateEnumStringList();
			SetDropDownValues();
			RefreshClipGO();
		}

		private void CreateEnumStringList() {
			m_ClipIdxToPlay.Clear();
			List<IDataDefinition> list = g.DB.GetDefinitionsOfType(typeof(SoundEffect));
			// An optional filter method, named by the attribute on the field, receives the full
			// list and returns the list to show.
			DataDefinitionFilter filterAttribute = FieldInfo.Info.GetAttribute<DataDefinitionFilter>(false);
			if (filterAttribute != null) {
				var mehtod = FieldInfo.Info.DeclaringType.GetMethod(filterAttribute.FilterName);
				list = (List<IDataDefinition>)mehtod.Invoke(ParentObject, new object[] { list });
			}
			int arrayElementCount = list.Count;
			// A nullable field gets one extra leading slot, so list item i lands at index i+1.
			bool nullable = FieldInfo.Info.GetAttribute<NullReferenceAllowedAttribute>(false) != null;
			if (nullable) {
				arrayElementCount++;
			}
			m_DataDefinitionStringList = new string[arrayElementCount];
			m_DataDefinitionsList = new IDataDefinition[arrayElementCount]; int enumClipListArrayIndex = 0;
			if (nullable) {
				m_DataDefinitionStringList[enumClipListArrayIndex] = LanguageManager.Instance.GetTextValue("gameLogicPanel.entryType.none");
				m_DataDefinitionsList[enumClipListArrayIndex] = null;
				enumClipListArrayIndex++;
			}
			for (int i = 0; i < list.Count; i++) {
				m_DataDefinitionStringList[enumClipListArrayIndex] = list[i].GetNameTr();
				m_DataDefinitionsList[enumClipListArrayIndex] = list[i];

				// The group size is read back from the slot just filled; an effect with 3 clips
				// gets " (3)" after its name.
				var grlength = GetEffectGroupLength(enumClipListArrayIndex);
				if (grlength > 1) {
					m_DataDefinitionStringList[enumClipListArrayIndex] += " (" + grlength + ")";
				}

				m_ClipIdxToPlay.Add(0);
				enumClipListArrayIndex++;
			}
		}

		string RandomTextString {
			get {
				return LanguageManager.Instance.GetTextValue("gameLogicPanel.entryType.random");
			}
		}

		public SoundEffect GetSoundEffectOrGroup(int idx) {
			return (SoundEffect) m_DataDefinitionsList[idx];
		}
		public bool IsSoundEffectGroup(int idx) {
			return GetEffectGroupLength(idx) > 1;
		}
		public int GetEffectGroupLength(int idx) {
			return GetSoundEffectOrGroup(idx).Sound.Clips.Length;
		}
		public UnityEngine.AudioClip GetEffectClip(int idx, int clipIdx) {
			return GetSoundEffectOrGroup(idx).Sound.Clips[clipIdx];
		}

		public void PlayClip(int idx, bool playNextClip = false) {
			m_AudioSource.Stop();
			if (GetSoundEffectOrGroup(idx) == null) {
				return;
			}

			// Without playNextClip, the clip dropdown maps to a clip index (option 0 is random,
			// option k is clip k-1), and -1 also covers single-clip effects; with playNextClip,
			// the stored next index is used.
			int clipIdx = playNextClip ? m_ClipIdxToPlay[idx] : (IsSoundEffectGroup(idx) ? m_SoundClipDropDown.value - 1 : -1);

			if (clipIdx == -1) {	//-1 should select "Any"; 0..N-1 selects respective clips => run the sound on random
				// Unity's integer Range excludes the upper bound, so 3 clips give 0, 1 or 2, and a
				// single clip always gives 0.
				clipIdx = UnityEngine.Random.Range(0, GetEffectGroupLength(idx));
			}
			
			string text = "Playing sound [" + GetSoundEffectOrGroup(idx).GetNameTr() + "]";
			var grlength = GetEffectGroupLength(idx);
			if (grlength > 1) {
				// Shows the 1-based position: clip index 1 of 3 gives "(2/3)".
				text = text + "(" + (clipIdx + 1) + "/" + grlength  + ")";
			}
			CSingleton<CChat>.Instance.AddChatEntry(CChat.SystemMessage(text));
			m_AudioSource.clip = GetEffectClip(idx, clipIdx);

			if (playNextClip) {
				m_ClipIdxToPlay[idx]++;
				// Wraps around, so after the last clip the next call starts from the first.
				if (m_ClipIdxToPlay[idx] >= GetEffectGroupLength(idx)) {
					m_ClipIdxToPlay[idx] = 0;
				}
			}
			m_AudioSource.Play();
		}

		private void SetDropDownValues(bool useStoreInitialValue = false) {
			EditSoundEffect soundEffect = (EditSoundEffect)FieldInfo.GetValue(ParentObject);
			IDataDefinition enumItem = soundEffect.Sound;
			bool itemFound = false;
			m_SoundDropDown.options.Clear();
			for (int i = 0; i < m_DataDefinitionStringList.Length; i++) {
				m_SoundDropDown.options.Add(new Dropdown.OptionData(m_DataDefinitionStringList[i]));
				// Matches by definition id, or matches a null slot against a null stored sound.
				if (m_DataDefinitionsList[i] != null && enumItem != null && m_DataDefinitionsList[i].GetID() == enumItem.GetID() ||
					m_DataDefinitionsList[i] == null && enumItem == null) {
					itemFound = true;
					m_SoundDropDown.value = i;
					m_SoundDropDown.captionText.text = m_DataDefinitionStringList[i];
				}
			}
			// A stored sound missing from the filtered list is replaced by the first entry and
			// written back through OnElementValueChanged, which also marks the field changed.
			if (itemFound == false) {
				m_SoundDropDown.value = 0;
				m_SoundDropDown.captionText.text = m_DataDefinitionStringList[0];
				OnElementValueChanged();
			}
		}

		private void RefreshClipGO() {
			EditSoundEffect soundEffect = (EditSoundEffect)FieldInfo.GetValue(ParentObject);
			
			// The clip row is shown only for effects with more than one clip.
			if (GetSoundEffectOrGroup(m_SoundDropDown.value) == null || !IsSoundEffectGroup(m_SoundDropDown.value)) {
				m_SoundClipGO.SetActive(false);
				return;
			}
			m_SoundClipGO.SetActive(true);

			var arrayElementCount = GetEffectGroupLength(m_SoundDropDown.value);
			m_SoundClipDropDown.ClearOptions();

			// Always true after the check above, so option 0 is random and option k is clip k-1.
			if (arrayElementCount > 1) {
				m_SoundClipDropDown.options.Add(new Dropdown.OptionData(LanguageManager.Instance.GetTextValue("gameLogicPanel.entryType.random")));
			}
			for (int i = 0; i < arrayElementCount; i++) {
				m_SoundClipDropDown.options.Add(new Dropdown.OptionData((i + 1).ToString()));
			}

			if (arrayElementCount > 1) {
				// Finds the stored clip name and shifts by one past the random option; a name with
				// no match, such as "<any>", gives -1 + 1 = 0, the random option.
				m_SoundClipDropDown.value = Array.FindIndex(soundEffect.Sound.Sound.Clips, x => x.name == soundEffect.ClipName) + 1;
			} else {
				m_SoundClipDropDown.value = 0;
			}
			m_SoundClipDropDown.captionText.text = m_SoundClipDropDown.options[m_SoundClipDropDown.value].text;
		}

		public void OnClipIdxElementValueChanged() {
			EditSoundEffect soundEffect = (EditSoundEffect)FieldInfo.GetValue(ParentObject);
			if (m_SoundClipDropDown.value == 0) {
				// Option 0 is the random entry, stored as the clip name "<any>".
				soundEffect.ClipName = "<any>";
			} else {
				soundEffect.ClipName = soundEffect.Sound.Sound.Clips[m_SoundClipDropDown.value - 1].name;
				
			}

			ValueChanged = true;
		}

		public void OnElementValueChanged() {
			EditSoundEffect soundEffect = (EditSoundEffect)FieldInfo.GetValue(ParentObject);
			// The none slot holds null, so choosing it clears the sound.
			soundEffect.Sound = m_DataDefinitionsList[m_SoundDropDown.value] as SoundEffect;

			ValueChanged = true;
			m_SoundDropDown.Hide();
			// The clip dropdown is rebuilt for the newly chosen sound.
			RefreshClipGO();
		}

		public void PlayCurrentSound() {
			// Previews using the clip dropdown's choice, not the sequential order.
			PlayClip(m_SoundDropDown.value, false);
		}
	}
}
