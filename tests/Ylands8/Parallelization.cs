using Xunit;

// The game runs on one thread and keeps its caches and singletons in static state (type serializers,
// config variables, the command table), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
