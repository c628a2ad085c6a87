using Xunit;

// The tests share the registry (stores, settings) and the browser helper's channel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
