namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// Whether the main window is on screen, and whether showing it activates it.
    /// </summary>
    public class WindowVisibilityState
    {
        public bool IsOnScreen { get; set; }
        public bool ShouldActivate { get; set; }

        public override string ToString()
        {
            return $"IsOnScreen={IsOnScreen}, ShouldActivate={ShouldActivate}";
        }
    }
}
