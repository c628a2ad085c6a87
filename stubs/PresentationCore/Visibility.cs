// Stand-in for WPF's System.Windows.Visibility under Mono (see PresentationCore.csproj).
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}
