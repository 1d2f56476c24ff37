// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.Controls.WKWebViewHandler, the
// WebView handler over WebKit's WKWebView. Every WebView.IHandler member needs WebKit.
using System.Threading.Tasks;
using AppKit;
using Eto.Forms;
using WebKit;

namespace Eto.Mac.Forms.Controls
{
  public class WKWebViewHandler : MacView<WKWebView, WebView, WebView.ICallback>, WebView.IHandler
  {
    public WKWebViewConfiguration Configuration { get => throw MacOnly.Error; set => throw MacOnly.Error; }

    public override NSView ContainerControl => Control;

    Uri WebView.IHandler.Url { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool WebView.IHandler.CanGoBack { get => throw MacOnly.Error; }
    bool WebView.IHandler.CanGoForward { get => throw MacOnly.Error; }
    string WebView.IHandler.DocumentTitle { get => throw MacOnly.Error; }
    bool WebView.IHandler.BrowserContextMenuEnabled { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    void WebView.IHandler.LoadHtml(string html, Uri baseUri) => throw MacOnly.Error;
    void WebView.IHandler.GoBack() => throw MacOnly.Error;
    void WebView.IHandler.GoForward() => throw MacOnly.Error;
    void WebView.IHandler.Stop() => throw MacOnly.Error;
    void WebView.IHandler.Reload() => throw MacOnly.Error;
    string WebView.IHandler.ExecuteScript(string script) => throw MacOnly.Error;
    /// <summary>
    /// This throws at the call itself rather than returning a faulted Task, so the caller gets no
    /// Task to await; Eto.Mac evaluates the script in the WKWebView instead.
    /// </summary>
    Task<string> WebView.IHandler.ExecuteScriptAsync(string script) => throw MacOnly.Error;
    void WebView.IHandler.ShowPrintDialog() => throw MacOnly.Error;
  }
}
