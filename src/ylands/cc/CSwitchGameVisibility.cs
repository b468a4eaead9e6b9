/*
 * Command sgw that, on the master only, sets the network game visibility to the
 * NetworkGameVisibility member named by the input.
 */
using ylands.mp;

namespace ylands.cc
{
	internal class CSwitchGameVisibility : ConsoleCommand
	{
		private CSwitchGameVisibility()
            : base("sgw", "set game visibility")
		{
		}
		public override void Process(ConsoleCommand.ExecutionContext context)
		{
			if (g.IsMaster)
			{
				// The input is upper-cased and matched exactly against the enum names. The same
				// index then picks from Values, so Names and Values must stay in the same order.
				int visibilityIndex = ArrayUtility.FindIndex<string>(global::EnumInfo<NetworkGameVisibility>.Names, x => x.Equals(context.Input.ToUpper()));
				if (visibilityIndex == -1)
				{
					context.WarningMessage("{0} is not a visibility mode", new object[]
					{
						context.Input
					});
					return;
				}
				GameVisibility.Instance.CurrentVisibility = global::EnumInfo<NetworkGameVisibility>.Values[visibilityIndex];
				return;
			}
			else
			{
				context.WarningMessage("i don't have the right to do this");
			}
		}
	}
}
