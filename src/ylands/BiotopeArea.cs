namespace ylands
{
    // Defines the biotope area generation
    //
    // Multiple rules can be applied, and their biome percentages averaged out.
    // In the editor, it should look as a bottom-up list of rules.
    [DataVersion(0)]
    public class BiotopeArea 
    {
        //Rules
        public BiotopeRule[] Rules;
    }
}
