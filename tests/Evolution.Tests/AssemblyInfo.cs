using Xunit;

// The engine stand-in is one static world: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
