// Stand-in for WPF's System.Windows.Window under Mono (see PresentationFramework.csproj): a window
// that is never shown; code paths that would show one get it only as an optional owner.
namespace System.Windows
{
    public class Window
    {
    }
}
