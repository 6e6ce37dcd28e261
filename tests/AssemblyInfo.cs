using Xunit;

// The game keeps its state in statics and singletons, as Unity code does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
