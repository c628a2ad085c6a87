using Xunit;

// The tests share the user's Desktop Viewer registry key (and its ConfigFilePath): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
