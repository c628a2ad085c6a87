using Xunit;

// The tests share the registry and the client id file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
