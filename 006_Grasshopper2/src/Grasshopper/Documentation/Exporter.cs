/*
 * Lets the user drag documentation topics and glossary terms from a tree into an export list, then
 * writes that list to a text file or lays its terms out on A4 PDF pages. The tree is built from
 * `Docs.Database`. A primary-button drag records the selected terms and topics in two pending
 * lists. The list box's drop handler moves them into a sorted, duplicate-free store, which also
 * takes term files dropped from disk. The PDF export measures each term with `PdfTermLayout`
 * inside a moving frame, starts a new page when the body would pass the bottom margin, and marks
 * each entry with a letter-and-count label. Text is measured with Eto fonts but drawn with Rhino
 * fonts, and styles are chosen through `PdfProject`'s fallback font lookup.
 */
using DocumentationPlatform;
using Eto.Drawing;
using Eto.Forms;
using Eto.Typesetting;
using Grasshopper.Extensions;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Font = Eto.Drawing.Font;

namespace Grasshopper.Documentation
{
  partial class Exporter : Form
  {
    /// <summary>
    /// Holds a `FilePdf` document together with the current page, its size and DPI, the padding,
    /// and two sets of four font variants. `AddPage` must run before `Margins` or `DrawText` are
    /// used, because `PageIndex` starts at -1 and `Margins` stays empty until then.
    /// </summary>
    class PdfProject
    {
      /// <summary>
      /// At 72 units per inch, 595 by 842 is the A4 sheet measured in points.
      /// </summary>
      public const int Dpi = 72;
      public const int WidthA4 = 595;
      public const int HeightA4 = 842;

      public PdfProject()
      {
        Document = FilePdf.Create();
        PageIndex = -1;
      }

      public FilePdf Document { get; }

      public int PageIndex { get; private set; }
      public Size PageSize { get; private set; }
      public int PageDpi { get; private set; }
      /// <summary>
      /// Each side is multiplied by `PageDpi` in `Margins`, so the values count inches on the page.
      /// </summary>
      public Padding Padding { get; set; }

      public RectangleF Margins
      {
        get
        {
          // Worked example with `Padding(2, 1)` on a 72 DPI A4 page: x0=144, y0=72,
          // x1=595-144=451, y1=842-72=770, giving a 307 by 698 frame.
          if (PageIndex < 0) return RectangleF.Empty;

          var x0 = Padding.Left * PageDpi;
          var y0 = Padding.Top * PageDpi;
          var x1 = PageSize.Width - Padding.Right * PageDpi;
          var y1 = PageSize.Height - Padding.Bottom * PageDpi;
          return RectangleF.FromSides(x0, y0, x1, y1).Round();
        }
      }

      public void AddPage()
      {
        AddPage(WidthA4, HeightA4, Dpi);
      }

      public void AddPage(int width, int height, int dpi)
      {
        // `Document.AddPage` returns the new page's index, and every later draw call targets that
        // page.
        PageIndex = Document.AddPage(width, height, dpi);
        PageDpi = dpi;
        PageSize = new Size(width, height);
      }

      /// <summary>
      /// The constructor takes (bold, italic), so Emphasis is italic, DoubleEmphasis is bold and
      /// TripleEmphasis is bold italic. Calling this again replaces all four body fonts.
      /// </summary>
      public void SetupBodyFont(string family, float size)
      {
        FontBodyRegular = new PdfFont(family, size, false, false);
        FontBodyEmphasis = new PdfFont(family, size, false, true);
        FontBodyDoubleEmphasis = new PdfFont(family, size, true, false);
        FontBodyTripleEmphasis = new PdfFont(family, size, true, true);
      }
      public void SetupCodeFont(string family, float size)
      {
        FontCodeRegular = new PdfFont(family, size, false, false);
        FontCodeEmphasis = new PdfFont(family, size, false, true);
        FontCodeDoubleEmphasis = new PdfFont(family, size, true, false);
        FontCodeTripleEmphasis = new PdfFont(family, size, true, true);
      }

      public PdfFont FontBodyRegular { get; set; }
      public PdfFont FontBodyEmphasis { get; set; }
      public PdfFont FontBodyDoubleEmphasis { get; set; }
      public PdfFont FontBodyTripleEmphasis { get; set; }
      public PdfFont FontCodeRegular { get; set; }
      public PdfFont FontCodeEmphasis { get; set; }
      public PdfFont FontCodeDoubleEmphasis { get; set; }
      public PdfFont FontCodeTripleEmphasis { get; set; }

      /// <summary>
      /// Builds an ordered candidate list for the requested style and returns the first candidate
      /// that is set. For example, bold italic body text with only the regular font set yields
      /// `FontBodyRegular`. A plain bold request never falls back to the italic variant, only to
      /// regular.
      /// </summary>
      public PdfFont FindBestMatchFont(bool italic, bool bold, bool code)
      {
        PdfFont[] matches;
        if (code)
        {
          if (bold && italic)
          {
            matches = new[]
            {
              FontCodeTripleEmphasis,
              FontCodeDoubleEmphasis,
              FontCodeEmphasis,
              FontCodeRegular
            };
          }
          else if (bold)
          {
            matches = new[]
            {
              FontCodeDoubleEmphasis,
              FontCodeRegular
            };
          }
          else if (italic)
          {
            matches = new[]
            {
              FontCodeEmphasis,
              FontCodeRegular
            };
          }
          else
          {
            matches = new[]
            {
              FontCodeRegular
            };
          }
        }
        else // Body font.
        {
          if (bold && italic)
          {
            matches = new[]
            {
              FontBodyTripleEmphasis,
              FontBodyDoubleEmphasis,
              FontBodyEmphasis,
              FontBodyRegular
            };
          }
          else if (bold)
          {
            matches = new[]
            {
              FontBodyDoubleEmphasis,
              FontBodyRegular
            };
          }
          else if (italic)
          {
            matches = new[]
            {
              FontBodyEmphasis,
              FontBodyRegular
            };
          }
          else
          {
            matches = new[]
            {
              FontBodyRegular
            };
          }
        }

        for (int i = 0; i < matches.Length; ++i)
        {
          if (matches[i] != null) return matches[i];
        }

        // Used when every candidate is null. A new 10 pt regular font is created on each such
        // call.
        return new PdfFont("Times New Roman", 10, false, false);
      }

      /// <summary>
      /// Text is top-left aligned, so `point` plus (dx, dy) is the top-left corner of the drawn
      /// text. The nominal `font.Size` is used here, not the DPI-adjusted one, and `colour` is
      /// passed for both colour arguments.
      /// </summary>
      public void DrawText(PdfFont font, System.Drawing.Color colour, string text, PointF point, float dx = 0, float dy = 0)
      {
        Document.DrawText(PageIndex, text, point.X + dx, point.Y + dy, font.Size, font.RhinoFont, colour, colour, 0, 0, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);
      }
      public void DrawText((bool italic, bool bold, bool code) style, System.Drawing.Color colour, string text, PointF point, float dx = 0, float dy = 0)
      {
        var font = FindBestMatchFont(style.italic, style.bold, style.code);
        DrawText(font, colour, text, point, dx, dy);
      }
    }

    /// <summary>
    /// Keeps three views of one font: the Rhino font for drawing into the PDF, an Eto font at the
    /// nominal size, and `DpiAdjustedFont`, which the layouts use for measuring.
    /// </summary>
    class PdfFont
    {
      public PdfFont(string family, float size, bool bold, bool italic)
      {
        RhinoFont = new Rhino.DocObjects.Font(
          family, 
          bold ? Rhino.DocObjects.Font.FontWeight.Bold : Rhino.DocObjects.Font.FontWeight.Normal,
          italic ? Rhino.DocObjects.Font.FontStyle.Italic : Rhino.DocObjects.Font.FontStyle.Upright,
          false,
          false);

        Size = size;
        var style = Eto.Drawing.FontStyle.None;
        if (bold) style |= Eto.Drawing.FontStyle.Bold;
        if (italic) style |= Eto.Drawing.FontStyle.Italic;

        Font = new Font(family, size, style, FontDecoration.None);

        // On Windows the measuring font is scaled by 0.75, so a 10 pt font measures as 7.5 pt.
        // Elsewhere `DpiAdjustedFont` is the same object as `Font`.
        if (HostUtils.RunningOnWindows)
        {
          size = size * 0.75f;
          DpiAdjustedFont = new Font(family, size, style, FontDecoration.None);
        }
        else
        {
          DpiAdjustedFont = Font;
        }
      }

      public float Size { get; }

      public Font DpiAdjustedFont { get; }
      public Font Font { get; }
      public Rhino.DocObjects.Font RhinoFont { get; }
    }

    /// <summary>
    /// Measures a term's word, IPA and definition against a frame when constructed, then draws them
    /// in `Append` with optional offsets. The steps must run in this order, because `LayoutIpa`
    /// reads `WordBox`.
    /// </summary>
    class PdfTermLayout
    {
      public PdfTermLayout(PdfProject pdf, RectangleF frame, Term term)
      {
        // A null IPA becomes empty so the length test in `LayoutIpa` and the draw call in `Append`
        // both have a string to work with.
        Ipa = term.IPA ?? String.Empty;
        Word = term.Word;
        Body = term.Definition;

        WordBox = LayoutWord(frame, pdf);
        IpaBox = LayoutIpa(frame, pdf);
        BodyBoxes = LayoutBody(frame, pdf, Body);
        BodyBox = BodyBoxes.Bounds;
      }

      private RectangleF LayoutWord(RectangleF frame, PdfProject pdf)
      {
        // The word box is anchored at the frame's top-left corner and sized from the bold-italic
        // match's measuring font.
        var size = pdf.FindBestMatchFont(true, true, false).DpiAdjustedFont.MeasureString(Word);
        return new RectangleF(frame.X, frame.Y, size.Width, size.Height);
      }
      private RectangleF LayoutIpa(RectangleF frame, PdfProject pdf)
      {
        // A zero-width box at the word's right edge with the word's height keeps the header extent
        // in `Append` equal to the word alone.
        if (Ipa.Length == 0)
          return new RectangleF(WordBox.Right, WordBox.Top, 0.0f, WordBox.Height);

        var size = pdf.FindBestMatchFont(true, false, false).DpiAdjustedFont.MeasureString(Ipa);
        
        // The IPA moves below the word when it cannot fit right of the word with 50 units to
        // spare. Example: frame width 307, word width 100, IPA width 200 gives 250 > 207, so it
        // goes below. Otherwise it is right-aligned at the frame's top.
        if (size.Width + 50 > frame.Width - WordBox.Width)
          return new RectangleF(frame.X, WordBox.Bottom + 0.0f, size.Width, size.Height);
        else
          return new RectangleF(frame.Right - size.Width, frame.Y, size.Width, size.Height);
      }
      /// <summary>
      /// The definition is laid out as plain text in the same frame, starting at `frame.Y`, with
      /// the regular body measuring font and a leading box of twice its size (15 for a 7.5 pt
      /// measuring font).
      /// </summary>
      private TeXCache LayoutBody(RectangleF frame, PdfProject pdf, string body)
      {
        var font = pdf.FontBodyRegular.DpiAdjustedFont;
        var spacing = TeXSpacing.CreateFromFont(font);
        spacing = spacing.WithLeadingBox(new TeXBox(2 * font.Size));

        return TeXCache.CreateFromPlainText(body, frame, font, Colors.Black, spacing);
      }

      public string Ipa { get; }
      public string Word { get; }
      public string Body { get; }

      public RectangleF IpaBox { get; }
      public RectangleF WordBox { get; }
      public RectangleF BodyBox { get; }
      public TeXCache BodyBoxes { get; }

      /// <summary>
      /// Draws the word and IPA at their boxes shifted by (dx, dy), then adds the header's full
      /// height to the local dy. The body was laid out from the frame top, so this pushes it below
      /// the header. Example: word 72..84 and IPA below at 84..96 give dy += 24.
      /// </summary>
      public void Append(PdfProject pdf, float dx = 0f, float dy = 0f)
      {
        pdf.DrawText(pdf.FindBestMatchFont(false, true, false), System.Drawing.Color.Black, Word, WordBox.Location, dx, dy);
        pdf.DrawText(pdf.FindBestMatchFont(true, false, false), System.Drawing.Color.Gray, Ipa, IpaBox.Location, dx, dy);

        var minY = Math.Min(WordBox.Top, IpaBox.Top);
        var maxY = Math.Max(WordBox.Bottom, IpaBox.Bottom);
        dy += maxY - minY;

        for (int i = 0; i < BodyBoxes.Count; ++i)
        {
          var (block, point) = BodyBoxes[i];
          // Whitespace-only blocks are skipped; they produce nothing visible.
          if (String.IsNullOrWhiteSpace(block.Text)) continue;

          var font = block.Font;
          bool italic = font.Italic;
          bool bold = font.Bold;
          // `code` is always false here, so body blocks use body fonts, matched by the bold and
          // italic flags of each block's Eto font.
          bool code = false;
          var style = (italic, bold, code);

          var colour = block.Colour.ToGdi();

          pdf.DrawText(style, colour, block.Text, point, dx, dy);
        }
      }
    }
    partial class PdfTopicLayout
    {
      /// <summary>
      /// `BodyWords` and `BodyBoxes` come from `LayoutBody`'s out parameters and are read in
      /// parallel by index.
      /// </summary>
      public PdfTopicLayout(PdfProject pdf, RectangleF frame, Topic topic)
      {
        Title = topic.Title;
        TitleBox = LayoutTitle(frame, pdf);
        LayoutBody(frame, pdf, topic.ContentSimple, out var words, out var boxes);

        BodyWords = words;
        BodyBoxes = boxes;
      }

      private RectangleF LayoutTitle(RectangleF frame, PdfProject pdf)
      {
        var size = pdf.FindBestMatchFont(true, true, false).DpiAdjustedFont.MeasureString(Title);
        return new RectangleF(frame.X, frame.Y, size.Width, size.Height);
      }

      public string Title { get; }
      public RectangleF TitleBox { get; }

      public object[] BodyWords { get; }
      public RectangleF[] BodyBoxes { get; }

      public void Append(PdfProject pdf, float dx = 0f, float dy = 0f)
      {
        // Both arrays share the index, so `BodyBoxes` needs at least `BodyWords.Length` entries.
        for (int i = 0; i < BodyWords.Length; ++i)
        {
          var word = BodyWords[i];
          var box = BodyBoxes[i];
        }
      }
    }
    /// <summary>
    /// Gives the export list box its item text: the word for a `Term`, the title for a `Topic`,
    /// otherwise `ToString`. Setting and updating do nothing, so the binding only displays.
    /// </summary>
    sealed class IndirectBinder : IIndirectBinding<string>
    {
      public string GetValue(object dataItem)
      {
        if (dataItem is Term term) return term.Word;
        if (dataItem is Topic topic) return topic.Title;
        return dataItem.ToString();
      }

      public void SetValue(object dataItem, string value) { }
      public void Unbind() { }
      public void Update(BindingUpdateMode mode = BindingUpdateMode.Source) { }
    }
    /// <summary>
    /// Tree data with exactly two expanded roots, "Topics" and "Glossary", built once from the
    /// database. Each child shows a title or word and carries its source object in `Tag`, which the
    /// drag handler reads. The roots have no `Tag`.
    /// </summary>
    sealed class DocumentationTreeStore : ITreeGridStore<ITreeGridItem>
    {
      private readonly ITreeGridItem[] _items;

      public DocumentationTreeStore(Database db)
      {
        _items = new[]
        {
          CreateTopicItem(db),
          CreateGlossaryItem(db)
        };
      }

      private static ITreeGridItem CreateTopicItem(Database db)
      {
        var list = new List<ITreeGridItem>();
        foreach (var topic in db.Topics)
        {
          var item = new TreeGridItem(new object[] { topic.Title })
          {
            Tag = topic,
          };
          list.Add(item);
        }

        return new TreeGridItem(list, new object[] { "Topics" }) { Expanded = true };
      }
      private static ITreeGridItem CreateGlossaryItem(Database db)
      {
        var list = new List<ITreeGridItem>();
        foreach (var term in db.Terms)
        {
          var item = new TreeGridItem(new object[] { term.Word })
          {
            Tag = term
          };
          list.Add(item);
        }

        return new TreeGridItem(list, new object[] { "Glossary" }) { Expanded = true };
      }

      /// <summary>
      /// Only the two roots are exposed here, so `Count` is always 2.
      /// </summary>
      public ITreeGridItem this[int index] => _items[index];
      public int Count => _items.Length;
    }
    /// <summary>
    /// Holds the export selection. Each list is re-sorted after every insertion and rejects entries
    /// it already contains. Enumeration yields all topics and then all terms, which is the order
    /// the list box shows.
    /// </summary>
    sealed class DocumentationListStore : IEnumerable<object>
    {
      public List<Topic> Topics { get; } = new List<Topic>();
      public List<Term> Terms { get; } = new List<Term>();

      public void AddTopic(Topic topic)
      {
        // `Contains` uses the type's equality, and `CompareTo` on strings is culture-sensitive.
        if (!Topics.Contains(topic))
        {
          Topics.Add(topic);
          Topics.Sort((a, b) => a.Title.CompareTo(b.Title));
        }
      }
      public void AddTerm(Term term)
      {
        if (!Terms.Contains(term))
        {
          Terms.Add(term);
          Terms.Sort((a, b) => a.Word.CompareTo(b.Word));
        }
      }
      /// <summary>
      /// Objects that are neither a `Topic` nor a `Term` are ignored.
      /// </summary>
      public void Remove(object data)
      {
        if (data is Topic topic) Topics.Remove(topic);
        if (data is Term term) Terms.Remove(term);
      }
      public System.Collections.Generic.IEnumerator<object> GetEnumerator()
      {
        // Each enumeration works on a fresh snapshot, so later changes to the store do not disturb
        // a pass already under way.
        var list = new List<object>(Topics.Count + Terms.Count);
        list.AddRange(Topics);
        list.AddRange(Terms);
        return list.GetEnumerator();
      }
      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    private readonly TreeGridView _tree = new TreeGridView();
    private readonly ListBox _list = new ListBox();
    private readonly DocumentationListStore _content = new DocumentationListStore();
    /// <summary>
    /// Pending drag items shared between the tree's mouse handler, which fills them, and the list's
    /// drop handler, which consumes and clears them.
    /// </summary>
    private readonly List<Term> _dragTerms = new List<Term>();
    private readonly List<Topic> _dragTopics = new List<Topic>();

    public Exporter()
    {
      Width = 800;
      Height = 800;
      ShowInTaskbar = false;

      // The menu is built first, then the tree and the list are laid out side by side.
      SetupMenu();
      CreateContent();
    }

    private void CreateContent()
    {
      SetupTree();
      SetupList();

      // Both controls are stretch items, so they share the window's width and fill its height.
      var layout = new StackLayout
      {
        Padding = 5,
        Spacing = 5,
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          new StackLayoutItem(_tree, true),
          new StackLayoutItem(_list, true),
        }
      };

      Content = layout;
    }

    private void SetupTree()
    {
      _tree.Width = 400;
      _tree.ShowHeader = true;
      _tree.GridLines = GridLines.None;
      _tree.AllowMultipleSelection = true;
      _tree.AllowDrop = false; //! Don't accept drag/drop into tree.
      _tree.ToolTip = "All documentation content. Drag from here to the export list.";
      _tree.Columns.Add(new GridColumn
      {
        AutoSize = true,
        HeaderText = "Content",
        DataCell = new TextBoxCell(0)
      });

      // The database is read once here, so the tree shows its content as it was when the window
      // opened.
      var db = Docs.Database;
      _tree.DataStore = new DocumentationTreeStore(db);

      _tree.MouseMove += TreeMouseMoveHandler;
    }
    /// <summary>
    /// Starts a drag only while the primary button is down over a real cell and something is
    /// selected. The pending lists are rebuilt from the whole selection, not just the row under the
    /// pointer.
    /// </summary>
    private void TreeMouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons != MouseButtons.Primary) return;

      var point = e.Location;
      var cell = _tree.GetCellAt(point);
      if (cell == null || cell.ColumnIndex < 0) return;

      var data = _tree.SelectedItems.ToArray();
      if (data.IsNullOrEmpty()) return;

      _dragTerms.Clear();
      _dragTopics.Clear();
      var lines = new List<string>();
      foreach (var obj in data)
      {
        // Rows without a `Term` or `Topic` tag, such as the two roots, add nothing.
        if (obj is GridItem item)
        {
          if (item.Tag is Term term)
          {
            lines.Add("term:" + term.Word);
            _dragTerms.Add(term);
          }
          else if (item.Tag is Topic topic)
          {
            lines.Add("topic:" + topic.Title);
            _dragTopics.Add(topic);
          }
        }
      }

      // The text joins one "term:" or "topic:" line per item with "∧". The list's drop handler
      // only checks that text is present and takes the items from the pending lists.
      var dragData = new DataObject { Text = String.Join("∧", lines) };
      _tree.DoDragDrop(dragData, DragEffects.Copy);

      e.Handled = true;
    }

    private void SetupList()
    {
      _list.Width = 400;
      _list.AllowDrop = true;
      _list.ToolTip = "Content to be exported. Populate this list by dragging items or files into it.";
      // The store is enumerated for items, and `IndirectBinder` supplies each item's text.
      _list.ItemTextBinding = new IndirectBinder();
      _list.DataStore = _content;

      _list.DragEnter += ListDrawEnterHandler;
      _list.DragOver += ListDragOverHandler;
      _list.DragDrop += ListDropHandler;
      _list.KeyDown += ListKeyDownHandler;
    }

    /// <summary>
    /// Every drag over the list is offered all effects, whatever its source.
    /// </summary>
    private void ListDragOverHandler(object sender, DragEventArgs e)
    {
      e.Effects = DragEffects.All;
    }
    private void ListDrawEnterHandler(object sender, DragEventArgs e)
    {
      e.Effects = DragEffects.All;
    }
    /// <summary>
    /// A text drop adds the pending items; text from elsewhere, with nothing pending, is ignored. A
    /// file drop loads each path as a `Term` and skips files that yield null.
    /// </summary>
    private void ListDropHandler(object sender, DragEventArgs e)
    {
      if (e.Data.ContainsText)
      {
        // Dragging data from the Treeview.
        if (_dragTerms.Count + _dragTopics.Count == 0) return;
        foreach (var term in _dragTerms) _content.AddTerm(term);
        foreach (var topic in _dragTopics) _content.AddTopic(topic);

        // The same store is assigned again so the list box reads the changed contents.
        _list.DataStore = _content;
        _dragTerms.Clear();
        _dragTopics.Clear();
      }
      if (e.Data.ContainsUris)
      {
        // Dragging files.
        foreach (var uri in e.Data.Uris)
        {
          var term = Term.LoadFromFile(uri.LocalPath);
          if (term != null) _content.AddTerm(term);
        }

        _list.DataStore = _content;
      }
    }
    private void ListKeyDownHandler(object sender, KeyEventArgs e)
    {
      // Delete or Backspace removes the selected item only when a row is selected; otherwise the
      // key passes through unhandled.
      if (e.Key == Keys.Delete || e.Key == Keys.Backspace)
      {
        if (_list.SelectedIndex >= 0)
        {
          _content.Remove(_list.SelectedValue);
          _list.DataStore = _content;
          e.Handled = true;
          return;
        }
      }
    }

    private void SetupMenu()
    {
      var exportPdf = new Command { MenuText = "Export PDF" };
      var plainText = new Command { MenuText = "Export Plain Text" };
      var commonmark = new Command { MenuText = "Export CommonMark Text" };

      // The two export commands are wired to their handlers.
      exportPdf.Executed += ExportPdfHandler;
      plainText.Executed += ExportTxtHandler;

      Menu = new MenuBar
      {
        Items =
        {
          new ButtonMenuItem
          {
            Text = "File",
            Items =
            {
              plainText,
              commonmark,
              exportPdf
            }
          }
        }
      };
    }

    /// <summary>
    /// Writes topics and then terms, each in the store's sorted order. A topic gives a header line,
    /// then its simple and advanced content, then a blank line.
    /// </summary>
    private void ExportTxtHandler(object sender, EventArgs e)
    {
      var docs = new StringBuilder();
      foreach (var item in _content.Topics)
      {
        docs.AppendLine("Topic: " + item.Title + " at " + item.Category + " by " + item.Author);
        docs.AppendLine();
        docs.Append(item.ContentSimple);
        docs.AppendLine();
        docs.Append(item.ContentAdvanced);
        docs.AppendLine();
        docs.AppendLine();
      }
      foreach (var item in _content.Terms)
      {
        var head = "Term: " + item.Word + "  ";
        // Pads the term header to 30 characters so the IPA starts in column 31. "Term: Vector  "
        // is 14 characters and gains 16 spaces; headers already longer than 30 are left as they
        // are.
        head = head.PadRight(30, ' ');
        head += item.IPA ?? String.Empty;
        docs.AppendLine(head);
        docs.Append(item.Definition);
        docs.AppendLine();
        docs.AppendLine();
      }

      var dlg = new SaveFileDialog
      {
        Title = "Documentation Content Dump",
      };
      dlg.Filters.Add(new FileFilter("Text Files", ".txt"));
      if (dlg.ShowDialog(this) == DialogResult.Ok)
      {
        // Write exceptions are caught with no further action.
        try { System.IO.File.WriteAllText(dlg.FileName, docs.ToString()); }
        catch { }
      }
    }
    /// <summary>
    /// Lays out only the selected terms, on A4 pages with 2-inch side and 1-inch top and bottom
    /// padding. The body font is Times New Roman 10 and the code font Consolas 10.
    /// </summary>
    private void ExportPdfHandler(object sender, EventArgs e)
    {
      var pdf = new PdfProject();
      pdf.AddPage();
      pdf.Padding = new Padding(2, 1);
      pdf.SetupBodyFont("Times New Roman", 10.0f);
      pdf.SetupCodeFont("Consolas", 10.0f);

      var margins = pdf.Margins;
      var frame = margins;

      // Starting from '\0' makes the first term begin a letter group. The count then numbers terms
      // within each run of the same uppercase first letter, for example V1, V2, V3.
      char letter = '\0';
      int letterCount = 0;
      foreach (var entry in _content.Terms)
      {
        var newLetter = Char.ToUpperInvariant(entry.Word[0]);
        if (newLetter != letter)
        {
          letter = newLetter;
          letterCount = 1;
        }
        else
        {
          letterCount++;
        }

        // Each term is measured against the current frame, whose top moves down after every entry.
        var layout = new PdfTermLayout(pdf, frame, entry);

        var dx = 0.0f;
        var dy = 0.0f; // Gets added again in the body block text.
        // When the body would pass the bottom margin, a page is added, and dy moves this entry so
        // its word sits at the top margin. Example: WordBox.Y 700 with margins.Y 72 gives dy =
        // -628.
        if (layout.BodyBox.Bottom > margins.Bottom)
        {
          pdf.AddPage();
          dy += margins.Y - layout.WordBox.Y;
          frame = margins;
        }

        // The marker line runs from 18 left of the margin to 36 right of it, 3.6 above the word's
        // top. With a left margin of 144 it spans 126 to 180.
        var lineOffset = 18.0f;
        var lineLength = 36.0f;
        var lineX0 = margins.Left - lineOffset;
        var lineX1 = margins.Left + lineLength;
        var lineY0 = layout.WordBox.Top + dy - 3.6f;
        var lineColor = System.Drawing.Color.DimGray;

        pdf.Document.DrawLine(pdf.PageIndex, new System.Drawing.PointF(lineX0, lineY0), new System.Drawing.PointF(lineX1, lineY0), lineColor, 0.2f);

        var labelAlignX = TextHorizontalAlignment.Right;
        var labelAlignY = TextVerticalAlignment.Middle;
        var labelFont = pdf.FindBestMatchFont(true, false, false);
        // The label is right-aligned and vertically centred, ending 1 unit left of the line's
        // start, at size 6 in the italic body font.
        pdf.Document.DrawText(pdf.PageIndex, char.ToUpperInvariant(entry.Word[0]).ToString() + letterCount, lineX0 - 1.0f, lineY0 - 0.5, 6.0f, labelFont.RhinoFont, lineColor, lineColor, 0.0f, 0.0f, labelAlignX, labelAlignY);

        layout.Append(pdf, dx, dy);

        // The next term starts 30 units below this body's bottom, shifted by the same page-break
        // offset.
        frame = new RectangleF(frame.X, layout.BodyBox.Bottom + dy + 30.0f, frame.Width, frame.Height);
      }

      var dlg = new SaveFileDialog
      {
        Title = "Documentation Content Dump",
      };
      dlg.Filters.Add(new FileFilter("PDF Files", ".pdf"));
      // The PDF is written only if the user confirms a file name, then opened with
      // `Process.Start`. Exceptions from either step are caught with no further action.
      if (dlg.ShowDialog(this) == DialogResult.Ok)
      {
        try
        {
          pdf.Document.Write(dlg.FileName);
          Process.Start(dlg.FileName);
        }
        catch { }
      }
    }
  }
}
