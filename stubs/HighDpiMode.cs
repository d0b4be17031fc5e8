// Stand-in for .NET's Application.SetHighDpiMode and HighDpiMode, which net48 and Mono's Windows
// Forms lack. Mono has no DPI mode to set, so the call sets nothing and returns false, as the real
// one does when it cannot set the mode.
namespace System.Windows.Forms;

internal enum HighDpiMode
{
    SystemAware
}

internal static class HighDpiModeApplicationExtensions
{
    extension(Application)
    {
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
    }
}
