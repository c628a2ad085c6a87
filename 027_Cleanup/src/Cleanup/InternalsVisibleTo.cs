using System.Runtime.CompilerServices;

// FileUtils and RegUtils are internal: their rules are tested directly.
[assembly: InternalsVisibleTo("Cleanup.Tests")]
