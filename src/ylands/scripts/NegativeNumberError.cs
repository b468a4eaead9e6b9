/*
 * Field error for a negative value, using a fixed message key formatted with the field's name.
 */
using System.Reflection;

namespace ylands.scripts;

public class NegativeNumberError : FieldScriptError
{
    public NegativeNumberError(FieldInfo field, SeverinityType severinity)
        : base(field, severinity, "general.message.gameLogicNegativeValue")
    {
    }
}
