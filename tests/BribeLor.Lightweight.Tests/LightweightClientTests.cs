/*
 * Tests that LightweightClientConfiguration.Load accepts valid runtime files and throws on bad
 * ones, and that the form opens the edition's workspace. Each test writes JSON to
 * configs/education.package.runtime.json under a random temporary root. xUnit builds a new class
 * instance per test, so each test gets its own root, and Dispose removes it.
 */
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

    /// <summary>
    /// Derives the popular_science edition from Explore by changing its variant and product id and
    /// by allowing both student and teacher roles.
    /// </summary>
    private static readonly string PopularScience = Explore
        .Replace("\"explore\"", "\"popular_science\"")
        .Replace("explore-lightweight", "science-lightweight")
        .Replace("[\"student\"]", "[\"student\", \"teacher\"]");

    private readonly string appRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    /// <summary>
    /// Most entries change one value of a valid file: full mode, an included LLM, a miscased
    /// variant, a teacher role on explore, a duplicate student role, a string boolean, a wrong
    /// capability, plain http, an IP host, a renamed or numeric URL, or a blank display name. The
    /// rest are a non-object root and truncated JSON.
    /// </summary>
    public static TheoryData<string> InvalidFiles => new()
    {
        Explore.Replace("\"lightweight_remote\",", "\"full\","),
        Explore.Replace("\"includesLlm\": false", "\"includesLlm\": true"),
        Explore.Replace("\"explore\"", "\"Explore\""),
        Explore.Replace("[\"student\"]", "[\"student\", \"teacher\"]"),
        PopularScience.Replace("\"teacher\"]", "\"student\"]"),
        Explore.Replace("\"studentViewPreview\": false", "\"studentViewPreview\": \"false\""),
        Explore.Replace("lightweight_remote_authority", "remote"),
        Explore.Replace("https://lab", "http://lab"),
        Explore.Replace("lab.example.com", "127.0.0.1"),
        Explore.Replace("\"remoteServiceUrl\"", "\"serviceUrl\""),
        Explore.Replace("\"https://lab.example.com/\"", "5"),
        "[]",
        Explore.TrimEnd('}'),
        Explore.Replace("\"clientMode\"", "\"productDisplayName\": \" \", \"clientMode\""),
    };

    /// <summary>
    /// The existence check covers tests that never wrote a file, such as the missing-file test.
    /// </summary>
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
        // Explore sets no productDisplayName, so the title is the edition's default name. The
        // workspace URI is the service URL plus /lab/, with the variant and mode as query
        // parameters.
        Assert.Equal("智子数字实验室·探索轻量版", form.Text);
        Assert.Equal(
            "https://lab.example.com/lab/?client_variant=explore&client_mode=lightweight_remote",
            webView.Source!.AbsoluteUri);
        Assert.Equal(configuration.UserDataFolder, webView.CreationProperties!.UserDataFolder);
        // The form passes the configuration's user-data folder through unchanged, and that folder
        // sits in an edition-specific path.
        Assert.EndsWith(Path.Combine("ExploreLightweight", "WebView2"), configuration.UserDataFolder);
    }

    [Fact]
    public void LoadRefusesAMissingFile()
    {
        // Nothing is written first, so appRoot and its configuration file do not exist.
        Assert.Throws<FileNotFoundException>(() => LightweightClientConfiguration.Load(appRoot));
    }

    [Theory]
    [MemberData(nameof(InvalidFiles))]
    public void LoadRefusesAnInvalidFile(string json)
    {
        WriteRuntimeConfiguration(json);

        Assert.Throws<InvalidDataException>(() => LightweightClientConfiguration.Load(appRoot));
    }

    [Fact]
    public void LoadTakesAByteOrderMarkAndTheFilesDisplayName()
    {
        // A leading byte order mark must not break parsing, and a non-blank productDisplayName
        // replaces the default name.
        WriteRuntimeConfiguration("\uFEFF" + PopularScience.Replace(
            "\"clientMode\"", "\"productDisplayName\": \"科普课堂\", \"clientMode\""));

        var configuration = LightweightClientConfiguration.Load(appRoot);

        Assert.Equal("科普课堂", configuration.ProductDisplayName);
        Assert.Equal("/science/", configuration.WorkspaceUri.AbsolutePath);
    }

    private void WriteRuntimeConfiguration(string json)
    {
        // This also creates appRoot itself on first use.
        Directory.CreateDirectory(Path.Combine(appRoot, "configs"));
        File.WriteAllText(Path.Combine(appRoot, "configs", "education.package.runtime.json"), json);
    }
}
