/*
 * Debug command that changes one of the issuing player's unit states, chosen by index or by
 * upper-cased name. It then reports the resulting current value.
 */
using System;

namespace ylands.cc
{
    internal class CCModState : WorldChangeConsoleCommand
    {
        private CCModState()
            : base("modstate", "mod player state value", 1f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            UnitStateDefinition[] values = YUnitStateDefinitions.Values;
            string[] bits = context.Input.Split(new char[0]);
            float amount;
            if (bits.Length != 2 || !float.TryParse(bits[1], out amount))
            {
                PrintUsage(context);
                return;
            }
            int stateIndex;
            if (int.TryParse(bits[0], out stateIndex))
            {
                // A numeric id must lie in 0..6 inclusive.
                if (stateIndex < 0 || stateIndex >= 7)
                {
                    PrintUsage(context);
                    return;
                }
            }
            else
            {
                bits[0] = bits[0].ToUpper();
                // The upper-cased input must equal a definition's Name exactly; its position in
                // values becomes the state index.
                int nameIndex = Array.FindIndex<UnitStateDefinition>(values, (UnitStateDefinition x) => x.Name.Equals(bits[0]));
                if (nameIndex == -1)
                {
                    PrintUsage(context);
                    return;
                }
                stateIndex = nameIndex;
            }
            // The change is flushed before the current value is read back for the message.
            context.Instigator.UModStateValue(stateIndex, amount);
            Entity.FlushPropertyChanges(context.Instigator);
            context.SystemMessage(values[stateIndex].Name + "=" + context.Instigator.GetStateValue(stateIndex).Current);
        }
        private void PrintUsage(ConsoleCommand.ExecutionContext context)
        {
            context.WarningMessage("usage: /modstate|ms state_id|state_name mod_value");
        }
    }
}
