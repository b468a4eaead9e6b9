/*
 * Builds a browsable catalog of entity and game-logic prototypes for the editor, filters it by
 * category button and search text, and binds only the rows that fit the visible area.
 * EnsureEntriesInitialized builds the entry array once. UpdateLocalizedLabelsAndSort orders it by
 * localized label and marks runs of equal labels as name groups. EnsureFilterUpToDate turns the
 * array into a list of hit indices with group sizes, and PopulateList maps the scrollbar position
 * onto a window of those hits and binds pooled rows to it. Row callbacks come back through
 * OnMouseOver and OnEntrySelected, which drive the preview slot, the selection grid for
 * multi-entry groups and the editor's selected entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ylands.scripts;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUIEditorCatalogPanel : CSingleton<YGUIEditorCatalogPanel> {

		#region InspectorFields

		[Header("General")]
		public Transform m_ListContentTr;
		public GameObject m_ListEntryPrefab;
		public Button m_ButtonMaximizePanel;
		public Transform m_PreviewSlotTr;
		public YGUISlotContentEditorCatListPreview m_PreviewSlotContent;
		public Button[] m_FilterButtons;
		public Color m_FilterButtonsDefaultColor;
		public Color m_FilterButtonsSelectedColor;
		public InputField m_SearchField;
		public YGUIEditorCatalogSelectionGrid m_SelectionList;
		private YGUIEditorCatalogListEntry m_HoveredGUIEntry;
		private YGUIEditorCatalogListEntry m_SelectedGUIEntry;
		public Scrollbar _listScrollbar;

		#endregion


        /// <summary>
        /// Re-windows the list for the new scroll position; the hits are rebuilt only if _bRefilter
        /// is set.
        /// </summary>
        public void OnScrollbarValueChanged() {
            PopulateList();
        }

        #region EditorFields

        /// <summary>
        /// Entry i is the category of m_FilterButtons[i], so this array must be at least as long as
        /// m_FilterButtons and in the same order as the buttons.
        /// </summary>
        EditorCatalogCategoryFlags[] _buttonIndexToCategory = new[] {
			EditorCatalogCategoryFlags.GAME_LOGIC,
			EditorCatalogCategoryFlags.ALL,
			EditorCatalogCategoryFlags.STRUCTURES,
			EditorCatalogCategoryFlags.BUILD_MATS,
			EditorCatalogCategoryFlags.FURNITURE,
			EditorCatalogCategoryFlags.TOOLS_WEAPONS,
			EditorCatalogCategoryFlags.CLOTHES,
			EditorCatalogCategoryFlags.FOOD, 
			EditorCatalogCategoryFlags.CREATURES,
			EditorCatalogCategoryFlags.FLORA, 
			EditorCatalogCategoryFlags.PLANTS,
			EditorCatalogCategoryFlags.MATS_RESOURCES,
			EditorCatalogCategoryFlags.VEHICLES,
			EditorCatalogCategoryFlags.MACHINES,
			EditorCatalogCategoryFlags.MISC
		};


		private Transform _freeListRoot;
		private List<YGUIEditorCatalogListEntry> m_ListEntries = new List<YGUIEditorCatalogListEntry>();
		private EditorCatalogCategoryFlags _filterCategory = EditorCatalogCategoryFlags.ALL;
		private EditorCatalogEntry m_SelectedEntry;
		/// <summary>
		/// Rows released by PopulateList; AllocateListEntry reuses these before instantiating new
		/// ones.
		/// </summary>
		private Stack<YGUIEditorCatalogListEntry> _freeEntries = new Stack<YGUIEditorCatalogListEntry>();
		/// <summary>
		/// Set for the whole of PopulateList so nested calls return at once.
		/// </summary>
		private bool _bPopulating;
		private bool _bRefilter;

		/// <summary>
		/// Sorted by localized label. NameGroupLength is positive on the first entry of a run of
		/// equal labels and holds the run length. On the other entries of the run it is minus their
		/// distance from that first entry. For labels A, A, A, B the values are 3, -1, -2, 1.
		/// </summary>
		private EditorCatalogEntry[] _allEntries;

		/// <summary>
		/// Indices into _allEntries of the listed hits, in display order; HoveredHitIndex is a
		/// position in this list, not an _allEntries index.
		/// </summary>
		private List<int> _filterHits;
		/// <summary>
		/// Parallel to _filterHits: how many entries each hit stands for, which decides whether
		/// hovering opens the selection grid.
		/// </summary>
		private List<int> _filterHitGroupSize;
		private string[] _nameFilter;

		#endregion


		#region LifeCycle

		private void Awake()
		{
			SingletonInit(this, persistent: true, failOnDupes: true);
			// PopulateList first runs on game ready; building entries reads g.DB and
			// g.LangManager.
			g.OnGameReady += HandleGameReady;
			ResetFilterButtons();
			MaximizePanel();

		}

		private void OnDestroy()
		{
			SingletonDestroy();
			g.OnGameReady -= HandleGameReady;
			// Removes the language handler that EnsureEntriesInitialized adds.
			g.LangManager.OnLanguageChanged -= UpdateLocalizedLabelsAndSort;
		}

		private void MinimizePanel()
		{
			// enable maximize panel button
			m_ButtonMaximizePanel.gameObject.SetActive(true);
			// hide panel
			gameObject.SetActive(false);
		}

		private void MaximizePanel()
		{
			// disable maximize panel button
			m_ButtonMaximizePanel.gameObject.SetActive(false);
			// show panel
			gameObject.SetActive(true);
		}

		#endregion

		#region Events

		private void HandleGameReady()
		{
			PopulateList();
		}

		#endregion
		#region UI

		/// <summary>
		/// Outside game editor mode the panel moves down by 43 and gets a height delta of -43; in
		/// game editor mode both are 0.
		/// </summary>
		public void UpdateCurrentState()
		{
			RectTransform rt = this.gameObject.GetComponent<RectTransform>();
			var height = 0f;
			if (g.IsGameEditorMode)
				height = 0;
			else
				height = -43;
			rt.anchoredPosition = new Vector2(0, height);
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
		}

		/// <summary>
		/// The current category's button keeps its own colour block, with only the normal colour
		/// replaced by the selected colour. Every other button gets the block built here, whose
		/// unset fields keep their default values.
		/// </summary>
		void ResetFilterButtons() {
			var select = new ColorBlock {
				highlightedColor = m_FilterButtonsSelectedColor,
				normalColor = m_FilterButtonsDefaultColor,
				pressedColor = m_FilterButtonsSelectedColor,
				colorMultiplier = 1f
			};

			for (int i = 0; i < m_FilterButtons.Length; i++)
			{
				if (_filterCategory == _buttonIndexToCategory[i])
				{
					var b = m_FilterButtons[i].colors;
					b.normalColor = m_FilterButtonsSelectedColor;

					m_FilterButtons[i].colors = b;
				}
				else
				{
					m_FilterButtons[i].colors = select;
				}
			}
		}

		/// <summary>
		/// Switching category clears the search text and forces a refilter; idx must be a valid
		/// index into _buttonIndexToCategory.
		/// </summary>
		public void OnFilterButtonPressed(int idx)
		{
			_filterCategory = _buttonIndexToCategory[idx];
			m_SearchField.text = string.Empty;
			_bRefilter = true;
			ResetFilterButtons();
			PopulateList();
		}

		public void OnSearchFieldUpdated()
		{
			// The name filter is rebuilt from the field text during the refilter that PopulateList
			// triggers.
			_nameFilter = null;
			_bRefilter = true;
			PopulateList();
		}

		public void OnApplicationFocus(bool focused)
		{
			// A focus change drops the hover, so group lookups report nothing until the next
			// OnMouseOver.
			HoveredHitIndex = -1;
		}

		public int GetHoveredEntryGroupCount()
		{
			if (HoveredHitIndex < 0)
				return 0;
			return _filterHitGroupSize[HoveredHitIndex];
		}

		public void GetHoveredEntryGroup(List<EditorCatalogEntry> outList)
		{
			outList.Clear();
			if (HoveredHitIndex >= 0)
			{
				// With no category filter a hit is always a group head, so the group is the whole
				// run of NameGroupLength entries starting there.
				if (_filterCategory == EditorCatalogCategoryFlags.ALL)
				{
					var idx = _filterHits[HoveredHitIndex];
					var endIdx = idx + _allEntries[idx].NameGroupLength;
					while (idx < endIdx)
					{
						outList.Add(_allEntries[idx]);
						idx++;
					}
				}
				else
				{
					// With a category filter the hit may be a later member of its group. Only the
					// hit and the following members that overlap the filter are added, which
					// matches the count EnsureFilterUpToDate stored for this hit.
					var idx = _filterHits[HoveredHitIndex];
					outList.Add(_allEntries[idx]);
					idx++;
					while (idx < _allEntries.Length && _allEntries[idx].NameGroupLength < 0)
					{
						var entry = _allEntries[idx];
						var categories = (int)entry.Categories & (int)_filterCategory;
						// The masked categories go into the listed copy only; the stored entry keeps
						// its own.
						entry.Categories = (EditorCatalogCategoryFlags)categories;
						if (categories != 0)
						{
							outList.Add(entry);
						}
						idx++;
					}
				}
			}
		}

		

		/// <summary>
		/// Runs when entries are first built and on every language change: relabels, re-sorts,
		/// recomputes name groups and requests a refilter.
		/// </summary>
		private void UpdateLocalizedLabelsAndSort()
		{
			for (int i = 0; i < _allEntries.Length; i++)
			{
				_allEntries[i].LocalizedLabel = _allEntries[i].Prototype.GetNameTr();
			}
			var cultureInfo = g.LangManager.CurrentCultureInfo.CompareInfo;

			// Ties on label fall back to category flags, then prototype ID, then variant code, so
			// equal labels end up adjacent in a fixed order. The name-group pass below relies on
			// that adjacency.
			Array.Sort(_allEntries, (x, y) =>
			{
				int res = cultureInfo.Compare(x.LocalizedLabel, y.LocalizedLabel);

				if (res != 0) return res;
				res = (int)(x.Categories) - (int)(y.Categories);
				if (res != 0) return res;
				res = x.Prototype.GetID().CompareTo(y.Prototype.GetID());
				if (res != 0) return res;
				res = x.Variant.Code.CompareTo(y.Variant.Code);
				return res;
			});

			// Fill NameGroupLengths
			{
				// Each pass starts at a run head, stamps the following equal labels with their
				// negative offset, then stores the run length on the head and jumps to the next
				// head.
				int beginIdx = 0;
				while (beginIdx < _allEntries.Length)
				{
					int idx = beginIdx;
					idx++;
					while (idx < _allEntries.Length)
					{
						if (_allEntries[idx].LocalizedLabel != _allEntries[beginIdx].LocalizedLabel)
						{
							break;
						}
						_allEntries[idx].NameGroupLength = -(idx - beginIdx);
						idx++;
					}
					_allEntries[beginIdx].NameGroupLength = idx - beginIdx;
					beginIdx = idx;

				}
			}

			if (_allEntries != null)
			{
				_bRefilter = true;
				// Value 1 is the top of the list, since PopulateList maps it to offset 0.
				_listScrollbar.value = 1f;
				PopulateList();
			}
		}

		/// <summary>
		/// Builds _allEntries only on the first call; later calls return at once.
		/// </summary>
		private void EnsureEntriesInitialized()
		{
			if (_allEntries != null)
				return;


			// An entity collects the OR of the flags of every listed tag it carries; TOOL and
			// WEAPON both map to TOOLS_WEAPONS.
			var categoryLUT = new List<Tuple<Tag, EditorCatalogCategoryFlags>>
			{
				Tuple.Create(Tag.FromName("GAME LOGIC"),			EditorCatalogCategoryFlags.GAME_LOGIC),
				Tuple.Create(Tag.FromName("STRUCTURE"),				EditorCatalogCategoryFlags.STRUCTURES),
				Tuple.Create(Tag.FromName("BUILDING MATERIALS"),	EditorCatalogCategoryFlags.BUILD_MATS),
				Tuple.Create(Tag.FromName("FURNITURE"),				EditorCatalogCategoryFlags.FURNITURE),
				Tuple.Create(Tag.FromName("TOOL"),					EditorCatalogCategoryFlags.TOOLS_WEAPONS),
				Tuple.Create(Tag.FromName("WEAPON"),				EditorCatalogCategoryFlags.TOOLS_WEAPONS),
				Tuple.Create(Tag.FromName("CLOTHES"),				EditorCatalogCategoryFlags.CLOTHES),
				Tuple.Create(Tag.FromName("FOOD"),					EditorCatalogCategoryFlags.FOOD),
				Tuple.Create(Tag.FromName("FAUNA"),					EditorCatalogCategoryFlags.CREATURES),
				Tuple.Create(Tag.FromName("FLORA"),					EditorCatalogCategoryFlags.FLORA),
				Tuple.Create(Tag.FromName("PLANT"),					EditorCatalogCategoryFlags.PLANTS),
				Tuple.Create(Tag.FromName("MATERIALS RESOURCES"),	EditorCatalogCategoryFlags.MATS_RESOURCES),
				Tuple.Create(Tag.FromName("VEHICLE"),				EditorCatalogCategoryFlags.VEHICLES),
				Tuple.Create(Tag.FromName("MACHINE"),				EditorCatalogCategoryFlags.MACHINES),
				Tuple.Create(Tag.FromName("MISCELLANEOUS"),			EditorCatalogCategoryFlags.MISC),
			};

			var allEntries = new List<EditorCatalogEntry>();

			foreach (EntityPrototype entityPrototype in g.DB.Entities)
			{
				// May be null; when present, the item facet replaces the entity as the entry's
				// prototype.
				ItemPrototype itemProto = entityPrototype.GetFacet<ItemPrototype>();

				EditorCatalogEntry entry = new EditorCatalogEntry()
				{
					Prototype = entityPrototype,
					LocalizedLabel = string.Empty
				};

				if (CatalogEntryLibrary.ShouldSkipGameLogic(entityPrototype))
					continue;

				if (CatalogEntryLibrary.ShouldSkipUnlistedDefinition(entityPrototype))
					continue;

				if ((int)entityPrototype.ID == 3 || (int)entityPrototype.ID == 1386)
					continue;

				// skip entities of the Easter Egg Category
				if (entityPrototype.Class.Contains(KnownTags.EasterEgg))
					continue;

				if (itemProto != null)
					entry.Prototype = itemProto;

				// An entity with none of the listed tags gets no category bits, so it appears only
				// under ALL.
				EditorCatalogCategoryFlags categories = 0;
				for (int i = 0; i < categoryLUT.Count; i++)
				{
					if (entityPrototype.Class.Contains(categoryLUT[i]._1))
					{
						categories |= categoryLUT[i]._2;
					}
				}

				entry.Categories = categories;

				// The entry is a Building Material,
				// there could be multiple variants so they need
				// to be in their own entries
				if (entityPrototype.Class.Contains(KnownTags.BuildingMaterials))
				{
					entry.Variant = new EntityVariantDescriptor();
					allEntries.Add(entry);
					continue;
				}

				// Create an entry per variant
				var variants = EntityUtility.ListEntityVariants(entityPrototype);
				foreach (EntityVariantDescriptor variant in variants)
				{
					EditorCatalogEntry entryVariant = entry;
					entryVariant.Variant = variant;
					allEntries.Add(entryVariant);
				}
			}

			// Outside game editor mode, game-logic prototypes are added as entries with a default
			// variant and only the GAME_LOGIC category.
			if (!g.IsGameEditorMode)
			{
				foreach (GameLogicPrototype gameLogicPrototype in g.DB.GameLogics)
				{
					allEntries.Add(new EditorCatalogEntry()
					{
						Prototype = gameLogicPrototype,
						Variant = new EntityVariantDescriptor(),
						LocalizedLabel = string.Empty,
						Categories = EditorCatalogCategoryFlags.GAME_LOGIC
					});
				}
			}

			_allEntries = allEntries.ToArray();
			// Subscribed before the first sort, so later language changes redo labels, order and
			// groups.
			g.LangManager.OnLanguageChanged += UpdateLocalizedLabelsAndSort;

			UpdateLocalizedLabelsAndSort();
			_bRefilter = true;
		}

		/// <summary>
		/// Rebuilds the hit lists when _bRefilter is set or the lists don't exist yet, then scrolls
		/// to the top. Otherwise it leaves them unchanged.
		/// </summary>
		private void EnsureFilterUpToDate()
		{
			EnsureEntriesInitialized();
			if (_bRefilter || _filterHits == null)
			{
				if (_filterHits == null)
				{
					_filterHits = new List<int>();
					_filterHitGroupSize = new List<int>();
				}
				_filterHits.Clear();
				_filterHitGroupSize.Clear();
				// Matching runs on the uppercased text, and the field is rewritten in uppercase
				// when it differs.
				string filterText = m_SearchField.text.ToUpper();
				if (filterText != m_SearchField.text)
				{
					m_SearchField.text = filterText;
				}
				_nameFilter = MultiSubstringFilter.GetFilterString(filterText);

				if (_filterCategory == EditorCatalogCategoryFlags.ALL)
				{
					// Visits group heads only, jumping by each head's NameGroupLength. A matching
					// head becomes one hit standing for its whole group: labels B, B, C searched
					// for B give one hit at 0 with size 2.
					int i = 0;
					while (i < _allEntries.Length)
					{
						if (MultiSubstringFilter.MatchesAllCultureInvariant(_nameFilter, _allEntries[i].LocalizedLabel))
						{
							_filterHits.Add(i);
							_filterHitGroupSize.Add(_allEntries[i].NameGroupLength);
						}
						i += _allEntries[i].NameGroupLength;
					}
				}
				else
				{
					// The label is tested on the head, and a group gives at most one hit, placed
					// at its first member that overlaps the category. For a group with categories
					// FOOD, TOOLS_WEAPONS, FOOD, the FOOD filter gives a hit at the head with
					// count 2. The TOOLS_WEAPONS filter gives a hit at the second member with
					// count 1.
					EditorCatalogCategoryFlags category = _filterCategory;
					int i = 0;
					while (i < _allEntries.Length)
					{
						if (MultiSubstringFilter.MatchesAllCultureInvariant(_nameFilter, _allEntries[i].LocalizedLabel))
						{
							while (true)
							{
								// A group joins the list at its first entry whose categories overlap
								// the filter; the remaining members are counted if they overlap it
								// too.
								if ((_allEntries[i].Categories & category) != 0)
								{
									_filterHits.Add(i);
									int groupCount = 1;
									i++;
									while (i < _allEntries.Length && _allEntries[i].NameGroupLength < 0)
									{
										if ((_allEntries[i].Categories & category) != 0)
											groupCount++;
										i++;
									}
									_filterHitGroupSize.Add(groupCount);

									break;
								}
								i++;
								// If no member matches, the walk stops at the next head so
								// the outer loop resumes there.
								if (i >= _allEntries.Length || _allEntries[i].NameGroupLength > 0)
									break;
							}

						}
						else
						{
							// A label that doesn't match skips its whole group from the head.
							i += _allEntries[i].NameGroupLength;
						}
					}
				}

				_bRefilter = false;
				_listScrollbar.value = 1f;
			}
		}

		/// <summary>
		/// Binds only the rows that fit. With 19-unit rows and a 190-unit viewport, 10 rows are
		/// bound. With 50 hits, listOffset is 40 and the handle size 0.2. Scrollbar value 1 then
		/// shows hits 0 to 9, and value 0 shows hits 40 to 49.
		/// </summary>
		private void PopulateList()
		{
			// Setting _listScrollbar.value during the refilter can raise the scrollbar's change
			// event and route back here through OnScrollbarValueChanged; this return stops that
			// loop.
			if (_bPopulating)
				return;

			_bPopulating = true;

			EnsureFilterUpToDate();

			var entryHeight = 19f;
			var visibleHeight = ((RectTransform)m_ListContentTr.parent).rect.height;
			var maxInfoCount = Mathf.CeilToInt(visibleHeight / entryHeight);

			var filterCount = _filterHits.Count;
			var listOffset = Mathf.Max(0, filterCount - maxInfoCount);

			// With no hits and a non-zero row count the division gives infinity, which Min caps at
			// a full-size handle.
			var scrollbarSize = Mathf.Min(1f, maxInfoCount / (float)filterCount);
			_listScrollbar.numberOfSteps = listOffset;
			_listScrollbar.size = scrollbarSize;

			// Scrollbar value 1 maps to the first hit; the result is clamped to 0 through
			// listOffset.
			int idxOffset = Mathf.RoundToInt((1f - _listScrollbar.value) * listOffset);
			idxOffset = Mathf.Min(idxOffset, listOffset);
			idxOffset = Mathf.Max(0, idxOffset);

			int endIdx = Mathf.Min(filterCount, idxOffset + maxInfoCount);

			var infoIdx = 0;
			for (int i = idxOffset; i < endIdx; i++)
			{
				if (infoIdx >= m_ListEntries.Count)
				{
					m_ListEntries.Add(AllocateListEntry());
				}
				// Init gets the hit index i, which OnMouseOver must pass back as entryIndex
				// because HoveredHitIndex indexes the hit lists.
				m_ListEntries[infoIdx].Init(i, _allEntries[_filterHits[i]], _filterHitGroupSize[i]);
				infoIdx++;
			}
			// Rows past the last bound one go back to the pool, taken from the end.
			while (m_ListEntries.Count > infoIdx)
			{
				FreeListEntry(m_ListEntries.Back());
				m_ListEntries.PopBack();
			}
			_bPopulating = false;

		}

		private void ClearList()
		{
			foreach (YGUIEditorCatalogListEntry entry in m_ListEntries)
			{
				FreeListEntry(entry);
			}
			m_ListEntries.Clear();
		}

		/// <summary>
		/// Freed rows are only deactivated; they stay under the list content for reuse.
		/// </summary>
		private void FreeListEntry(YGUIEditorCatalogListEntry entry)
		{
			if (entry != null)
			{
				_freeEntries.Push(entry);
				entry.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A new row is parented to the list content as the last sibling, with local position zero
		/// and scale one. A pooled row is only reactivated and keeps its sibling place.
		/// </summary>
		private YGUIEditorCatalogListEntry AllocateListEntry()
		{
			YGUIEditorCatalogListEntry entry = null;
			GameObject go = null;
			if (_freeEntries == null || _freeEntries.Count == 0)
			{
				go = UnityEngine.Object.Instantiate<GameObject>(m_ListEntryPrefab);
				entry = go.GetComponent<YGUIEditorCatalogListEntry>();
				go.transform.SetParent(m_ListContentTr);
				go.SetActive(true);
				entry.transform.SetAsLastSibling();
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}
			else
			{
				entry = _freeEntries.Pop();
				go = entry.gameObject;
				go.SetActive(true);
			}
			return entry;
		}

		private void CreateListEntry(int hitIndex, EditorCatalogEntry catalogEntry, int groupLength)
		{
			YGUIEditorCatalogListEntry entry = AllocateListEntry();

			m_ListEntries.Add(entry);
			entry.Init(hitIndex, catalogEntry, groupLength);
		}

		public bool CatalogAreaHovered {
			get {
				return HoveredHitIndex >= 0;
			}
		}

		public int HoveredHitIndex { get; private set; }

		/// <summary>
		/// Any StopAllCoroutines before the 0.25 s wait ends, as in ShowPreview or OnMouseOver,
		/// cancels this preview.
		/// </summary>
		IEnumerator ShowPreviewDelayed(int entryIndex, EditorCatalogEntry entry, float posY = 0) {
			yield return new WaitForSeconds(0.25f);
			ShowPreview(entryIndex, entry, posY);
		}

		/// <summary>
		/// StopAllCoroutines cancels a pending delayed preview and any pending grid-close check. An
		/// entry with a null prototype clears the hover and hides the preview slot instead.
		/// </summary>
		public void ShowPreview(int entryIndex, EditorCatalogEntry entry, float posY = 0) {

			StopAllCoroutines();

			if (entry.Prototype != null)
			{
				HoveredHitIndex = entryIndex;
				m_PreviewSlotTr.gameObject.SetActive(true);
				m_PreviewSlotContent.SetContent(entry);

				Vector3 previewPosition = m_PreviewSlotTr.position;
				// Only the vertical position follows the hovered row; x and z stay as they were.
				previewPosition.y = posY;
				m_PreviewSlotTr.position = previewPosition;

				m_PreviewSlotContent.GetComponent<Image>().color = new Color(0.4352941f, 0.4039216f, 0.3647059f);

			}
			else
			{
				HoveredHitIndex = -1;
				m_PreviewSlotContent.RemoveContent();
				m_PreviewSlotTr.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Fills the grid with the group for HoveredHitIndex, so that index must be set first, as
		/// OnMouseOver does.
		/// </summary>
		void ShowSelectionGrid(float posY = 0) {
			m_SelectionList.Show(posY);
			var tempList = new List<EditorCatalogEntry>();
			GetHoveredEntryGroup(tempList);
			for (int i = 0; i < tempList.Count; i++)
			{
				m_SelectionList.AddObject(tempList[i]);
			}
		}

		public void HideSelectionGrid(bool delayed = false) {
			m_SelectionList.Hide(delayed);
		}

		public void DeselectSelectedEntry() {
			foreach (YGUIEditorCatalogListEntry entry in m_ListEntries) {
				entry.Unhighlight();
			}
		}
			
		public YGUIEditorCatalogSelectionGrid SelectionList {
			get {
				return m_SelectionList;
			}
		}

		public EditorCatalogEntry SelectedEntry {
			get {
				return m_SelectedEntry;
			}
		}

		public YGUIEditorCatalogListEntry HoveredGUIEntry {
			get {
				return m_HoveredGUIEntry;
			}
			set {
				m_HoveredGUIEntry = value;
			}
		}

		public YGUIEditorCatalogListEntry SelectedGUIEntry {
			get {
				return m_SelectedGUIEntry;
			}
			set {
				m_SelectedGUIEntry = value;
			}
		}

		/// <summary>
		/// Started by name so that StopCoroutine by name can cancel a check already pending,
		/// leaving only the latest one.
		/// </summary>
		public void SelectionGridCloseHack() {
			StopCoroutine("SelectionGridCloseHackCor");
			StartCoroutine("SelectionGridCloseHackCor");
		}

		IEnumerator SelectionGridCloseHackCor() {
			yield return new WaitForSeconds(0.1f);
			// After 0.1 s the grid closes only if it is still open, the pointer is not over it and
			// no list row is hovered.
			if (m_SelectionList.IsActive && !m_SelectionList.HoversOver && HoveredGUIEntry == null) {
				m_SelectionList.Hide(false);
			}
		}

		#endregion

		#region Others

		public void OnMaximize() {
			MaximizePanel();
		}

		public void OnMinimize() {
			MinimizePanel();
		}

		/// <summary>
		/// Moves the highlight from the old row to guiEntry, either of which may be null. It then
		/// calls OnCatalogEntryDeselected and OnCatalogEntrySelected around storing the entry, both
		/// with the new entry.
		/// </summary>
		public void OnEntrySelected(YGUIEditorCatalogListEntry guiEntry, EditorCatalogEntry entry)
		{
			if (SelectedGUIEntry != null)SelectedGUIEntry.Unhighlight();
			if (guiEntry != null)guiEntry.Highlight();
			SelectedGUIEntry = guiEntry;

			YGUIEditor.OnCatalogEntryDeselected(entry);
			m_SelectedEntry = entry;
			YGUIEditor.OnCatalogEntrySelected(entry);
		}

		/// <summary>
		/// A hovered group of more than one entry opens the selection grid. A single entry gets the
		/// preview, delayed by 0.25 s while the grid is open.
		/// </summary>
		public void OnMouseOver(int entryIndex, EditorCatalogEntry entry, float posY = 0) {
			
			this.HoveredHitIndex = entryIndex;
			var hoverCount = GetHoveredEntryGroupCount();
			if (hoverCount > 1)
			{
				ShowSelectionGrid(posY);
			}
			else
			{
				StopAllCoroutines();
				// keep selection grid open if it was open
				if (this.m_SelectionList.IsActive)
				{
					StartCoroutine(ShowPreviewDelayed(entryIndex, entry, posY));
				}
				else
				{
					ShowPreview(entryIndex, entry, posY);
				}
			}
		}

		#endregion
	}
}
