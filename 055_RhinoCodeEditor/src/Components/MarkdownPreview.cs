/*
 * Turns markdown text into a themed HTML page inside a web view and routes link clicks out of it.
 * Setting MarkdownText converts the text with a Markdig pipeline that uses its advanced
 * extensions. The styles and body are then filled into an embedded HTML template, local images are
 * inlined as base64, and the page is loaded. A theme change rebuilds m_styles from a highlight.js
 * stylesheet link plus an embedded CSS resource, then renders again. Navigation to links
 * containing m_mdOpenUri is cancelled and raised as an OpenCode event carrying a SourceCode; other
 * non-data links go to OpenUrl and are cancelled.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;
using MD = Markdig.Markdown;
using MDPipeline = Markdig.MarkdownPipeline;
using MDPipelineBuilder = Markdig.MarkdownPipelineBuilder;
using MDExtensions = Markdig.MarkdownExtensions;
using ReflectedAssembly = System.Reflection.Assembly;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// This preview component can be used to preview markdown text in a editor preview.
  /// </summary>
  public class MarkdownPreview : BaseWebView
  {
    public event TextEditorHandler<TextEditorMenuArgs> ContextMenu;
    public event TextEditorHandler<TextEditorOpenCodeArgs> OpenCode;

    /// <summary>
    /// A new binding object is created on each access, bound to the MarkdownText property by name.
    /// </summary>
    public BindableBinding<MarkdownPreview, string> MarkdownTextBinding =>
      new BindableBinding<MarkdownPreview, string>(this, Binding.Property<string>(nameof(MarkdownText)));

    public string MarkdownText
    {
      get => m_md;
      set
      {
        // Null is stored as empty, and an unchanged value returns early. Assigning the same text
        // again therefore neither raises PropertyChanged nor reloads the page.
        string text = value ?? string.Empty;

        if (m_md == text)
        {
          return;
        }

        m_md = text;
        OnPropertyChanged(nameof(MarkdownText));
        _ = Render();
      }
    }

    /// <summary>
    /// Navigation URIs whose absolute form contains this string are treated as open-code requests.
    /// </summary>
    protected readonly Uri m_mdOpenUri = new Uri($"{RhinoCode.Base}open?");
    protected readonly MDPipeline m_pipeline = MDExtensions.UseAdvancedExtensions(new MDPipelineBuilder()).Build();
    /// <summary>
    /// Stays empty until the first OnThemeChanged, so a page rendered before then gets no
    /// stylesheet.
    /// </summary>
    protected string m_styles = string.Empty;
    protected string m_md = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="MarkdownPreview"/> class.
    /// Create a new preview item.
    /// </summary>
    public MarkdownPreview()
    {
      BrowserContextMenuEnabled = false;
    }

    #region Methods

    protected Task Render() => Render(m_md);

    protected Task Render(string text)
    {
      string content = MD.ToHtml(text, m_pipeline);
      string page = GetHtmlPage();

      // The style placeholder is filled before the content one, so a literal <markdown_style/>
      // inside the rendered markdown is left untouched.
      page = page.Replace("<markdown_style/>", m_styles);
      page = page.Replace("<markdown/>", content);

      // An empty base path makes relative image paths resolve against the process's current
      // directory.
      page = EmbedImages(page, string.Empty);

      this.LoadHtml(page, null);

      // All the work above is synchronous, so the returned task is already completed.
      return Task.CompletedTask;
    }

    // Theme the style.
    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      UpdateStyleSheet(Theme.Appearance);
      _ = Render();
    }

    protected override void OnDocumentLoading(WebViewLoadingEventArgs e)
    {
      // Any navigation that is neither a data URI nor an open-code link goes to the system browser
      // and is cancelled here.
      if (e.Uri is Uri { Scheme: not "data" } uri && !uri.AbsoluteUri.Contains(m_mdOpenUri.AbsoluteUri))
      {
        uri.AbsoluteUri.OpenUrl();
        e.Cancel = true;
        return;
      }

      if (e.Uri?.AbsoluteUri is string url && url.Contains(m_mdOpenUri.AbsoluteUri))
      {
        // Navigation is cancelled before parsing, so a malformed link still never navigates; any
        // exception is only logged.
        e.Cancel = true;
        try
        {
          NameValueCollection query = HttpUtility.ParseQueryString(e.Uri?.Query);

          // Values are read by the keys spec, title and text; a missing key makes Get return null.
          LanguageSpec spec = new LanguageSpec(query.Get("spec"));
          string title = query.Get("title");
          string text = query.Get("text");
          SourceCode code = new SourceCode(spec, title, text);
          OpenCode?.Invoke(new TextEditorOpenCodeArgs(code));
        }
        catch (Exception exception)
        {
          RhinoCode.Logger.Error($"Error handling open code url: {e.Uri?.AbsolutePath} | {exception}");
        }
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (e.Buttons.HasFlag(MouseButtons.Alternate))
      {
        // Only the alternate button is handled: the event is marked handled and ContextMenu is
        // raised with an empty range.
        e.Handled = true;
        ContextMenu?.Invoke(new TextEditorMenuArgs(TextRange.Empty));
      }
    }

    protected void UpdateStyleSheet(Appearance appearance)
    {
      // Light picks the light highlight.js theme, and every other appearance picks the dark one,
      // matching GetStyleSheet.
      string link = appearance == Appearance.Light
        ? "github.min.css"
        : "github-dark.min.css";

      m_styles = $"<link rel=\"stylesheet\" href=\"https://cdn.jsdelivr.net/gh/highlightjs/" +
                 $"cdn-release@11.10.0/build/styles/{link}\">" +
                 $"\n<style>{GetStyleSheet(appearance)}</style>";
    }

    // Convert embedded image links into base64 source.
    protected static string EmbedImages(string html, string basePath)
    {
      // Group 1 holds the attributes before src, group 2 the URL and group 3 the rest. For <img
      // alt="a" src="p.png">, group 1 is ' alt="a" ', group 3 is empty, and the tag is rebuilt as
      // <img alt="a" src="data:image/png;base64,...">.
      return Regex.Replace(html,
        "<img\\b([^>]*)\\bsrc=\"([^\"]+)\"([^>]*)>",
        m =>
        {
          string url = m.Groups[2].Value;

          // Skip base64 data and absolute URI.
          if (url.StartsWith("data:") ||
              url.StartsWith("http"))
          {
            return m.Value;
          }

          string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
          // Path.Combine returns url itself when it is rooted, and GetFullPath resolves ../
          // segments, so the folder check below catches both cases.
          string file = Path.GetFullPath(Path.Combine(root, url));

          // Images outside the root, missing files and read failures all keep the original tag.
          if (!IsInsideFolder(root, file))
            return m.Value;

          if (!File.Exists(file))
            return m.Value;

          try
          {
            string mime = GetMIMEType(file);
            string base64 = Convert.ToBase64String(File.ReadAllBytes(file));

            return $"<img{m.Groups[1].Value}" +
                   $"src=\"data:{mime};base64,{base64}\"" +
                   $"{m.Groups[3].Value}>";
          }
          catch
          {
            return m.Value;
          }
        });
    }

    private static bool IsInsideFolder(string root, string path)
    {
      // A separator is appended so that a root of C:\docs does not accept C:\docs2\a.png; the
      // comparison ignores case.
      string prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) || root.EndsWith(Path.AltDirectorySeparatorChar.ToString())
        ? root
        : root + Path.DirectorySeparatorChar;
      return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }

    protected static string GetMIMEType(string path)
    {
      // The extension is lowercased first, so .PNG maps like .png; unknown extensions fall back to
      // application/octet-stream.
      switch (Path.GetExtension(path).ToLowerInvariant())
      {
        case ".png":
          return "image/png";

        case ".gif":
          return "image/gif";

        case ".jpg":
        case ".jpeg":
          return "image/jpeg";

        case ".webp":
          return "image/webp";

        case ".svg":
          return "image/svg+xml";

        default:
          return "application/octet-stream";
      }
    }

    protected static string GetHtmlPage() => GetResource($"markdown.html");

    protected static string GetStyleSheet(Appearance appearance = Appearance.Light) =>
      GetResource(appearance == Appearance.Light ? "markdown_light.css" : "markdown_dark.css");

    protected static string GetResource(string name)
    {
      ReflectedAssembly assembly = typeof(MarkdownPreview).Assembly;
      // The manifest name is the assembly's simple name plus the file name, e.g.
      // MyAsm.markdown.html. A missing resource gives a null stream, and the StreamReader
      // constructor then throws ArgumentNullException.
      string resource = $"{assembly.GetName().Name}.{name}";
      using (Stream stream = assembly.GetManifestResourceStream(resource))
      {
        return new StreamReader(stream).ReadToEnd();
      }
    }

    #endregion

  }
}
