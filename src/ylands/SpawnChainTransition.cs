namespace ylands
{
    /// <summary>
    /// What happens when a spawn chain link reacts to an event: the link it turns into (none just
    /// destroys the entity), the particles played and the flags.
    /// </summary>
    public struct SpawnChainTransition
    {
        public SpawnChainLink Target;
        public SpawnChainTransitionFlags Flags;
        public PrefabReference Particles;

        public bool SpawnDrop { get { return (Flags & SpawnChainTransitionFlags.SpawnDrop) != 0; } }

        public bool RetainHp { get { return (Flags & SpawnChainTransitionFlags.RetainHp) != 0; } }

        public bool Fade { get { return (Flags & SpawnChainTransitionFlags.Fade) != 0; } }
    }
}
