/*
 * Loads the client configuration from the application's base directory and opens the main window
 * with it; a missing or invalid configuration file instead shows its message in an error box and
 * exits.
 */
using BribeLor.Lightweight;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        LightweightClientConfiguration configuration;
        try
        {
            configuration = LightweightClientConfiguration.Load(AppContext.BaseDirectory);
        }
        catch (Exception exception) when (exception is FileNotFoundException or InvalidDataException)
        {
            MessageBox.Show(exception.Message, "无法启动", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        Application.Run(new LightweightClientForm(configuration));
    }
}
