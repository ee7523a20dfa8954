using Xunit;

// Tests share static state (settings, registry, the portable marker file): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
