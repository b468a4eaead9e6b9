/*
 * Drives the character creator panel. It holds no character model itself and reaches one through
 * delegates passed to Setup, which fetch, rebuild and destroy the visuals. On opening, it fills
 * the role dropdown, then either restores the saved favourite look from cvars or rolls a random
 * one. Each rebuild ends by syncing the texts and tick marks to the model's body descriptor.
 * Buttons then change hair, head, skin or gender directly on the model, many of them ignored while
 * BlockInput is set, and the role dropdown and clothing toggle redress the model with the role's
 * loadout. Finishing checks the name, saves the look as the favourite and hands the panel to the
 * done callback; closing destroys the visuals.
 */
namespace ylands.gui
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.SceneManagement;
  using UnityEngine.UI;

  public class CGUIPanelCharCreator : CGUIPanel
  {
    [Header("Character Stuff")]
    public Text m_HairTypeName;
    public Text m_HeadTypeName;
    public Text m_HairColorName;
    public Text m_SkinColorName;
    public Text m_CharacterTypeName;
    public Text m_CharacterNameText;

    public InputField m_ActorNameInput;
    public Text m_WarningText;
    public Button[] m_HairVariantButtons;

    public Text m_FemaleButtonText;
    public Text m_MaleButtonText;

    /// <summary>
    /// Text colours for the gender buttons: RefreshGenderButtons paints the current gender's label
    /// with the active colour and the other label with the passive one.
    /// </summary>
    public Color m_GenderButtonPassiveColor;
    public Color m_GenderButtonActiveColor;

    /// <summary>
    /// Indexed by colour value: RefreshHairColorButtons ticks the entry whose array index equals
    /// the byte value of the current hair colour, so the array order must follow the enum.
    /// </summary>
    public GameObject[] m_HairColorButtons;
    /// <summary>
    /// Same indexing rule as the hair colour buttons, matched against the byte value of the skin
    /// colour.
    /// </summary>
    public GameObject[] m_SkinColorButtons;

    public Dropdown m_RoleDropdown;
    public GameObject m_DoneButton;
    public Toggle m_ToggleClothing;
    public Text m_RoleText;

    /// <summary>
    /// When true, the hair, head, gender, done and cancel handlers return at once; opening the
    /// panel resets it to false.
    /// </summary>
    public bool BlockInput;

    /// <summary>
    /// Callbacks and delegates supplied by Setup; the panel only calls them and does not create the
    /// model or the role list they refer to.
    /// </summary>
    private Action<CGUIPanelCharCreator> _onDone;
    private Action<CGUIPanelCharCreator> _onCancel;
    private List<PlayerRole> _roles;
    private Func<CActorModelVisuals> _getActorModelVisuals;
    private Action<CharacterBodyDescriptor, Action> _recreateVisuals;
    private Action _destroyVisuals;

    /// <summary>
    /// Calls the fetch delegate on every read, so it reflects whatever model that delegate
    /// currently returns; reading it before Setup fails on the null delegate.
    /// </summary>
    public CActorModelVisuals BodyParts
    {
      get
      {
        return _getActorModelVisuals();
      }
    }

    public string ActorName
    {
      get
      {
        return m_ActorNameInput.text;
      }
    }

    /// <summary>
    /// Reads and writes go straight to the toggle; assigning a different isOn value fires
    /// onValueChanged, which redresses the model once the listener has been attached on open.
    /// </summary>
    public bool ShowGear
    {
      get
      {
        return m_ToggleClothing.isOn;
      }
      set
      {
        m_ToggleClothing.isOn = value;
      }
    }

    /// <summary>
    /// Only in the scene named BodyTest does the panel show itself at start.
    /// </summary>
    private void Start()
    {
      if (SceneManager.GetActiveScene().name.Equals("BodyTest"))
      {
        g.PanelManager.ShowPanel(this);
      }
    }

    /// <summary>
    /// Must run before Init or opening, because both of those paths call the delegates stored here.
    /// </summary>
    public void Setup(Func<CActorModelVisuals> getActorVisuals, Action<CharacterBodyDescriptor, Action> recreateVisuals, Action destroyVisuals, Action<CGUIPanelCharCreator> onDone, Action<CGUIPanelCharCreator> onCancel, List<PlayerRole> roles)
    {
      _destroyVisuals = destroyVisuals;
      _onCancel = onCancel;
      _onDone = onDone;
      _getActorModelVisuals = getActorVisuals;
      _recreateVisuals = recreateVisuals;
      _roles = roles;
    }

    /// <summary>
    /// Picks a name matching the body type of the model the fetch delegate currently returns.
    /// </summary>
    public void Init()
    {
      SetRandomActorName();
    }

    /// <summary>
    /// On open the dropdown is filled before RefreshMisc, because the rebuild that RefreshMisc
    /// triggers dresses the model with the selected role's loadout.
    /// </summary>
    protected override void OnOpenOrClose(bool open)
    {
      base.OnOpenOrClose(open);
      if (open)
      {
        SetDropDownValues();
        RefreshMisc();
        BlockInput = false;
        // Clearing before adding keeps exactly one handler on each control, however many times the
        // panel is reopened.
        m_ToggleClothing.onValueChanged.RemoveAllListeners();
        m_ToggleClothing.onValueChanged.AddListener((_) => OnActorClothingToggled());
        m_RoleDropdown.onValueChanged.RemoveAllListeners();
        m_RoleDropdown.onValueChanged.AddListener((_) => OnRoleChange());
      }
      else
      {
        // Closing tears the model down, so the next open builds a fresh one.
        _destroyVisuals();
      }
    }

    private void LateUpdate()
    {
      EvaluateCharRotInput();
    }

    /// <summary>
    /// Dragging with the left mouse button turns the model about its vertical axis by -5 degrees
    /// per unit of mouse X movement. A reading of 2, for example, turns it -10 degrees this frame.
    /// While a gamepad is active, the mouse is ignored.
    /// </summary>
    private void EvaluateCharRotInput()
    {
      float horizontalAmount = 0;
      if (!g.GamepadActive && Input.GetMouseButton(0))
      {
        horizontalAmount = Input.GetAxis("Mouse X") * -5f;
      }
      var bodyParts = BodyParts;
      // The Unity bool test also skips a model that has been destroyed.
      if (horizontalAmount != 0 && bodyParts)
        bodyParts.transform.Rotate(Vector3.up, horizontalAmount);
    }

    /// <summary>
    /// Uses the saved favourite once one has been stored; otherwise it rolls a random look starting
    /// from a default descriptor.
    /// </summary>
    private void RefreshMisc()
    {
      if (!CvarBase<bool, CvarFavoriteCharCreated>.Value)
      {
        SetInitialRandomVisual(new CharacterBodyDescriptor());
        return;
      }
      SetInitialFromFavorite();
    }

    private void RefreshButtons()
    {
      RefreshHairColorButtons();
      RefreshSkinColorButtons();
      RefreshGenderButtons();
    }

    /// <summary>
    /// Backed by the dropdown's option payloads; the setter selects the option whose payload
    /// matches the given role.
    /// </summary>
    public PlayerRole Role
    {
      get
      {
        return m_RoleDropdown.GetValuePayload<PlayerRole>();
      }
      set
      {
        m_RoleDropdown.value = m_RoleDropdown.FindOptionByPayload(value);
      }
    }

    /// <summary>
    /// Clears every visual slot, then equips the current role's loadout when the gear toggle is on;
    /// with the toggle off, the empty array leaves the model bare.
    /// </summary>
    private void OnActorClothingToggled()
    {
      var items = ShowGear ? Role.PlayerLoadout.Equipment : EmptyArray<EntityVariantId>.Instance;
      DisplayEquipment(_getActorModelVisuals(), items);
    }

    /// <summary>
    /// Rebuilds the options from the role list while trying to keep the previously selected role.
    /// </summary>
    private void SetDropDownValues()
    {
      PlayerRole currentRole = null;
      // Any exception while reading the old selection leaves currentRole null, so the first option
      // is chosen.
      try
      { // Get value
        currentRole = Role;
      }
      catch (Exception)
      { // NOP

      }

      m_RoleDropdown.options.Clear();
      for (int i = 0; i < _roles.Count; i++)
      {
        m_RoleDropdown.options.Add(DropdownUtility.CreateOption(CTextTools.PerformTextMagic(_roles[i].Name), _roles[i]));
      }

      int selectIdx = 0;
      if (currentRole != null)
      {
        // A negative lookup result is clamped to the first option.
        selectIdx = Mathf.Max(0, m_RoleDropdown.FindOptionByPayload((PlayerRole x) => x == currentRole));
      }
      // With an empty role list, selectIdx 0 is not below the count, so the value is left alone.
      if (selectIdx < m_RoleDropdown.options.Count)
      {
        m_RoleDropdown.value = selectIdx;
        DropdownUtility.MatchCaptionTextToSelection(m_RoleDropdown);
      }

      // A single role leaves nothing to choose, so the dropdown is locked.
      m_RoleDropdown.interactable = m_RoleDropdown.options.Count > 1;
    }

    public void OnRoleChange()
    {
      // StartCoroutine needs an active object, so role changes while the panel is hidden are
      // ignored.
      if (isActiveAndEnabled)
      {
        StartCoroutine(RoleFocusHack());
        OnActorClothingToggled();
      }
    }

    /// <summary>
    /// With a gamepad, moves focus to the done button one frame after the role changes.
    /// </summary>
    private IEnumerator RoleFocusHack()
    {
      yield return null; // Delay, otherwise lags behind
      if (g.GamepadActive)
      {
        EventSystem.current.SetSelectedGameObject(m_DoneButton);
      }
    }

    private int ActorBodyIdx { get { return BodyParts.BodyDescriptor.BodyType; } }

    /// <summary>
    /// Steps the body type index with Cycle over the number of BodyPartVariants entries and
    /// rebuilds the model.
    /// </summary>
    public void ShowNextActor()
    {
      RefreshActor(Cycle.Next(BodyType, BodyPartVariants.Instances.Length));
    }
    public void ShowPrevActor()
    {
      RefreshActor(Cycle.Prev(BodyType, BodyPartVariants.Instances.Length));
    }

    /// <summary>
    /// The rebuild delegate receives onDone to run when it finishes; the gear is reapplied as soon
    /// as the delegate returns.
    /// </summary>
    private void RefreshActor(CharacterBodyDescriptor body, Action onDone)
    {
      _recreateVisuals(body, onDone);
      OnActorClothingToggled();
    }

    /// <summary>
    /// Keeps head, hair and colours from the current descriptor and changes only the body type
    /// before rebuilding.
    /// </summary>
    public void RefreshActor(int bodyTypeIdx)
    {
      var body = BodyParts.BodyDescriptor;
      body.BodyType = bodyTypeIdx;
      RefreshActor(body, () => MatchUiToBody());
    }

    /// <summary>
    /// Restores the saved look: the female flag maps to body type 1, otherwise 0, and the stored
    /// colour ints are cut to a byte before the enum cast. An empty saved name keeps whatever the
    /// input field already holds.
    /// </summary>
    private void SetInitialFromFavorite()
    {
      CharacterBodyDescriptor body;
      body = new CharacterBodyDescriptor();
      body.BodyType = CvarBase<bool, CvarFavoriteCharIsFemale>.Value ? 1 : 0;
      body.HeadType = CvarBase<int, CvarFavoriteCharHead>.Value;
      body.HairType = CvarBase<int, CvarFavoriteCharHair>.Value;
      body.HairColor = (ETextureColors)(byte)CvarBase<int, CvarFavoriteCharHairColor>.Value;
      body.SkinColor = (ETextureColorsSkins)(byte)CvarBase<int, CvarFavoriteCharSkinColor>.Value;
      if (!String.IsNullOrEmpty(CvarBase<string, CvarFavoriteCharName>.Value))
      {
        SetActorName(CvarBase<string, CvarFavoriteCharName>.Value);
      }
      RefreshActor(body, () => MatchUiToBody());
    }

    /// <summary>
    /// Rolls each part relative to its current value in a fixed order: body first, then a head from
    /// that body's list, then hair from that head's list. This order keeps every index within the
    /// variant list it was drawn from.
    /// </summary>
    public static void RandomizeCharacterDescriptor(ref CharacterBodyDescriptor body)
    {
      // The sum is taken modulo 2, so the result is 0 or 1 whatever the variant count.
      body.BodyType = (body.BodyType + UnityEngine.Random.Range(0, BodyPartVariants.Instances.Length)) % 2;
      var headVariants = BodyPartVariants.Instances[body.BodyType].HeadVariants;
      body.HeadType = (body.HeadType + UnityEngine.Random.Range(0, headVariants.Count)) % headVariants.Count;
      var numHairVariants = headVariants[body.HeadType].HairVariants.Count;
      // The random offset is added to HairType, and the result is then taken
      // modulo the hair count.
      body.HairType = (body.HairType + UnityEngine.Random.Range(1, numHairVariants)) % numHairVariants;
      body.HairType = Math.Max(body.HairType, 1); // Bald is not available yet
      // Hair colour can land on any of 16 values and skin colour on any of 3, because the int
      // overload of Random.Range excludes its upper bound.
      body.HairColor = (ETextureColors)(byte)(((byte)body.HairColor + UnityEngine.Random.Range(0, 16)) % 16);
      body.SkinColor = (ETextureColorsSkins)(byte)(((byte)body.SkinColor + UnityEngine.Random.Range(0, 3)) % 3);
    }

    /// <summary>
    /// Randomises, rebuilds, then gives the model a new random name; opening passes a default
    /// descriptor here, while OnRandomizePressed passes the current one.
    /// </summary>
    private void SetInitialRandomVisual(CharacterBodyDescriptor body)
    {
      RandomizeCharacterDescriptor(ref body);
      RefreshActor(body, () => MatchUiToBody());

      SetRandomActorName();
    }

    /// <summary>
    /// Passed as the rebuild callback so that texts and ticks read the new model's descriptor.
    /// </summary>
    private void MatchUiToBody()
    {
      RefreshTexts();
      RefreshButtons();
    }

    /// <summary>
    /// Chooses from the female name list when the body type maps to the female gender, otherwise
    /// from the male list.
    /// </summary>
    public static string GetRandomActorName(int bodyType)
    {
      bool isGirl = CActorBodyTypes.EGender.FEMALE == CActorBodyTypes.GenderFromBodyType(bodyType);
      return GetRandomCharName(isGirl);
    }

    private void SetRandomActorName()
    {
      SetActorName(GetRandomActorName(_getActorModelVisuals().BodyDescriptor.BodyType));
    }

    public void SetActorName(string name)
    {
      m_ActorNameInput.text = name;
    }

    // Internal gui logic
    private void RefreshTexts()
    {
      RefreshBodyTypeText();
      RefreshHairTypeText();
      RefreshHairVariantText();
      RefreshSkinText();
      RefreshHeadText();
    }

    /// <summary>
    /// Shows the head index 1-based after the localized prefix, so head 0 is shown with the number
    /// 1.
    /// </summary>
    private void RefreshHeadText()
    {
      m_HeadTypeName.text = string.Format(
        LanguageManager.Instance.GetTextValue("general.numberedTypePrefix") + " " + (HeadType + 1).ToString(),
        new string[] { });
    }

    private void RefreshHairTypeText()
    {
      m_HairTypeName.text = GetHairTypeName(BodyParts.BodyDescriptor.HairType);
    }

    private void RefreshHairVariantText()
    {
    }

    private void RefreshSkinText()
    {
    }

    private void RefreshBodyTypeText()
    {
    }

    /// <summary>
    /// Turns at 250 degrees per second scaled by frame time; with a 0.02 s frame, that is 5 degrees
    /// per call.
    /// </summary>
    public void OnGamepadTurnLeft()
    {
      BodyParts.transform.Rotate(Vector3.up, 250f * Time.deltaTime);
      YGUICanvas.OnGUIElementClicked();
    }

    public void OnGamepadTurnRight()
    {
      BodyParts.transform.Rotate(Vector3.up, -250f * Time.deltaTime);
      YGUICanvas.OnGUIElementClicked();
    }

    public int HairType
    {
      get
      {
        return BodyParts.BodyDescriptor.HairType;
      }
    }

    public ETextureColors HairColor
    {
      get
      {
        return BodyParts.BodyDescriptor.HairColor;
      }
    }

    public ETextureColorsSkins SkinColor
    {
      get
      {
        return BodyParts.BodyDescriptor.SkinColor;
      }
    }

    public int HeadType
    {
      get
      {
        return BodyParts.BodyDescriptor.HeadType;
      }
    }

    public int BodyType
    {
      get
      {
        return BodyParts.BodyDescriptor.BodyType;
      }
    }

    /// <summary>
    /// Counts the hair variants of the current body and head, so the value changes whenever either
    /// of them changes.
    /// </summary>
    private int HairTypeCount
    {
      get
      {
        return BodyPartVariants.Instances[BodyType].HeadVariants[HeadType].HairVariants.Count;
      }
    }

    private int HeadTypeCount
    {
      get
      {
        return BodyPartVariants.Instances[BodyType].HeadVariants.Count;
      }
    }

    private int BodyTypeCount
    {
      get
      {
        return BodyPartVariants.Instances.Length;
      }
    }

    public void SetHairTypeNext()
    {
      if (BlockInput) { return; }
      // SetHair keeps the current colour while the hair type steps within HairTypeCount.
      BodyParts.SetHair(Cycle.Next(HairType, HairTypeCount), HairColor, true);
      RefreshHairTypeText();
      EnableHairVariantButtons(HairType != 0);
    }
    public void SetHairTypePrev()
    {
      if (BlockInput) { return; }
      BodyParts.SetHair(Cycle.Prev(HairType, HairTypeCount), HairColor, true);
      RefreshHairTypeText();
      EnableHairVariantButtons(HairType != 0);
    }
    public void SetHairTypeAndColor(int hairType, ETextureColors hairColor)
    {
      if (BlockInput) { return; }
      BodyParts.SetHair(hairType, hairColor, true);
      RefreshHairTypeText();
      EnableHairVariantButtons(hairType != 0);
      SetHairColor((byte)hairColor);
    }
    /// <summary>
    /// Applies the colour while keeping the hair type, then moves the tick to the matching colour
    /// button.
    /// </summary>
    public void SetHairColor(int colorIdx)
    {
      if (BlockInput) { return; }
      BodyParts.SetHair(HairType, (ETextureColors)(byte)colorIdx, true);
      RefreshHairVariantText();
      RefreshHairColorButtons();
      YGUICanvas.OnGUIElementClicked();
    }
    /// <summary>
    /// Steps the hair colour among 16 values and leaves the hair type as it is.
    /// </summary>
    public void SetHairTypeVariantNext()
    {
      if (BlockInput) { return; }
      BodyParts.SetHair(HairType, (ETextureColors)(byte)Cycle.Next((byte)HairColor, 16), true);
      RefreshHairVariantText();
    }
    public void SetHairTypeVariantPrev()
    {
      if (BlockInput) { return; }
      BodyParts.SetHair(HairType, (ETextureColors)(byte)Cycle.Prev((byte)HairColor, 16), true);
      RefreshHairVariantText();
    }

    public void SetSkinTypeNext()
    {
      if (BlockInput) { return; }
      // Skin colour cycles among 3 values.
      BodyParts.SkinColor = (ETextureColorsSkins)(byte)Cycle.Next((byte)SkinColor, 3);
      RefreshSkinText();
    }
    public void SetSkinTypePrev()
    {
      if (BlockInput) { return; }
      BodyParts.SkinColor = (ETextureColorsSkins)(byte)Cycle.Prev((byte)SkinColor, 3);
      RefreshSkinText();
    }
    /// <summary>
    /// Sets the skin colour from an index and moves the tick to the matching button.
    /// </summary>
    public void SetSkinType(int typeIdx)
    {
      BodyParts.SkinColor = (ETextureColorsSkins)(byte)typeIdx;
      RefreshSkinText();
      RefreshSkinColorButtons();
      YGUICanvas.OnGUIElementClicked();
    }

    public void SetHeadType(int headType)
    {
      if (BlockInput) { return; }
      BodyParts.SetHead(headType, true);
      RefreshHeadText();
    }
    /// <summary>
    /// Head cycling stays within the current body's head list via HeadTypeCount.
    /// </summary>
    public void SetNextHead()
    {
      SetHeadType(Cycle.Next(HeadType, HeadTypeCount));
    }
    public void SetPrevHead()
    {
      SetHeadType(Cycle.Prev(HeadType, HeadTypeCount));
    }

    /// <summary>
    /// Writes every part, the gender flag and the typed name to cvars, setting the created flag
    /// last; RefreshMisc reads that flag to choose restoring over randomising.
    /// </summary>
    public void StoreFavoriteCharacter()
    {
      CvarBase<int, CvarFavoriteCharHair>.Value = HairType;
      CvarBase<int, CvarFavoriteCharHairColor>.Value = (byte)HairColor;
      CvarBase<int, CvarFavoriteCharHead>.Value = HeadType;
      CvarBase<int, CvarFavoriteCharSkinColor>.Value = (byte)SkinColor;
      CvarBase<bool, CvarFavoriteCharIsFemale>.Value = CActorBodyTypes.GenderFromBodyType(BodyParts.BodyDescriptor.BodyType) == CActorBodyTypes.EGender.FEMALE;
      CvarBase<string, CvarFavoriteCharName>.Value = m_ActorNameInput.text;

      CvarBase<bool, CvarFavoriteCharCreated>.Value = true;
    }
    public void OnCharacterNameChanged()
    {
    }
    public void OnCharacterNameChangeDone()
    {
      OnCharacterNameChanged();
    }

    /// <summary>
    /// Rebuilds with body type 0 while keeping the other parts; the rebuild callback repaints the
    /// gender labels for the new body.
    /// </summary>
    public void OnGenderMalePressed()
    {
      if (BlockInput) { return; }
      YGUICanvas.OnGUIElementClicked();
      RefreshGenderButtons();
      RefreshActor(0);
      OnCharacterNameChanged();
    }
    /// <summary>
    /// Same as the male handler, but rebuilds with body type 1.
    /// </summary>
    public void OnGenderFemalePressed()
    {
      if (BlockInput) { return; }
      YGUICanvas.OnGUIElementClicked();
      RefreshGenderButtons();
      RefreshActor(1);
      OnCharacterNameChanged();
    }

    /// <summary>
    /// Rerolls starting from the current descriptor, then assigns a fresh random name.
    /// </summary>
    public void OnRandomizePressed()
    {
      SetInitialRandomVisual(BodyParts.BodyDescriptor);
    }

    /// <summary>
    /// An empty or whitespace name stops here with a warning. Otherwise the look is saved, the
    /// panel is deactivated and the done callback receives it.
    /// </summary>
    public void OnCreationDone()
    {
      if (BlockInput) { return; }
      if (!CheckNameValid())
      {
        return;
      }
      StoreFavoriteCharacter();
      gameObject.SetActive(false);
      _onDone(this);
    }

    public void OnLoadOutSetNext()
    {
      Debug.LogError("implement me");
    }

    public void OnCreationCancel()
    {
      if (BlockInput) { return; }
      _onCancel(this);
    }

    private void EnableHairVariantButtons(bool x)
    {
    }

    private bool CheckNameValid()
    {
      if (StringUtil.IsNullOrWhitespaces(ActorName))
      {
        // Ends an earlier warning timer so it cannot hide the new message early; this also ends a
        // pending role focus coroutine.
        StopAllCoroutines();
        StartCoroutine(ShowWarning(LanguageManager.Instance.GetTextValue("gui.starter.charCreationMenu.noNameWarning")));
        return false;
      }
      return true;
    }

    /// <summary>
    /// Shows the text for 4 seconds, then hides it.
    /// </summary>
    private IEnumerator ShowWarning(string text)
    {
      m_WarningText.enabled = true;
      m_WarningText.text = text;
      yield return YieldersUtil.WaitForSeconds(4);
      m_WarningText.enabled = false;
    }

    public static string GetRandomCharName(bool isGirl)
    {
      if (isGirl)
      {
        return PlayerSetupUtility.FemaleNames[UnityEngine.Random.Range(0, PlayerSetupUtility.FemaleNames.Length)];
      }
      else
      {
        return PlayerSetupUtility.MaleNames[UnityEngine.Random.Range(0, PlayerSetupUtility.MaleNames.Length)];
      }
    }

    /// <summary>
    /// Clears every slot from _BEGIN up to _END first, so gear from a previous role never lingers.
    /// Items missing from the database, or mapping to no visual slot, are skipped. A hand item is
    /// shown only if it is neither a building material nor a placed item and is marked to show when
    /// active. It is then handed to the animator, and a firearm also switches on the weapon-holding
    /// loop with its ranged type.
    /// </summary>
    public static void DisplayEquipment(CActorModelVisuals bodyParts, EntityVariantId[] equippedItems)
    {
      for (VisualSlot slot = VisualSlot._BEGIN; slot < VisualSlot._END; slot++)
      {
        bodyParts.ClearVisualSlot(slot);
      }

      foreach (var varId in equippedItems)
      {
        var item = g.DB.GetItemVariantInstance(varId);
        if (item == null) { continue; }

        var visSlot = EquipmentSlotUtility.ToVisualSlot(item.Prototype.EquipSlot);
        if (visSlot == VisualSlot.INVALID) { continue; }

        if (visSlot == VisualSlot.HANDS)
        {
          if (item.IsClass(KnownTags.BuildingMaterials) || item.IsClass(KnownTags.PlacedItem)) { continue; }
          if (!item.Prototype.ShowWhenActive) { continue; }

          var bodyAnimator = bodyParts.GetComponent<CActorAnimation>();
          bodyAnimator.StarterSceneEquipHandItem = item;
          if (item.Entity.GetModule<FireArmModule>() != null)
          {
            bodyAnimator.ToggleAnimationLoop("HoldingWeapon", true);
            bodyAnimator.SetIntParam("RangedType", (int)item.Entity.Prototype.GetFacet<RangedWeaponFacet>().Type);
          }
        }

        VisualSlotContent slotContent;
        slotContent = new VisualSlotContent();
        slotContent.Proto = item.Prototype;
        slotContent.Adornments = item.GetVisualAdornments();
        bodyParts.SetVisualSlot(visSlot, slotContent);
      }
    }

    private void RefreshHairColorButtons()
    {
      for (int i = 0; i < m_HairColorButtons.Length; i++)
      {
        ToggleTick(m_HairColorButtons[i], ((byte)HairColor == i));
      }
    }
    private void RefreshSkinColorButtons()
    {
      for (int i = 0; i < m_SkinColorButtons.Length; i++)
      {
        ToggleTick(m_SkinColorButtons[i], ((byte)SkinColor == i));
      }
    }
    /// <summary>
    /// A button without a Tick child, or without an image on it, is left unchanged.
    /// </summary>
    private void ToggleTick(GameObject go, bool enable)
    {
      Transform tick = go.transform.FindChild("Tick");
      if (tick)
      {
        var img = tick.GetComponent<Image>();
        if (img)
        {
          img.enabled = enable;
        }
      }
    }
    /// <summary>
    /// Treats the gender value 1 as female when picking the label colours.
    /// </summary>
    private void RefreshGenderButtons()
    {
      bool isFemale = 1 == (int)CActorBodyTypes.GenderFromBodyType(BodyParts.BodyDescriptor.BodyType);
      m_FemaleButtonText.color = isFemale ? m_GenderButtonActiveColor : m_GenderButtonPassiveColor;
      m_MaleButtonText.color = isFemale ? m_GenderButtonPassiveColor : m_GenderButtonActiveColor;
    }

    /// <summary>
    /// Returns the 1-based number after the localized prefix, so index 0 is shown as 1.
    /// </summary>
    public static string GetHairTypeName(int idx)
    {
      return LanguageManager.Instance.GetTextValue("general.numberedTypePrefix") + " " + (idx + 1);
    }
  }
}
