namespace ylands
{
    /// <summary>
    /// Interface for Entity fade manager.
    /// </summary>
    public interface IEntityFade
    {
        /// <summary>
        /// Gets the target entity.
        /// </summary>
        CEntityScript Target { get; }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Gets or sets the fade factor.
        /// </summary>
        float FadeFactor { get; set; }

    }
}
