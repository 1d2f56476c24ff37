/*
 * Gathers the content shown on the Rhino splash screen: template and recent file lists, file
 * icons, images, news and tips feeds, the list of supported file types, and update or
 * getting-started notices. A single shared instance holds lazily built caches. Template lists and
 * usage counts come from one shared usage counter. Network fetches return null instead of
 * throwing, so callers must handle missing data. Helper classes add a request timeout to web
 * downloads and sort file paths by creation time.
 */
using System;
using System.Collections.Generic;
using System.Net.Cache;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Win32;
using Rhino.Runtime;

namespace RhinoSplash
{
  sealed class SplashData
  {
    /// <summary>
    /// The only instance, created when the class is first used and exposed through Instance.
    /// </summary>
    static readonly SplashData instance = new SplashData();

    readonly IconCache m_icon_cache = new IconCache();

    /// <summary>
    /// Shared by both template lists and by IncrementTemplateUsage, so counts saved there are what
    /// later Load calls read.
    /// </summary>
    readonly TemplateFileUsageCounter m_template_usage = new TemplateFileUsageCounter();

    List<string> m_template_files;
    List<string> m_favorite_templates;
    List<string> m_recent_files;
    List<LinkData> m_news_items;
    List<LinkData> m_tips_items;

    public static SplashData Instance => instance;

    public event Action UpdateIsAvailable;
    public event Action GettingStartedIsAvailable;

    void InitializeTemplateFiles()
    {
      // The list is built once; after that, later template folder changes are not picked up.
      if(m_template_files == null)
      {
        m_template_files = new List<string>();
        // add favoltie templates into template list
        m_template_usage.Load();
        // Most-used templates go first, so they keep their ranking order ahead of the folder scan.
        m_template_files.AddRange(m_template_usage.TopTenTemplates);

        // Add rest templates into template list
        var path = Rhino.ApplicationSettings.FileSettings.TemplateFolder;
        // With no usable template folder, the list holds only the most-used templates.
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
          return;
        foreach (string f in Directory.GetFiles(path, "*.3dm"))
        {
          // Skips paths already added from the usage list, so a favorite shows up once, in its
          // ranked position.
          if( File.Exists(f) && !m_template_files.Contains(f) )
            m_template_files.Add(f);
        }
      }
    }

    public List<string> FavoriteTemplateFiles
    {
      get
      {
        // get template favorite list from template usage
        if (m_favorite_templates == null)
        {
          m_template_usage.Load();
          m_favorite_templates = new List<string>(m_template_usage.TopTenTemplates);
        }

        return m_favorite_templates;
      }
    }

    public List<string> TemplateFiles
    {
      get
      {
        InitializeTemplateFiles();
        return m_template_files;
      }
    }

    void InitializeRecentFileList()
    {
      // Rebuilt on every access, so each read of RecentFiles returns a new list without files
      // deleted since the last read.
      m_recent_files = new List<string>();
      var recents = Rhino.ApplicationSettings.FileSettings.RecentlyOpenedFiles();
      foreach (var f in recents)
      {
        if (File.Exists(f))
          m_recent_files.Add(f);
      }
    }

    public List<string> RecentFiles
    {
      get
      {
        InitializeRecentFileList();
        return m_recent_files;
      }
    }

    public Task<Bitmap> GetSpecialLogoBitmapFromWebAsync()
    {
      var uri = new Uri($"https://www.product-site.example/api/rhino/{Rhino.RhinoApp.Version.Major}/splash/RhinoLogo.png");
      // May be served from the local HTTP cache, unlike GetImageOrDefaultAsync, which revalidates
      // with the server.
      return DownloadBitmapFromWebAsync(uri, HttpRequestCacheLevel.CacheIfAvailable);
    }

    public Task<System.Drawing.Bitmap> GetImageOrDefaultAsync(Uri uri)
    {
      try
      {
        // A relative URI falls through to the null result.
        if (uri.IsAbsoluteUri)
        {
          // A file URI is loaded from disk synchronously; a file URI whose file is missing still
          // goes on to the download path.
          if (uri.IsFile && System.IO.File.Exists(uri.LocalPath))
          {
            var img = new Bitmap(uri.LocalPath);
            return Task.FromResult(img);
          }
          return DownloadBitmapFromWebAsync(uri, HttpRequestCacheLevel.Revalidate);
        }
      }
      catch
      {
      }
      // Also reached when constructing the bitmap throws, since the empty catch swallows it.
      return Task.FromResult((Bitmap)null);
    }

    private async Task<Bitmap> DownloadBitmapFromWebAsync(Uri uri, HttpRequestCacheLevel cacheLevel)
    {
      try
      {
        // Returns null with no request when Rhino disallows internet access; any download or
        // decode failure also yields null.
        if (!Rhino.RhinoApp.IsInternetAccessAllowed)
          return null;

        using (var client = new ExtendedWebClient())
        {
          var cultureInfo = new System.Globalization.CultureInfo(Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier);
          // Sends the culture name for Rhino's language setting, so the server can pick a
          // localized image.
          client.Headers["Accept-Language"] = cultureInfo.Name;
          client.CachePolicy = new HttpRequestCachePolicy(cacheLevel);

          var bytes = await client.DownloadDataTaskAsync(uri);
          using (var ms = new MemoryStream(bytes))
          {
            return new Bitmap(ms);
          }
        }
      }
      catch
      {
        return null;
      }
    }

    public Image GetFileIcon(string filename)
    {
      return m_icon_cache.IconFromFilename(filename, IconCache.IconSize.Small);
    }

    public static string TelteRaUpdateRegistryKey => @"Software\TelteRa\TelteRaUpdate";

    public bool IsUpdateAvailable
    {
      get
      {
        // Reads the result of the update check; BeginIsUpdateAvailable calls this on a worker
        // thread when a handler is attached.
        return UpdatesAndStatistics.Updates.CheckForUpdates.IsUpdateAvailable;
      }
    }

    public string RhinoInstallerPath
    {
      get;
      set;
    }

    public int CountRunningRhinoProcesses()
    {
      var process_name = Environment.Is64BitProcess ? "Rhino" : "Rhino4";
      var p = System.Diagnostics.Process.GetProcessesByName(process_name);
      return p.Length;
    }

    public Version RhinoVersion
    {
      get
      {
        var info = System.Diagnostics.Process.GetCurrentProcess().Modules[0].FileVersionInfo;

        if (info == null || info.FileVersion == null)
          return null;

        var v = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        return v;
      }
    }

    public void BeginIsUpdateAvailable()
    {
      if (UpdateIsAvailable != null)
      {
        // The update check runs on the thread pool, so both events may fire off the UI thread and
        // handlers must marshal back themselves.
        Task.Run(() =>
     {
       if (IsUpdateAvailable)
         UpdateIsAvailable?.Invoke();      //delegate here to show the update splash
       else if (Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier == 1033)
         GettingStartedIsAvailable?.Invoke(); //delegate here to show the get started splash
     });
      }
      else if (GettingStartedIsAvailable != null && Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier == 1033)
          GettingStartedIsAvailable.Invoke(); //delegate here to show the get started splash
    }

    public void IncrementTemplateUsage(string filename)
    {
      m_template_usage.IncrementCounter(filename);
      // Saved right away, so the count persists even if the app exits before the next load.
      m_template_usage.Save();
    }


    public void OpenLink(string URL)
    {
      if (string.IsNullOrEmpty(URL))
        return;
      try
      {
        // Shell execution hands the URL to whatever handler the system has registered for it.
        System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(URL);
        psi.UseShellExecute = true;
        System.Diagnostics.Process.Start(psi);
      }
      catch (System.Exception ex)
      {
        // catch for Windows 8, where no default browser is set
        if (ex.GetType().ToString() != "System.ComponentModel.Win32Exception")
        {
          try
          {
            var ps = new System.Diagnostics.ProcessStartInfo("IExplore.exe", URL);
            System.Diagnostics.Process.Start(ps);
          }
          catch (System.Exception e2)
          {
            // Both attempts failed, so the error text is shown to the user instead of being
            // thrown.
            System.Windows.Forms.MessageBox.Show("Failed to open document in default browser:" + e2.ToString());
          }
        }
      }
    }

    public static List<string> GetSupportedFileTypes()
    {
      List<string> exts = new List<string>();
      List<string> filters = new List<string>();

      string plugins_key = @"Software\TelteRa\Rhinoceros\9.0\Plug-ins";
      // A missing key leaves only the three built-in entries plus the "All Supported Files"
      // pattern.
      RegistryKey key = Registry.LocalMachine.OpenSubKey(plugins_key);
      if (key != null)
      {
        string[] names = key.GetSubKeyNames();
        foreach (string name in names)
        {
          RegistryKey rdk_key = key.OpenSubKey(name);
          if (rdk_key != null)
          {
            var obj = rdk_key.GetValue("Type") as int?;
            // Only plug-ins whose registry Type equals the file-export plug-in type add file
            // types.
            if (obj != null && obj == (int)Rhino.PlugIns.PlugInType.FileExport)
            {
              RegistryKey filetype_key = key.OpenSubKey(name + @"\FileTypes");
              if (filetype_key != null)
              {
                string[] file_types = filetype_key.GetValueNames();
                foreach (string file_type in file_types)
                {
                  string filter = filetype_key.GetValue(file_type) as string;
                  if (filter != null)
                  {
                    filter = filter.Replace("$DisplayOptionsDialog$", "");
                    // exts and filters are appended together, so index i in each refers to the
                    // same file type; the later pairing loop depends on this.
                    exts.Add(file_type);
                    string[] parts = filter.Split(";".ToCharArray());
                    System.Text.StringBuilder sb_filter = new System.Text.StringBuilder();
                    foreach (string ext in parts)
                    {
                      // TrimStart removes any run of leading '*' and '.' characters, so "stl",
                      // ".stl" and "*.stl" all become "*.stl"; a filter "stl;obj" becomes
                      // "*.stl;*.obj".
                      string s = ext.TrimStart("*.".ToCharArray());
                      s = "*." + s;
                      if (sb_filter.Length > 0)
                        sb_filter.Append(";");
                      sb_filter.Append(s);
                    }
                    filters.Add(sb_filter.ToString());
                  }
                }
              }
            }
          }
        }
      }

      System.Text.StringBuilder sb_all = new System.Text.StringBuilder();
      foreach (string filter in filters)
      {
        if (sb_all.Length > 0)
          sb_all.Append(";");
        sb_all.Append(filter);
      }
      // The combined pattern always includes Rhino's own model and worksession extensions.
      sb_all.Append(";*.3dm;*.3dx;*.rws");
      List<string> combinedFilters = new List<string>();
      for (int i = 0; i < filters.Count; i++)
      {
        combinedFilters.Add(exts[i] + "|" + filters[i]);
      }
      // Plug-in entries are sorted by their "name|pattern" text before the fixed entries are put
      // in front.
      combinedFilters.Sort();
      combinedFilters.Insert(0, Rhino.UI.Localization.LocalizeString("Rhino Worksession", 15) + "|*.rws");
      combinedFilters.Insert(0, Rhino.UI.Localization.LocalizeString("Rhino 3D Models", 21) + "|*.3dm;*.3dx");
      // Inserting at index 0 in reverse order leaves All Supported Files first, then Rhino 3D
      // Models, then Rhino Worksession, then the sorted plug-in entries.
      combinedFilters.Insert(0, Rhino.UI.Localization.LocalizeString("All Supported Files", 22) + " (*.*)|" + sb_all.ToString());

      return combinedFilters;
    }

    private static string BitsCacheUrl(string url)
    {
      // RH-39807 bitscache needs the url double url encoded
      string fix_url1 = System.Uri.EscapeDataString(url);
      // Escaping twice turns "a b" into "a%20b" and then "a%2520b".
      string fix_url2 = System.Uri.EscapeDataString(fix_url1);

      return "http://store.vendor.example/bits_cache/" + fix_url2;
    }

    static string TwoLetterLangName()
    {
      string lang = "en";
      var cultureInfo = new System.Globalization.CultureInfo(Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier);
      // The two characters after the hyphen are taken, so "zh-CN" gives "cn" and "de-DE" gives
      // "de"; en-US stays "en".
      if (cultureInfo.Name != "en-US")
        lang = cultureInfo.Name.Substring(3, 2);

      return lang.ToLower();
    }

    private async Task<List<LinkData>> GetLinkDataAsync(string url)
    {
      var client = TelteRa.Network.Proxy.CreateHttpClient();
      SyndicationFeed feed = null;
      // Exceptions from the request are not caught here; the InitializeNewsItemsAsync and
      // InitializeTipsItemsAsync callers turn them into null.
      var resp = await client.GetAsync(url);
      if (resp.StatusCode == HttpStatusCode.OK)
      {
        string strfeed = await resp.Content.ReadAsStringAsync();
        feed = SyndicationFeed.Load(new XmlTextReader(new StringReader(strfeed)));
      }
      else
      {
        // A non-OK status falls back to fetching the feed through the local service, using the
        // cache-service form of the same URL.
        string localFilePath = DownloadFile(BitsCacheUrl(url));
        if (string.IsNullOrWhiteSpace(localFilePath) || !File.Exists(localFilePath))
          return null;
        using (var r = new StreamReader(localFilePath))
        {
          feed = SyndicationFeed.Load(new XmlTextReader(r));
        }
      }

      if (feed != null)
      {
        var items = new List<LinkData>();
        int count = 0;
        foreach (SyndicationItem item in feed.Items)
        {
          // count is tested before it is incremented, so items 0 to 15 pass and the seventeenth
          // item stops the loop.
          if (count++ > 15) break;      // only display the first 16
          var L = new LinkData();
          for (int i = 0; i < item.Links.Count; i++)
          {
            if (item.Links[i].RelationshipType == "alternate")
            {
              var link_uri = item.Links[i].Uri;
              // Only absolute http or https alternate links become entries; other links of the
              // item are skipped.
              if (link_uri == null || !link_uri.IsAbsoluteUri ||
                  (link_uri.Scheme != Uri.UriSchemeHttp && link_uri.Scheme != Uri.UriSchemeHttps))
                continue;
              L.Url = link_uri.ToString();
              // The item title serves as both the visible label and the tooltip.
              L.Label = item.Title.Text;
              L.ToolTip = item.Title.Text;
              items.Add(L);
            }
          }
        }
        return items;
      }
      return null;
    }

    private async Task<List<LinkData>> InitializeNewsItemsAsync()
    {
      try
      {
        var url = @"http://blog.product-site.example/feeds/posts/default";
        var lang = TwoLetterLangName();
        // English uses a forum feed; "cn" and other languages use language-specific blog hosts
        // built from the two-letter code.
        if (lang == "en")
          url = @"https://forum.vendor.example/tags/wip-win-splash.rss";
        else if ("cn" == lang)
          url = @"http://blog.cn.product-site.example/?feed=rss2";
        else
          url = $@"http://blog.{lang}.product-site.example/feeds/posts/default";
        return await GetLinkDataAsync(url);
      }
      catch
      {
        return null;
      }
    }

    public async Task<List<LinkData>> GetNewsItemsAsync()
    {
      if (m_news_items == null)
        m_news_items = await InitializeNewsItemsAsync();
      return m_news_items;
    }

    private string DownloadFile(string remotePath)
    {
      try
      {
        using (var svc = new SolbeLor.ClientService())
        {
          System.Diagnostics.Trace.WriteLine("IsUpdateAvaliableEx() Connecting to TelteRaUpdate service.");
          // Connects to the service on the local machine, which performs the download and returns
          // a local file path.
          svc.Create("localhost");
          System.Diagnostics.Trace.WriteLine("IsUpdateAvaliableEx() calling channel.DownloadFile()");
          var t = new TimeSpan(4, 0, 0); // 4 hours, worse case scenario
                                         // (WIP builds are big)
          var s = svc.DownloadFile(remotePath, t);
          return s;
        }
      }
      catch (Exception ex)
      {
        // Failures are reported through Rhino's exception report and turned into a null path,
        // which GetLinkDataAsync treats as no feed.
        HostUtils.ExceptionReport(ex);
      }

      return null;
    }

    private async Task<List<LinkData>> InitializeTipsItemsAsync()
    {
      try
      {
        var url = @"http://tips.product-site.example/feeds/posts/default";
        var lang = TwoLetterLangName();
        if (lang != "en")
        {
          if ("cn" == lang)
            url = @"http://tips.cn.product-site.example/?feed=rss2";
          else
            url = $@"http://tips.{lang}.product-site.example/feeds/posts/default";
        }
        return await GetLinkDataAsync(url);
      }
      catch
      {
        return null;
      }
    }

    public async Task<List<LinkData>> GetTipsItemsAsync()
    {
      if (m_tips_items == null)
        m_tips_items = await InitializeTipsItemsAsync();
      return m_tips_items;
    }
  }

  class ExtendedWebClient: WebClient
  {
    protected override WebRequest GetWebRequest(Uri uri)
    {
      WebRequest w = base.GetWebRequest(uri);
      if (w == null)
        return null;
      // Every request this client creates times out after 3000 milliseconds.
      w.Timeout = 3000;
      return w;
    }
  }

  class CompareFileByDate : IComparer<string>
  {
    private readonly bool bSortDescending;

    public CompareFileByDate(bool Descending)
    {
      bSortDescending = Descending;
    }

    /// <summary>
    /// Orders paths by file creation time; for a path that does not exist, FileInfo reports a fixed
    /// default time instead of throwing.
    /// </summary>
    public int Compare(string a, string b)
    {
      FileInfo info1 = new FileInfo(a);
      FileInfo info2 = new FileInfo(b);
      DateTime date1 = info1.CreationTime;
      DateTime date2 = info2.CreationTime;

      if (!bSortDescending)
        return DateTime.Compare(date1, date2);
      // Swapping the arguments reverses the order, so a file created on day 2 sorts before one
      // created on day 1.
      return DateTime.Compare(date2, date1);
    }
  }
}
