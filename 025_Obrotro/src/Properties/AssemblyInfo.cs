using System.Runtime.CompilerServices;

// The tests play the application's part: they set the launch parameters (App.Parameters).
[assembly: InternalsVisibleTo("Obrotro.EngineUI.App.Tests")]
