/*
 * Keeps one Keybind per ActionTrigger and persists them in PlayerPrefs, storing only the keys and
 * modifiers that differ from the subclass's Defaults. Construction either wipes the stored entries
 * or reloads them, depending on the version recorded in the preferences, then records the current
 * version. Loading fills Bindings from stored values with defaults as fallback, and saving
 * compares each binding back to its default. BindingBuilder is a chained helper for assembling a
 * defaults array.
 */
using System;
using System.Collections.Generic;
using GamepadInput;
using UnityEngine;

namespace ylands
{
    public abstract class BindingsBase
	{
		/// <summary>
		/// Indexed by (int)ActionTrigger. Every loop here covers all ActionTrigger._COUNT actions, so this size
		/// and those bounds must change together.
		/// </summary>
		public readonly Keybind[] Bindings = new Keybind[(int)ActionTrigger._COUNT];
		
		public abstract bool IsValidBindingCode(ActionTrigger t, AbstractKeyCode code);
		
		/// <summary>
		/// Gives the two preference keys for an action's primary and secondary key; the modifiers
		/// are stored under those keys plus "_mod".
		/// </summary>
		protected abstract void GetBindingPreferenceKey(ActionTrigger action, out string primary, out string secondary);

		/// <summary>
		/// This runs before any derived constructor body, so the Defaults and
		/// GetBindingPreferenceKey overrides it reaches through reset or reload must not depend on
		/// state set there.
		/// </summary>
		protected BindingsBase()
		{
			// Major is not checked. With nothing stored every part reads 0, so a first run takes
			// the reset path.
			if (LastPlayedVersion.Minor < 15 || LastPlayedVersion.SvnRevision < 21100)
				ResetToDefault();
			else 
				ReloadFromPreferences();
			// Recording the current version makes the next construction compare against it.
			LastPlayedVersion = GameVersion.Current;
		}

		/// <summary>
		/// The game version that last loaded the bindings, kept in the preferences.
		/// </summary>
		static GameVersion LastPlayedVersion
		{
			get
			{
				return new GameVersion(PlayerPrefs.GetInt("bindings.version.major", 0), PlayerPrefs.GetInt("bindings.version.minor", 0),
					PlayerPrefs.GetInt("bindings.version.revision", 0), PlayerPrefs.GetString("bindings.version.branch", string.Empty));
			}
			set
			{
				PlayerPrefs.SetInt("bindings.version.major", value.Major);
				PlayerPrefs.SetInt("bindings.version.minor", value.Minor);
				PlayerPrefs.SetInt("bindings.version.revision", value.SvnRevision);
				PlayerPrefs.SetString("bindings.version.branch", value.Branch);
			}
		}
		
		public void Save()
		{
			// Every action is written, so entries that now equal their defaults are removed as
			// well.
			for (int i = 0; i < (int)ActionTrigger._COUNT; i++)
				SaveToPreferences((ActionTrigger)i,Bindings[i]);
		}
		
		public void ResetToDefault()
		{
			for (int i = 0; i < (int)ActionTrigger._COUNT; i++)
			{
				string primaryKey, secondaryKey;
				GetBindingPreferenceKey((ActionTrigger)i,out primaryKey,out secondaryKey);
				// Removing the stored entries makes the reload below fall back to the defaults for the
				// key codes and modifiers.
				PlayerPrefs.DeleteKey(primaryKey);
				PlayerPrefs.DeleteKey(secondaryKey);
				PlayerPrefs.DeleteKey(primaryKey + "_mod");
				PlayerPrefs.DeleteKey(secondaryKey + "_mod");
			}
			
			ReloadFromPreferences();
		}
		
		public void ReloadFromPreferences()
		{
			var defaults = Defaults;
			for(int i = 0; i < (int)ActionTrigger._COUNT; i++)
			{
				// Each action falls back to its default key and modifier when no entry is stored.
				Bindings[i] = RetrieveFromPreferences((ActionTrigger)i,defaults[i].Primary.Key,defaults[i].Secondary.Key,defaults[i].Primary.Modifier,defaults[i].Secondary.Modifier);
			}
			
			ClearTrackedState();
		}

		public Keybind Get(ActionTrigger a)
		{
			return Bindings[(int)a];
		}
		
		/// <summary>
		/// With save false only the in-memory binding changes; a later Save persists it.
		/// </summary>
		public void Set(ActionTrigger a, Keybind binding, bool save = true)
		{
			Bindings[(int)a] = binding;
			if (save)
				SaveToPreferences(a,binding);
		}
		
		public void ClearTrackedState()
		{
			for (int i = 0; i < (int)ActionTrigger._COUNT; i++)
			{
				Bindings[i].Primary.Reset();
				Bindings[i].Secondary.Reset();
			}
		}

		protected abstract Keybind[] Defaults { get; }

		protected static Keybind CreateKeybind(ActionTrigger action, AbstractKeyCode dprimary = default(AbstractKeyCode), AbstractKeyCode dsecondary = default(AbstractKeyCode), string customName = "")
		{
			return new Keybind(dprimary,dsecondary,customName);
		}

		protected Keybind RetrieveFromPreferences(ActionTrigger action, AbstractKeyCode dprimary, AbstractKeyCode dsecondary, KeybindKeyModifier primaryMod, KeybindKeyModifier secondaryMod)
		{
			string primary, secondary;
			GetBindingPreferenceKey(action,out primary,out secondary);
			var defaultCustomName = Defaults[(int)action].CustomName;

			// The result starts with the default's custom name; only the keys and modifiers come
			// from the preferences.
			var rv = new Keybind {CustomName = defaultCustomName};
			RetrieveFromPreferences(primary, dprimary, primaryMod, ref rv.Primary);
			RetrieveFromPreferences(secondary, dsecondary, secondaryMod, ref rv.Secondary);
			// The default's custom name names the default keys; a rebound action shows its own key.
			if (rv.Primary.Key != dprimary || rv.Secondary.Key != dsecondary)
				rv.CustomName = string.Empty;
				
			return rv;
		}

		private void RetrieveFromPreferences(string prefKey, AbstractKeyCode defaultCode, KeybindKeyModifier defaultMod, ref TrackedKeyState state)
		{
			// A missing entry makes GetInt return the default's code, so unset actions read back
			// as their defaults.
			state.Key = new AbstractKeyCode(PlayerPrefs.GetInt(prefKey, defaultCode.AsCode()));
			// Modifiers are stored as a persistent index under the key plus "_mod", apart from the
			// key entry.
			state.Modifier = KeybindKeyModifier.FromPersistentIndex(PlayerPrefs.GetInt(prefKey + "_mod", defaultMod.PersistentIndex));
		}

		private void SaveToPreferences(string key, ref TrackedKeyState current, ref TrackedKeyState def)
		{
			// Key and modifier are handled separately: a binding whose key equals the default but
			// whose modifier differs stores only the "_mod" entry, and one matching its default in
			// both leaves nothing stored.
			if (current.Key != def.Key)
				PlayerPrefs.SetInt(key, current.Key.AsCode());
			else
				PlayerPrefs.DeleteKey(key);

			if (current.Modifier != def.Modifier)
				PlayerPrefs.SetInt(key + "_mod", current.Modifier.PersistentIndex);
			else
				PlayerPrefs.DeleteKey(key + "_mod");
		}

		private void SaveToPreferences(ActionTrigger action, Keybind binding)
		{
			string primary,secondary;
			GetBindingPreferenceKey(action, out primary, out secondary);

			// The default entries are passed by ref only for comparison; the save method reads
			// them without changing them.
			SaveToPreferences(primary, ref binding.Primary, ref Defaults[(int)action].Primary);
			SaveToPreferences(secondary, ref binding.Secondary, ref Defaults[(int)action].Secondary);
		}

		
		public static KeyCode GetGamepadKeyCode(GamePad.Button button)
		{
			return GamePad.GetKeycode(button,GamePad.Index.Any);
		}

		/// <summary>
		/// Collects default bindings by action for FillArray; setting the same action twice keeps
		/// the last call, and each Set returns the builder so calls can be chained.
		/// </summary>
		protected class BindingBuilder
		{
			private Dictionary<ActionTrigger,Keybind> _keybinds = new Dictionary<ActionTrigger, Keybind>();

			public void FillArray(Keybind[] rv)
			{
				// rv must hold at least ActionTrigger._COUNT entries; actions never set get an
				// empty Keybind.
				for (int i = 0; i < (int)ActionTrigger._COUNT; i++)
				{
					if (_keybinds.ContainsKey((ActionTrigger)i))
						rv[i] = _keybinds[(ActionTrigger)i];
					else
						rv[i] = new Keybind();
				}
			}

			public BindingBuilder Set(ActionTrigger action, AbstractKeyCode primary, AbstractKeyCode secondary = default(AbstractKeyCode), string name = "")
			{
				_keybinds[action] = new Keybind(primary,secondary,name);
				return this;
			}
			public BindingBuilder Set(ActionTrigger action, KeyCode primary, KeybindKeyModifier primaryMod, KeyCode secondary = KeyCode.None, KeybindKeyModifier secondaryMod = default(KeybindKeyModifier), string name = "")
			{
				var k = new Keybind(new AbstractKeyCode(primary),new AbstractKeyCode(secondary),name);
				// Omitting secondaryMod leaves the secondary key with the default modifier value.
				k.Primary.Modifier = primaryMod;
				k.Secondary.Modifier = secondaryMod;
				_keybinds[action] = k;
				return this;
			}

			public BindingBuilder Set(ActionTrigger action, AbstractKeyCode primary, KeybindKeyModifier primaryMod, AbstractKeyCode secondary = default(AbstractKeyCode), KeybindKeyModifier secondaryMod = default(KeybindKeyModifier), string name = "")
			{
				var k = new Keybind(primary,secondary,name);
				k.Primary.Modifier = primaryMod;
				k.Secondary.Modifier = secondaryMod;
				_keybinds[action] = k;
				return this;
			}
	
			public BindingBuilder Set(ActionTrigger action, KeyCode primary, KeyCode secondary = KeyCode.None, string name = "")
			{
				_keybinds[action] = new Keybind(new AbstractKeyCode(primary),new AbstractKeyCode(secondary),name);
				return this;
			}
			
			public BindingBuilder Set(ActionTrigger action, Keybind bind)
			{
				_keybinds[action] = bind;
				return this;
			}
		}
	}
}
