/*
 * Marks a field for the reference editor as a spawn definition ID.
 */
namespace ylands
{
    public class SpawnDefinitionIDAttribute : ReferenceEditorAttribute
    {

    }
}
