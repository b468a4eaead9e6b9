/*
 * Script definition error whose message is a language key, translated each time ErrorMessage is
 * read.
 */
namespace ylands.scripts;

public class CommonError: ScriptDefinitionError
{
    private string _errorMessage;

    public CommonError(SeverinityType severinity, string errorMessage)
        :base(severinity)
    {
        _errorMessage = errorMessage;
    }
    
    public override string ErrorMessage =>
        LanguageManager.Instance.GetTextValue(_errorMessage, false);

}
