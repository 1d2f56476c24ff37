/*
 * Edits a document's unnamed preview rule set in a window with a rule text box, a read-only syntax
 * sample and a read-only metadata feed. Typing is debounced by 500 ms and then written into the
 * document's preview. _handleRuleChanges is switched off while the code itself sets the text, so
 * no write-back is scheduled. Metadata names and values are collected on a worker task at start
 * and after each completed solution. The feed is rebuilt on another task, which a newer request
 * cancels; it ranks names against the one under the caret and posts the result back to the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data.Meta;
using Grasshopper.Data.Text;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Extensions.Syntax;
using Grasshopper.Preview;

namespace Grasshopper.UI.Preview;

public sealed class RuleEditor : Form
{
  private readonly TextArea _editArea;
  private readonly TextArea _metaFeed;

  private bool _handleRuleChanges;
  private DelayedMethod? _invokeUpdate;

  /// <summary>
  /// Filled by a worker task; while it is null, the feed reports that collection is still running.
  /// </summary>
  private Dictionary<MetaName, HashSet<string>>? _metaDictionary;
  /// <summary>
  /// Latest text and caret, copied by the edit box handlers and read by the feed builder on its
  /// worker task.
  /// </summary>
  private string? _editText;
  private int _editCaret;
  private CancellationTokenSource? _cancellationSource;
  /// <summary>
  /// Together with _mostRecentCaret, this lets UpdateFeed skip a rebuild when text and caret match;
  /// the sentinel values set after each metadata refresh force a rebuild.
  /// </summary>
  private string? _mostRecentText;
  private int _mostRecentCaret;

  private Document? _document;
  private RuleStore? _store;

  public RuleEditor (Document document)
  {
    _editArea = CreateTextArea();
    _metaFeed = CreateFeedArea();

    Document    = document ?? throw new ArgumentNullException(nameof(document));

    StackLayout content = new ()
    {
      Orientation = Orientation.Vertical,
      Padding = 0,
      Spacing = 5,
      VerticalContentAlignment = VerticalAlignment.Stretch,
      HorizontalContentAlignment = HorizontalAlignment.Stretch,
      Items =
      {
        new StackLayoutItem(_editArea, expand: true),
        new StackLayoutItem(CreateHintArea(), expand: false),
      },
    };

    Splitter split = new ()
    {
      Orientation = Orientation.Horizontal,
      SplitterWidth = 5,
      Panel1MinimumSize = 220,
      Panel2MinimumSize = 220,
      Panel1 = content,
      Panel2 = _metaFeed,
      FixedPanel = SplitterFixedPanel.Panel2,
    };

    Title           = "Display Rules";
    Padding         = new Padding(5);
    Width           = 500;
    Height          = 400;
    MinimumSize     = new Size(Width, Height);
    
    Content         = split;
    
    LoadComplete   += (sender, e) => _handleRuleChanges = true;

    UpdateMetaDictionary();

    void OnSolutionCompleted(object? sender, EventArgs args) => UpdateMetaDictionary();
    // The solution is held in a local so the handler is removed from that same solution on close,
    // even if Document has since been replaced.
    var solution = document.Solution;
    solution.SolutionCompleted += OnSolutionCompleted;
    Closed += (sender, e) => solution.SolutionCompleted -= OnSolutionCompleted;
  }

  private TextArea CreateHintArea()
  {
    const string sample = "Hide *\r\nHide Supplier\r\nShow Material = Steel\r\nShow Building = B and Material = Wood\r\nTint Material = Wood -> Brown\r\nTint Value -> Haline from 1 to 10";

    TextArea area = new ()
    {
      Font = StandardFonts.Mono(FontSize.Normal, FontStyle.None).ToggleItalic(),
      ToolTip = "Some examples of rule notation syntax.",
      Text = sample,
      Wrap = false,
      ReadOnly = true,
      BackgroundColor = SystemColors.Control,
    };
    // Sizes the sample box to its measured text height plus 20 pixels, so every sample line shows.
    area.Height = (int)area.Font.MeasureString(area.Text).Height + 20;

    return area;
  }

  private TextArea CreateFeedArea()
  {
    TextArea area = new ()
    {
      Font = StandardFonts.Mono(FontSize.Normal, FontStyle.None).ToggleItalic(),
      ToolTip = "Relevant meta data from the document will be shown here.",
      Wrap = true,
      ReadOnly = true,
      BackgroundColor = SystemColors.Control,
    };

    return area;
  }

  private TextArea CreateTextArea()
  {
    TextArea area = new ()
    {
      Font = StandardFonts.Mono(FontSize.Large, FontStyle.None),
      AcceptsReturn = true,
      AcceptsTab = false,
      AllowDrop = true,
      ToolTip = "All the instructions inside the currently active rule set.",
      Wrap = false,
    };

    // This handler and the caret handler only feed the metadata view; RuleTextChangedHandler
    // separately schedules the write-back.
    area.TextChanged += (sender, e) =>
    {
      _editText = area.Text;
      UpdateFeed();
    };
    area.CaretIndexChanged += (sender, e) =>
    {
      _editCaret = area.CaretIndex;
      UpdateFeed();
    };
    area.KeyUp += RuleTextKeyUpHandler;
    area.TextChanged += RuleTextChangedHandler;

    return area;
  }

  private void RuleTextChangedHandler(object? sender, EventArgs e)
  {
    if (!_handleRuleChanges)
      return;

    // The DelayedMethod is created once and then kicked on each change, which gives the 500 ms
    // delay before rules are written.
    if (_invokeUpdate is null)
    {
      _invokeUpdate = new DelayedMethod(() => UpdateRulesFromText(), 500);
    }

    _invokeUpdate.Kick();
  }
  private void UpdateRulesFromText()
  {
    if (!_handleRuleChanges)
      return;

    Document? doc = Document;
    if (doc is null)
      return;

    if (string.IsNullOrWhiteSpace(_editArea.Text))
      Console.WriteLine("empty rules");

    // Writes the whole text as the rule with an empty name, then clears any current rule name.
    doc.Preview.UpdateRule("", _editArea.Text);

    if (!string.IsNullOrWhiteSpace(doc.Preview.RuleName))
      doc.Preview.RuleName = string.Empty;
  }

  private void RuleTextKeyUpHandler(object? sender, KeyEventArgs e)
  {
    // Add automatic completion of command words.
    switch (e.Key)
    {
      case Keys.F:
      case Keys.H:
      case Keys.S:
      case Keys.T:
      case Keys.W:
        // Only the five command initials, typed bare or with Shift, lead on to completion.
        if (e.Modifiers != Keys.None && e.Modifiers != Keys.Shift)
          return;
        break;

      default:
        return;
    }

    if (sender is not TextArea area) return;

    try
    {
      // Turned off while the completion is written, so the code's own Text change does not kick
      // another update; the finally block turns it back on.
      _handleRuleChanges = false;

      string text   = area.Text;
      int    caret  = area.CaretIndex;

      // Splices the word in at the caret and moves the caret past it.
      void Insert(string word)
      {
        text = text.Substring(0, caret) + word + text.Substring(caret);
        area.Text = text;
        area.CaretIndex = caret + word.Length;
      }

      Prose.CharIndexer c = new (text);
      // Completes only when the character before the typed letter and the one after the caret are
      // each a line break or '\0', so the letter starts an otherwise empty line. Typing H there
      // yields "Hide " with the caret after the space.
      if (c[caret - 2] is '\0' or '\n' or '\r')
      if (c[caret] is '\0' or '\n' or '\r')
      switch (e.Key)
      {
        case Keys.H:        Insert("ide "); break;
        case Keys.S:        Insert("how "); break;
        case Keys.T:        Insert("int "); break;
        case Keys.F:        Insert("ade "); break;
        case Keys.W:        Insert("ipe "); break;
        case Keys.C:        Insert("ite "); break;
      }
    }
    finally
    {
      _handleRuleChanges = true;
    }
  }

  private void UpdateMetaDictionary()
  {
    Task.Run(() =>
    {
      var dictionary = Document?.Objects.MetaNamesAndValues();
      Document?.Objects.CompactMetadataDictionary(dictionary);

      _metaDictionary   = dictionary;
      _mostRecentText   = "forceupdate";
      _mostRecentCaret  = int.MinValue;
      UpdateFeed();
    });
  }

  private string FindRelevantMetaName ()
  {
    string text = _editText ?? string.Empty;
    // The caret is clipped into the text so both scans stay in range.
    int caret   = _editCaret.Clip(0, text.Length);

    int l0 = 0, l1 = text.Length;
    // Scans back from the caret to the previous line break, and forward to the next one, to bound
    // the current line.
    for (int i = Math.Min(caret - 1, l1 - 1); i >= 0; i--)
      if (text[i] == '\n' || text[i] == '\r')
      {
        l0 = i + 1;
        break;
      }
    for (int i = caret; i < text.Length; i++)
      if (text[i] == '\n' || text[i] == '\r')
      {
        l1 = i;
        break;
      }

    string line = text.Substring(l0, Math.Max(l1 - l0, 0));

    // A first space beyond index 2 marks a command word, and the rest of the line up to any "->"
    // is the name. Example: "Tint Material = Wood -> Brown" gives "Material = Wood". A line
    // without such a word, or with nothing after it, gives "*".
    int x0 = line.IndexOf(' ');
    if (x0 > 2)
    {
      // Skip command hint word.
      line = line.Substring(x0 + 1).Trim();

      int x1 = line.IndexOf("->");
      if (x1 > 2)
      {
        // If we're on the recolour-half, split again.
        line = line.Substring(0, x1).Trim();
      }

      return string.IsNullOrEmpty(line) ? "*" : line;
    }

    return "*";
  }

  private void UpdateFeed ()
  {
    if (string.Equals(_mostRecentText, _editText) && _mostRecentCaret == _editCaret)
      return;

    // Cancels the previous build before starting a new one, so older builds stop at their next
    // cancellation check.
    _cancellationSource?.Cancel ();
    _cancellationSource = new CancellationTokenSource();
    Task.Run(() => UpdateFeed(_cancellationSource.Token));
  }
  private void UpdateFeed (CancellationToken token)
  {
    var dictionary = _metaDictionary;
    if (dictionary is null)
    {
      // Runs on a worker task, so UI controls are touched only through
      // Application.Instance.Invoke.
      Application.Instance.Invoke(() => _metaFeed.Text = $"Still busy collating meta data in document…");
      return;
    }
    else if (dictionary.Count is 0)
    {
      Application.Instance.Invoke(() => _metaFeed.Text = $"Document has no meta data yet…");
      return;
    }

    if (token.IsCancellationRequested) return;

    string name = FindRelevantMetaName ();

    List<string>  text        = new ();
    List<int>     distances   = new ();
    foreach (var pair in dictionary)
    {
      if (token.IsCancellationRequested) return;

      var meta   = pair.Key;
      var values = pair.Value;

      // Matching names rank 0. Others rank by the Damerau distance between equal-length prefixes,
      // plus 1. If Match fails for name "Mat" against "Material", then "Mat" is compared with
      // "Mat" and ranks 1.
      int distance = 1000;
      if (meta.Match(name))
        distance = 0;
      else
      {
        string x = name;
        string y = meta.ToString();
        if (x.Length > y.Length) x = x.Substring(0, y.Length);
        else if (x.Length < y.Length) y = y.Substring(0, x.Length);
        distance = Prose.Distance(x, y, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau) + 1;
      }

      StringBuilder builder = new ();
      builder.AppendLine(meta.ToString() + ":");

      var vals = values.ToArrayUnsafe ();
      Array.Sort (vals);

      foreach (var val in vals)
      {
        builder.AppendLine(" • " + val);
      }

      text.Add(builder.ToString());
      distances.Add(distance);
    }

    if (token.IsCancellationRequested) return;

    string[] strings = text.ToArray();
    // Sorts the entries by rank, using the distances as keys, then keeps the first 20.
    Array.Sort(distances.ToArray(), strings);

    if (strings.Length > 20)
      Array.Resize(ref strings, 20);

    string final = string.Join(Environment.NewLine, strings);

    if (token.IsCancellationRequested) return;

    Application.Instance.Invoke(() => _metaFeed.Text = final);
  }

  /// <summary>
  /// Gets or sets the document whose preview rules are being edited.
  /// </summary>
  public Document? Document
  {
    get => _document;
    set
    {
      // Assigning the same document does nothing; any other value rebuilds the store and reloads
      // the text.
      if (ReferenceEquals(_document, value))
        return;
      
      _document = value;
      _store    = new RuleStore (value);
      UpdateContents ();
    }
  }

  public void UpdateContents ()
  {
    // Suppresses the write-back that this Text assignment would otherwise schedule.
    _handleRuleChanges = false;
    try
    {
      _editArea.Text = Document!.Preview.Rules.Unnamed;
    }
    finally
    {
      _handleRuleChanges = true;
    }
  }

  /// <summary>
  /// Exposes the document's rule sets as tree rows, each built on request as a new RulesItem.
  /// </summary>
  private sealed class RuleStore : ITreeGridStore<ITreeGridItem>
  {
    private readonly Document _doc;

    public RuleStore (Document document)
    {
      _doc = document ?? throw new ArgumentNullException(nameof(document));
    }

    public int Count => 1 + _doc.Preview.Rules.Count;

    public ITreeGridItem this[int index] => new RulesItem(_doc, _doc.Preview.Rules[index].Item1);
  }

  private sealed class RulesItem : TreeGridItem
  {
    /// <summary>
    /// Column 0 holds the name paired with the parsed rules. A missing set or a null parse result
    /// falls back to PreviewRules.Empty, and each parsed rule becomes a child RuleItem.
    /// </summary>
    public RulesItem(Document doc, string name)
    {
      Name = name ?? string.Empty;
      SetValue(0, (name, default(PreviewRules)));

      if (doc.Preview.Rules.TryGet(name, out var text))
      {
        Rules = PreviewRules.Parse(text);
        if (Rules is not null)
        for (int i = 0; i < Rules.Count; i++)
          Children.Add(new RuleItem(Rules[i]));
      }

      Rules ??= PreviewRules.Empty;
      SetValue(0, (name, Rules));
    }

    public string         Name  { get; }
    public PreviewRules?  Rules { get; }

    public override bool Expandable => true;
  }

  private sealed class RuleItem : TreeGridItem
  {
    public PreviewRule Rule { get; }

    public RuleItem(PreviewRule rule)
    {
      Rule = rule ?? throw new ArgumentNullException(nameof(rule));
      SetValue(0, rule);
    }

    public override bool Expandable => false;
  }
}
