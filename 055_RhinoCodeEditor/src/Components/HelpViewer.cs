using Eto.Forms;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// A web browser component that is used to view Rhino.Py/Scripting help documents.
  /// </summary>
  public class HelpViewer : BaseWebView
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="HelpViewer"/> class.
    /// Create a new help viewer.
    /// </summary>
    public HelpViewer()
    {
      BrowserContextMenuEnabled = false;
    }

    /// <summary>
    /// Browse to a new help URI.
    /// </summary>
    /// <param name="uriSet">The path to the new help or null for nothing.</param>
    public void Browse(UriSet uriSet)
    {
      if (!TryGetUri(uriSet, out Uri uri))
        return;

      m_uriSet = uriSet;
      // Hidden until OnDocumentLoaded has tidied the page, so the untidied page is not shown.
      Visible = false;
      RhinoCode.Logger.Debug($"Browsing: {uri}");
      Url = uri;
    }

    #region Events

    /// <summary>
    /// Run the script to fix the page.
    /// </summary>
    protected override async void OnDocumentLoaded(WebViewLoadedEventArgs e)
    {
      base.OnDocumentLoaded(e);

      try
      {
        // Removes the header, navigation, footer and see-also parts when the page has a PageHeader
        // element.
        _ = await ExecuteScriptAsync(s_prepScript);
        await PrepareDocument();
      }
      catch (Exception exception)
      {
        RhinoCode.Logger.Error($"Error running document fixer script in help preview | {exception}");
      }

      // Reached even when the scripts fail, so the viewer never stays hidden.
      Visible = true;
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      // Reloads the variant for the new appearance; TryGetUri skips it when that is already the
      // current address.
      if (Visible && TryGetUri(m_uriSet, out Uri uri))
        Url = uri;
    }

    #endregion

    #region Helpers

    protected bool TryGetUri(UriSet uriSet, out Uri uri)
    {
      uri = null;
      if (uriSet is null)
        return false;

      Uri value = uriSet.GetUri(Theme.Appearance);

      // Same address without a fragment is not reloaded; an address with a "#" fragment always
      // navigates again.
      if (Url?.Equals(value) == true && value.ToString().Split('#').Length == 1)
      {
        return false;
      }

      uri = value;
      return true;
    }

    /// <summary>
    /// Ask the browser to update the current stylings.
    /// </summary>
    protected Task PrepareDocument()
    {
      // Dark pages keep their own background; light pages are forced to white. Both zoom to 0.9.
      string isDark = Theme?.Appearance == Appearance.Dark ? "true" : "false";
      return ExecuteScriptAsync(
        FormattableString.Invariant($@"
if (document.body != null)
{{
  if ({isDark})
    document.body.style = ""zoom: {0.9f:0.##};"";
  else
    document.body.style = ""background-color: white; zoom: {0.9f:0.##};"";
}}
"));
    }

    #endregion

    #region Fields

    protected static readonly string s_prepScript =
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

    protected UriSet m_uriSet;

    #endregion
  }
}
