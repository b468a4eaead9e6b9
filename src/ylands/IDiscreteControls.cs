namespace ylands
{
    /// <summary>
    /// A collection of methods that provide results for possible player actions done by the user.
    /// </summary>
    public interface IDiscreteControls
    {
        /// <summary>
        /// Inits the frame.
        /// </summary>
        /// <param name="input">The input.</param>
        void InitFrame(FrameInput input);

        /// <summary>
        /// Move command - left/right
        /// </summary>
        /// <param name="input">The input.</param>
        bool MoveLeft(FrameInput input);

        /// <summary>
        /// The move right
        /// </summary>
        /// <param name="input">The input.</param>
        bool MoveRight(FrameInput input);

        /// <summary>
        /// The move forward down
        /// </summary>
        /// <param name="input">The input.</param>
        bool MoveForwardDown(FrameInput input);

        /// <summary>
        /// The move forward
        /// </summary>
        /// <param name="input">The input.</param>
        bool MoveForward(FrameInput input);

        /// <summary>
        /// The move forward end
        /// </summary>
        /// <param name="input">The input.</param>
        bool MoveForwardEnd(FrameInput input);

        /// <summary>
        /// The move back down
        /// </summary>
        /// <param name="input">The input.</param>
        bool MoveBackDown(FrameInput input);

        /// <summary>
        /// The move back
        /// </summary>
        /// <param name="input">The input.</param>
        bool MoveBack(FrameInput input);

        /// <summary>
        /// The move back end
        /// </summary>
        /// <param name="input">The input.</param>
        bool MoveBackEnd(FrameInput input);

        /// <summary>
        /// Breaks the mount.
        /// </summary>
        /// <param name="input">Input.</param>
        bool BreakMount(FrameInput input);

        /// <summary>
        /// Moves the mount faster.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="mount">The mount.</param>
        /// <param name="autorun">Determines whether autorun option is currently on.</param>
        /// <returns>True if mounts moves faster otherwise false.</returns>
        bool MoveMountFaster(FrameInput input, MountModule mount, bool autorun);

        /// <summary>
        /// Moves the mount slower.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <param name="mount">The mount.</param>
        /// <param name="autorun">Determines whether autorun option is currently on.</param>
        /// <returns>True if mounts moves slower otherwise false.</returns>
        bool MoveMountSlower(FrameInput input, MountModule mount, bool autorun);
    }
}
