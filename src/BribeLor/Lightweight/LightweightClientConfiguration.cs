/*
 * Reads the runtime JSON from the package's configs folder and checks it against a built-in
 * product contract chosen by its productVariant. The result is the workspace URI, display name,
 * product id, variant and a per-product WebView2 data folder. Load runs the Require and Read
 * helpers in turn, and any mismatch throws InvalidDataException. Parse, missing-key and wrong-kind
 * errors raised inside the try block are also rethrown as InvalidDataException, with the original
 * as the inner exception.
 */
using System.Linq;
using System.Text.Json;

namespace BribeLor.Lightweight;

internal sealed record LightweightClientConfiguration(
    Uri WorkspaceUri,
    string ProductDisplayName,
    string ProductId,
    string ProductVariant,
    string UserDataFolder)
{
    /// <summary>
    /// Keys are compared ordinally, so a variant must match exactly, e.g. "Explore" is rejected.
    /// Each contract fixes the productId, roles and preview flag the file must declare.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, ProductContract> ProductContracts =
        new Dictionary<string, ProductContract>(StringComparer.Ordinal)
        {
            ["explore"] = new(
                ProductId: "bribelor-lab-explore-lightweight",
                DisplayName: "智子数字实验室·探索轻量版",
                AllowedRoles: new[] { "student" },
                StudentViewPreview: false,
                UserDataFolder: "ExploreLightweight",
                WorkspacePath: "/lab/"),
            ["inspire"] = new(
                ProductId: "bribelor-lab-inspire-lightweight",
                DisplayName: "智子数字实验室·启示轻量版",
                AllowedRoles: new[] { "teacher" },
                StudentViewPreview: true,
                UserDataFolder: "InspireLightweight",
                WorkspacePath: "/lab/"),
            ["popular_science"] = new(
                ProductId: "bribelor-lab-science-lightweight",
                DisplayName: "智子数字实验室·科普",
                AllowedRoles: new[] { "student", "teacher" },
                StudentViewPreview: false,
                UserDataFolder: "PopularScienceLightweight",
                WorkspacePath: "/science/")
        };

    public static LightweightClientConfiguration Load(string appRoot)
    {
        // 运行配置必须固定位于发布包 configs 目录内；客户端不得接受由启动参数或用户环境变量指定的服务地址。
        var runtimeConfigurationPath = Path.Combine(appRoot, "configs", "education.package.runtime.json");
        if (!File.Exists(runtimeConfigurationPath))
        {
            throw new FileNotFoundException("轻量桌面端缺少受控运行配置。", runtimeConfigurationPath);
        }

        try
        {
            // Strips a leading byte-order-mark character if the text still carries one, so the
            // parser does not see it before the JSON.
            using var document = JsonDocument.Parse(File.ReadAllText(runtimeConfigurationPath).TrimStart('\uFEFF'));
            var root = document.RootElement;
            // The fixed mode and capability flags are checked before the variant lookup. The four
            // Require False checks also fail when the property is absent.
            RequireString(root, "clientMode", "lightweight_remote");
            RequireString(root, "authMode", "signed_session");
            RequireFalse(root, "offlineSimulationSupported");
            RequireFalse(root, "includesLocalBackend");
            RequireFalse(root, "includesSim");
            RequireFalse(root, "includesLlm");

            var productVariant = ReadRequiredString(root, "productVariant");
            if (!ProductContracts.TryGetValue(productVariant, out var productContract))
            {
                throw new InvalidDataException("轻量桌面端产品变体无效。");
            }

            // These checks run only after the variant resolves, so productId, roles and preview
            // flag must all agree with that one contract.
            RequireString(root, "productId", productContract.ProductId);
            RequireRoles(root, productContract.AllowedRoles);
            RequireBoolean(root, "studentViewPreview", productContract.StudentViewPreview);
            // The array must contain the exact string at least once; other entries and duplicates
            // are ignored.
            if (!root.TryGetProperty("requiredCapabilities", out var capabilities)
                || capabilities.ValueKind != JsonValueKind.Array
                || !capabilities.EnumerateArray().Any(item =>
                    item.ValueKind == JsonValueKind.String
                    && item.GetString() == "lightweight_remote_authority"))
            {
                throw new InvalidDataException("轻量桌面端缺少远程权威能力声明。");
            }

            // A missing property throws KeyNotFoundException and a non-string, non-null value
            // throws InvalidOperationException on GetString. The catch below wraps both. A JSON
            // null becomes an empty string and fails TryCreate.
            var remoteServiceUrl = root.GetProperty("remoteServiceUrl");
            if (!Uri.TryCreate(remoteServiceUrl.GetString() ?? string.Empty, UriKind.Absolute, out var serviceUri)
                || serviceUri.Scheme != Uri.UriSchemeHttps
                || serviceUri.IsLoopback)
            {
                throw new InvalidDataException("轻量桌面端服务地址必须是非回环 HTTPS 地址。");
            }

            // An absent or null name falls back to the contract's name, but a blank string throws.
            var productDisplayName = ReadOptionalString(root, "productDisplayName")
                ?? productContract.DisplayName;
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // For the explore variant this gives
            // <LocalAppData>\bribelor\DigitalLab\ExploreLightweight\WebView2, so each product
            // keeps separate browser data.
            var userDataFolder = Path.Combine(
                localAppData, "bribelor", "DigitalLab", productContract.UserDataFolder, "WebView2");
            return new LightweightClientConfiguration(
                new UriBuilder(new Uri(serviceUri, productContract.WorkspacePath))
                {
                    Query = $"client_variant={Uri.EscapeDataString(productVariant)}&client_mode=lightweight_remote"
                }.Uri,
                productDisplayName,
                productContract.ProductId,
                productVariant,
                userDataFolder);
        }
        catch (Exception exception) when (exception is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            throw new InvalidDataException("轻量桌面端运行配置无效。", exception);
        }
    }

    /// <summary>
    /// Requires an ordinal, case-sensitive match; an absent or blank value fails inside
    /// ReadRequiredString first.
    /// </summary>
    private static void RequireString(JsonElement root, string propertyName, string expected)
    {
        if (!string.Equals(ReadRequiredString(root, propertyName), expected, StringComparison.Ordinal))
        {
            throw new InvalidDataException($"轻量桌面端配置字段 {propertyName} 无效。");
        }
    }

    /// <summary>
    /// Whitespace-only values count as missing, so the returned string is never null or blank.
    /// </summary>
    private static string ReadRequiredString(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var value)
            || value.ValueKind != JsonValueKind.String
            || string.IsNullOrWhiteSpace(value.GetString()))
        {
            throw new InvalidDataException($"轻量桌面端配置字段 {propertyName} 无效。");
        }

        return value.GetString()!;
    }

    /// <summary>
    /// Returns null for absent or JSON null, but throws for a non-string or blank value rather than
    /// ignoring it.
    /// </summary>
    private static string? ReadOptionalString(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var value) || value.ValueKind == JsonValueKind.Null)
        {
            return null;
        }

        if (value.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(value.GetString()))
        {
            throw new InvalidDataException($"轻量桌面端配置字段 {propertyName} 无效。");
        }

        return value.GetString();
    }

    /// <summary>
    /// The length check counts every array element, including non-strings, and the comparison
    /// ignores order. For example, ["teacher","student"] passes for inspire's opposite order. With
    /// expected [student, teacher], ["student",1] fails on the sequence and ["student","student"]
    /// fails as well.
    /// </summary>
    private static void RequireRoles(JsonElement root, IReadOnlyList<string> expectedRoles)
    {
        if (!root.TryGetProperty("allowedRoles", out var roles)
            || roles.ValueKind != JsonValueKind.Array)
        {
            throw new InvalidDataException("轻量桌面端配置字段 allowedRoles 无效。");
        }

        var actual = roles.EnumerateArray().ToArray();

        if (actual.Length != expectedRoles.Count
            || !actual
                .Where(item => item.ValueKind == JsonValueKind.String)
                .Select(item => item.GetString())
                .Where(item => item is not null)
                .Select(item => item!)
                .OrderBy(item => item, StringComparer.Ordinal).SequenceEqual(
                expectedRoles.OrderBy(item => item, StringComparer.Ordinal),
                StringComparer.Ordinal))
        {
            throw new InvalidDataException("轻量桌面端角色边界与产品身份不匹配。");
        }
    }

    /// <summary>
    /// Only JSON true or false literals pass; a string such as "true" or an absent property throws.
    /// </summary>
    private static void RequireBoolean(JsonElement root, string propertyName, bool expected)
    {
        if (!root.TryGetProperty(propertyName, out var value)
            || value.ValueKind != (expected ? JsonValueKind.True : JsonValueKind.False))
        {
            throw new InvalidDataException($"轻量桌面端配置字段 {propertyName} 无效。");
        }
    }

    private static void RequireFalse(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var value) || value.ValueKind != JsonValueKind.False)
        {
            throw new InvalidDataException($"轻量桌面端配置字段 {propertyName} 必须为 false。");
        }
    }

    private sealed record ProductContract(
        string ProductId,
        string DisplayName,
        IReadOnlyList<string> AllowedRoles,
        bool StudentViewPreview,
        string UserDataFolder,
        string WorkspacePath);
}
