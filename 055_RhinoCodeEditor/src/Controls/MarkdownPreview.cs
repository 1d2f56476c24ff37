/*
 * Web view that renders Markdown to HTML with Markdig's advanced extensions, inside a page that
 * carries a light or dark stylesheet. Links pointing at the editor's open address are intercepted
 * and turned into an OpenCode event with source built from the link's query. Right-clicks raise
 * the control's own ContextMenu event in place of the browser's menu.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Web;
using Eto.Forms;
using Markdig;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Controls
{
  public class MarkdownPreview : WebView
  {
    /// <summary>
    /// {0} takes the stylesheet and {1} takes the rendered body.
    /// </summary>
    const string PAGE = "<head><meta charset=\"utf-8\"><style>{0}</style></head><body>{1}</body>";

    readonly MarkdownPipeline _pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
    readonly Uri _markdownOpenUri = new Uri($"{RhinoCode.Base}open?");
    
    string _styles;

    public event EditContextHandler<EditorContextMenuEventArgs> ContextMenu;

    public event EditContextHandler<EditorContextOpenCodeArgs> OpenCode;

    public MarkdownPreview()
    {
      BrowserContextMenuEnabled = false;
    }

    public void Render(string text)
    {
      string preview = Markdown.ToHtml(text, _pipeline);
      LoadHtml(string.Format(PAGE, _styles, preview));
    }

    public void UpdateStyle(Appearance appearance)
    {
      // This only stores the stylesheet; the page keeps its old look until the next Render.
      _styles = GetStyleSheet(appearance);
    }

    protected override void OnDocumentLoading(WebViewLoadingEventArgs e)
    {
      Uri uri = e.Uri;
      // Any URI containing the open address is cancelled and handled here, while other navigation
      // goes ahead.
      if (uri is not null && uri.AbsoluteUri.Contains(_markdownOpenUri.AbsoluteUri))
      {
        e.Cancel = true;
        try
        {
          // The query carries text, spec and title; failures while building the source are logged,
          // not raised.
          NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
          string text = query.Get("text");
          string spec = query.Get("spec");
          string title = query.Get("title");

          SourceCode code = new SourceCode(new LanguageSpec(spec), title, text);
          OpenCode?.Invoke(new EditorContextOpenCodeArgs(code));
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error handling open code url: {uri.AbsolutePath} | {ex}");
        }
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (e.Buttons.HasFlag(MouseButtons.Alternate))
      {
        e.Handled = true;
        // The menu event carries an empty text range and a zero position.
        ContextMenu?.Invoke(new EditorContextMenuEventArgs(TextRange.Empty, 0, 0));
      }
    }

    static string GetStyleSheet(Appearance appearance = Appearance.Light)
    {
      string resource = appearance == Appearance.Light ? "stylesheet_light.css" : "stylesheet_dark.css";
      var assembly = typeof(MarkdownPreview).Assembly;
      // Resources are looked up as the assembly name, a dot, and the css file name.
      string path = $"{assembly.GetName().Name}.{resource}";
      using Stream? stream = assembly.GetManifestResourceStream(path);
      using var reader = new StreamReader(stream);
      return reader.ReadToEnd();
    }
  }
}
