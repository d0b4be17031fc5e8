using BribeLor.Lightweight;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace BribeLor.Lightweight.Tests;

public sealed class LightweightClientTests : IDisposable
{
    private const string Explore = """
        {
          "clientMode": "lightweight_remote",
          "authMode": "signed_session",
          "offlineSimulationSupported": false,
          "includesLocalBackend": false,
          "includesSim": false,
          "includesLlm": false,
          "productVariant": "explore",
          "productId": "bribelor-lab-explore-lightweight",
          "allowedRoles": ["student"],
          "studentViewPreview": false,
          "requiredCapabilities": ["lightweight_remote_authority"],
          "remoteServiceUrl": "https://lab.example.com/"
        }
        """;

    private readonly string appRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public void Dispose()
    {
        if (Directory.Exists(appRoot))
        {
            Directory.Delete(appRoot, true);
        }
    }

    [Fact]
    public void FormOpensTheEditionsWorkspaceUnderItsName()
    {
        WriteRuntimeConfiguration(Explore);

        var configuration = LightweightClientConfiguration.Load(appRoot);
        using var form = new LightweightClientForm(configuration);

        var webView = form.Controls.OfType<WebView2>().Single();
        Assert.Equal("智子数字实验室·探索轻量版", form.Text);
        Assert.Equal(
            "https://lab.example.com/lab/?client_variant=explore&client_mode=lightweight_remote",
            webView.Source!.AbsoluteUri);
        Assert.Equal(configuration.UserDataFolder, webView.CreationProperties!.UserDataFolder);
        Assert.EndsWith(Path.Combine("ExploreLightweight", "WebView2"), configuration.UserDataFolder);
    }

    private void WriteRuntimeConfiguration(string json)
    {
        Directory.CreateDirectory(Path.Combine(appRoot, "configs"));
        File.WriteAllText(Path.Combine(appRoot, "configs", "education.package.runtime.json"), json);
    }
}
