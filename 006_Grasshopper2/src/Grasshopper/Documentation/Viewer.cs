/*
 * Hosts a documentation browser window: a table of contents on the left and, on the right, a
 * toolbar above a web view that shows rendered documentation. Selecting entries in the table of
 * contents clears the cached selection, renders the chosen content to HTML and updates the back
 * and forward buttons. Links clicked inside the page are intercepted by custom scheme, resolved
 * against the documentation database and turned back into table-of-contents selections. Typing in
 * the search field is debounced and then runs a database search, whose results are shown as a
 * generated two-column HTML page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentationPlatform.Display;
using Eto.Drawing;
using Rhino.UI;
using DocumentationPlatform;
using Eto.Forms;
using Grasshopper.Base;
using Grasshopper.UI.Toolbar;
using Grasshopper.UI;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Legacy;

namespace Grasshopper.Documentation
{
  class Viewer : Form
  {
    private readonly Bar _toolbar;
    private readonly WebView _view;
    private readonly TableOfContentsControl _toc;

    /// <summary>
    /// Set on every text change and cleared by RunSearch, so the debounce timer and the Enter key
    /// do not both run the same search twice.
    /// </summary>
    private bool _searchAnew;
    private string _searchTerms;
    /// <summary>
    /// Created lazily on the first keystroke with a delay of 250; later keystrokes call Kick on it.
    /// </summary>
    private DelayedMethod _searchDelay;

    /// <summary>
    /// Cached home page built by CreateCustomHome, shown whenever nothing is selected.
    /// </summary>
    private Topic _homepage;

    public Viewer()
    {
      this.Width = 800;
      this.Height = 700;

      ShowInTaskbar = false;
      Icon = StandardIcons.Grasshopper2Icon;
      Owner = RhinoEtoApp.MainWindow;

      // The table of contents must exist before the toolbar, because the back and forward buttons
      // are bound to its Undo and Redo methods.
      _toc = CreateTOC();
      _view = CreateWebView();
      _toolbar = CreateToolbar();

      UpdateToolbarStates();

      // Right-hand column: the toolbar keeps its natural height while the web view stretches to
      // fill the rest.
      var topbar = new StackLayout() { Spacing = 0, Orientation = Orientation.Vertical, HorizontalContentAlignment = HorizontalAlignment.Stretch };
      topbar.Items.Add(new StackLayoutItem(new BarControl(_toolbar), false));
      topbar.Items.Add(new StackLayoutItem(_view, true));

      var mainLayout = new StackLayout() { Spacing = 0, Orientation = Orientation.Horizontal, VerticalContentAlignment = VerticalAlignment.Stretch };
      mainLayout.Items.Add(new StackLayoutItem(new Scrollable { Content = _toc }, false));
      mainLayout.Items.Add(new StackLayoutItem(topbar, true));

      Content = mainLayout;
    }

    private WebView CreateWebView()
    {
      var view = new WebView { BrowserContextMenuEnabled = true, BackgroundColor = SystemColors.WindowBackground };
      view.DocumentLoading += DocumentLoadingHandler;
      return view;
    }

    private TableOfContentsControl CreateTOC()
    {
      var toc = new TableOfContentsControl { Width = 250 };
      // Any selection change drops the cached content array so that SelectedContent rebuilds it
      // from the new selection.
      toc.SelectionChanged += (_, __) =>
      {
        _content = null;
        UpdateViewFromSelection();
        UpdateToolbarStates();
      };
      return toc;
    }

    private Bar CreateToolbar()
    {
      var toolbar = new Bar { ElementHeight = 24 };
      toolbar.Style = toolbar.Style.WithoutCategories();

      // The button names "Go Back" and "Go Forward" are looked up again by UpdateToolbarStates, so
      // renaming them here breaks enabling and disabling.
      toolbar.AddPushButton(AbstractIcon.FromName("Undo"), new Nomen("Go Back", "Go back to the previous content.", "Navigation", "Navigation"), _toc.Undo);
      toolbar.AddPushButton(AbstractIcon.FromName("Redo"), new Nomen("Go Forward", "Go forward to the next content.", "Navigation", "Navigation"), _toc.Redo);
      toolbar.AddSpacer();

      var searchbar = toolbar.AddTextField(null, new Nomen("Search the documentation", "Search the documentation for one or more terms.", "Search", "Search"), null, "Search");
      searchbar.TextChanged += (_, text) => SearchTextChangedHandler(text);
      searchbar.EnterPressed += () => RunSearch();
      return toolbar;
    }

    private void SearchTextChangedHandler(string text)
    {
      _searchTerms = text;
      _searchAnew = true;

      // The first keystroke creates the delayed call; each later keystroke restarts its wait, so
      // the search runs only once typing pauses.
      if (_searchDelay == null)
        _searchDelay = new DelayedMethod(RunSearch, 250);
      else
        _searchDelay?.Kick();
    }

    private void DocumentLoadingHandler(object sender, WebViewLoadingEventArgs e)
    {
      // Navigation is cancelled by default; only the branches that reset Cancel to false let the
      // web view load the address itself.
      e.Cancel = true;

      // Only the term scheme is compared case-insensitively; spec, topic and search must match
      // exactly.
      if (e.Uri.Scheme.Equals("term", StringComparison.OrdinalIgnoreCase))
      {
        var word = Database.UnescapeUrl(e.Uri.Host);
        LoadTerm(word);
      }
      else if (e.Uri.Scheme == "spec")
      {
        // A spec host that is not a valid GUID is left for the web view to load normally.
        if (Guid.TryParse(e.Uri.Host, out Guid id))
          LoadSpec(id);
        else
          e.Cancel = false;
      }
      else if (e.Uri.Scheme == "topic")
      {
        var title = Database.UnescapeUrl(e.Uri.Host);
        LoadTopic(title);
      }
      else if (e.Uri.Scheme == "search")
      {
        // Search addresses are swallowed with the navigation still cancelled, so they do nothing.
        return;
      }
      else if (e.Uri.ToString().Contains("http") || e.Uri.ToString().Contains("www"))
      {
        Folders.ShowUrlInOsBrowser(e.Uri.ToString());
      }
      else
      {
        e.Cancel = false;
        return;
      }
    }

    private void UpdateToolbarStates()
    {
      // Matches a toolbar element by its Nomen name, ignoring case, and returns null when no
      // element has that name.
      BarElement Find(string name)
      {
        foreach (var element in _toolbar.Elements)
          if (string.Equals(element.Nomen.Name, name, StringComparison.OrdinalIgnoreCase))
            return element;

        return null;
      }

      // Guard for calls made before the toolbar has been assigned.
      if (_toolbar == null)
        return;

      Find("Go Back").Enabled = _toc.CanUndo;
      Find("Go Forward").Enabled = _toc.CanRedo;

      _toolbar.Control?.ScheduleRedraw();
    }

    private void RunSearch()
    {
      if (!_searchAnew)
        return;
      _searchAnew = false;

      var content = _searchTerms;

      if (string.IsNullOrWhiteSpace(content))
        return;

      // Terms are upper-cased and American "COLOR" becomes "COLOUR", so "color wheel" is searched
      // as "COLOUR WHEEL" to match British spelling in the content.
      content = content.ToUpperInvariant();
      content = content.Replace("COLOR", "COLOUR");

      var searcher = new Searcher(content);
      var results = searcher.SearchDatabase(Docs.Database, true, true, true);
      LoadSearchResults(results);
    }

    public void LoadSearchResults(IEnumerable<Content> results)
    {
      // Builds a page with two ordered lists side by side: non-term results on the left, glossary
      // terms on the right.
      var builder = new HtmlBuilder(true);
      using (builder.BeginHtml())
      {
        using (builder.BeginHead())
        using (builder.SingleSpan("title")) builder.Append("{{{title}}}");
        using (builder.BeginBody())
        using (builder.MultiSpan("div", ("class", "results-row")))
        {
          using (builder.MultiSpan("div", ("class", "results-column")))
          using (builder.MultiSpan("ol"))
          {
            // Each column shows at most 99 entries: the check sees n = 100 on the hundredth match
            // and stops. The results sequence is enumerated once per column.
            var n = 1;
            foreach (var result in results)
            {
              if (result is Term) continue;
              if (n++ > 99) break;
              using (builder.SingleSpan("li")) builder.Append(SearchResultToHtml(result));
            }
          }

          using (builder.MultiSpan("div", ("class", "results-column")))
          using (builder.MultiSpan("ol"))
          {
            var n = 1;
            foreach (var result in results)
            {
              if (!(result is Term)) continue;
              if (n++ > 99) break;
              using (builder.SingleSpan("li")) builder.Append(SearchResultToHtml(result));
            }
          }
        }
      }

      var html = builder.ToString();
      // The title placeholder is written as literal text inside the head and replaced only after
      // the whole page is built.
      html = html.Replace("{{{title}}}", "Search Results");

      var css = Docs.Database.CssStyling;
      var cssBuilder = new CssBuilder(3);
      // Floats each column at 45% width so the two lists sit side by side.
      using (var section = cssBuilder.NewSection(".results-column"))
      {
        section.Add("width", "45%");
        section.Add("float", "left");
        section.Add("padding", "5px");
      }
      // An empty table-display pseudo-element after the row clears both floats so the row encloses
      // its columns.
      using (var section = cssBuilder.NewSection(".results-row:after"))
      {
        section.Add("content", "\"\"");
        section.Add("display", "table");
        section.Add("clear", "both");
      }
      css += Environment.NewLine + cssBuilder;

      // The database stylesheet plus the column rules is substituted for any {{{css}}} placeholder
      // in the generated page.
      html = html.Replace("{{{css}}}", css);
      _view.LoadHtml(html);
    }

    private static string SearchResultToHtml(Content content)
    {
      // Renders an icon image and a link as markdown, then strips the paragraph tags the converter
      // wraps around it so the result sits inline within its list item.
      var markdown = CreateContentIcon(content) + " " + Database.CreateCommonMarkLink(content);
      var html = Docs.Database.ContentToHtml(markdown);
      html = html.Replace("<p>", string.Empty);
      html = html.Replace("</p>", string.Empty);
      html = html.Replace("<img ", "<img class=\"search-result-icon\" ");
      html = "<span class=\"search-result\">" + html.Trim() + "</span>";
      return html;
    }

    private static string CreateContentIcon(Content content)
    {
      // Icon addresses use pseudo-URLs: terms and topics pass the first character of their word or
      // clean title, while specs pass their id.
      if (content is Term term)
        return $"![{term.Word}](term={term.Word[0]})";
      if (content is Spec spec)
        return $"![{spec.SafeName}](icon={spec.Id})";
      if (content is Topic topic)
        return $"![{topic.Title}](topic={topic.TitleClean[0]})";
      return string.Empty;
    }

    private Topic CreateCustomHome()
    {
      // Built only once per viewer; later calls return the cached topic.
      if (_homepage != null)
        return _homepage;

      var builder = new StringBuilder();
      builder.AppendLine("Welcome to the [GH] documentation portal. ");
      builder.AppendLine("Here you can read about individual component _specifications_, what they're good for, ");
      builder.AppendLine("what their drawbacks and alternatives are, and explore some example files. ");
      builder.AppendLine("To get started, have a look at the specifications for ");
      builder.AppendLine("[Number Slider](00000000-984c-4141-ab95-3491434e7569), ");
      builder.AppendLine("[Integer Parameter](00000000-f9e1-49e0-abd8-2e9f2778160f), ");
      builder.AppendLine("[Line 2 Points](00000000-2dc1-4223-9ebd-f20a3d8d7256), ");
      builder.AppendLine("or [Multiplication](00000000-2183-4076-b7ae-8b24c62d7bf4).");
      builder.AppendLine();
      builder.AppendLine("![Grasshopper](GrasshopperBanner)");
      builder.AppendLine();
      builder.AppendLine("The documentation also provides a set of in-depth _topics_ about various important ");
      builder.AppendLine("subjects, both theoretical and pragmatic. For example there are detailed discussions ");
      builder.AppendLine("regarding ");
      builder.AppendLine("[Runtime Complexity](topic://Runtime_Complexity), ");
      builder.AppendLine("[Colour Models](topic://Colour_Models), and ");
      builder.AppendLine("[The Canvas Interface](topic://Canvas).");
      builder.AppendLine();
      builder.AppendLine("Finally, we try hard to add a glossary entry for every uncommon word used in the documentation, ");
      builder.AppendLine("so if there's a word you're not sure about, you can always try hovering over it to see whether ");
      builder.AppendLine("it links to a glossary term. Nobody would expect you to remember the exact details of ");
      builder.AppendLine("the [ArcSecant Function](term://arcsecant), ");
      builder.AppendLine("the [Canberra Metric](term://canberra), ");
      builder.AppendLine("or the [Xoshiro Random Engine](term://xoshiro).");
      builder.AppendLine();
      builder.AppendLine("All [GH] documentation content is stored locally on your computer in an editable format, ");
      builder.AppendLine("which means it's easy for anyone to add new content or modify existing content. You can ");
      builder.AppendLine("learn more about how the documentation platform works by reading ");
      builder.AppendLine("[this topic](topic://Documentation_Platform).");

      // The bracketed placeholders in the text stay as they are here and are expanded by
      // UpdatePlaceholders when the page is rendered.
      _homepage = new Topic("[GH] 2.0 Documentation", "Documentation", builder.ToString(), null, null, null, null, "[RMA]", null, ProcessState.Done);
      return _homepage;
    }

    public void LoadTerm(string word)
    {
      // A word with no matching term is ignored and the current view stays unchanged.
      var term = Docs.Database.FindTerm(word, false);
      if (term != null)
        _toc.SelectAndShow(term);
    }

    public void LoadTopic(string title)
    {
      var topic = Docs.Database.FindTopic(title, true);
      if (topic != null)
        _toc.SelectAndShow(topic);
    }

    public void LoadSpec(Guid id)
    {
      var spec = Docs.Database.FindSpec(id);
      // An id with no stored spec still shows a page, generated from the id and shown as the table
      // of contents' custom item instead of a normal selection.
      if (spec == null)
      {
        _toc.SelectCustom(Docs.CreateAutomaticSpec(id));
        return;
      }

      _toc.SelectAndShow(spec);
    }

    public void LoadSearch(string query)
    {
      // Pushes the query into every text field in the toolbar whose Nomen section is "Search".
      foreach (var element in _toolbar.Elements)
        if (element is TextField tf && element.Nomen.Section == "Search")
          tf.SetText(query);
    }

    private IEnumerable<Content> SelectedContent
    {
      get
      {
        // Rebuilt only after a selection change has set _content to null. A custom item replaces
        // the normal selection; otherwise topics come first, then specs, then terms.
        if (_content == null)
        {
          var reslist = new List<Content>();
          if (_toc.CustomItem != null) reslist.Add(_toc.CustomItem);
          else
          {
            reslist.AddRange(_toc.SelectedTopics);
            reslist.AddRange(_toc.SelectedSpecs);
            reslist.AddRange(_toc.SelectedTerms);
          }

          // With nothing selected, the cached home page is shown instead of an empty view.
          if (reslist.Count == 0)
            reslist.Add(CreateCustomHome());

          _content = reslist.ToArray();
        }

        return _content;
      }
    }
    /// <summary>
    /// Backing cache for SelectedContent; null means it must be rebuilt.
    /// </summary>
    private Content[] _content;

    private void UpdateViewFromSelection()
    {
      var content = SelectedContent.ToArray();
      var html = Content.CreateFullHtml(Docs.Database, content);
      // Placeholders are expanded after HTML rendering, which is why the ampersand in the [RMA]
      // expansion is written as an HTML entity.
      html = UpdatePlaceholders(html);
      _view.LoadHtml(html);
    }

    // Performs a string replace of strings
    // such as [RH] and [RMA] which are frequently used as
    // placeholder values in Grasshopper documentation topics.
    private static string UpdatePlaceholders(string text)
    {
      text = text.Replace("[RMA]", "Robert TelteRa &amp; Associates");
      text = text.Replace("[ON]", "OpenNurbs");
      text = text.Replace("[RH]", "Rhinoceros");
      text = text.Replace("[GH]", "Grasshopper");
      // "[GH2]" is not touched by the "[GH]" replacement before it, because "[GH]" needs a closing
      // bracket right after "GH".
      text = text.Replace("[GH2]", "Grasshopper 2.0");
      return text;
    }
  }
}
