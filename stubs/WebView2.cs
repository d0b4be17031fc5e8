// Stand-in for Microsoft's WebView2 control (the Edge renderer), which runs on Windows alone. It keeps
// what the form hands it and paints the address that it was asked to open; it fetches nothing.
using System.Drawing;

namespace Microsoft.Web.WebView2.WinForms;

internal sealed class CoreWebView2CreationProperties
{
    public string? UserDataFolder { get; set; }
}

internal sealed class WebView2 : Control
{
    private Uri? source;

    public CoreWebView2CreationProperties? CreationProperties { get; set; }

    public Uri? Source
    {
        get => source;
        set
        {
            source = value;
            Invalidate();
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        e.Graphics.DrawString(source?.ToString(), Font, SystemBrushes.ControlText, ClientRectangle);
    }
}
