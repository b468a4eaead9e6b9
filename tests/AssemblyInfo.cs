// The game keeps its caches and singletons in static state, so test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
