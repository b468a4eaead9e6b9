namespace ylands
{
    /// <summary>
    /// Defines provider for terraforming context options
    /// </summary>
    public interface ITerraformingModeProvider
    {
        /// <summary>
        /// Create TerraformingModeContext with filled info
        /// </summary>
        TerraformingModeContext CreateTerraformingContext(Player instigator);
    }
}
