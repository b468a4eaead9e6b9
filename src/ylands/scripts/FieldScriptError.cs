/*
 * Script definition error tied to one field: the message, looked up by key, is formatted with the
 * translated name of that field.
 */
using System.Reflection;

namespace ylands.scripts;

public class FieldScriptError : ScriptDefinitionError
{
    private FieldInfo _field;
    private string _errorMessage;

    public FieldScriptError(FieldInfo field, SeverinityType severinity, string errorMessage)
        : base(severinity)
    {
        _field = field;
        _errorMessage = errorMessage;
    }

    public override string ErrorMessage
    {
        get
        {
            bool missing;

            var fieldName = g.LangManager.GetScriptTr(ScriptUtil.GetTranslatableFieldStringID(_field, ScriptUtil.StringType.Name), out missing);
            // The translated text's {0} placeholder receives the field name.
            return string.Format(LanguageManager.Instance.GetTextValue(_errorMessage, false), fieldName);
        }
    }
}
