using System;
using System.Collections.Generic;
using DocumentationPlatform;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Toolbar;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// Displays documentation content.
  /// </summary>
  class Viewer : RhinoSlavedForm
  {
    private readonly Bar _toolbar;
    private readonly global::Eto.Forms.WebView _view;
    private readonly TableOfContentsControl _toc;

    // search queries are debounced while typing.
    private bool _searchAnew;
    private string? _searchTerms;
    private DelayedMethod? _searchDelay;

    // the page the viewer is currently showing, and the page of the navigation (asynchronous)
    // in progress. they differ exactly when a navigation is under way.
    private PageAddress? _current;
    private PageAddress? _target;

    /// <summary>
    /// Set when a load of a served page begins and cleared only once a loaded address parses as a
    /// page, so search and refresh requests made meanwhile are deferred rather than sent to a page
    /// that is still loading.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Both deferred requests are dropped by Navigate, because a new navigation supersedes them.
    /// </summary>
    private bool _refreshPending;
    /// <summary>
    /// A pending replacement wins over a pending refresh; showing the replaced search makes the
    /// refresh unnecessary.
    /// </summary>
    private PageAddress? _pendingReplace;

    /// <summary>
    /// Documentation Viewer Window.
    /// </summary>
    public Viewer()
    {
      Width = 800;
      Height = 700;
      Padding = 0;
      ShowInTaskbar = false;
      Icon = UI.Icon.StandardIcons.Grasshopper2Icon;
      _view = CreateWebView();
      _toc = CreateTOC();
      _toolbar = CreateToolbar();
      UpdateToolbarStates();
      var vStack = new global::Eto.Forms.StackLayout
      {
        Spacing = 0,
        Orientation = global::Eto.Forms.Orientation.Vertical,
        HorizontalContentAlignment = global::Eto.Forms.HorizontalAlignment.Stretch,
      };
      vStack.Items.Add(new global::Eto.Forms.StackLayoutItem(new BarControl(_toolbar), false));
      vStack.Items.Add(new global::Eto.Forms.StackLayoutItem(_view, true));

      var hStack = new global::Eto.Forms.StackLayout
      {
        Spacing = 0,
        Orientation = global::Eto.Forms.Orientation.Horizontal,
        VerticalContentAlignment = global::Eto.Forms.VerticalAlignment.Stretch,
      };
      hStack.Items.Add(new global::Eto.Forms.StackLayoutItem
      (
        new global::Eto.Forms.Scrollable { Content = _toc },
        false
      ));
      hStack.Items.Add(new global::Eto.Forms.StackLayoutItem(vStack, true));
      Content = hStack;
      Shown += (_, _) =>
      {
        // Only the first showing navigates home; if a Load method has already started a navigation
        // before the window appears, that page is kept.
        if (_current == null && _target == null)
          Navigate(PageAddress.Home);
      };
    }

    protected override void HandleShutDown() => Close();

    #region Private Implementation

    /// <summary>
    /// Creates and configures the web view hosting the documentation.
    /// </summary>
    private global::Eto.Forms.WebView CreateWebView()
    {
      global::Eto.Forms.WebView view = new global::Eto.Forms.WebView
      {
        BrowserContextMenuEnabled = false,
        BackgroundColor = OsColours.WindowBackground,
      };
      view.MouseDown += ViewMouseDownHandler;
      view.DocumentLoading += DocumentLoadingHandler;
      view.DocumentLoaded += DocumentLoadedHandler;
      return view;
    }

    /// <summary>
    /// Creates and configures the table of contents panel.
    /// </summary>
    private TableOfContentsControl CreateTOC()
    {
      TableOfContentsControl toc = new TableOfContentsControl { Width = 250 };
      toc.SelectionChanged += (_, _) => Navigate(SelectedPage);
      toc.SelectedContentModified += (_, _) => Refresh();
      return toc;
    }

    /// <summary>
    /// Creates and configures the toolbar.
    /// </summary>
    private Bar CreateToolbar()
    {
      Bar toolbar = new Bar { ElementHeight = 24 };
      toolbar.Style = toolbar.Style.WithoutCategories();
      toolbar.AddPushButton
      (
        icon: AbstractIcon.FromName("Undo"),
        new Nomen("Go Back", "Go back to the previous content.", "Navigation", "Navigation", 0, Rank.Normal, null),
        GoBack
      );
      toolbar.AddPushButton
      (
        icon: AbstractIcon.FromName("Redo"),
        new Nomen("Go Forward", "Go forward to the next content.", "Navigation", "Navigation", 0, Rank.Normal, null),
        GoForward
      );
      toolbar.AddSpacer();

      TextField search = toolbar.AddTextField
      (
        icon: null,
        new Nomen("Search the documentation", "Search the documentation for one or more terms.", "Search", "Search", 0, Rank.Normal, null),
        initial: null,
        placeholder: "Search"
      );
      search.TextChanged += (_, text) => SearchTextChangedHandler(text);
      search.EnterPressed += () => RunSearch();

      toolbar.AddSpacer();

      toolbar.AddPushButton
      (
        icon: AbstractIcon.FromName("Print"),
        new Nomen("Print", "Print the currently displayed content.", "Tools", "Tools", 0, Rank.Normal, null),
        _view.ShowPrintDialog
      );

      toolbar.AddPushButton
      (
        icon: AbstractIcon.FromName("ExportHtml"),
        new Nomen("Export", "Export the html in this viewer.", "Tools", "Tools", 0, Rank.Normal, null),
        () =>
        {
          string html = HtmlContent;
          if (string.IsNullOrWhiteSpace(html))
            return;
          string? exportPath = null;
          try
          {
            SettingsFile settings = SettingsFile.InDefaultFolder("DocumentationViewer");
            exportPath = settings.Get("HtmlExportPath", (string)null)!;
            if (string.IsNullOrWhiteSpace(exportPath)
              || !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(exportPath)))
            {
              string filename = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                + System.IO.Path.DirectorySeparatorChar + "GH2Documentation.htm";
              global::Eto.Forms.SaveFileDialog dialog = new global::Eto.Forms.SaveFileDialog
              {
                Title = "Html Export Location",
                FileName = filename
              };
              dialog.Filters.Add(new global::Eto.Forms.FileFilter
              (
                "HTML documents", "*.htm", "*.html"
              ));
              if (dialog.Show() != global::Eto.Forms.DialogResult.Ok)
                return;
              exportPath = dialog.FileName;
              settings.Set("HtmlExportPath", exportPath);
            }

            System.IO.File.WriteAllText(exportPath, html);
          }
          catch (Exception ex)
          {
            Logger.Add(ex, "Viewer.ExportHtml()");
          }
        }
      );
      return toolbar;
    }

    private void SearchTextChangedHandler(string text)
    {
      _searchTerms = text;
      _searchAnew = true;
      // The first keystroke creates the delayed call and later keystrokes kick it again, so typing
      // at less than 250 ms intervals keeps postponing the search until the typing pauses.
      if (_searchDelay == null)
        _searchDelay = new(RunSearch, TimeSpan.FromMilliseconds(250), int.MaxValue, true);
      else
        _searchDelay?.Kick();
    }

    private void ViewMouseDownHandler(object? sender, global::Eto.Forms.MouseEventArgs e)
    {
      if (e.Buttons == global::Eto.Forms.MouseButtons.Alternate)
      {
        new global::Eto.Forms.ContextMenu
        {
          Items =
          {
            Cmd.Create("Print…", "Print the contents of this documentation window.", (_, _) =>
              _view.ShowPrintDialog()),
            Cmd.Create
            (
              "Export To Pdf…",
              "Create a PDF containing a custom selection of documentation content.",
              (_, _) =>
              Docs.ShowExportWindow()
            )
          }
        }.Show();
      }
    }

    /// <summary>
    /// Called when a document load is provisionally about to start. Allows navigation to
    /// be cancelled, for example to route links to other content to another viewer.
    /// </summary>
    private void DocumentLoadingHandler(object? sender, global::Eto.Forms.WebViewLoadingEventArgs e)
    {
      Uri uri = e.Uri;
      // Served pages load normally and mark the load as under way; content links are cancelled and
      // rerouted through Navigate; web and mail links open in the system browser; all other
      // schemes load directly.
      if (DocumentationServer.Instance.Serves(uri))
      {
        _loading = true;
        e.Cancel = false;
      }
      else if (DocumentationPages.IsContentScheme(uri.Scheme))
      {
        e.Cancel = true;
        string? path = DocumentationPages.PathForLink(uri.OriginalString);
        PageAddress? page = path is null ? null : DocumentationPages.Parse(path);
        if (page != null)
          Navigate(page);
      }
      else if (IsWebScheme(uri.Scheme))
      {
        e.Cancel = true;
        Folders.ShowUrlInOsBrowser(uri.ToString());
      }
      else
      {
        e.Cancel = false;
      }
    }

    /// <summary>
    /// Updates the enabled state of the navigation buttons.
    /// </summary>
    private void UpdateToolbarStates()
    {
      // Returns the first toolbar item whose name matches without regard to case, or null when
      // none does.
      BarItem? Find(string name)
      {
        foreach (BarItem item in _toolbar!.Elements)
        {
          if (string.Equals(item.Nomen.Name, name, StringComparison.OrdinalIgnoreCase))
            return item;
        }

        return null;
      }

      // Called from the constructor while the toolbar is still being built, before _toolbar is
      // assigned, so the null check comes before any lookup.
      if (_toolbar == null)
        return;
      Find("Go Back")!.Enabled = _view.CanGoBack;
      Find("Go Forward")!.Enabled = _view.CanGoForward;
      _toolbar.Invalidate();
    }

    private void RunSearch()
    {
      // The flag makes a second run, such as Enter pressed after the delayed call has already
      // fired, do nothing unless the text has changed since.
      if (!_searchAnew)
        return;
      _searchAnew = false;
      string? terms = _searchTerms;
      if (string.IsNullOrWhiteSpace(terms))
        return;
      ShowSearch(terms!);
    }

    private void ShowSearch(string query)
    {
      PageAddress page = PageAddress.ForSearch(query);
      // While a load is under way the page being loaded counts as the current one, so a search
      // typed during that load is compared against where the viewer is heading.
      PageAddress? current = _loading ? _target : _current;
      // A new page load is needed unless a search page is already shown from the server; in that
      // case the page is updated in place by script, which keeps a history entry from being added
      // for each keystroke.
      if (current == null || current.Kind != PageKind.Search
        || DocumentationServer.Instance.Root is null)
      {
        Navigate(page);
        return;
      }

      _target = page;
      if (_loading)
      {
        // the search is replaced once the page now loading has been shown.
        _pendingReplace = page;
        return;
      }

      _current = page;
      // The address is passed through JsString so that quotes, backslashes and line separators in
      // the query cannot end the script literal early.
      RunScript("ghReplace(" + JsString(DocumentationServer.Instance.AddressOf(page)!.AbsoluteUri)
        + "); return '';");
    }

    /// <summary>
    /// Gets the HTML representation of the currently displayed content, for export.
    /// </summary>
    public string HtmlContent => DocumentationPages.RenderHtml(_current ?? PageAddress.Home);

    /// <summary>
    /// Shows the documentation for a word.
    /// </summary>
    public void LoadTerm(string word)
    {
      if (Docs.Database.FindTerm(word, false) is Term term)
        Navigate(PageAddress.ForContent(term));
    }

    /// <summary>
    /// Shows documentation for a topic in the database.
    /// </summary>
    public void LoadTopic(string title)
    {
      if (Docs.Database.FindTopic(title, true) is Topic topic)
        Navigate(PageAddress.ForContent(topic));
    }

    /// <summary>
    /// Shows documentation for a spec component.
    /// </summary>
    /// <param name="id">Guid of the modeled <see cref="ComponentModel"/>.</param>
    public void LoadSpec(Guid id)
    {
      Spec spec = Docs.Database.FindSpec(id) ?? Docs.CreateAutomaticSpec(id);
      Navigate(PageAddress.ForContent(spec));
    }

    /// <summary>
    /// Shows the search result view for a search term.
    /// </summary>
    public void LoadSearch(string query)
    {
      foreach (BarItem item in _toolbar!.Elements)
      {
        if (item is TextField textField && item.Nomen.Section == "Search")
          textField.SetText(query);
      }
      _searchTerms = query;
      _searchAnew = true;
      RunSearch();
    }

    /// <summary>
    /// Gets the page currently selected in the table of contents.
    /// </summary>
    private PageAddress SelectedPage
    {
      get
      {
        List<Content> selection = new();
        selection.AddRange(_toc.SelectedTopics);
        selection.AddRange(_toc.SelectedSpecs);
        selection.AddRange(_toc.SelectedTerms);
        return PageAddress.ForContent(selection.ToArray());
      }
    }

    /// <summary>
    /// Loads the requested page into the web view.
    /// </summary>
    private void Navigate(PageAddress page)
    {
      _target = page;
      // A fresh navigation discards deferred work that belonged to the previous page.
      _refreshPending = false;
      _pendingReplace = null;
      DocumentationServer server = DocumentationServer.Instance;
      if (server.Root == null)
      {
        // no server root, so the content is drawn directly.
        _current = page;
        // Without a server no DocumentLoaded event yields a parseable page, so current page and
        // contents panel are updated immediately here.
        _view.LoadHtml(DocumentationPages.RenderHtml(page));
        Reflect(page);
      }
      else
      {
        _loading = true;
        _view.Url = server.AddressOf(page);
        // the remaining work happens when WebView triggers the DocumentLoaded event.
      }
    }

    /// <summary>
    /// Reevaluates the currently displayed content and displays it the same as when first opened.
    /// </summary>
    private void Refresh()
    {
      if (DocumentationServer.Instance.Root == null)
      {
        // drawn directly, so the current page is simply rendered again.
        if (_current != null)
          _view.LoadHtml(DocumentationPages.RenderHtml(_current));
      }
      else if (_loading)
      {
        // asked for again once the page in the load now beginning has been shown.
        _refreshPending = true;
      }
      else
      {
        // the loaded page is asked by script to refresh itself.
        RunScript("ghRefresh(); return '';");
      }
    }

    private void GoBack()
    {
      _view.GoBack();
    }

    private void GoForward()
    {
      _view.GoForward();
    }

    /// <summary>
    /// Called once a document load has finished.
    /// Updates the table of contents and anything else that depends on the current content.
    /// </summary>
    private void DocumentLoadedHandler(object? sender, global::Eto.Forms.WebViewLoadedEventArgs e)
    {
      UpdateToolbarStates();

      // Addresses the server does not recognise leave _loading set and the current page unchanged.
      PageAddress? page = DocumentationServer.Instance.Parse(e.Uri!);
      if (page is null)
        return;

      _loading = false;
      _current = page;
      _target = page;
      Reflect(page);

      if (_pendingReplace is PageAddress replace)
      {
        _pendingReplace = null;
        _refreshPending = false;
        // Runs after _loading has been cleared, so the pending search is now applied by script
        // instead of being deferred again.
        ShowSearch(replace.Query!);
      }
      else if (_refreshPending)
      {
        _refreshPending = false;
        Refresh();
      }
    }

    /// <summary>
    /// Reflects a page in the table of contents.
    /// </summary>
    private void Reflect(PageAddress page)
    {
      if (page.Kind == PageKind.Search)
        _toc.Reflect(new SearchResults(null), null);
      else
        _toc.Reflect(null, page.Listed);
    }

    /// <summary>
    /// Runs a script in the web view, logging any exception.
    /// </summary>
    private async void RunScript(string script)
    {
      try
      {
        await _view.ExecuteScriptAsync(script);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "Viewer.RunScript()");
      }
    }

    /// <summary>
    /// Encodes a string as a JavaScript string literal.
    /// </summary>
    static string JsString(string text)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length + 16);
      sb.Append('"');
      foreach (char c in text)
      {
        switch (c)
        {
          case '"': sb.Append("\\\""); break;
          case '\\': sb.Append("\\\\"); break;
          case '\n': sb.Append("\\n"); break;
          case '\r': sb.Append("\\r"); break;
          case '\t': sb.Append("\\t"); break;
          default:
            if (c < 0x20 || c == 0x2028 || c == 0x2029)
              sb.Append("\\u").Append(((int)c).ToString("x4", System.Globalization.CultureInfo.InvariantCulture));
            else
              sb.Append(c);
            break;
        }
      }
      sb.Append('"');
      return sb.ToString();
    }

    /// <summary>
    /// Whether a link scheme should be followed outside of the documentation.
    /// Other schemes are loaded directly, e.g. sub data of a document.
    /// </summary>
    static bool IsWebScheme(string scheme)
    {
      return string.Equals(scheme, "http", StringComparison.OrdinalIgnoreCase)
        || string.Equals(scheme, "https", StringComparison.OrdinalIgnoreCase)
        || string.Equals(scheme, "mailto", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Updates document placeholders.
    /// </summary>
    internal static string UpdatePlaceholders(string text)
    {
      // Every [RH…] and [GH…] tag uses its full bracketed form, so the shorter tags do not match
      // inside longer ones: "[RH]" is not part of "[RH8]".
      text = text.Replace("[RMA]", "Robert TelteRa &amp; Associates");
      text = text.Replace("[ON]", "openNURBS");
      text = text.Replace("[RH]", "Rhinoceros");
      text = text.Replace("[RH8]", "Rhinoceros 8");
      text = text.Replace("[RH9]", "Rhinoceros 9");
      text = text.Replace("[RH10]", "Rhinoceros 10");
      text = text.Replace("[GH]", "Grasshopper");
      text = text.Replace("[GH1]", "Grasshopper 1");
      text = text.Replace("[GH2]", "Grasshopper 2");
      return text;
    }
    #endregion
  }
}
