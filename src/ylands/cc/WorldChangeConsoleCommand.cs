using ylands.mp;
using ylands.persistence;

namespace ylands.cc
{
	/// <summary>
	/// Base for commands that change the world. The master changes the state itself; a client
	/// sends the command to the master as a request, and the master runs it for that client's
	/// player when the player's privilege allows it.
	/// </summary>
	internal abstract class WorldChangeConsoleCommand : ConsoleCommand
	{
		public readonly float Requiredprivilege;

		protected WorldChangeConsoleCommand(string command, string description, float requiredPrivilege)
			: base(command, description)
		{
			this.Requiredprivilege = requiredPrivilege;
		}

		/// <summary>
		/// Runs on the master only.
		/// </summary>
		protected abstract void ChangeState(ConsoleCommand.ExecutionContext context);

		public override void Process(ConsoleCommand.ExecutionContext context)
		{
			if (g.IsMaster)
			{
				this.ChangeState(context);
			}
			else if (PlayerPrivilege.Get(context.Instigator) < this.Requiredprivilege)
			{
				context.WarningMessage("I don't have the right to do that");
			}
			else
			{
				WorldChangeConsoleCommand.CommandExecutionRequest.Send(this.Command, context.Input);
			}
		}

		/// <summary>
		/// A client's command, run on the master for the sending connection's player.
		/// </summary>
		public sealed class CommandExecutionRequest : ClientToServerMessage
		{
			public string Command;
			public string Input;

			public static void Send(string command, string input)
			{
				ClientToServerMessage.Send(new CommandExecutionRequest { Command = command, Input = input });
			}

			public override void ProcessOnServer(ServerToClientConnection sender)
			{
				WorldChangeConsoleCommand processor = ConsoleCommandProcessor.GetCommandProcessor(this.Command) as WorldChangeConsoleCommand;
				if (processor == null || sender.Player == null)
				{
					return;
				}
				ConsoleCommand.ExecutionContext context = new ConsoleCommand.ExecutionContext
				{
					Instigator = sender.Player,
					Input = this.Input,
				};
				// The master checks the privilege again: the client's own check is not trusted.
				if (PlayerPrivilege.Get(sender.Player) < processor.Requiredprivilege)
				{
					context.WarningMessage("I don't have the right to do that");
				}
				else
				{
					processor.ChangeState(context);
				}
				CommandExecutionResponse.Send(sender, context.Responses);
			}

			protected override void DoDeserialize(BinaryDeserializer d)
			{
				this.Command = d.ReadString();
				this.Input = d.ReadString();
			}

			protected override void DoSerialize(BinarySerializer s)
			{
				s.Write(this.Command);
				s.Write(this.Input);
			}
		}

		/// <summary>
		/// The replies of a requested command, shown in the requesting client's chat.
		/// </summary>
		public sealed class CommandExecutionResponse : ServerToClientMessage
		{
			public System.Collections.Generic.List<ConsoleCommand.Response> Responses = new System.Collections.Generic.List<ConsoleCommand.Response>();

			public static void Send(ServerToClientConnection target, System.Collections.Generic.List<ConsoleCommand.Response> responses)
			{
				ServerToClientMessage.Send(target, new CommandExecutionResponse { Responses = responses });
			}

			public override void ProcessOnClient(ClientGameState context)
			{
				ConsoleCommand.ExecutionContext.DisplayMessages(this.Responses);
			}

			protected override void DoDeserialize(BinaryDeserializer d)
			{
				int count = d.ReadInt();
				for (int i = 0; i < count; i++)
				{
					this.Responses.Add(new ConsoleCommand.Response
					{
						Type = (CChat.ChatEntry.Type)d.ReadInt(),
						Text = d.ReadString()
					});
				}
			}

			protected override void DoSerialize(BinarySerializer s)
			{
				s.Write(this.Responses.Count);
				foreach (ConsoleCommand.Response r in this.Responses)
				{
					s.Write((int)r.Type);
					s.Write(r.Text);
				}
			}
		}
	}
}
