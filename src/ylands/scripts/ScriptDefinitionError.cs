/*
 * Base for script definition errors: each carries a severity, warning or error, that can be
 * changed after construction, and subclasses supply the message.
 */
namespace ylands.scripts;

public abstract class ScriptDefinitionError
{
    public enum SeverinityType
    {
        Warning,
        Error
    }

    public abstract string ErrorMessage { get; }

    private SeverinityType _severinity;

    public ScriptDefinitionError(SeverinityType severinity)
    {
        _severinity = severinity;
    }

    public SeverinityType Severinity
    {
        get => _severinity;
        set => _severinity = value;
    }
}
