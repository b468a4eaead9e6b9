/*
 * Provides the base class for chat console commands: a lower-cased command word, a description,
 * and a virtual Process that subclasses override to act on an ExecutionContext. The context
 * carries the issuing player and the argument text, and it collects Response values instead of
 * printing them. DisplayMessages later turns each collected Response into a chat entry. Two
 * attributes let a command class be marked as public or as an alias of another command type.
 */
using ylands.cc;
using System;
using System.Collections.Generic;

namespace ylands
{
    public abstract class ConsoleCommand
    {
        public readonly string Command;
        public readonly string Description;
        public bool IsAliased;
        protected ConsoleCommand(string command, string description)
        {
            // Stored lower-cased, so "AddItem" and "additem" give the same Command; a null command
            // throws when ToLower is called.
            this.Command = command.ToLower();
            this.Description = description;
        }
        public virtual void OneTimeInit()
        {
        }
        /// <summary>
        /// This default is reached only when a subclass does not override Process; it logs an error
        /// and adds no response.
        /// </summary>
        public virtual void Process(ConsoleCommand.ExecutionContext context)
        {
            UnityEngine.Debug.LogErrorFormat("Command '{0}' is not implemented. Either implement the command or set it as an alias.", new object[]
			{
				this.Command
			});
        }
        /// <summary>
        /// Holds per-call state. Input holds the argument text, which a command may rewrite before
        /// using it. Responses keeps output in the order it was added.
        /// </summary>
        public class ExecutionContext
        {
            public Player Instigator;
            public string Input;
            public List<ConsoleCommand.Response> Responses = new List<ConsoleCommand.Response>();
            public ExecutionContext()
            {
            }
            public void SystemMessage(string message)
            {
                this.Responses.Add(new ConsoleCommand.Response
                {
                    Type = CChat.ChatEntry.Type.SystemInfo,
                    Text = message
                });
            }
            /// <summary>
            /// Formats through MiscExtensions.Fmt, then adds one SystemInfo response.
            /// </summary>
            public void SystemMessage(string format, params object[] args)
            {
                this.SystemMessage(MiscExtensions.Fmt(format, args));
            }
            public void WarningMessage(string message)
            {
                this.Responses.Add(new ConsoleCommand.Response
                {
                    Type = CChat.ChatEntry.Type.SystemWarning,
                    Text = message
                });
            }
            public void WarningMessage(string format, params object[] args)
            {
                this.WarningMessage(MiscExtensions.Fmt(format, args));
            }
            /// <summary>
            /// It is static and takes a bare list, so it needs no context. Each Response becomes a
            /// basic chat entry whose type is overwritten with the response's type, and entries are
            /// added in list order.
            /// </summary>
            public static void DisplayMessages(List<ConsoleCommand.Response> responses)
            {
                foreach (ConsoleCommand.Response response in responses)
                {
                    CChat.ChatEntry chatEntry = CChat.BasicMessage(response.Text, string.Empty);
                    chatEntry.type = response.Type;
                    global::CSingleton<CChat>.Instance.AddChatEntry(chatEntry);
                }
            }
        }
        public struct Response
        {
            public CChat.ChatEntry.Type Type;
            public string Text;
        }
    }
    public class PublicCommandAttribute : System.Attribute
    {
        public PublicCommandAttribute()
        {
        }
    }
    /// <summary>
    /// Names, as a System.Type, the command class that this one is an alias of.
    /// </summary>
    public class AliasOfAttribute : System.Attribute
    {
        public System.Type Command
        {
            get;
            set;
        }
        public AliasOfAttribute(System.Type command)
        {
            this.Command = command;
        }
    }
}
