namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// The grids of the main window that hold views.
    /// </summary>
    public enum Grids
    {
        MainGrid,
        LoginGrid
    }
}
