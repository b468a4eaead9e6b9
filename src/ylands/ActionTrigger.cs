/*
 * Numbers every input trigger the game can bind. Only PRIMARY_ACTION has an explicit value (0);
 * every later member counts on by one, so each member's value is its position in the list. Most
 * members carry an AssignToKeybindCategory attribute naming one KeybindCategory. CONFIG_PANEL,
 * RESPAWN, PREV_HOTBAR_ITEM, NEXT_HOTBAR_ITEM, MAIN_MENU and _COUNT carry none. Because values are
 * positional, inserting or removing a member anywhere shifts every value after it, and any stored
 * number then names a different trigger. New triggers keep existing values only when placed
 * directly above _COUNT.
 */
namespace ylands
{
	/// <summary>
	/// Enumeration of triggers that can execute an action.
	/// </summary>
	public enum ActionTrigger
	{
		/// <summary>
		/// This is the only explicit value; every member below takes the previous value plus one,
		/// with no gaps or repeats.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.General)] PRIMARY_ACTION = 0,
		[AssignToKeybindCategory(KeybindCategory.General)] SECONDARY_ACTION,

		[AssignToKeybindCategory(KeybindCategory.General)] INTERACT,

		/// <summary>
		/// This member still takes value 3 and the Hidden category. Deleting it would renumber
		/// ACTIVATE_HOTBAR_SLOT_1 and every member after it.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.Hidden)] _OBSOLETE_LOOT,

		/// <summary>
		/// Slot n has value n + 3, so SLOT_1 is 4 and SLOT_10 is 13. The ten slots are contiguous,
		/// so subtracting ACTIVATE_HOTBAR_SLOT_1 from a slot member gives a zero-based slot index,
		/// for example SLOT_4 minus SLOT_1 is 3.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_1,
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_2,
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_3,
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_4,
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_5,
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_6,
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_7,
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_8,
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_9,
		[AssignToKeybindCategory(KeybindCategory.General)] ACTIVATE_HOTBAR_SLOT_10,

		/// <summary>
		/// Movement members are not contiguous: the FLYMODE, TOGGLE_AUTORUN, MOUNT, DISMOUNT and
		/// MOVE_FORWARD_TOWARDS_CAMERA members sit further down. Category must therefore be read
		/// from the attribute, not inferred from a value range.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.Movement)] MOVE_FORWARD,
		[AssignToKeybindCategory(KeybindCategory.Movement)] MOVE_BACK,
		[AssignToKeybindCategory(KeybindCategory.Movement)] MOVE_RIGHT,
		[AssignToKeybindCategory(KeybindCategory.Movement)] MOVE_LEFT,
		[AssignToKeybindCategory(KeybindCategory.Movement)] JUMP,
		[AssignToKeybindCategory(KeybindCategory.Movement)] SWITCH_CAMERA,
		[AssignToKeybindCategory(KeybindCategory.Movement)] TOGGLE_CAMERA_ROTATION,

		[AssignToKeybindCategory(KeybindCategory.Misc)] CHAT,
		[AssignToKeybindCategory(KeybindCategory.Misc)] CHAT_HISTORY_OLD,
		[AssignToKeybindCategory(KeybindCategory.Misc)] CHAT_HISTORY_NEW,

		CONFIG_PANEL,
		
		[AssignToKeybindCategory(KeybindCategory.General)] TOGGLE_CHARACTER_PANEL,
		[AssignToKeybindCategory(KeybindCategory.General)] TOGGLE_INVENTORY,
		RESPAWN,

		[AssignToKeybindCategory(KeybindCategory.General)] TOGGLE_CRAFTING,

		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_MOUSE_ROTATION,

		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_ROTATE_CHANGE_AXIS,
		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_ROTATE_X,
		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_ROTATE_Y,
		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_ROTATE_Z,

		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_INCREASE_HEIGHT,
		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_DECREASE_HEIGHT,

		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_MODE_CHANGE,
		[AssignToKeybindCategory(KeybindCategory.Placing)] ITEM_ACTION_MODE_CHANGE,
		[AssignToKeybindCategory(KeybindCategory.Placing)] TERRAMORPH_SHAPE_CHANGE,
		[AssignToKeybindCategory(KeybindCategory.Placing)] TERRAMORPH_VOXEL_CHANGE_PREVIOUS,
		[AssignToKeybindCategory(KeybindCategory.Placing)] TERRAMORPH_VOXEL_CHANGE_NEXT,
		[AssignToKeybindCategory(KeybindCategory.Placing)] TERRAMORPH_SHAPE_ENLARGE,
		[AssignToKeybindCategory(KeybindCategory.Placing)] TERRAMORPH_SHAPE_SHRINK,
		/// <summary>
		/// These two hotbar stepping members have no category attribute, even though they sit
		/// between Placing members.
		/// </summary>
		PREV_HOTBAR_ITEM,
		NEXT_HOTBAR_ITEM,

		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_MOUSE_TRANSLATE,

		[AssignToKeybindCategory(KeybindCategory.Movement)] FLYMODE_ELEVATION_INCREASE,
		[AssignToKeybindCategory(KeybindCategory.Movement)] FLYMODE_ELEVATION_DECREASE,
		[AssignToKeybindCategory(KeybindCategory.Hidden)] FLYMODE_STYLE_TOGGLE,

		[AssignToKeybindCategory(KeybindCategory.Misc)] EMOTE_DANCE,
		[AssignToKeybindCategory(KeybindCategory.Misc)] EMOTE_FACEPALM,
		[AssignToKeybindCategory(KeybindCategory.Misc)] EMOTE_THREATEN,
		[AssignToKeybindCategory(KeybindCategory.Misc)] EMOTE_WAVING,
		[AssignToKeybindCategory(KeybindCategory.Misc)] EMOTE_SIT,
		[AssignToKeybindCategory(KeybindCategory.Misc)] EMOTE_SLEEP,
		[AssignToKeybindCategory(KeybindCategory.General)] DROP_ACTIVE_ITEM,
		[AssignToKeybindCategory(KeybindCategory.General)] THROW,

		[AssignToKeybindCategory(KeybindCategory.General)] TOGGLE_PLACING_MODE,
		[AssignToKeybindCategory(KeybindCategory.Hidden)] BUILDING_TAKE_BACK,
		[AssignToKeybindCategory(KeybindCategory.Misc)] TOGGLE_GUI,
		[AssignToKeybindCategory(KeybindCategory.Misc)] TAKE_SCREENSHOT,

		[AssignToKeybindCategory(KeybindCategory.Hidden)] QUICKSAVE,


		[AssignToKeybindCategory(KeybindCategory.Movement)] TOGGLE_AUTORUN,

		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_CYCLE_VARIATION_NEXT,
		[AssignToKeybindCategory(KeybindCategory.Placing)] BUILDING_CYCLE_VARIATION_PREV,
		
		[AssignToKeybindCategory(KeybindCategory.Misc)] STACK_CONFIRMATION,
		[AssignToKeybindCategory(KeybindCategory.Misc)] FAVORITE_FOCUSED_ENTRY,

		// EDITOR ONLY
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_PRIMARY_ACTION,
		/// <summary>
		/// Editor-category members form one unbroken run, from EDITOR_PRIMARY_ACTION directly above
		/// (67) to EDITOR_EDIT_ACTIVE_GROUP (111). A value range test between those two members
		/// therefore matches exactly the Editor category as the list stands now.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_SECONDARY_ACTION,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_DEBUG_SCENARIO,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_DEBUG_SCENARIO_FROM_CAMERA_POSITION,
		/// <summary>
		/// This is a separate member from TOGGLE_CAMERA_ROTATION, with its own value and the Editor
		/// category rather than Movement.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_CAMERA_ROTATION,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TIME_FREEZE_TOGGLE,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_CHAR_MODE_TOGGLE,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_MOVE_UP,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_MOVE_DOWN,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_SPEED_UP_CAMERA_MOVEMENT,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_DELETE,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_FORCE_FREE_BUILDING_MODE,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_VERTICAL_MODE,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_SURFACE_SNAPPING,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_OBJECT_SNAPPING,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_TRANSLATION_GRID,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_ROTATION_GRID,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_SCALE_GRID,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_WIDGET_COORDINATE_SYSTEM,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_PLACING_OBJECT_ALIGNING,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_TERRAIN_VIEW,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_WATER_VIEW,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_GAME_LOGIC_VIEW,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_ANIMALS_VIEW,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_PLANTS_VIEW,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_GRID_OBJECTS_VIEW,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_ITEMS_VIEW,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_ACCESSORIES_VIEW,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TOGGLE_ENERGY_VIEW,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_CYCLE_SELECTION_WIDGET,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_SET_ALTITUDE,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_ROTATE,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_UPDATE_SELECTION,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_USE_PLAY_CONTROL,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_COPY,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_PASTE,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_CUT,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_DUPLICATE,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_UNDO,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_REDO,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_TERRAFORMING_TOOL,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_EYE_DROP_TOOL,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_ENERGY_LINKER_TOOL,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_ERASER_TOOL,
		[AssignToKeybindCategory(KeybindCategory.Editor)] EDITOR_EDIT_ACTIVE_GROUP,

		/// <summary>
		/// Non-editor triggers resume here at value 112, so General, Misc and Movement members
		/// appear on both sides of the editor run.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.General)] FORCE_MELEE_ATTACK,
		[AssignToKeybindCategory(KeybindCategory.Misc)] CALL_PET,
		[AssignToKeybindCategory(KeybindCategory.Movement)] MOUNT_MOVE_FASTER,
		[AssignToKeybindCategory(KeybindCategory.Movement)] MOUNT_MOVE_SLOWER,
		[AssignToKeybindCategory(KeybindCategory.Movement)] DISMOUNT,
		[AssignToKeybindCategory(KeybindCategory.Misc)] RELOAD,
		[AssignToKeybindCategory(KeybindCategory.Misc)] TOGGLE_CODEX,
		[AssignToKeybindCategory(KeybindCategory.Hidden)] ABSTRACT_CLOSE,
		MAIN_MENU,
		/// <summary>
		/// Held to nudge a placed object by small steps with the four direction triggers below.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.Placing)] ENABLE_PERCISION_MODE,
		/// <summary>
		/// LEFT, RIGHT, UP and DOWN are Placing members. They are distinct from MOVE_LEFT,
		/// MOVE_RIGHT and the other Movement members, and each has its own value.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.Placing)] LEFT,
		[AssignToKeybindCategory(KeybindCategory.Placing)] RIGHT,
		[AssignToKeybindCategory(KeybindCategory.Placing)] UP,
		[AssignToKeybindCategory(KeybindCategory.Placing)] DOWN,
		/// <summary>
		/// This is the last real trigger, at 126. It is a Movement member placed after Placing
		/// ones, which shows that category and position are independent.
		/// </summary>
		[AssignToKeybindCategory(KeybindCategory.Movement)] MOVE_FORWARD_TOWARDS_CAMERA,
		/// <summary>
		/// Because values start at 0 with no gaps, this equals the count of members above it, 127.
		/// It therefore fits as the length of an array indexed by trigger.
		/// </summary>
		_COUNT
	}

	
} // namespace ylands
