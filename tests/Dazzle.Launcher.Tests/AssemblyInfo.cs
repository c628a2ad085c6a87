using Xunit;

// The launcher's handlers, the progress boxes and the session manager's state folder are
// process-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
