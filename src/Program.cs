using BribeLor.Lightweight;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        var configuration = LightweightClientConfiguration.Load(AppContext.BaseDirectory);
        Application.Run(new LightweightClientForm(configuration));
    }
}
