/// <summary>
/// Process-wide Windows Forms settings for the education client.
/// </summary>
internal static class ApplicationConfiguration
{
    /// <summary>
    /// Must run before any form is created, because SetCompatibleTextRenderingDefault throws after
    /// a window exists.
    /// </summary>
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}
