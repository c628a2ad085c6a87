using System.Runtime.CompilerServices;

// 025's EngineUI code uses this library's Obrotro.Utilities.DisplayInfo, which is internal.
[assembly: InternalsVisibleTo("Obrotro.EngineUI.App")]
