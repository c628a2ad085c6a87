using Xunit;

// The tests share the user's and machine's policy keys, $ICATELEMETRY_SINK and App.Parameters: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
