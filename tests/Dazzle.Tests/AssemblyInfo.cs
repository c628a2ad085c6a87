using Xunit;

// The tests share the user's registry (the Sites key the program loads every store from).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
