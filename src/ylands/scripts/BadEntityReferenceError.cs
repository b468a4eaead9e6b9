/*
 * Field error for a bad entity reference, using a fixed message key formatted with the field's
 * name.
 */
using System.Reflection;

namespace ylands.scripts;

public class BadEntityReferenceError : FieldScriptError
{
    public BadEntityReferenceError(FieldInfo field, SeverinityType severinity)
        : base(field, severinity, "general.message.badEntityReferenceError")
    {
    }
}
