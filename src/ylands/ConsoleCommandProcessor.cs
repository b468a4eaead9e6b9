/*
 * Turns a typed line such as "/give sword" into a call on a registered ConsoleCommand, and builds
 * that registry by reflection. The static constructor runs LoadProcessors once, which fills two
 * maps: command name to instance, used for dispatch, and instance to name, used for OneTimeInit
 * and the command list. Process strips the leading character, lowercases the name, looks it up,
 * and routes the command's responses either to the local chat UI or, without a UI, to the server
 * monitor as "say" messages. Outcomes are reported to Analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ylands.mp;

namespace ylands
{
	/// <summary>
	/// Command processor. Finds and instantiates available ConsoleCommand-derived classes
	/// </summary>
	public static class ConsoleCommandProcessor
	{
		private static readonly char[] WHITESPACE = new char[] {' ', '\t', '\n'};

		/// <summary>
		/// Lookup used by Process, keyed by the name the command reports; a later type with the
		/// same name overwrites an earlier one.
		/// </summary>
		private static Dictionary<string, ConsoleCommand> _command2Processor;
		/// <summary>
		/// Reverse map holding every registered instance, so it drives OneTimeInit and the cmdlist
		/// output; SetCommandProcessor does not add to it.
		/// </summary>
		private static Dictionary<ConsoleCommand, string> _processor2Command;

		static ConsoleCommandProcessor()
		{
			LoadProcessors();
		}

		/// <summary>
		/// Run a command
		/// </summary>
		/// <param name="input">Input.</param>
		public static void Process(string input)
		{
			// <command> [args]
			int where = input.IndexOfAny(WHITESPACE);
			
			string command;
			string rawInput;
			if (where == -1)
			{
				// The first character (the prefix such as '/') is always dropped; "/help" gives
				// "help" with empty arguments.
				command = input.Substring(1);
				rawInput = string.Empty;
			}
			else
			{
				// Example "/Give sword": where is 5, the command is "Give" (lowercased below) and
				// rawInput is " sword", which TrimStart with an empty array turns into "sword".
				command = input.Substring(1, where-1);
				rawInput = input.Substring(where).TrimStart(new char[0]);
			}
			
			command = command.ToLower();
			
			ConsoleCommand processor = GetCommandProcessor(command);
			if (processor == null)
			{
				CChat.Warning("Unrecognized command '{0}'. /{1} prints available commands".Fmt(command, CCCMDList.COMMAND));
				Analytics.ReportCommandExecution(command, false);
				return;
			}
			
			try
			{
				// Responses are collected on the context during Process and only emitted
				// afterwards, below.
				ConsoleCommand.ExecutionContext context = new ConsoleCommand.ExecutionContext
				{
					Instigator = g.Player != null ? g.Player : null,
					Input = rawInput,
				};
				
				processor.Process(context);
				
				if (g.WithUi)
				{
					ConsoleCommand.ExecutionContext.DisplayMessages(context.Responses);
				}
				else
				{
					// On the server, do not display them as local messages.
					foreach (ConsoleCommand.Response r in context.Responses)
					{
						ServerMonitorMessage resp = new ServerMonitorMessage();
						ServerMonitorMessage.Command c = resp.AddCommand("say");
						c.AddParameter("text", r.Text);
						ServerMonitorBridge.SendMessage(resp);
					}
				}
				
				
				// Reached only if Process and response delivery did not throw; the catch path
				// reports nothing to Analytics.
				Analytics.ReportCommandExecution(command, true);
			}
			catch (Exception e)
			{
				// exception occurred processing this command
				if (g.WithUi)
				{
					CChat.Warning("Error in command processing");
				}
				else
				{
					ServerMonitorMessage resp = new ServerMonitorMessage();
					ServerMonitorMessage.Command c = resp.AddCommand("say");
					c.AddParameter("text", "Error in processing command");
					ServerMonitorBridge.SendMessage(resp);
				}
				
				UnityEngine.Debug.LogError("error processing command "+input + " " + e);
				UnityEngine.Debug.LogException(e);
			}
		}
		
		public static void SetCommandProcessor(ConsoleCommand commandProcessor)
		{
			LoadProcessors();
			// Replaces or adds the dispatch entry for this name only, so cmdlist and OneTimeInit
			// never see this instance.
			_command2Processor[commandProcessor.Command] = commandProcessor;
		}
		
		public static ConsoleCommand GetCommandProcessor(string command)
		{
			ConsoleCommand processor;
			_command2Processor.TryGetValue(command, out processor);
			return processor;
		}
		
		/// <summary>
		/// Instantiates the processors and connects command -> processor relationships
		/// </summary>
		public static void LoadProcessors()
		{
			// The null check makes every call after the first a no-op, so SetCommandProcessor can
			// call this freely.
			if (_command2Processor == null)
			{
				_command2Processor = new Dictionary<string, ConsoleCommand>();
				_processor2Command = new Dictionary<ConsoleCommand, string>();
				
				// if set to true, do not filter out non-public commands
				bool pickUpPublicCommandsOnly = false;
				
				// With the AllowDevCommands setting true every concrete ConsoleCommand is loaded;
				// otherwise only types carrying PublicCommandAttribute (inherited search) pass the
				// check below.
				if (GameConfig.GetBool("AllowDevCommands", false))
				{
					pickUpPublicCommandsOnly = true;
				}
				
				// Find all classes that are derived from ConsoleCommand and create instances. Ugly? Yes. Works? Yes.
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					foreach (Type t in asm.GetLoadableTypes())
					{
						if (!t.IsAbstract && typeof(ConsoleCommand).IsAssignableFrom(t))
						{
							if (!pickUpPublicCommandsOnly &&
							    !t.HasAttribute<PublicCommandAttribute>(true)
							   )
							{
								continue;
							}
							
							try
							{
								// For an alias type, an instance of the alias is made only to read
								// its command name; the instance actually registered is a new
								// instance of the aliased target type, flagged IsAliased so
								// cmdlist can hide it.
								AliasOfAttribute alias = t.GetAttribute<AliasOfAttribute>();
								Type commandType = alias != null ? alias.Command : t;
								ConstructorInfo ctor = t.GetEmptyArgumentConstructor();
								ConsoleCommand processor = ctor.Invoke(null) as ConsoleCommand;
								ConstructorInfo ctor2 = commandType.GetEmptyArgumentConstructor();
								ConsoleCommand processor2 = ctor2.Invoke(null) as ConsoleCommand;
								
								processor2.IsAliased = alias != null ? true : false;

								string command = processor.Command;
								_processor2Command[processor2] = command;
								_command2Processor[command] = processor2;
							}
							catch (Exception e)
							{
								UnityEngine.Debug.LogError("Unable to create a ConsoleCommand instance of class " + t.Name + "\n" + e);
							}
						}
					}
				}
				
				// Runs after all types are registered, so cmdlist's OneTimeInit sees the complete
				// map; one failing init is logged and does not stop the rest.
				foreach (ConsoleCommand processor in _processor2Command.Keys)
				{
					try
					{
						processor.OneTimeInit();
					}
					catch (Exception e)
					{
						UnityEngine.Debug.LogError("error occurred while executing handler " + processor.Command + " " + e);
					}
				}
			}
		}
		
		/// <summary>
		/// Lists all commands
		/// </summary>
		[PublicCommand]
		private class CCCMDList : ConsoleCommand
		{
			/// <summary>
			/// The command text
			/// </summary>
			public const string COMMAND = "cmdlist";

			/// <summary>
			/// Text built once in OneTimeInit and returned unchanged by every Process call.
			/// </summary>
			private string dump;

			private CCCMDList() : base(COMMAND, "print this list")
			{
			}

			public override void OneTimeInit()
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				
				List<Tuple<string, string>> internalList = new List<Tuple<string, string>>();
				// Names are padded to two columns past the longest name; if "cmdlist" (7) were
				// longest, width is 9 and it gets 2 spaces. The map cannot be empty here because
				// this instance is in it.
				int maxCommandLen = 2 + _processor2Command.Values.Select(x => x.Length).Max();
				
				bool showOnlyPublicCommands = true;
				
				// loop through loaded command processors
				if (showOnlyPublicCommands)
				{
					foreach (KeyValuePair<ConsoleCommand, string> p in _processor2Command)
					{
						// skip aliased commands
						if (p.Key.IsAliased) continue;
						
						sb.Length = 0;
						sb.Append(p.Value).Append(' ', maxCommandLen - p.Value.Length).Append(p.Key.Description).Append('\n');
						internalList.Add(new Tuple<string, string>(p.Value, sb.ToString()));
					}
				}
				else
				{
					// keep only public commands
					foreach (KeyValuePair<ConsoleCommand, string> p in _processor2Command)
					{
						Type t = p.Key.GetType();
						
						// skip aliased commands
						if (t.HasAttribute<AliasOfAttribute>()) continue;

						if (t.HasAttribute<PublicCommandAttribute>())
						{
							sb.Length = 0;
							sb.Append(p.Value).Append(' ', maxCommandLen - p.Value.Length).Append(p.Key.Description).Append('\n');
							internalList.Add(new Tuple<string, string>(p.Value, sb.ToString()));
						}
					}
				}
				
				// Lines are ordered by command name, not by load order.
				internalList.SortBy(x => x.first);
				
				sb.Length = 0;
				sb.Append("Available commands:\n");
				for (int i = 0; i < internalList.Count; i++)
				{
					sb.Append(internalList[i].second);
				}
				
				dump = sb.ToString();
			}

			public override void Process(ConsoleCommand.ExecutionContext context)
			{
				context.SystemMessage(dump);
			}
		}
	}
}
