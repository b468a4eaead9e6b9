/*
 * Routes a drag-and-drop between two UI slot contents to a handler chosen by the runtime types of
 * the dragged slot and the slot it lands on. The static constructor registers typed handlers in a
 * list, and Evaluate scans that list in registration order, running the first handler whose
 * subject and target types accept the pair. Every handler takes an onlyCheck flag: with it set,
 * the handler only answers whether the drop is allowed; without it, the handler also fires the
 * matching game command or panel call. Evaluate also stamps the current frame, which
 * InteractedThisFrame reads back.
 */
using System;
using System.Collections.Generic;
using ylands;
using ylands.gui;
using UnityEngine;

namespace ylands.gui
{
/// <summary>
/// Specifies interactions between pairs of dragged and dropped <see cref="YGUISlotContent"/>s.
/// </summary>
public static class YGUISlotContentInteractions
{
    #region Types

    /// <summary>
    /// Lookup key for a registered pair; Subject is the dragged slot's type and Target the
    /// receiving slot's type.
    /// </summary>
    private struct TypeKey : IEquatable<TypeKey>
    {
        public Type Subject;
        public Type Target;

        public TypeKey(Type subject, Type target)
        {
            Subject = subject;
            Target = target;
        }

        /// <summary>
        /// Types are compared by reference, so (A, B) and (B, A) are different keys even though
        /// their XOR hashes below are equal.
        /// </summary>
        public bool Equals(TypeKey other)
        {
            return ReferenceEquals(Subject, other.Subject) && ReferenceEquals(Target, other.Target);
        }

        public override int GetHashCode()
        {
            // XOR of the two hashes; a pair of the same type, such as Inventory to Inventory,
            // always hashes to 0, and mirrored pairs collide, which Equals still tells apart.
            return Subject.GetHashCode() ^ Target.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is TypeKey && Equals((TypeKey) obj);
        }
    }

    #endregion

    #region PrivateMembers

    /// <summary>
    /// Registration-ordered list rather than a dictionary, because Evaluate matches by
    /// assignability, not exact type, and the first compatible entry wins.
    /// </summary>
    private static readonly List<Tuple<TypeKey, UiDropHandler>> _interactionHandlers =
        new List<Tuple<TypeKey, UiDropHandler>>();

    /// <summary>
    /// Frame in which an interaction was last evaluated.
    /// </summary>
    private static int LastInteractionFrame;

    #endregion

    /// <summary>
    /// Registration order is priority order: when a runtime pair is assignable to several
    /// registered pairs, the one added first here is the one that runs. Pairs against
    /// IAutoEquipTarget match any slot content implementing that interface.
    /// </summary>
    static YGUISlotContentInteractions()
    {
        AddAssertUnique<YGUISlotContentHotbarPM, YGUISlotContentHotbarPM>(SwapHotbarSlots);
        AddAssertUnique<YGUISlotContentCatalog, YGUISlotContentHotbarPM>(CatalogToHotbar);
        AddAssertUnique<YGUISlotContentInventory, YGUISlotContentHotbarPM>(InventoryToHotbar);
        AddAssertUnique<YGUISlotContentCrafting, YGUISlotContentHotbarPM>(RecipeToHotbar);
        AddAssertUnique<YGUISlotContentCatalog, IAutoEquipTarget>(CatalogToAutoEquipZone);
        AddAssertUnique<YGUISlotContentInventory, IAutoEquipTarget>(InventoryToAutoEquipZone);
        AddAssertUnique<YGUISlotContentEquip, YGUISlotContentInventory>(EquipToInventory);
        AddAssertUnique<YGUISlotContentInventory, YGUISlotContentInventory>(SwapInventorySlots);
        AddAssertUnique<YGUISlotContentInventoryDyeables, YGUISlotContentDyedItem>(SetDyedItem);
        AddAssertUnique<YGUISlotContentInventoryDyeables, YGUISlotContentDyes>(SetDye);
        AddAssertUnique<YGUISlotContentDyedItem, YGUISlotContentInventoryDyeables>(ClearDyedItem);
        AddAssertUnique<YGUISlotContentDyes, YGUISlotContentInventoryDyeables>(ClearDye);
        AddAssertUnique<YGUISlotContentIngredients, YGUISlotContentInventoryPotIngredients>(ClearIngredient);
        AddAssertUnique<YGUISlotContentInventoryPotIngredients, YGUISlotContentIngredients>(SetIngredient);
        AddAssertUnique<YGUISlotContentPotionRecipes, YGUISlotContentPotionItem>(SelectPotionToMake);
        AddAssertUnique<YGUISlotContentContainer, YGUISlotContentCatalog>(ContainerToCatalog);
        AddAssertUnique<YGUISlotContentCatalog, YGUISlotContentContainer>(CatalogToContainer);
        AddAssertUnique<YGUISlotContentContainer, YGUISlotContentContainer>(ContainerToContainer);
        AddAssertUnique<YGUISlotContentContainer, IAutoEquipTarget>(ContainerToEquip);
        AddAssertUnique<YGUISlotContentContainer, YGUISlotContentInventory>(ContainerToInventory);
        AddAssertUnique<YGUISlotContentInventory, YGUISlotContentContainer>(InventoryToContainer);
        AddAssertUnique<YGUISlotContentEquip, YGUISlotContentContainer>(EquipToContainer);
        AddAssertUnique<YGUISlotContentInventory, YGUISlotContentWrkstImprov>(InstallUpgradeFromInventory);
        AddAssertUnique<YGUISlotContentWrkstImprov, YGUISlotContentInventory>(RemoveUpgradeFromInventory);
        AddAssertUnique<YGUISlotContentWrkstContent, YGUISlotContentInventory>(WrkstContentToInventory);
    }

    #region API

    /// <summary>
    /// Evaluates interaction between two types of slot contents. One received a drop on top of the other one. Specific
    /// behavior is dictated by types of parameters.
    /// </summary>
    /// <param name="subject">Content of the slot being dropped on top of the other one.</param>
    /// <param name="target">Content of the slot receiving a drop of the other one.</param>
    /// <param name="onlyCheck">
    /// If true, just checks if the interaction is allowed to happen and doesn't perform it.
    /// </param>
    /// <returns>
    /// Whether the interaction can happen if <paramref name="onlyCheck"/> is <c>true</c> or whether the interaction
    /// has taken place if false.
    /// </returns>
    public static bool Evaluate(YGUISlotContent subject, YGUISlotContent target, bool onlyCheck)
    {
        // Stamped before any handler is found, so a drop with no matching handler, or a check-only
        // call, still counts for InteractedThisFrame.
        LastInteractionFrame = Time.frameCount;
        var key = new TypeKey(subject.GetType(), target.GetType());

        for (var i = 0; i < _interactionHandlers.Count; i++)
        {
            var k = _interactionHandlers[i]._1;
            // IsAssignableFrom lets a registration against a base class or interface catch derived
            // runtime types; the typed handler's casts hold because of this test.
            if (k.Subject.IsAssignableFrom(key.Subject) &&
                k.Target.IsAssignableFrom(key.Target))
                return _interactionHandlers[i]._2(subject, target, onlyCheck);
        }

        // No registered pair accepts these types, so the drop is refused.
        return false;
    }

    /// <summary>
    /// Whether the player has dropped a slot in the current frame or not.
    /// </summary>
    public static bool InteractedThisFrame => LastInteractionFrame == Time.frameCount;

    #endregion
    #region Workstations

    /// <summary>
    /// Always allowed; when performing, the workstation area is asked for the slot's non-pending
    /// content.
    /// </summary>
    private static bool WrkstContentToInventory(YGUISlotContentWrkstContent from, YGUISlotContentInventory to,
        bool onlyCheck)
    {
        if (!onlyCheck)
        {
            g.CharPanel.WorkstationArea.GetContentItem(from.NonPendingContent);
        }
        return true;
    }

    #endregion
    #region WorkstationImprovements

    /// <summary>
    /// Always allowed; the target slot itself is not used, and the dragged inventory item is handed
    /// to the workstation area as an upgrade.
    /// </summary>
    private static bool InstallUpgradeFromInventory(YGUISlotContentInventory from, YGUISlotContentWrkstImprov to,
        bool onlyCheck)
    {
        if (!onlyCheck)
        {
            g.CharPanel.WorkstationArea.AddUpgrade(from.Content);
        }
        return true;
    }

    /// <summary>
    /// Always allowed; the inventory slot dropped onto is not used, only the upgrade being removed.
    /// </summary>
    private static bool RemoveUpgradeFromInventory(YGUISlotContentWrkstImprov from, YGUISlotContentInventory to,
        bool onlyCheck)
    {
        if (!onlyCheck)
        {
            g.CharPanel.WorkstationArea.RemoveUpgrade(from.Content);
        }
        return true;
    }

    #endregion
    #region Containers

    private static bool ContainerToCatalog(YGUISlotContentContainer from, YGUISlotContentCatalog to, bool onlyCheck)
    {
        // Looked up before the onlyCheck branch, so even a check reads the container here, unlike
        // the other container handlers.
        var container = ActiveContainerModule;
        // Indexes the active container module directly, so this handler expects that container to
        // be set and SlotIdx to be within its Content.
        var item = container.Content[from.SlotIdx];
        if (!onlyCheck)
        {
            CmdContainerDestroyEntry.Fire(container, item);
        }
        return true;
    }

    /// <summary>
    /// Refuses the drop when the crafting slot has no recipe option, the option has no recipe, or
    /// the recipe has no product entity, in check mode as well.
    /// </summary>
    private static bool RecipeToHotbar(YGUISlotContentCrafting craft, YGUISlotContentHotbarPM target, bool onlyCheck)
    {
        var opt = craft.m_ContentRecipeOpt;
        var recipe = opt != null ? opt.Recipe : null;
        if (recipe == null || recipe.EntityProduct == null)
            return false;

        if (!onlyCheck)
        {
            // The hotbar slot is filled with the recipe itself, tagged as a RECIPE entry.
            var slotData = new HotbarSlotData { Data = recipe, Type = HotbarSlotContentType.RECIPE };
            CmdHotbarSet.Fire(slotData, target.IndexInHotbar, true, false);
        }
        return true;
    }

    /// <summary>
    /// Uses the character panel's open container; in scenario editor mode with no open container it
    /// falls back to the editor's last edited container, and otherwise yields null.
    /// </summary>
    private static ContainerModule ActiveContainerModule => g.CharPanel.ActiveContainer != null
        ? g.CharPanel.ActiveContainer
        : ylands.g.IsScenarioEditorMode
            ? ylands.g.Editor.LastEditedContainer 
            : null;

    /// <summary>
    /// Swaps by slot indexes within the one active container; both slots are assumed to belong to
    /// it.
    /// </summary>
    private static bool ContainerToContainer(YGUISlotContentContainer first, YGUISlotContentContainer second,
        bool onlyCheck)
    {
        if (!onlyCheck)
        {
            var container = ActiveContainerModule;
            CmdContainerSwapSlots.Fire(container, first.SlotIdx, second.SlotIdx);
        }
        return true;
    }

    /// <summary>
    /// Withdraws the dragged container item into the specific inventory slot that was dropped onto.
    /// </summary>
    private static bool ContainerToInventory(YGUISlotContentContainer first, YGUISlotContentInventory second, bool onlyCheck)
    {
        if (!onlyCheck)
        {
            var container = ActiveContainerModule;
            CmdContainerWithdraw.Fire(container, first.Content, second.SlotIdx);
        }
        return true;
    }

    /// <summary>
    /// Asks the container command to equip the dragged item; the target zone's own state is not
    /// consulted.
    /// </summary>
    private static bool ContainerToEquip(YGUISlotContentContainer first, IAutoEquipTarget second, bool onlyCheck)
    {
        if (!onlyCheck)
        {
            var container = ActiveContainerModule;
            CmdContainerEquip.Fire(container, first.Content);
        }
        return true;
    }

    /// <summary>
    /// Deposits the dragged inventory item into the container at the slot index that was dropped
    /// onto.
    /// </summary>
    private static bool InventoryToContainer(YGUISlotContentInventory first, YGUISlotContentContainer second, bool onlyCheck)
    {
        if (!onlyCheck)
        {
            var container = ActiveContainerModule;
            CmdContainerDeposit.Fire(container, first.Content, second.SlotIdx);
        }
        return true;
    }

    private static bool CatalogToContainer(YGUISlotContentCatalog first, YGUISlotContentContainer second, bool onlyCheck)
    {
        // Catalog entries that do not resolve to an item are refused in both check and perform
        // modes.
        var item = ICatalogEntry.GetItemIfExists(first.Entry);
        if (item == null)
            return false;

        if (!onlyCheck)
        {
            var container = ActiveContainerModule;
            CmdContainerDeposit.Fire(container, item, second.SlotIdx);
        }
        return true;
    }

    /// <summary>
    /// Unequips the item and deposits it into the chosen container slot in one command.
    /// </summary>
    private static bool EquipToContainer(YGUISlotContentEquip first, YGUISlotContentContainer second, bool onlyCheck)
    {
        if (!onlyCheck)
        {
            var container = ActiveContainerModule;
            CmdContainerUnequipAndDeposit.Fire(container, first.Content, second.SlotIdx);
        }
        return true;
    }

    #endregion
    #region PotionCreation

    /// <summary>
    /// Always allowed; the target potion slot is not read, and the recipe from the dragged option
    /// becomes the potion to create.
    /// </summary>
    private static bool SelectPotionToMake(YGUISlotContentPotionRecipes first, YGUISlotContentPotionItem second,
        bool onlyCheck)
    {
        if (!onlyCheck)
        {
            g.YCanvasGUI.PotMakingPanel.SetPotionToCreate(first.CraftingOpt.Recipe, true, true);
        }
        return true;
    }

    private static bool ClearIngredient(YGUISlotContentIngredients first, YGUISlotContentInventoryPotIngredients second,
        bool onlyCheck)
    {
        // Ingredients can be removed by drag only while the potion panel is in EXPERIMENT mode;
        // any other mode refuses the drop.
        if (g.YCanvasGUI.PotMakingPanel.CurrMode != YGUIPotionMakingPanel.EMakingMode.EXPERIMENT)
            return false;

        if (!onlyCheck)
        {
            g.YCanvasGUI.PotMakingPanel.RemoveIngredient(first.Content);
        }
        return true;
    }

    private static bool SetIngredient(YGUISlotContentInventoryPotIngredients first, YGUISlotContentIngredients second,
        bool onlyCheck)
    {
        // Same mode gate as ClearIngredient, so adding and removing ingredients by drag are
        // allowed in the same mode.
        if (g.YCanvasGUI.PotMakingPanel.CurrMode != YGUIPotionMakingPanel.EMakingMode.EXPERIMENT)
            return false;


        if (!onlyCheck)
        {
            // Only the dragged item's prototype is passed, not the item instance.
            g.YCanvasGUI.PotMakingPanel.AddIngredient(first.Content.Prototype, -1, true);
        }
        return true;
    }

    #endregion
    #region Colorization

    /// <summary>
    /// Always allowed; dropping a dye back onto the dyeable inventory removes it from the
    /// colorization panel.
    /// </summary>
    private static bool ClearDye(YGUISlotContentDyes first, YGUISlotContentInventoryDyeables second, bool onlyCheck)
    {
        if (!onlyCheck)
        {
            g.YCanvasGUI.ColorizationPanel.RemoveDye(first.Content);
        }
        return true;
    }

    /// <summary>
    /// Always allowed; clears the panel's item to dye regardless of which inventory slot received
    /// it.
    /// </summary>
    private static bool ClearDyedItem(YGUISlotContentDyedItem first, YGUISlotContentInventoryDyeables second,
        bool onlyCheck)
    {
        if (!onlyCheck)
        {
            g.YCanvasGUI.ColorizationPanel.RemoveItemToDye();
        }
        return true;
    }

    /// <summary>
    /// Writes the dragged content straight into the target dye slot rather than going through a
    /// panel method.
    /// </summary>
    private static bool SetDye(YGUISlotContentInventoryDyeables first, YGUISlotContentDyes second, bool onlyCheck)
    {
        if (!onlyCheck)
        {
            second.SetContent(first.Content);
        }
        return true;
    }

    /// <summary>
    /// Same direct write as SetDye, into the slot holding the item to dye.
    /// </summary>
    private static bool SetDyedItem(YGUISlotContentInventoryDyeables first, YGUISlotContentDyedItem second, bool onlyCheck)
    {
        if (!onlyCheck)
        {
            second.SetContent(first.Content);
        }
        return true;
    }

    #endregion
    #region Hotbar

    private static bool SwapHotbarSlots(YGUISlotContentHotbarPM first, YGUISlotContentHotbarPM second, bool onlyCheck)
    {
        // A drop is refused if either hotbar slot is immutable.
        if (first.IsImmutable || second.IsImmutable)
            return false;

        // Only the receiving slot's sticky flag is checked, so a sticky slot can still be dragged
        // onto another slot but cannot receive one.
        if (second.IsStickySlot)
            return false;

        if (!onlyCheck)
        {
            CmdHotbarSwap.Fire(first.IndexInHotbar, second.IndexInHotbar);
        }
        return true;
    }

    #endregion
    #region Character panel

    private static bool Unequip(YGUISlotContentEquip subject, YGUISlotContentCatalog dontCare, bool onlyCheck)
    {
        if (!onlyCheck)
        {
            CmdEquip.Fire_Unequip(subject.m_EquipmentSlotType);
        }
        return false;
    }

    /// <summary>
    /// Accepts an object so callers can pass hotbar slot data or inventory lookups; anything that
    /// is not an Item, or an item whose prototype's equip slot is INVALID, is refused.
    /// </summary>
    private static bool Equip(object itemObject, bool onlyCheck)
    {
        var item = itemObject as Item;

        if (item == null || item.Prototype.EquipSlot == EquipmentSlot.INVALID)
        {
            return false;
        }

        if (!onlyCheck)
        {
            // The equip slot is taken from the item's prototype, not from the slot the item was
            // dropped on.
            CmdEquip.Fire(item, item.Prototype.EquipSlot);
        }

        return true;
    }

    private static bool SwapInventorySlots(YGUISlotContentInventory first, YGUISlotContentInventory second,
        bool onlyCheck)
    {
        if (first.IsImmutable || second.IsImmutable)
            return false;

        // Reads the actual inventory slot by index; an empty source slot refuses both check and
        // perform.
        var from = ylands.g.Player.Inventory.Slots[first.InventoryIdx];
        if (from == null)
            return false;

        if (!onlyCheck)
        {
            // Holding left Control on a stack of more than one opens a count picker instead of
            // swapping at once; otherwise the whole slot is swapped with a count of -1.
            if (from.Count > 1 && Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKey(KeyCode.LeftControl))
                {
                    g.YCanvasGUI.ItemCountPanel.Init(1, from.Count, from.Count, from, _SelectStackCount, true, 1, true);
                }
            }
            else
            {
                CmdInventorySwap.Fire(first.InventoryIdx, second.InventoryIdx, -1);
            }
        }

        // Returns true when performing even though the stack split completes later through the
        // picker callback.
        return true;

        // Called by the count picker; non-positive counts cancel, and the swap only runs if the
        // same item object still sits in the source slot, so a stack that moved or changed while
        // the picker was open is left alone.
        void _SelectStackCount(Item x, int stackCount)
        {
            if (stackCount <= 0)
                return;

            if (ReferenceEquals(ylands.g.Player.Inventory.Slots[first.InventoryIdx], from))
            {
                CmdInventorySwap.Fire(first.InventoryIdx, second.InventoryIdx, stackCount);
            }
        }
    }

    /// <summary>
    /// Always allowed; the catalog entry builds its own hotbar slot data, which is written to the
    /// target hotbar index.
    /// </summary>
    private static bool CatalogToHotbar(YGUISlotContentCatalog subject, YGUISlotContentHotbarPM target, bool onlyCheck)
    {
        if (!onlyCheck)
        {
            var slotData = subject.Entry.CreateHotbarSlotData();
            CmdHotbarSet.Fire(slotData, target.IndexInHotbar, true, false);
        }
        return true;
    }

    private static bool InventoryToHotbar(YGUISlotContentInventory first, YGUISlotContentHotbarPM second,
        bool onlyCheck)
    {
        // Refused if either slot is immutable; otherwise the inventory item at the dragged index
        // is wrapped as hotbar data for the target index.
        if (first.IsImmutable || second.IsImmutable)
            return false;

        var subject = ylands.g.Player.Inventory[first.InventoryIdx];
        if (!onlyCheck)
        {
            CmdHotbarSet.Fire(new HotbarSlotData(subject), second.IndexInHotbar, true, false);
        }
        return true;
    }

    /// <summary>
    /// The target is cast to YGUISlotContent to read its immutability; Evaluate only passes slot
    /// contents, so the cast holds. Entries whose hotbar data is not an Item are refused by
    /// ItemToAutoEquipZone's null check.
    /// </summary>
    private static bool CatalogToAutoEquipZone(YGUISlotContentCatalog first, IAutoEquipTarget second, bool onlyCheck)
    {
        if (first.IsImmutable || ((YGUISlotContent) second).IsImmutable)
            return false;

        return ItemToAutoEquipZone(first.Entry.CreateHotbarSlotData().Data as Item, onlyCheck);
    }
    
    /// <summary>
    /// Picks where a dropped item goes: equippable items are equipped; otherwise the first hotbar
    /// slot among the first nine holding the same prototype is activated; otherwise the first empty
    /// one of those nine is filled; otherwise slot 8 is overwritten. For example, with slots 0 to 8
    /// all holding other prototypes, the item replaces whatever is in slot 8.
    /// </summary>
    private static bool ItemToAutoEquipZone(Item item, bool onlyCheck)
    {
        if (item == null)
            return false;

        if (EquipmentSlotUtility.IsValidSlot(item.Prototype.EquipSlot))
        {
            return Equip(item, onlyCheck);
        }

        var hotbarSlots = ylands.g.Player._hotbarSlots;

        for (var i = 0; i < 9; i++)
        {
            var otherItem = hotbarSlots[i].Data as Item;
            // Prototypes are matched by reference, so two items of the same prototype count as the
            // same hotbar entry and the existing slot is activated instead of adding a duplicate.
            if (otherItem != null && ReferenceEquals(otherItem.Prototype, item.Prototype))
            {
                if (!onlyCheck)
                {
                    CmdHotbarActivate.Fire_Slot(i);
                }
                return true;
            }
        }

        // Then empty slots.
        for (var i = 0; i < 9; i++)
        {
            if (hotbarSlots[i].IsEmpty)
            {
                if (!onlyCheck)
                {
                    CmdHotbarSet.Fire(new HotbarSlotData(item), i, false, true);
                }
                return true;
            }
        }

        if (!onlyCheck)
        {
            // All nine slots are taken by other prototypes, so the last of them, index 8, is
            // overwritten.
            CmdHotbarSet.Fire(new HotbarSlotData(item), 8, false, true);
        }
        return true;
    }

    /// <summary>
    /// The inventory lookup may yield null for an empty slot; ItemToAutoEquipZone refuses that
    /// case.
    /// </summary>
    private static bool InventoryToAutoEquipZone(YGUISlotContentInventory first, IAutoEquipTarget second, bool onlyCheck)
    {
        if (first.IsImmutable || ((YGUISlotContent) second).IsImmutable)
            return false;

        var item = ylands.g.Player.Inventory[first.InventoryIdx];
        return ItemToAutoEquipZone(item, onlyCheck);
    }

    private static bool CatalogToEquip(YGUISlotContentCatalog first, IAutoEquipTarget second, bool onlyCheck)
    {
        if (first.IsImmutable || ((YGUISlotContent) second).IsImmutable)
            return false;

        var slotData = first.Entry.CreateHotbarSlotData();
        return Equip(slotData.Type == HotbarSlotContentType.ITEM ? slotData.Item : null, onlyCheck);
    }

    private static bool InventoryToEquip(YGUISlotContentInventory first, IAutoEquipTarget second, bool onlyCheck)
    {
        if (first.IsImmutable || ((YGUISlotContent) second).IsImmutable)
            return false;

        var subject = ylands.g.Player.Inventory[first.InventoryIdx];
        return Equip(subject, onlyCheck);
    }

    /// <summary>
    /// If both slots hold items and the inventory item fits this equipment slot, that item is
    /// equipped into it; in every other case, including an empty inventory slot or an item for
    /// another slot, the equipped item is simply unequipped. For example, dragging the head slot
    /// onto another head item equips that item, while dragging it onto a sword unequips.
    /// </summary>
    private static bool EquipToInventory(YGUISlotContentEquip first, YGUISlotContentInventory second, bool onlyCheck)
    {
        if (first.IsImmutable || second.IsImmutable)
            return false;

        var firstItem = first.Content;
        var secondItem = second.Content;

        if (secondItem != null && firstItem != null && secondItem.Prototype.EquipSlot == first.EquipmentSlotType)
        {
            if (!onlyCheck)
            {
                CmdEquip.Fire(secondItem, first.EquipmentSlotType);
            }
            return true;
        }

        if (!onlyCheck)
        {
            CmdEquip.Fire_Unequip(first.EquipmentSlotType);
        }
        return true;
    }

    #endregion

    /// <summary>
    /// Wraps a typed handler into the untyped delegate the list stores, with casts that succeed
    /// because Evaluate only calls it for assignable runtime types.
    /// </summary>
    private static void AddAssertUnique<TSubject, TTarget>(Func<TSubject, TTarget, bool, bool> handler)
    {
        var key = new TypeKey(typeof(TSubject), typeof(TTarget));
        // A duplicate is logged but still added; since the earlier entry with the same key matches
        // first in Evaluate, the later one is never reached.
        if (_interactionHandlers.FindIndex(x => x._1.Equals(key)) >= 0)
        {
            Debug.LogError($"Attempting to add duplicate interfaction handler for pair {key.Subject.Name}-{key.Target.Name}");
        }

        UiDropHandler drop = (subject, target, onlyCheck) => { return handler((TSubject) subject, (TTarget) target, onlyCheck); };
        _interactionHandlers.Add(Tuple.Create(key, drop));
    }
}
}
