/*
 * Shows help pages in a web view, picking the URI that matches the active theme appearance from a
 * UriSet. Browse stores the set, hides the view and navigates. Once the document loads,
 * OnDocumentLoaded strips page chrome, applies zoom and background styling, then shows the view
 * again. UpdateTheme reuses the stored set to reload the page after an appearance change.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using RhinoCodeEditor.UI;
using System;
using System.Threading.Tasks;
using EtoWebView = Eto.Forms.WebView;

namespace RhinoCodeEditor.Editor.Panels.Codes.Previews;

/// <summary>
/// Represents a help viewer component that browses help resources described by a UriSet.
/// </summary>
/// <remarks>HelpViewer picks the help page matching the active theme appearance from the given UriSet,
/// strips page chrome from the loaded document and adjusts its styling to the theme.</remarks>
internal sealed class HelpViewer : EtoWebView, IThemeable
{
  #region Fields

  private UriSet _uriSet;

  #endregion

  #region Constructors

  public HelpViewer()
  {
    BrowserContextMenuEnabled = false;
  }

  #endregion

  #region Methods

  public void Browse(UriSet uriSet)
  {
    if (!TryGetUri(uriSet, out var uri))
    {
      return;
    }

    _uriSet = uriSet;
    // The view stays hidden until OnDocumentLoaded finishes restyling, so the unstyled page never
    // flashes on screen.
    Visible = false;
    RhinoCode.Logger.Debug($"Browsing: {uri}");

    Url = uri;
  }

  public void UpdateTheme()
  {
    // Only a visible viewer reloads, and TryGetUri refuses when the new appearance yields the
    // current URI without a fragment.
    if (Visible && TryGetUri(_uriSet, out var uri))
    {
      Url = uri;
    }
  }

  protected override async void OnDocumentLoaded(WebViewLoadedEventArgs e)
  {
    base.OnDocumentLoaded(e);

    await ExecuteScriptAsync(s_prepScript);

    await PrepareDocument();

    Visible = true;
  }

  private bool TryGetUri(UriSet uriSet, out Uri? uri)
  {
    uri = null;
    if (uriSet == null)
    {
      return false;
    }

    var newUri = uriSet.GetUri(ThemeRegistry.ActiveTheme.Appearance);
    if (Url?.Equals(newUri) == true)
    {
      // For example, a current "x.html" and a new "x.html" give false, while "x.html#a" gives true
      // so the anchor is visited again.
      if (newUri.ToString().Split('#') is { Length: 1 })
      {
        return false;
      }
    }

    uri = newUri;
    return true;
  }

  private Task PrepareDocument()
  {
    bool isDark = ThemeRegistry.ActiveTheme.Appearance == Appearance.Dark;

    var script =
        $@"
if ({isDark.ToString().ToLowerInvariant()})
  document.body.style = ""zoom: {0.9f:0.##};"";
else
  document.body.style = ""background-color: white; zoom: {0.9f:0.##};"";
";

    try
    {
      return ExecuteScriptAsync(script);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error running document fixer script in help preview | {ex}");
    }

    // Failures are logged and still return a completed task, so the view becomes visible.
    return Task.CompletedTask;
  }

  #endregion

  static readonly string s_prepScript =
      @"
let sandCastlePage = document.getElementById('PageHeader');

if (sandCastlePage != null)
{
  document.getElementById('PageHeader')?.remove();
  document.getElementById('leftNav')?.remove();
  document.getElementById('pageFooter')?.remove();
  document.getElementById('seeAlsoSection')?.remove();

  var topic = document.getElementById('TopicContent');
  if (topic != null)
  {
    topic.removeChild(topic.lastChild);
    topic.style.marginLeft = 0;
  }
}
";
}
