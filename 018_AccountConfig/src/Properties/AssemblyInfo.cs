using System.Runtime.CompilerServices;

// The tests check the GACS flow's internal decisions directly.
[assembly: InternalsVisibleTo("AccountConfig.Tests")]
