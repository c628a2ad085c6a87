namespace Dazzle.Model
{
    /// <summary>
    /// The start-menu entry of an installer job's app.
    /// </summary>
    public class StartMenuEntry
    {
    }
}
