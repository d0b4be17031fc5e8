using Microsoft.Web.WebView2.WinForms;

namespace BribeLor.Lightweight;

internal sealed class LightweightClientForm : Form
{
    public LightweightClientForm(LightweightClientConfiguration configuration)
    {
        Text = configuration.ProductDisplayName;
        // The user-data folder must be in place before Source starts the web view.
        Controls.Add(new WebView2
        {
            Dock = DockStyle.Fill,
            CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = configuration.UserDataFolder },
            Source = configuration.WorkspaceUri
        });
    }
}
