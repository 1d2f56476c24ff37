/*
 * Runs a documentation browser window with a content list on the left and, on the right, a toolbar
 * above a web view. Selecting items in the list renders them to HTML in the view and refreshes the
 * toolbar's navigation and tag buttons. Links with term, topic or spec schemes clicked in the view
 * are intercepted and routed back into the list. Typing in the search field queues a delayed
 * search, and its results are built as a two-column HTML page. A static count of open windows lets
 * the shared documentation caches be cleared some time after the last window closes.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Eto.Drawing;
using Eto.Forms;

using Rhino.UI;

using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Toolbar;

namespace Grasshopper.Documentation
{
  using DocumentationPlatform;

  class BrowseForm : Form
  {
    /// <summary>
    /// Number of open browser windows in the process; raised in the constructor, lowered on close,
    /// and checked before the caches are cleared.
    /// </summary>
    static int FormCount;

    private readonly Bar _toolbar;
    private readonly WebView _view;
    private readonly ContentListControl _list;

    /// <summary>
    /// _searchAnew marks that _searchTerms changed since the last search, so the delay timer and
    /// the Enter key don't both run the same query.
    /// </summary>
    bool _searchAnew; string _searchTerms;
    /// <summary>
    /// Created on the first keystroke; later keystrokes call Kick on it instead of creating another
    /// timer.
    /// </summary>
    DelayedMethod _searchDelay;

    /// <summary>
    /// Homepage built once by CreateCustomHome and shown whenever nothing is selected.
    /// </summary>
    DocumentationPlatform.Topic _homepage;

    public BrowseForm()
    {
      Width = 800;
      Height = 700;
      ShowInTaskbar = false;
      Icon = StandardIcons.Grasshopper2Icon;
      Owner = RhinoEtoApp.MainWindow;

      // The list must exist before CreateToolbar, because the toolbar binds the list's Undo and
      // Redo methods and its tag calls to its buttons.
      _list = CreateList();
      _view = CreateWebView();
      _toolbar = CreateToolbar();

      // Sets the toolbar from the list's initial state; the list's SelectionChanged handlers keep
      // it in sync afterwards.
      UpdateToolbarStates();
      var column = new StackLayout
      {
        Spacing = 0,
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
      };
      column.Items.Add(new StackLayoutItem(new BarControl(_toolbar), expand: false));
      column.Items.Add(new StackLayoutItem(_view, expand: true));

      var row = new StackLayout
      {
        Spacing = 0,
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Stretch
      };
      row.Items.Add(new StackLayoutItem(_list, expand: false));
      row.Items.Add(new StackLayoutItem(column, expand: true));

      Content = row;

      // Renders the homepage at once, since an empty selection falls back to it.
      UpdateViewFromSelection();

      // Each instance adds one to the count, and the matching decrement is tied to Closed so an
      // opened and closed window leaves the count unchanged.
      FormCount++;
      Closed += (_, __) => DecrementForm();
    }

    static void DecrementForm()
    {
      // Clamped at zero so an extra Closed event cannot push the count negative.
      FormCount = Math.Max(0, FormCount - 1);
      // Clearing is put off by 30 seconds, and ClearCaches checks the count again, so a window
      // opened within that time keeps the caches.
      if (FormCount == 0)
        new DelayedMethod(TimeSpan.FromSeconds(30), ClearCaches);
    }

    static void ClearCaches()
    {
      if (FormCount <= 0)
      {
        FormCount = 0;
        Rhino.RhinoApp.WriteLine("Grasshopper 2.0 documentation caches cleared…");
        Docs.Database.ClearCaches();
      }
    }

    WebView CreateWebView()
    {
      var view =
        new WebView
        {
          BrowserContextMenuEnabled = true,
          BackgroundColor = SystemColors.Control
        };

      // Every navigation passes through DocumentLoadingHandler, which decides whether the view may
      // load the address itself.
      view.DocumentLoading += DocumentLoadingHandler;

      return view;
    }

    ContentListControl CreateList()
    {
      var list = new ContentListControl { Width = 250 };

      // Two handlers run on each selection change: one re-renders the web view, the other
      // refreshes which buttons are enabled and pressed.
      list.SelectionChanged += (_, __) => UpdateViewFromSelection();
      list.SelectionChanged += (_, __) => UpdateToolbarStates();

      return list;
    }

    Bar CreateToolbar()
    {
      var toolbar = new Bar {ElementHeight = 24};

      toolbar.Style = toolbar.Style.WithoutCategories();

      {
        var unwind = AbstractIcon.FromName("Undo");
        // Back and Forward drive the list's undo/redo history; UpdateToolbarStates finds these
        // buttons by their exact names.
        toolbar.AddPushButton(unwind, new Nomen("Go Back", "Go back to the previous content.", "Navigation" , "Navigation"), _list.Undo);
      }

      {
        var rewind = AbstractIcon.FromName("Redo");
        toolbar.AddPushButton(rewind, new Nomen("Go Forward", "Go forward to the next content.", "Navigation", "Navigation"), _list.Redo);
      }

      toolbar.AddSpacer();

      {
        // The section name "Search" is what LoadSearch uses to find this field.
        var search = toolbar.AddTextField(null, new Nomen("Search the documentation", "Search the documentation for one or more terms.", "Search", "Search"), null, "Search");
        // A keystroke only stores the text and defers the search; Enter searches at once.
        search.TextChanged += (_, text) => SearchTextChangedHandler(text);
        search.EnterPressed += () => RunSearch();
      }

      toolbar.AddSpacer();

      {
        var interesting = AbstractIcon.FromName("Interesting");
        // The option's state sets the tag on the selected content, then the list repaints so its
        // tag markers update; the names must match those used in UpdateToolbarStates.
        toolbar.AddPushOption(interesting, new Nomen("Interesting", "Mark the currently loaded content as 'interesting'.", "Tags", "Tag1"), false, state => { _list.TagInteresting(state); _list.Invalidate();});
      }

      {
        var important = AbstractIcon.FromName("Important");
        toolbar.AddPushOption(important, new Nomen("Important", "Mark the currently loaded content as 'important'.", "Tags", "Tag2"), false, state => { _list.TagImportant(state); _list.Invalidate();});
      }

      toolbar.AddSpacer();

      void GoToContent() { }
      var goToContent = AbstractIcon.FromName("GoToContent");
      toolbar.AddPushButton(goToContent, new Nomen("Find File", "Locate the active content in the documentation folders.", "Editing", "Editing"), GoToContent);

      return toolbar;
    }

    void SearchTextChangedHandler(string text)
    {
      // RunSearch reads _searchTerms when it fires, so it always searches the latest text rather
      // than the text present when the timer was created.
      _searchTerms = text;
      _searchAnew = true;
      if (_searchDelay == null)
        _searchDelay = new DelayedMethod(TimeSpan.FromMilliseconds(250), RunSearch);
      else
        _searchDelay?.Kick();
    }

    void DocumentLoadingHandler(object sender, WebViewLoadingEventArgs e)
    {
      // Navigation is cancelled by default; only the branches that set Cancel back to false let
      // the view load the address.
      e.Cancel = true;
      if (e.Uri.Scheme.Equals("term", StringComparison.OrdinalIgnoreCase))
      {
        var word = Database.UnescapeUrl(e.Uri.Host);
        LoadTerm(word);
      }
      else if (e.Uri.Scheme == "topic")
      {
        var topic = Database.UnescapeUrl(e.Uri.Host);
        LoadTopic(topic);
      }
      else if (e.Uri.Scheme == "spec")
      {
        // A spec link whose host is not a GUID is passed through to the view unchanged.
        if (Guid.TryParse(e.Uri.Host, out var guid))
          LoadSpec(guid);
        else
          e.Cancel = false;
      }
      else if (e.Uri.Scheme == "search") { }
      else if (e.Uri.ToString().Contains("http") || e.Uri.ToString().Contains("www"))
      {
        // Any address containing "http" or "www" opens in the system browser, and the view stays
        // on its current page.
        Folders.ShowUrlInOsBrowser(e.Uri.ToString());
      }
      else
        e.Cancel = false;
    }

    void UpdateToolbarStates()
    {
      // Matches toolbar elements by Nomen name, ignoring case, and returns null when none match,
      // so every name looked up below must exist on the toolbar.
      BarElement Find(string name)
      {
        foreach (var element in _toolbar.Elements)
          if (string.Equals (element.Nomen.Name, name, StringComparison.OrdinalIgnoreCase))
            return element;
        return null;
      }

      PushOption FindOption(string name)
      {
        return Find(name) as PushOption;
      }

      // The list's handlers are attached before _toolbar is assigned, so this method can be
      // reached while the toolbar is still null.
      if (_toolbar == null)
        return;

      Find("Go Back").Enabled = _list.CanUndo;
      Find("Go Forward").Enabled = _list.CanRedo;
      // Tag and Find File buttons act on a single item: with zero or several items selected they
      // are disabled and shown unpressed; with one, each tag button shows pressed if that item
      // carries the tag.
      if (_list.SelectedCount == 1)
      {
        Find("Find File").Enabled = true;
        Find("Important").Enabled = true;
        Find("Interesting").Enabled = true;
        FindOption("Important").SetState(_list.ImportantSelectedCount > 0);
        FindOption("Interesting").SetState(_list.InterestingSelectedCount > 0);
      }
      else
      {
        Find("Find File").Enabled = false;
        Find("Important").Enabled = false;
        Find("Interesting").Enabled = false;
        FindOption("Important").SetState(false);
        FindOption("Interesting").SetState(false);
      }
      // Redraws the toolbar control, when it exists, so the new states appear.
      _toolbar.Control?.ScheduleRedraw();
    }

    void RunSearch()
    {
      // Nothing happens unless the text changed since the last search, for example when Enter was
      // pressed and the delay then fires for the same text.
      if (!_searchAnew)
        return;
      _searchAnew = false;
      var query = _searchTerms;
      // Blank input clears the pending flag but leaves the current page as it is.
      if (string.IsNullOrWhiteSpace(query))
        return;
      // Uppercasing happens before the substitution, so "color", "Color" and "COLOR" all become
      // "COLOUR".
      query = query.ToUpperInvariant();
      query = query.Replace("COLOR", "COLOUR");
      var strategy = new Searcher(query);
      var results = strategy.SearchDatabase(Docs.Database, true, true, true);
      LoadSearchResults(results);
    }

    public void LoadSearchResults(IEnumerable<Content> results)
    {
      // Builds a page with two side-by-side ordered lists: non-term results such as topics and
      // specs on the left, glossary terms on the right.
      var builder = new DocumentationPlatform.Display.HtmlBuilder(true);
      using (builder.BeginHtml())
      {
        using (builder.BeginHead())
        {
          using (builder.SingleSpan("title"))
          {
            // Placeholder text, filled in by string replacement once the markup is finished.
            builder.Append("{{{title}}}");
          }
        }
        using (builder.BeginBody())
        {
          using (builder.MultiSpan("div", ("class", "results-row")))
          {
            using (builder.MultiSpan("div", ("class", "results-column")))
            {
              using (builder.MultiSpan("ol"))
              {
                int count = 1;
                // results is walked once per column, and each pass keeps only one kind of content.
                foreach (var result in results)
                {
                  if (result is Term)
                    continue;
                  // count is tested before it is raised, so at most 99 items are listed: the 99th
                  // passes with count 99, and the next sees 100 and stops.
                  if (count++ > 99)
                    break;
                  using (builder.SingleSpan("li"))
                  {
                    builder.Append(SearchResultToHtml(result));
                  }
                }
              }
            }
            using (builder.MultiSpan("div", ("class", "results-column")))
            {
              using (builder.MultiSpan("ol"))
              {
                int count = 1;
                foreach (var result in results)
                {
                  if (!(result is Term))
                    continue;
                  if (count++ > 99)
                    break;
                  using (builder.SingleSpan("li"))
                  {
                    builder.Append(SearchResultToHtml(result));
                  }
                }
              }
            }
          }
        }
      }
      // The title and css tokens are filled in by plain string replacement after the markup is
      // complete.
      var html = builder.ToString();
      html = html.Replace("{{{title}}}", "Search Results");
      var css = Docs.Database.CssStyling;

      var extra = new DocumentationPlatform.Display.CssBuilder(indentation: 3);
      // Each column is 45% wide and floats left, so the two lists sit side by side.
      using (var section = extra.NewSection(".results-column"))
      {
        section.Add("width", "45%");
        section.Add("float", "left");
        section.Add("padding", "5px");
      }
      // An empty table-display element after the row clears the floats, so the row's height
      // encloses both columns.
      using (var section = extra.NewSection(".results-row:after"))
      {
        section.Add("content", "\"\"");
        section.Add("display", "table");
        section.Add("clear", "both");
      }
      // The extra rules come after the shared stylesheet, so they appear later in the cascade.
      css = css + Environment.NewLine + (extra);
      html = html.Replace("{{{css}}}", css);
      _view.LoadHtml(html);
    }

    static string SearchResultToHtml(Content content)
    {
      // Renders a CommonMark icon image and link through the database's converter, then strips the
      // paragraph tags so the entry sits inline inside a list item.
      var html = Docs.Database.ContentToHtml(CreateContentIcon(content) + " " + Database.CreateCommonMarkLink(content));
      html = html.Replace("<p>", string.Empty);
      html = html.Replace("</p>", string.Empty);
      // The classes on the image and the wrapping span let the stylesheet size the icon and style
      // each entry.
      html = html.Replace("<img ", "<img class=\"search-result-icon\" ");
      html = "<span class=\"search-result\">" + html.Trim() + "</span>";
      return html;
    }

    static string CreateContentIcon(Content content)
    {
      // Produces CommonMark image syntax whose target comes from the content: a term or topic uses
      // the first character of its word or clean title, and a spec uses its id. Other content
      // types get no icon.
      switch (content)
      {
        case Term term:
          return $"![{term.Word}](term={term.Word[0]})";
        case Spec spec:
          return $"![{spec.SafeName}](icon={spec.Id})";
        case Topic topic:
          return $"![{topic.Title}](topic={topic.TitleClean[0]})";
        default:
          return String.Empty;
      }
    }

    DocumentationPlatform.Topic CreateCustomHome()
    {
      // Built once per window and cached in _homepage.
      if (_homepage != null)
        return _homepage;
      var lines = new StringBuilder();
      lines.AppendLine("Welcome to the [GH] documentation portal. ");
      lines.AppendLine("Here you can read about individual component _specifications_, what they're good for, ");
      lines.AppendLine("what their drawbacks and alternatives are, and explore some example files. ");
      lines.AppendLine("To get started, have a look at the specifications for ");
      lines.AppendLine("[Number Slider](00000000-984c-4141-ab95-3491434e7569), ");
      lines.AppendLine("[Integer Parameter](00000000-f9e1-49e0-abd8-2e9f2778160f), ");
      lines.AppendLine("[Line 2 Points](00000000-2dc1-4223-9ebd-f20a3d8d7256), ");
      lines.AppendLine("or [Multiplication](00000000-2183-4076-b7ae-8b24c62d7bf4).");
      lines.AppendLine();
      lines.AppendLine("![Grasshopper](GrasshopperBanner)");
      lines.AppendLine();
      lines.AppendLine("The documentation also provides a set of in-depth _topics_ about various important ");
      lines.AppendLine("subjects, both theoretical and pragmatic. For example there are detailed discussions ");
      lines.AppendLine("regarding ");
      lines.AppendLine("[Runtime Complexity](topic://Runtime_Complexity), ");
      lines.AppendLine("[Colour Models](topic://Colour_Models), and ");
      lines.AppendLine("[The Canvas Interface](topic://Canvas).");
      lines.AppendLine();
      lines.AppendLine("Finally, we try hard to add a glossary entry for every uncommon word used in the documentation, ");
      lines.AppendLine("so if there's a word you're not sure about, you can always try hovering over it to see whether ");
      lines.AppendLine("it links to a glossary term. Nobody would expect you to remember the exact details of ");
      lines.AppendLine("the [ArcSecant Function](term://arcsecant), ");
      lines.AppendLine("the [Canberra Metric](term://canberra), ");
      lines.AppendLine("or the [Xoshiro Random Engine](term://xoshiro).");
      lines.AppendLine();
      lines.AppendLine("All [GH] documentation content is stored locally on your computer in an editable format, ");
      lines.AppendLine("which means it's easy for anyone to add new content or modify existing content. You can ");
      lines.AppendLine("learn more about how the documentation platform works by reading ");
      lines.AppendLine("[this topic](topic://Documentation_Platform).");
      return _homepage = new Topic
      (
        "[GH] 2.0 Documentation",
        "Documentation",
        lines.ToString(),
        null,
        null,
        null,
        null,
        "[RMA]",
        null,
        ProcessState.Raw
      );
    }

    public void LoadTerm(string word)
    {
      // An unknown word is ignored and the current page stays.
      var match = Docs.Database.FindTerm(word, clone: false);
      if (match != null)
        _list.Show(match);
    }

    public void LoadTopic(string title)
    {
      var match = Docs.Database.FindTopic(title, deep: true);
      if (match != null)
        _list.Show(match);
    }

    public void LoadSpec(Guid id)
    {
      // A spec missing from the database still gets a page: a custom spec built from the id is
      // shown in its place.
      var spec = Docs.Database.FindSpec(id);
      if (spec == null)
      {
        _list.ShowCustom(Docs.CreateCustomSpec(id));
        return;
      }
      _list.Show(spec);
    }

    public void LoadSearch(string query)
    {
      // Puts the query into every text field in the toolbar's Search section.
      foreach (var element in _toolbar.Elements)
      {
        if (!(element is TextField field))
          continue;
        if (element.Nomen.Section != "Search")
          continue;
        field.SetText(query);
      }
    }

    void UpdateViewFromSelection()
    {
      var items = new List<Content>();
      // A custom item shown through ShowCustom takes precedence over the ordinary selection.
      if (_list.SelectedCustom != null)
      {
        items.Add(_list.SelectedCustom);
      }
      else
      {
        // Topics, specs and terms are rendered on one page in this order.
        items.AddRange(_list.SelectedTopics);
        items.AddRange(_list.SelectedSpecs);
        items.AddRange(_list.SelectedTerms);
      }
      if (items.Count == 0)
      {
        items.Add(CreateCustomHome());
      }
      // Placeholders are expanded on the finished HTML, so they are replaced in every rendered
      // item, not only on the homepage.
      var html = DocumentationPlatform.Content.CreateFullHtml(Docs.Database, items.ToArray());
      html = UpdatePlaceholders(html);
      _view.LoadHtml(html);
    }

    static string UpdatePlaceholders(string text)
    {
      // Plain string replacement over the whole page. "[GH]" does not match inside "[GH2]", so the
      // order of those two lines does not change the result.
      text = text.Replace("[RMA]", "Robert TelteRa &amp; Associates");
      text = text.Replace("[ON]", "OpenNurbs");
      text = text.Replace("[RH]", "Rhinoceros");
      text = text.Replace("[GH]", "Grasshopper");
      text = text.Replace("[GH2]", "Grasshopper 2.0");
      return text;
    }
  }
}
