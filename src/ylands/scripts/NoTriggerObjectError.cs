/*
 * Field error with a fixed message key, formatted with the field's name and given severity.
 */
using System.Reflection;

namespace ylands.scripts;

public class NoTriggerObjectError : FieldScriptError
{
    public NoTriggerObjectError(FieldInfo field, SeverinityType severinity)
        : base(field, severinity, "general.message.gameLogicNegativeValue")
    {
    }
}
