/*
 * Global static hooks for local player and game-state notifications, reset to empty delegates at
 * the start of play.
 */
using System;

namespace ylands
{
	public static class LocalCallbacks
	{
		public static Action<Player, Player> OnPlayerChange;
		public static Action<bool> OnPlacingModeToggle;
		public static Action<Item> OnPlayerItemColorChange;
		public static Action OnReplicatorModeChange;
		public static Action<SaveGameCause> OnSaveStart;
		public static Action<SaveGameCause> OnSaveComplete;
		public static Action OnTerraformStgChanged;
		public static Action OnEnergyPortSelectionChanged;
		public static Action OnFocusedItemStateMinorStateChange;

		/// <summary>
		/// Replaces each delegate outright, dropping any handler added earlier, so subscribers must
		/// attach after this runs. Until it runs, invoking a field throws on null.
		/// </summary>
		public static void OnBeginPlay()
		{
			OnPlayerChange = delegate { };
			OnPlacingModeToggle = delegate { };
			OnPlayerItemColorChange = delegate { };
			OnReplicatorModeChange = delegate { };
			OnSaveStart = delegate { };
			OnSaveComplete = delegate { };
			OnTerraformStgChanged = delegate { };
			OnEnergyPortSelectionChanged = delegate { };
			OnFocusedItemStateMinorStateChange = delegate { };
		}
	}
}
