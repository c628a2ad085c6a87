using Xunit;

// The tests share the registry, the session mutex and the flag service setting.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
