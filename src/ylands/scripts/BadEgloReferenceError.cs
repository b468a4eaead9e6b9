/*
 * Field error that shows the general game logic error message, formatted with the field's name.
 */
using System.Reflection;

namespace ylands.scripts;

public class BadEgloReferenceError : FieldScriptError
{
    public BadEgloReferenceError(FieldInfo field, SeverinityType severinity)
        : base(field, severinity, "general.message.gameLogicError")
    {
    }
}
