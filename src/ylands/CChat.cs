/*
 * Runs the in-game chat console as a singleton. OIAwake loads the console command processors and
 * the saved input history, then subscribes to world-update command responses and save callbacks to
 * post localized warnings or chat lines. Messages are ChatEntry objects built by the static
 * factories. AddChatEntry keeps a short queue of them, shows the console, and restarts a timer
 * that drops the oldest entry. ProcessConsoleInput routes typed text either to commands or to
 * speech, and records it in an input history that is mirrored to PlayerPrefs and browsed by the
 * Recall methods.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands.gui;

namespace ylands
{
	/// <summary>
	/// The static Info, Warning and System helpers reach this through Instance and do nothing when
	/// no instance exists.
	/// </summary>
	public class CChat : CSingleton<CChat>, IOrderlyInitialized
	{
		/// <summary>
		/// One displayed line. Origin defaults to "me", is "system" for system and warning
		/// messages, and is empty for info messages.
		/// </summary>
		public class ChatEntry
		{
			public string text;
			public string origin;
			public DateTime time;
			public Type type;
			
			public enum Type
			{
				Say,
				Whisper,
				SystemInfo,
				SystemWarning
			}
		}

		/// <summary>
		/// When a seventh entry arrives, AddChatEntry drops the oldest one.
		/// </summary>
		const int c_MaxStoredEntries = 6;
		/// <summary>
		/// Seconds RemoveLastDelayed waits before each removal of the oldest visible entry.
		/// </summary>
		const float c_TimeToKeepEntry = 10;
		/// <summary>
		/// This caps the input history and also sets how many PlayerPrefs keys, CHAT_HISTORY_0
		/// through CHAT_HISTORY_19, are written and read.
		/// </summary>
		const int c_ChatStringsStoredCount = 20;
		Queue<ChatEntry> m_ChatEntryQueue = new Queue<ChatEntry>();
		Queue<string> m_ChatStringHistoryQueue = new Queue<string>();
		/// <summary>
		/// Cursor into m_ChatStringHistoryQueue. A value equal to Count means "past the newest", so
		/// the next Prev recall lands on the newest string.
		/// </summary>
		int m_CurrActiveHistoryStringIdx = -1;
		/// <summary>
		/// Read, then reset to 0, by AnnounceRecipeDelayed.
		/// </summary>
		int _recipesAddedSinceLastAnouncement = 0;

		/// <summary>
		/// Info texts held back by AddInfoMessage while the character panel is inactive.
		/// </summary>
		List<string> m_QeuedEntriesToShow = new List<string>();

		/// <summary>
		/// While true, AddChatEntry discards every entry.
		/// </summary>
		public bool Disabled { get; set; }
		
		#region IOrderlyInitialized
		void IOrderlyInitialized.OIAwake()
		{
			// Subscriptions and history loading happen only when SingletonInit returns true.
			if (SingletonInit(this))
			{
				ConsoleCommandProcessor.LoadProcessors();
				RetrieveChatStringHistory();

				WorldUpdateSubscription.Subscribe<CmdCraft.Response>(response => {
					switch( response.Result ) {
						case CmdCraft.RC.OK:
							// The success line appends the product name wrapped in yellow
							// rich-text tags, then the count in parentheses. For example, a
							// product count of 3 ends the line with "(3)".
							var craftedItem = g.DB.GetRecipe( response.Command.RecipeId ).ItemProduct;
							Info( g.LangManager.GetTextValue("general.messages.craftingDone") + " <color=yellow>"
								+ craftedItem.Item.NameTr + "</color> (" + craftedItem.Count + ")" );
							break;

						case CmdCraft.RC.NOT_ENOUGH_INVENTORY_SPACE:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.notEnoughInvSpace") );
							break;

						case CmdCraft.RC.COMPONENTS_MISSING:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.missingMaterial") );
							break;

						case CmdCraft.RC.INTERNAL_ERROR:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.failed") );
							Debug.LogError( "internal crafting error " + response);
							break;

						default:
							// Result codes not listed are reported through CDebug.UnhandledCase,
							// the same in each handler below.
							global::CDebug.UnhandledCase( response.Result );
							break;
					}
				});

				WorldUpdateSubscription.Subscribe<CmdWorkstationStartJob.Response>(response => {
					switch( response.Result ) {
						case CmdWorkstationStartJob.RC.OK:
							break;

						case CmdWorkstationStartJob.RC.NOT_ENOUGH_SPACE:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.workstationFull") );
							break;

						case CmdWorkstationStartJob.RC.MISSING_MATERIALS:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.missingMaterial") );
							break;

						case CmdWorkstationStartJob.RC.INTERNAL_ERROR:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.failed") );
							Debug.LogError( "internal crafting error " + response);
							break;

						default:
							global::CDebug.UnhandledCase( response.Result );
							break;
					}
				});

				// Repair and sit/lie responses are handled by those response types' own
				// RespondLocal methods.
				WorldUpdateSubscription.Subscribe<CmdRepairItem.Response>( CmdRepairItem.Response.RespondLocal );
				WorldUpdateSubscription.Subscribe<CmdSitOrLieOnLand.Response>( CmdSitOrLieOnLand.Response.RespondLocal );

				WorldUpdateSubscription.Subscribe<CmdClaimCatalogItem.Response>(response => {
					switch( response.Result ) {
						case CmdClaimCatalogItem.RC.NOT_ENOUGH_INVENTORY_SPACE:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.notEnoughInvSpace") );
							break;
						
						case CmdClaimCatalogItem.RC.OK:
							break;

						case CmdClaimCatalogItem.RC.INTERNAL_ERROR:
						case CmdClaimCatalogItem.RC.NO_CATALOG:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.failed") );
							break;

						default:
							global::CDebug.UnhandledCase( response.Result );
							break;
					}
				});

				// Shared by immediate and delayed loot responses so both give identical feedback.
				// INVALID_TARGET and OK show nothing.
				System.Action<CmdLootEntity.RC> lootFeedback = a => {
					switch( a ) {
						case CmdLootEntity.RC.INTERNAL_ERROR:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.failed") );
							break;
						case CmdLootEntity.RC.CANT_ACT:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.actionCurrUnavailable") );
							break;
						case CmdLootEntity.RC.NOT_ENOUGH_INVENTORY_SPACE:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.notEnoughInvSpace") );
							break;
						case CmdLootEntity.RC.INVALID_TARGET:
							break;
						case CmdLootEntity.RC.NOTHING_TO_LOOT:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.nothingToLoot") );
							break;
						case CmdLootEntity.RC.OK:
							//all good
							break;
						default:
							global::CDebug.UnhandledCase( a );
							break;
					}
				};

				WorldUpdateSubscription.Subscribe<CmdLootEntity.Response>( a => {
					lootFeedback( a.Result );
				});

				WorldUpdateSubscription.Subscribe<CmdLootEntity.DelayedResponse>(
						a => {
							lootFeedback( a.Result );
						});

				WorldUpdateSubscription.Subscribe<CmdTakeback.Response>(response => {
					switch( response.Result ) {
						case CmdTakeback.RC.TOO_FAR_AWAY:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.tooFar") );
							break;
						case CmdTakeback.RC.NOTHING_TO_TAKE_BACK:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.noItemToTakeBack") );
							break;
						case CmdTakeback.RC.INTERNAL_ERROR:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.failed") );
							break;
						case CmdTakeback.RC.NOT_ENOUGH_INVENTORY_SPACE:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.notEnoughInvSpace") );
							break;
						case CmdTakeback.RC.OK:
							break;
						default:
							global::CDebug.UnhandledCase( response.Result );
							break;
					}
				});
				// Only these two results warn; any other result shows nothing.
				WorldUpdateSubscription.Subscribe<CmdEquip.Response>(response => {
					if( response.Result == CmdEquip.RC.NOT_ENOUGH_INVENTORY_SPACE ) {
						gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.notEnoughInvSpace") );
					}
					if( response.Result == CmdEquip.RC.BROKEN_ITEM ) {
						gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.cantEquipBrokenItems") );
					}
				});
				WorldUpdateSubscription.Subscribe<CmdHotbarSet.Response>(response => {
					switch( response.Result ) {
						case CmdHotbarSet.RC.NOT_ENOUGH_INVENTORY_SPACE:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.notEnoughInvSpace") );
							break;
							
						case CmdHotbarSet.RC.OK:
							break;
							
						case CmdHotbarSet.RC.INTERNAL_ERROR:
						case CmdHotbarSet.RC.NO_CATALOG:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.failed") );
							break;
							
						case CmdHotbarSet.RC.HAS_FIXED_INDEX:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.fixedHotbarIndex") );
							break;

						default:
							global::CDebug.UnhandledCase( response.Result );
							break;
					}
				});
				// Shared by breakdown and ingredient-extraction responses. CANT_HARVEST and OK
				// show nothing.
				System.Action<RC_HarvestItem> itemHarvestFeedback = a => {
					switch( a ) {
						case RC_HarvestItem.INTERNAL_ERROR:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.failed") );
							break;
						case RC_HarvestItem.CANT_HARVEST:
							break;
						case RC_HarvestItem.NOT_ENOUGH_INVENTORY_SPACE:
							gui.g.ShowWarning( g.LangManager.GetTextValue("general.messages.notEnoughInvSpace") );
							break;
						case RC_HarvestItem.OK:
							break;
						default:
							global::CDebug.UnhandledCase( a );
							break;
					}
				};

				WorldUpdateSubscription.Subscribe<CmdBreakdownItem.Response>( r => itemHarvestFeedback( r.Result ) );
				WorldUpdateSubscription.Subscribe<CmdExtractItemIngredients.Response>( r => itemHarvestFeedback( r.Result ) );

				WorldUpdateSubscription.Subscribe<CmdSpeak.WuSpeechBroadcast>(wu => {
					CmdSpeak.EnqueueLocalSpeech( wu.Speaker, wu.Text, wu.IsWhisper, wu.HideSpeakerName );
				});
				// Both save handlers return early if GameSaver or this chat no longer exists. They
				// announce only manual saves that are not silent.
				LocalCallbacks.OnSaveStart += a => {
					if( !GameSaver.Instance ) {
						return;
					}
					if( !CChat.Instance ) {
						return;
					}
					if( a == SaveGameCause.Manual && !GameSaver.Instance.SilentSaveActive ) {
						AddChatEntry( SystemMessage( g.LangManager.GetTextValue("general.message.console.gameBeingSaved") ) );
					}
				};
				LocalCallbacks.OnSaveComplete += a => {
					if( !GameSaver.Instance ) {
						return;
					}
					if( !CChat.Instance ) {
						return;
					}
					if( a == SaveGameCause.Manual && !GameSaver.Instance.SilentSaveActive ) {
						AddChatEntry( SystemMessage( g.LangManager.GetTextValue("general.message.console.saveDone") ) );
					}
				};
			}
		}
		
		System.Collections.IEnumerator AnnounceRecipeDelayed()
		{
			// Waiting one frame lets increments made in the same frame be reported together, e.g.
			// three give "New formulas discovered (3)".
			yield return null;
			if(_recipesAddedSinceLastAnouncement == 1)
			{
				Info( "New formula discovered" );
			}
			else
			{
				Info( "New formulas discovered ({0})", _recipesAddedSinceLastAnouncement.ToString() );
			}
			_recipesAddedSinceLastAnouncement = 0;
		}

		void IOrderlyInitialized.OIDestroy()
		{
			// Stopping by name works because AddChatEntry starts this coroutine by name.
			StopCoroutine("RemoveLastDelayed");
			SingletonDestroy();
		}
		#endregion

		#region ChatEntry message creation convenience

		/// <summary>
		/// Every factory stamps DateTime.Now. The derived ones change only type and origin.
		/// </summary>
		public static ChatEntry BasicMessage(string text, string origin = "me")
		{
			return new ChatEntry {text = text, origin = origin, time = DateTime.Now, type = ChatEntry.Type.Say};
		}

		public static ChatEntry WhisperMessage(string nfo, string origin = "me")
		{
			var r = BasicMessage(nfo, origin);
			r.type = ChatEntry.Type.Whisper;
			return r;
		}

		/// <summary>
		/// Differs from SystemMessage only by its empty origin.
		/// </summary>
		public static ChatEntry InfoMessage(string nfo)
		{
			var r = BasicMessage(nfo, string.Empty);
			r.type = ChatEntry.Type.SystemInfo;
			return r;
		}

		public static ChatEntry SystemMessage(string nfo)
		{
			var r = BasicMessage(nfo, "system");
			r.type = ChatEntry.Type.SystemInfo;
			return r;
		}

		public static ChatEntry WarningMessage(string nfo)
		{
			var r = BasicMessage(nfo, "system");
			r.type = ChatEntry.Type.SystemWarning;
			return r;
		}

		/// <summary>
		/// These overloads go through string.Format, so a literal brace in format must be doubled
		/// or FormatException is thrown.
		/// </summary>
		public static void Info(string format, params object[] pars)
		{
			Info( string.Format(format, pars) );
		}

		public static void Warning(string format, params object[] pars)
		{
			Warning( string.Format(format, pars) );
		}

		public static void System(string format, params object[] pars)
		{
			System(string.Format(format, pars));
		}

		public static void Info( string msg )
		{
			if( Instance ) {
				Instance.AddChatEntry( InfoMessage( msg ) );
			}
		}

		public static void Warning( string msg )
		{
			if( Instance ) {
				Instance.AddChatEntry( WarningMessage( msg ) );
			}
		}

		public static void System( string msg )
		{
			if( Instance ) {
				Instance.AddChatEntry( SystemMessage( msg ) );
			}
		}

		#endregion

		public void ProcessConsoleInput( string text ) {
			// The untrimmed text is what history stores and compares, so surrounding spaces count.
			var preTrimInput = text;
			try {
				// Null or whitespace-only input returns before anything is recorded in history.
				if( text == null || string.IsNullOrEmpty(text = text.Trim()) ) {
					return;
				}

				// Lines starting with '/' reach the command processor whether the player is alive
				// or not.
				if( text[0] == '/' ) {
					ConsoleCommandProcessor.Process( text );
				} else if(g.Player.IsAlive)
				{//prevent speaking if dead

					CmdSpeak.Fire( g.Player, false, text, false );
				} else	// warn that you're dead
				{
					AddChatEntry(CChat.WarningMessage("the dead don't speak"));
				}

				//store last chat strings, do not store duplicates
				if(m_ChatStringHistoryQueue.Count == 0 || !m_ChatStringHistoryQueue.ElementAt(m_ChatStringHistoryQueue.Count - 1).Equals(preTrimInput))
				{
					// Only an exact repeat of the newest string is skipped: typing "hi", "hi",
					// "x", "hi" stores "hi", "x", "hi". A 21st string pushes out the oldest, and
					// the cursor moves past the newest.
					m_ChatStringHistoryQueue.Enqueue(preTrimInput);
					if(m_ChatStringHistoryQueue.Count > c_ChatStringsStoredCount)
						m_ChatStringHistoryQueue.Dequeue();
					m_CurrActiveHistoryStringIdx = m_ChatStringHistoryQueue.Count;
					// Every new history string rewrites all 20 PlayerPrefs keys.
					StoreChatStringHistory();
				}
				
			}
			catch(Exception e) {
				// Exceptions from command processing, speaking or history storage are logged here
				// and not rethrown.
				Debug.LogException(e);
			}
		}

		public void AddChatEntry(ChatEntry chatEntry) {
			if(Disabled)
				return;

			m_ChatEntryQueue.Enqueue(chatEntry);
			if(m_ChatEntryQueue.Count > CChat.c_MaxStoredEntries) {
				m_ChatEntryQueue.Dequeue();
			}
			// The console is activated unless the HUD is fully hidden, but its history view is
			// refreshed either way.
			if(YGUICanvas.Instance.HUDVisState != YGUICanvas.EHUDState.NothingVisible)
				YGUIConsole.Instance.gameObject.SetActive(true);

			YGUIConsole.Instance.RefreshConsoleHistory();

			// Restarting makes the timer count from the newest entry. With entries added at 0, 1
			// and 2 s, removals happen at 12, 22 and 32 s.
			StopCoroutine("RemoveLastDelayed");
			StartCoroutine("RemoveLastDelayed");

			// Any new entry also resets the history cursor past the newest string.
			m_CurrActiveHistoryStringIdx = m_ChatStringHistoryQueue.Count;
		}

		public void AddInfoMessage(string text) {
			// While the character panel is inactive, the text is only stored; ShowStoredEntries
			// replays it later.
			if(!gui.g.CharPanel.IsActive) {
				m_QeuedEntriesToShow.Add(text);
			}
			else {
				var inf = InfoMessage(text);
				AddChatEntry(inf);
			}
		}

		IEnumerator RemoveLastDelayed() {
			while(m_ChatEntryQueue.Count > 0) {
				yield return YieldersUtil.WaitForSeconds( c_TimeToKeepEntry);
				// Checked again because the queue may have changed during the wait.
				if(m_ChatEntryQueue.Count > 0) {
					m_ChatEntryQueue.Dequeue();
				}
				YGUIConsole.Instance.RefreshConsoleHistory();
			}
		}

		#region Public fuctions

		/// <summary>
		/// Returns the live queue rather than a copy, so callers see later additions and removals.
		/// </summary>
		public Queue<ChatEntry> GetChatEntries() {
			return m_ChatEntryQueue;
		}
		
		/// <summary>
		/// AddInfoMessage queues the text again if the panel is still inactive. The list is copied
		/// and cleared before the loop, so re-added texts stay queued for the next call.
		/// </summary>
		public void ShowStoredEntries() {
			var stored = m_QeuedEntriesToShow.ToList();
			m_QeuedEntriesToShow.Clear();
			foreach(var i in stored) {
				AddInfoMessage(i);
			}
		}
		
		public void RecallNextHistoryString()
		{
			if(m_ChatStringHistoryQueue.Count == 0)
				return;

			// Moves toward newer strings and stops at the newest. With 3 strings and the cursor at
			// 3, the cursor becomes min(2, 4) = 2.
			m_CurrActiveHistoryStringIdx = Mathf.Min(m_ChatStringHistoryQueue.Count - 1, ++m_CurrActiveHistoryStringIdx);

			YGUIConsole.Instance.SetInputText(m_ChatStringHistoryQueue.ElementAt(m_CurrActiveHistoryStringIdx));
		}
		
		public void RecallPrevHistoryString()
		{
			if(m_ChatStringHistoryQueue.Count == 0)
				return;

			// Moves toward older strings and stops at index 0. From the cursor at Count, the first
			// call shows the newest string.
			m_CurrActiveHistoryStringIdx = Mathf.Max(0, --m_CurrActiveHistoryStringIdx);
			
			YGUIConsole.Instance.SetInputText(m_ChatStringHistoryQueue.ElementAt(m_CurrActiveHistoryStringIdx));
		}
		
		#endregion
		
		#region Private functions
		
		void StoreChatStringHistory()
		{
			for(int i = 0; i < CChat.c_ChatStringsStoredCount; ++i)
			{
				if(i < m_ChatStringHistoryQueue.Count)
				{
					// Key 0 holds the oldest string, so the queue order survives a reload.
					PlayerPrefs.SetString("CHAT_HISTORY_" + i, m_ChatStringHistoryQueue.ElementAt(i));
				}
				else
				{
					// Keys past the current count are deleted so an older, longer history cannot
					// reappear on load.
					PlayerPrefs.DeleteKey("CHAT_HISTORY_" + i);
				}
			}
		}
		
		void RetrieveChatStringHistory()
		{
			m_ChatStringHistoryQueue.Clear();
			for(int i = 0; i < CChat.c_ChatStringsStoredCount; ++i)
			{
				var chatString = PlayerPrefs.GetString("CHAT_HISTORY_" + i, string.Empty);
				// Empty slots are skipped, closing any gaps in the keys when loading.
				if(!string.IsNullOrEmpty(chatString))
					m_ChatStringHistoryQueue.Enqueue(chatString);
			}
			m_CurrActiveHistoryStringIdx = m_ChatStringHistoryQueue.Count;
		}
		
		#endregion
	}
}
