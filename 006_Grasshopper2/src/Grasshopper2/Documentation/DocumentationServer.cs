using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Grasshopper2.Diagnostics;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// A loopback web server that renders documentation for the internal web view.
  /// The instance listens on a random port under a random token, and everything
  /// addressed under that root is rendered through the documentation platform.
  /// Relative images are answered through it too.
  /// </summary>
  internal sealed class DocumentationServer
  {
    #region Fields
    // Path under the root at which documentation images are served.
    private const string ImagePath = "images/";
    private static DocumentationServer _instance;

    private readonly HttpListener _listener;
    private readonly string _token;
    #endregion

    #region Construction and lifetime

    private DocumentationServer()
    {
      // The random token in every address keeps other local pages from guessing the root at which
      // pages are served.
      _token = Guid.NewGuid().ToString("N");
      var random = new Random();

      // Ports are drawn from 49152 to 65535; up to 100 are tried, and a port that is taken or
      // refused is closed and another is drawn.
      for (int attempt = 0; attempt < 100; attempt++)
      {
        int port = random.Next(49152, 65536);
        var listener = new HttpListener();
        try
        {
          listener.Prefixes.Add("http://localhost:" + port + "/");
          listener.Start();
          // The first receive is started only once Start succeeds, so the callback never runs
          // against a listener that failed.
          listener.BeginGetContext(ListenerCallback, null);
          _listener = listener;
          Root = "http://localhost:" + port + "/" + _token + "/";
          break;
        }
        catch
        {
          listener.Close();
        }
      }

      // After 100 failed attempts the server stays without a listener and Root stays null, which
      // Serves, Parse and ImageRoot all treat as serving nothing.
      if (_listener == null)
      {
        Logger.Add(Level.Warning, "DocumentationServer could not find a free port.");
      }
    }

    /// <summary>
    /// Gets the documentation server, creating and starting it on first use.
    /// </summary>
    public static DocumentationServer Instance
    {
      get
      {
        // Creation is lazy and unlocked, so the first access decides when the port is bound.
        if (_instance == null) { _instance = new DocumentationServer(); }
        return _instance;
      }
    }

    /// <summary>
    /// Gets the documentation server if one already exists, and doesn't
    /// create one otherwise.
    /// </summary>
    public static DocumentationServer Running
    {
      get { return _instance; }
    }


    /// <summary>
    /// Gets the root of addresses that this server serves, or null if it failed to start.
    /// </summary>
    public string Root { get; }

    /// <summary>
    /// Gets the root of addresses that this server serves images under, or null if it failed to start.
    /// </summary>
    public string ImageRoot => Root == null ? null : Root + ImagePath;

    /// <summary>
    /// Creates the address of a page that this server serves.
    /// </summary>
    public Uri AddressOf(PageAddress page)
    {
      return new Uri(Root + DocumentationPages.PathFor(page));
    }

    /// <summary>
    /// Decides whether an address is one that this server serves.
    /// </summary>
    public bool Serves(Uri address)
    {
      return Root != null && address != null && address.AbsoluteUri.StartsWith(Root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Parses an address of a page that this server serves back into a page address.
    /// Returns null for an address that this server doesn't serve.
    /// </summary>
    public PageAddress Parse(Uri address)
    {
      if (!Serves(address)) { return null; }

      // The fragment is cut off before parsing, since it isn't part of the page address.
      string path = address.AbsoluteUri.Substring(Root.Length);
      int fragment = path.IndexOf('#');
      if (fragment >= 0) { path = path.Substring(0, fragment); }
      return DocumentationPages.Parse(path);
    }

    /// <summary>
    /// Relates the address of a single documentation page served here back to that page's
    /// documentation link. Returns null if the address isn't one of those.
    /// </summary>
    public string ContentLinkFor(string address)
    {
      if (Root == null || address == null || !address.StartsWith(Root, StringComparison.OrdinalIgnoreCase)) { return null; }

      string path = address.Substring(Root.Length);
      int separator = path.IndexOf('/');
      // Image addresses under the token root are excluded so they are never read as content links.
      if (separator <= 0 || path.StartsWith(ImagePath, StringComparison.OrdinalIgnoreCase)) { return null; }

      string scheme = path.Substring(0, separator);
      if (!DocumentationPages.IsContentScheme(scheme)) { return null; }
      return scheme + "://" + Uri.UnescapeDataString(path.Substring(separator + 1));
    }

    /// <summary>
    /// Addresses an image that this server serves, or null if the address isn't one that it serves.
    /// </summary>
    public string EncryptedImagePath(string address)
    {
      string root = ImageRoot;
      if (root == null || address == null || !address.StartsWith(root, StringComparison.OrdinalIgnoreCase)) { return null; }
      return address.Substring(root.Length);
    }
    #endregion


    #region HTTP serving
    private void ListenerCallback(IAsyncResult ar)
    {
      HttpListenerContext context;
      try
      {
        context = _listener.EndGetContext(ar);
      }
      catch
      {
        // Listener stopped.
        return;
      }
      finally
      {
        // The next receive is queued in finally so one failed request doesn't stop the server from
        // answering; once the listener is closed this throws and is ignored.
        try { _listener.BeginGetContext(ListenerCallback, null); } catch { }
      }

      HttpListenerResponse response = context.Response;
      try
      {
        // Images are addressed under the image path of the token root.
        string imagePrefix = "/" + _token + "/images/";
        string raw = context.Request.RawUrl ?? string.Empty;
        // Images are matched on the raw path, with an ordinal and case-sensitive comparison,
        // before page parsing, since image paths aren't page paths.
        if (raw.StartsWith(imagePrefix, StringComparison.Ordinal))
        {
          byte[] content;
          string contentType;
          if (TryReadImage(raw.Substring(imagePrefix.Length), out content, out contentType))
          {
            Respond(response, 200, contentType, content);
          }
          else
          {
            Respond(response, 404, "<html><body><p>There is no documentation image at this address.</p></body></html>");
          }
          return;
        }

        Uri address = context.Request.Url;
        PageAddress page = Parse(address);
        if (page == null)
        {
          Respond(response, 404, "<html><body><p>There is no documentation page at this address.</p></body></html>");
          return;
        }

        string html = null;
        Exception error = null;
        // Rendering runs on the UI thread through Invoke, and the listener thread waits for it to
        // finish.
        global::Eto.Forms.Application.Instance.Invoke(delegate
        {
          // Exceptions are carried back out of the invocation to the server thread.
          try
          {
            html = DocumentationPages.RenderHtml(page);
          }
          catch (Exception ex)
          {
            error = ex;
          }
        });

        // Errors come back out of the UI thread as values, so they are logged and answered here
        // with a 500 response.
        if (error != null)
        {
          Logger.Add(error, nameof(DocumentationServer) + " rendering " + address);
          Respond(response, 500, "<html><body><p>This documentation page could not be created.</p></body></html>");
          return;
        }

        Respond(response, 200, PrepareForViewer(html));
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(DocumentationServer) + "." + nameof(ListenerCallback) + "()");
        // Aborting drops the connection, so a half-written response isn't left open.
        try { response.Abort(); } catch { }
      }
    }

    /// <summary>
    /// Reads documentation image content, waiting briefly for a sibling
    /// thread that may be in the middle of writing it.
    /// </summary>
    private static bool TryReadImage(string encryptedPath, out byte[] data, out string contentType)
    {
      data = null;
      contentType = null;

      string file = DocumentationPlatform.Database.DecryptUri(encryptedPath);
      if (!string.IsNullOrEmpty(file))
      {
        // Other threads may currently be writing the image this file belongs to.
        string partialData = Painter.PartialImagePath(file);
        // The loop waits up to 60 seconds in 100 ms steps while the image is missing, and stops
        // early once no partial file shows a write is still going on.
        for (int waited = 0; waited < 60000 && !File.Exists(file); waited += 100)
        {
          if (!File.Exists(partialData)) { break; }
          Thread.Sleep(100);
        }
      }

      if (string.IsNullOrEmpty(file) || !File.Exists(file))
      {
        Logger.Add(Level.Event, "Documentation image not found: " + file);
        return false;
      }

      try
      {
        // A jpg with a sibling alpha file is answered as the merged png; otherwise the file is
        // sent as stored.
        file = MergeAlphaIntoJpeg(file) ?? file;
        data = File.ReadAllBytes(file);
        contentType = ContentTypeOf(file);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(DocumentationServer) + " reading image " + file);
        data = null;
        return false;
      }
    }

    /// <summary>
    /// Rejoins a stored jpg image with its sibling alpha jpg into a png in the
    /// temporary folder, reusing an earlier merge if it is newer than the colour
    /// file. Returns null when there is no alpha half to merge.
    /// </summary>
    private static string MergeAlphaIntoJpeg(string colourFile)
    {
      if (!string.Equals(Path.GetExtension(colourFile), ".jpg", StringComparison.OrdinalIgnoreCase)) { return null; }

      string stem = Path.GetFileNameWithoutExtension(colourFile);
      string alphaFile = Path.Combine(Path.GetDirectoryName(colourFile), stem + ".alpha.jpg");
      if (!File.Exists(alphaFile)) { return null; }

      // The merged png goes into the temporary folder under the colour file's stem and a hash of its
      // full path, so two images sharing a stem in different folders keep separate cache files.
      string mergedFile = Path.Combine(Path.GetTempPath(), stem + "." + PathHash(colourFile) + ".png");
      // A cached merge is reused only when it is newer than the colour file; changes to the alpha
      // file alone are not checked.
      if (File.Exists(mergedFile) && File.GetLastWriteTime(mergedFile) > File.GetLastWriteTime(colourFile))
      {
        return mergedFile;
      }

      using (var image = Extensions.BitmapExtensionMethods.LoadImageFromColourAndAlphaFiles(colourFile, alphaFile))
      {
        if (image == null) { return null; }
        Extensions.BitmapExtensionMethods.Save(image, mergedFile);
      }
      return mergedFile;
    }

    private static string PathHash(string file)
    {
      using (var sha = SHA256.Create())
      {
        byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(file)));
        return BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty);
      }
    }

    private static string ContentTypeOf(string file)
    {
      switch (Path.GetExtension(file).ToLowerInvariant())
      {
        case ".png": return "image/png";
        case ".jpg":
        case ".jpeg": return "image/jpeg";
        case ".svg": return "image/svg+xml";
        case ".gif": return "image/gif";
        case ".tiff": return "image/tiff";
        default: return "application/octet-stream";
      }
    }

    private static void Respond(HttpListenerResponse response, int status, string html)
    {
      // no-store keeps the web view from caching HTML answers, so a refresh always renders afresh.
      response.AddHeader("Cache-Control", "no-store");
      Respond(response, status, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
    }

    private static void Respond(HttpListenerResponse response, int status, string contentType, byte[] data)
    {
      response.StatusCode = status;
      response.ContentType = contentType;
      response.ContentLength64 = data.Length;
      response.OutputStream.Write(data, 0, data.Length);
      response.OutputStream.Close();
    }

    /// <summary>
    /// Script injected into served pages. It lets a live page swap in freshly rendered
    /// content while keeping its scroll position and expanded sections, refresh itself,
    /// and replace its address before refreshing.
    /// </summary>
    private const string ViewerScript = @"<script type=""text/javascript"">
window.ghSwap = function(html) {
  const doc = new DOMParser().parseFromString(html, 'text/html');
  const x = window.scrollX, y = window.scrollY;
  const open = Array.from(document.querySelectorAll('input.advanced-check')).map(c => c.checked);
  const island = document.head.querySelector('script[type=""application/json""]');
  const freshIsland = doc.head.querySelector('script[type=""application/json""]');
  if (island && freshIsland) island.textContent = freshIsland.textContent;
  const style = document.head.querySelector('style'), freshStyle = doc.head.querySelector('style');
  if (style && freshStyle) style.textContent = freshStyle.textContent;
  document.title = doc.title;
  document.body.replaceWith(document.adoptNode(doc.body));
  document.querySelectorAll('input.advanced-check').forEach((c, i) => { if (i < open.length) c.checked = open[i]; });
  if (window.ghPrepareContent) window.ghPrepareContent();
  window.scrollTo(x, y);
  const pending = Array.from(document.images).filter(i => !i.complete)
    .map(i => new Promise(r => { i.addEventListener('load', r); i.addEventListener('error', r); }));
  if (pending.length) Promise.all(pending).then(() => window.scrollTo(x, y));
};
window.ghRefresh = async function() {
  const response = await fetch(location.href, { cache: 'no-store' });
  if (response.ok) window.ghSwap(await response.text());
};
window.ghReplace = function(url) {
  history.replaceState(history.state, '', url);
  return window.ghRefresh();
};
</script>
";

    /// <summary>
    /// Rewrites documentation links into addresses served here, and inserts the
    /// viewer script into the page head.
    /// </summary>
    private string PrepareForViewer(string html)
    {
      html = RewriteLinks(html);
      int insertAt = html.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
      // Without a closing head tag the page is served without the viewer script.
      if (insertAt < 0) { return html; }
      return html.Insert(insertAt, ViewerScript);
    }

    /// <summary>
    /// Steers documentation links with our own schemes to addresses under this
    /// server's token root, so that a browser doesn't hand them to the operating system.
    /// </summary>
    private string RewriteLinks(string html)
    {
      return ContentLink.Replace(html, delegate (Match match)
      {
        string path = DocumentationPages.PathForLink(match.Groups[LinkGroup].Value);
        if (path == null) { return match.Value; }
        // The lead text is kept, and the link becomes a root-relative address under the token, so
        // the browser requests it from this server.
        return match.Groups["lead"].Value + "\"/" + _token + "/" + path + "\"";
      });
    }

    // Matches quoted links with one of our documentation schemes, either in href attribute
    // position or as quoted values following an opening brace or a comma.
    private const string LinkGroup = "link";
    private static readonly Regex ContentLink = new Regex(@"(?<lead>href=|[{,])""(?<" + LinkGroup + @">(?:term|spec|topic|search)://[^""]*)""",
      RegexOptions.Compiled | RegexOptions.IgnoreCase);
    #endregion
  }
}
