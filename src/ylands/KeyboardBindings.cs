/*
 * Supplies the keyboard-and-mouse version of the binding set. There is one instance, reached
 * through Instance because the constructor is private. It names the PlayerPrefs keys for each
 * action, refuses codes from the joystick range, and hands BindingsBase a table of default
 * keybinds. GetDefaults builds that table on the first read of Defaults, and a static field then
 * keeps it, so every later read returns the same array. Each default comes from one
 * BindingBuilder.Set call per action trigger, and FillArray writes the result into an array with
 * one slot per trigger.
 */
using System;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// An singleton object that manages the abstract key bindings of actions
    /// (<see cref="KeyboardBindings" />) to be loaded and set as defaults or with preferences saved previously.
    /// </summary>
    public class KeyboardBindings : BindingsBase
    {
        //=== constructor =========================================================================

        private KeyboardBindings()
        {
        }

        /// <summary>
        /// Return the <see cref="PlayerPrefs" /> preference keys associated with action `t`.
        /// </summary>
        /// <param name="action">Action trigger identifier.</param>
        /// <param name="primary">Preference key for the primary keybind.</param>
        /// <param name="secondary">Preference key for the secondary keybind.</param>
        protected override void GetBindingPreferenceKey(ActionTrigger action, out string primary, out string secondary)
        {
            // The key is made from the enum member's name, so MOVE_FORWARD gives
            // "ylands.binding.MOVE_FORWARD". Renaming an ActionTrigger member therefore changes
            // its key, and a preference saved under the old name no longer matches. For a value
            // with no named member, Enum.GetName returns null, which string concatenation treats
            // as empty, leaving just "ylands.binding.".
            var baseKey = "ylands.binding." + Enum.GetName(typeof(ActionTrigger), action);

            // Both keys share the base, e.g. "ylands.binding.JUMP.primary" and
            // "ylands.binding.JUMP.secondary", so the two slots of one action are stored and read
            // independently.
            primary = baseKey + ".primary";
            secondary = baseKey + ".secondary";
        }

        /// <summary>
        /// To be implemented in subclasses, called on the valid input source object before registering a new
        /// binding for trigger t. This serves as a last step of verification to ensure bindings cannot be set
        /// to keycodes not supported by the target input source, or to any arbitrary keycode that is displayable
        /// via the Bindings panel.
        /// </summary>
        /// <param name="t">Trigger identifier.</param>
        /// <param name="code">Proposed binding.</param>
        /// <returns>True is the binding is valid.</returns>
        public override bool IsValidBindingCode(ActionTrigger t, AbstractKeyCode code)
        {
            // target only supports keys/mousebuttons, no joystick buttons or axes
            int code0 = code.AsCode();
            // This relies on the order of Unity's KeyCode enum, where keyboard keys and the Mouse0
            // to Mouse6 buttons have lower values than JoystickButton0 and all joystick buttons
            // follow it. So Mouse1 passes, while JoystickButton0 and any higher code is refused.
            // The comparison is on the integer from AsCode, so it holds only as long as AsCode
            // uses KeyCode numbering.
            return code0 < (int) KeyCode.JoystickButton0;
        }

        /// <summary>
        /// To be implemented in subclasses, must return a full array of defaults.
        /// The array is not modified by callers.
        /// </summary>
        protected override Keybind[] Defaults
        {
            // The null-coalescing assignment runs GetDefaults only while _defaults is null; after
            // the first read the cached static array is returned. Because every reader gets this
            // one shared array, a write into it by any caller would change the defaults seen by
            // all later readers.
            get { return _defaults ?? (_defaults = GetDefaults()); }
        }

        //=== static init & definitions of defaults ===============================================

        // default keybinds
        private static Keybind[] _defaults;


        /// <summary>
        /// Create an array of default keybinds of the correct size.
        /// </summary>
        private static Keybind[] GetDefaults()
        {
            // There is one slot per ActionTrigger value below _COUNT, so each trigger's integer
            // value is its index. A trigger added to the enum before _COUNT grows the array on its
            // own, but gets a default here only if a Set call for it is added below.
            var keys = new Keybind[(int)ActionTrigger._COUNT];
            // Set is given one KeyCode or two per trigger, e.g. W and UpArrow for MOVE_FORWARD.
            // The same key appears for several triggers. Space goes to JUMP, RESPAWN,
            // FLYMODE_ELEVATION_INCREASE and EDITOR_CYCLE_SELECTION_WIDGET. Mouse1 goes to
            // SECONDARY_ACTION, BUILDING_ROTATE_CHANGE_AXIS, BUILDING_TAKE_BACK, DISMOUNT,
            // EDITOR_SECONDARY_ACTION and EDITOR_TOGGLE_CAMERA_ROTATION. Keypad1 to Keypad9 serve
            // both the hotbar slots and the editor view toggles. Nothing in this table rejects
            // such overlaps.
            new BindingBuilder()
                .Set(ActionTrigger.PRIMARY_ACTION, KeyCode.Mouse0)
                .Set(ActionTrigger.SECONDARY_ACTION, KeyCode.Mouse1)
                .Set(ActionTrigger.STACK_CONFIRMATION, KeyCode.LeftControl)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_1, KeyCode.Alpha1, KeyCode.Keypad1)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_2, KeyCode.Alpha2, KeyCode.Keypad2)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_3, KeyCode.Alpha3, KeyCode.Keypad3)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_4, KeyCode.Alpha4, KeyCode.Keypad4)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_5, KeyCode.Alpha5, KeyCode.Keypad5)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_6, KeyCode.Alpha6, KeyCode.Keypad6)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_7, KeyCode.Alpha7, KeyCode.Keypad7)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_8, KeyCode.Alpha8, KeyCode.Keypad8)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_9, KeyCode.Alpha9, KeyCode.Keypad9)
                .Set(ActionTrigger.ACTIVATE_HOTBAR_SLOT_10, KeyCode.Alpha0, KeyCode.Keypad0)
                .Set(ActionTrigger.MOVE_FORWARD, KeyCode.W, KeyCode.UpArrow)
                .Set(ActionTrigger.MOVE_BACK, KeyCode.S, KeyCode.DownArrow)
                .Set(ActionTrigger.MOVE_RIGHT, KeyCode.D, KeyCode.RightArrow)
                .Set(ActionTrigger.MOVE_LEFT, KeyCode.A, KeyCode.LeftArrow)
                .Set(ActionTrigger.JUMP, KeyCode.Space)
                .Set(ActionTrigger.SWITCH_CAMERA, KeyCode.C)
                .Set(ActionTrigger.TOGGLE_CAMERA_ROTATION, KeyCode.LeftAlt)
                .Set(ActionTrigger.CHAT, KeyCode.Return, KeyCode.KeypadEnter)
                .Set(ActionTrigger.CHAT_HISTORY_OLD, KeyCode.UpArrow)
                .Set(ActionTrigger.CHAT_HISTORY_NEW, KeyCode.DownArrow)
                .Set(ActionTrigger.CONFIG_PANEL, KeyCode.F12)
                .Set(ActionTrigger.TOGGLE_CHARACTER_PANEL, KeyCode.Tab)
                .Set(ActionTrigger.TOGGLE_INVENTORY, KeyCode.I)
                .Set(ActionTrigger.RESPAWN, KeyCode.Space)
                .Set(ActionTrigger.TOGGLE_CRAFTING, KeyCode.O)
                .Set(ActionTrigger.BUILDING_MODE_CHANGE, KeyCode.LeftControl)
                .Set(ActionTrigger.BUILDING_MOUSE_ROTATION, KeyCode.H)
                .Set(ActionTrigger.BUILDING_ROTATE_CHANGE_AXIS, KeyCode.Mouse1)
                .Set(ActionTrigger.BUILDING_ROTATE_X, KeyCode.J)
                .Set(ActionTrigger.BUILDING_ROTATE_Y, KeyCode.F, KeyCode.K)
                .Set(ActionTrigger.BUILDING_ROTATE_Z, KeyCode.L)
                .Set(ActionTrigger.BUILDING_INCREASE_HEIGHT, KeyCode.Q)
                .Set(ActionTrigger.BUILDING_DECREASE_HEIGHT, KeyCode.Z, KeyCode.Y)
                .Set(ActionTrigger.ITEM_ACTION_MODE_CHANGE, KeyCode.F)
                .Set(ActionTrigger.TERRAMORPH_SHAPE_CHANGE, KeyCode.G)
                .Set(ActionTrigger.TERRAMORPH_VOXEL_CHANGE_PREVIOUS, KeyCode.H)
                .Set(ActionTrigger.TERRAMORPH_VOXEL_CHANGE_NEXT, KeyCode.J)
                .Set(ActionTrigger.TERRAMORPH_SHAPE_SHRINK, KeyCode.K)
                .Set(ActionTrigger.TERRAMORPH_SHAPE_ENLARGE, KeyCode.L)
                .Set(ActionTrigger.PREV_HOTBAR_ITEM, KeyCode.LeftBracket)
                .Set(ActionTrigger.NEXT_HOTBAR_ITEM, KeyCode.RightBracket)
                .Set(ActionTrigger.BUILDING_MOUSE_TRANSLATE, KeyCode.G)
                .Set(ActionTrigger.FLYMODE_ELEVATION_INCREASE, KeyCode.Space)
                .Set(ActionTrigger.FLYMODE_ELEVATION_DECREASE, KeyCode.LeftShift)
                .Set(ActionTrigger.FLYMODE_STYLE_TOGGLE, KeyCode.T)
                .Set(ActionTrigger.EMOTE_DANCE, KeyCode.F3)
                .Set(ActionTrigger.EMOTE_FACEPALM, KeyCode.F6)
                .Set(ActionTrigger.EMOTE_THREATEN, KeyCode.F7)
                .Set(ActionTrigger.EMOTE_WAVING, KeyCode.F8)
                .Set(ActionTrigger.EMOTE_SIT, KeyCode.F4)
                .Set(ActionTrigger.EMOTE_SLEEP, KeyCode.F5)
                .Set(ActionTrigger.THROW, KeyCode.B)
                .Set(ActionTrigger.DROP_ACTIVE_ITEM, KeyCode.X)
                .Set(ActionTrigger.TOGGLE_PLACING_MODE, KeyCode.V)
                .Set(ActionTrigger.BUILDING_TAKE_BACK, KeyCode.Mouse1)
                .Set(ActionTrigger.TOGGLE_GUI, KeyCode.BackQuote)
                .Set(ActionTrigger.TAKE_SCREENSHOT, KeyCode.F12)
                .Set(ActionTrigger.QUICKSAVE, KeyCode.F10)
                .Set(ActionTrigger.TOGGLE_AUTORUN, KeyCode.KeypadMultiply)
                .Set(ActionTrigger.BUILDING_CYCLE_VARIATION_PREV, KeyCode.R)
                .Set(ActionTrigger.BUILDING_CYCLE_VARIATION_NEXT, KeyCode.T)
                .Set(ActionTrigger.INTERACT, KeyCode.E)
                .Set(ActionTrigger.FAVORITE_FOCUSED_ENTRY, KeyCode.F)
                .Set(ActionTrigger.EDITOR_PRIMARY_ACTION, KeyCode.Mouse0)
                .Set(ActionTrigger.EDITOR_SECONDARY_ACTION, KeyCode.Mouse1)
                .Set(ActionTrigger.EDITOR_DEBUG_SCENARIO, KeyCode.F5)
                .Set(ActionTrigger.EDITOR_DEBUG_SCENARIO_FROM_CAMERA_POSITION, KeyCode.F6)
                .Set(ActionTrigger.EDITOR_TOGGLE_CAMERA_ROTATION, KeyCode.Mouse1)
                .Set(ActionTrigger.EDITOR_TIME_FREEZE_TOGGLE, KeyCode.P)
                .Set(ActionTrigger.EDITOR_CHAR_MODE_TOGGLE, KeyCode.O)
                .Set(ActionTrigger.EDITOR_MOVE_UP, KeyCode.Q)
                .Set(ActionTrigger.EDITOR_MOVE_DOWN, KeyCode.Z, KeyCode.Y)
                .Set(ActionTrigger.EDITOR_SPEED_UP_CAMERA_MOVEMENT, KeyCode.LeftShift, KeyCode.RightShift)
                .Set(ActionTrigger.EDITOR_DELETE,  KeyCode.Delete)
                .Set(ActionTrigger.EDITOR_FORCE_FREE_BUILDING_MODE, KeyCode.V)
                .Set(ActionTrigger.EDITOR_TOGGLE_SURFACE_SNAPPING, KeyCode.Backslash)
                .Set(ActionTrigger.EDITOR_TOGGLE_OBJECT_SNAPPING, KeyCode.End)
                .Set(ActionTrigger.EDITOR_TOGGLE_TRANSLATION_GRID, KeyCode.Semicolon)
                .Set(ActionTrigger.EDITOR_TOGGLE_ROTATION_GRID, KeyCode.PageUp)
                .Set(ActionTrigger.EDITOR_TOGGLE_SCALE_GRID, KeyCode.PageDown)
                .Set(ActionTrigger.EDITOR_CYCLE_SELECTION_WIDGET, KeyCode.Space)
                .Set(ActionTrigger.EDITOR_TOGGLE_WIDGET_COORDINATE_SYSTEM, KeyCode.Home)
                .Set(ActionTrigger.EDITOR_TOGGLE_PLACING_OBJECT_ALIGNING, KeyCode.KeypadPlus, KeyCode.Plus)
                .Set(ActionTrigger.EDITOR_TOGGLE_TERRAIN_VIEW, KeyCode.Keypad1)
                .Set(ActionTrigger.EDITOR_TOGGLE_WATER_VIEW, KeyCode.Keypad2)
                .Set(ActionTrigger.EDITOR_TOGGLE_GAME_LOGIC_VIEW, KeyCode.Keypad3)
                .Set(ActionTrigger.EDITOR_TOGGLE_ANIMALS_VIEW, KeyCode.Keypad4)
                .Set(ActionTrigger.EDITOR_TOGGLE_PLANTS_VIEW, KeyCode.Keypad5)
                .Set(ActionTrigger.EDITOR_TOGGLE_GRID_OBJECTS_VIEW, KeyCode.Keypad6)
                .Set(ActionTrigger.EDITOR_TOGGLE_ITEMS_VIEW, KeyCode.Keypad7)
                .Set(ActionTrigger.EDITOR_TOGGLE_ACCESSORIES_VIEW, KeyCode.Keypad8)
                .Set(ActionTrigger.EDITOR_TOGGLE_ENERGY_VIEW, KeyCode.Keypad9)
                .Set(ActionTrigger.EDITOR_SET_ALTITUDE, KeyCode.LeftAlt, KeyCode.RightAlt)
                .Set(ActionTrigger.EDITOR_ROTATE, KeyCode.LeftShift, KeyCode.RightShift)
                .Set(ActionTrigger.EDITOR_UPDATE_SELECTION, KeyCode.LeftControl, KeyCode.RightControl)
                .Set(ActionTrigger.EDITOR_USE_PLAY_CONTROL, KeyCode.LeftAlt, KeyCode.RightAlt)
                .Set(ActionTrigger.EDITOR_COPY, KeyCode.C, KeyCode.Keypad1)
                .Set(ActionTrigger.EDITOR_CUT, KeyCode.X, KeyCode.Keypad3)
                .Set(ActionTrigger.EDITOR_PASTE, KeyCode.V, KeyCode.Keypad2)
                .Set(ActionTrigger.EDITOR_DUPLICATE, KeyCode.D, KeyCode.Keypad4)
                .Set(ActionTrigger.EDITOR_UNDO, KeyCode.Z)
                .Set(ActionTrigger.EDITOR_REDO, KeyCode.Y)
                .Set(ActionTrigger.EDITOR_TERRAFORMING_TOOL, KeyCode.Alpha2)
                .Set(ActionTrigger.EDITOR_EYE_DROP_TOOL, KeyCode.Alpha3)
                .Set(ActionTrigger.EDITOR_ENERGY_LINKER_TOOL, KeyCode.Alpha4)
                .Set(ActionTrigger.EDITOR_ERASER_TOOL, KeyCode.Alpha5)
                .Set(ActionTrigger.EDITOR_EDIT_ACTIVE_GROUP, KeyCode.E)
                .Set(ActionTrigger.FORCE_MELEE_ATTACK, KeyCode.LeftControl)
                .Set(ActionTrigger.CALL_PET, KeyCode.F9)
                .Set(ActionTrigger.MOUNT_MOVE_SLOWER, KeyCode.S)
                .Set(ActionTrigger.MOUNT_MOVE_FASTER, KeyCode.W)
                .Set(ActionTrigger.DISMOUNT, KeyCode.Mouse1)
                .Set(ActionTrigger.RELOAD, KeyCode.R)
                .Set(ActionTrigger.ABSTRACT_CLOSE, KeyCode.Escape)
                .Set(ActionTrigger.MAIN_MENU, KeyCode.Escape)
                .Set(ActionTrigger.TOGGLE_CODEX, KeyCode.F1)
                .FillArray(keys);

            // FillArray has written into keys in place, and this same array goes back to Defaults,
            // which caches it. Every code in the table is a keyboard key, Mouse0 or Mouse1, so
            // each default passes IsValidBindingCode.
            return keys;
        }

        //=== singleton instance ==========================================================

        /// <summary>
        /// Readonly access to the <see cref="KeyboardBindings" /> singleton.
        /// </summary>
        public static readonly KeyboardBindings Instance = new KeyboardBindings();
    }
}
