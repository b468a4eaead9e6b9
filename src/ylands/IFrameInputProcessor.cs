namespace ylands
{
    /// <summary>
    /// Defines processors that are able to process runtime \ frame input
    /// independent of the object instance.
    /// </summary>
    public interface IFrameInputProcessor
    {
        bool Process(FrameInput input);
    }
}
