using Xunit;

// The engine stand-in's world is static: test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
