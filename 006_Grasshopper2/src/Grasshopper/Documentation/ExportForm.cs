/*
 * Builds a documentation export window: a tree of every topic and glossary term in the
 * documentation database sits on the left, and a list of chosen items sits on the right. Items get
 * into the list by dragging tree items across, or by dropping files that load as terms. The list
 * store keeps topics and terms apart, each de-duplicated and kept sorted. The File menu writes the
 * chosen content either as plain text or as a PDF. The PDF path lays each term out on an A4 page
 * through PdfTermLayout and moves a term to a new page when its definition would cross the bottom
 * margin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DocumentationPlatform;
using Eto.Drawing;
using Eto.Forms;
using Eto.Typesetting;
using Grasshopper.Extensions;
using Rhino.DocObjects;
using Rhino.FileIO;
using Font = Rhino.DocObjects.Font;
using Color = System.Drawing.Color;
using RectangleF = Eto.Drawing.RectangleF;
using PointF = Eto.Drawing.PointF;
using Size = Eto.Drawing.Size;
using FontStyle = Eto.Drawing.FontStyle;

namespace Grasshopper.Documentation
{
  internal class ExportForm : Form
  {
    readonly TreeGridView _tree = new TreeGridView();
    readonly ListBox _list = new ListBox();
    readonly DocumentationListStore _content = new DocumentationListStore();

    /// <summary>
    /// The mouse-move handler fills these with the current tree selection and the drop handler
    /// reads them back, so a drop copies the objects themselves rather than parsing the drag text.
    /// </summary>
    readonly List<Term> _dragTerms = new List<Term>();
    readonly List<Topic> _dragTopics = new List<Topic>();

    public ExportForm()
    {
      Width = 800;
      Height = 800;
      ShowInTaskbar = false;
      SetupMenu();
      CreateContent();
    }

    void CreateContent()
    {
      SetupTree();
      SetupList();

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
          new StackLayoutItem(_list, true)
        }
      };

      Content = layout;
    }

    void SetupTree()
    {
      _tree.Width = 400;

      _tree.ShowHeader = true;
      _tree.GridLines = GridLines.None;
      _tree.AllowMultipleSelection = true;
      _tree.AllowDrop = false;
      _tree.ToolTip = "All documentation content. Drag from here to the export list.";

      _tree.Columns.Add(new GridColumn
      {
        AutoSize = true,
        HeaderText = "Content",
        DataCell = new TextBoxCell(0)
      });

      // The tree store tags every leaf with its Topic or Term, which the drag handler reads from
      // GridItem.Tag.
      _tree.DataStore = new DocumentationTreeStore(Docs.Database);
      _tree.MouseMove += TreeMouseMoveHandler;
    }

    /// <summary>
    /// Any mouse move with the primary button held over a cell starts a drag of the whole current
    /// selection, not just the item under the pointer.
    /// </summary>
    void TreeMouseMoveHandler(object sender, MouseEventArgs e)
    {
      var position = e.Location;
      if (e.Buttons != MouseButtons.Primary)
        return;

      var cell = _tree.GetCellAt(position);
      if (cell is null || cell.ColumnIndex < 0)
        return;

      var selection = _tree.SelectedItems.ToArray();
      if (selection.IsNullOrEmpty())
        return;

      // The lists are rebuilt on each drag start, so a drag that never reaches the list leaves
      // stale entries only until the next drag.
      _dragTerms.Clear();
      _dragTopics.Clear();
      var data = new List<string>();
      foreach (var item in selection)
      {
        // The "Topics" and "Glossary" root items have no Tag, so they add nothing even when
        // selected.
        if (item is not GridItem gi)
          continue;

        if (gi.Tag is Term term)
        {
          data.Add("term:" + term.Word);
          _dragTerms.Add(term);
        }
        else if (gi.Tag is Topic topic)
        {
          data.Add("topic:" + topic.Title);
          _dragTopics.Add(topic);
        }
      }

      // The joined text only marks the payload as text for the drop target, which checks
      // ContainsText and then takes the items from the two lists.
      var dragData = new DataObject { Text = string.Join("∧", data) };
      _tree.DoDragDrop(dragData, DragEffects.Copy);
      e.Handled = true;
    }

    void SetupList()
    {
      _list.Width = 400;

      _list.AllowDrop = true;
      _list.ToolTip = "Content to be exported. Populate this list by dragging items or files into it.";

      _list.ItemTextBinding = new IndirectBinder();
      _list.DataStore = _content;

      // The enter and over handlers both accept any effect, so the list takes drops from other
      // applications, including files.
      _list.DragEnter += ListDrawEnterHandler;
      _list.DragOver += ListDragOverHandler;
      _list.DragDrop += ListDropHandler;
      _list.KeyDown += ListKeyDownHandler;
    }

    void ListDragOverHandler(object sender, DragEventArgs e)
    {
      e.Effects = DragEffects.Move | DragEffects.Copy | DragEffects.Link;
    }

    void ListDrawEnterHandler(object sender, DragEventArgs e)
    {
      e.Effects = DragEffects.Move | DragEffects.Copy | DragEffects.Link;
    }

    void ListDropHandler(object sender, DragEventArgs e)
    {
      if (e.Data.ContainsText)
      {
        // Text with nothing pending, such as text dragged in from elsewhere, returns from the
        // whole handler, so the file branch below is skipped as well.
        if (_dragTerms.Count + _dragTopics.Count == 0)
          return;

        foreach (var term in _dragTerms)
        {
          _content.AddTerm(term);
        }

        foreach (var topic in _dragTopics)
        {
          _content.AddTopic(topic);
        }

        // The store raises no change events, so assigning it again makes the list read its items
        // anew; the same holds after file drops and deletions.
        _list.DataStore = _content;
        _dragTerms.Clear();
        _dragTopics.Clear();
      }

      if (e.Data.ContainsUris)
      {
        foreach (var uri in e.Data.Uris)
        {
          // Each dropped file is tried as a term file, and any file that does not yield a term is
          // skipped.
          var term = Term.LoadFromFile(uri.LocalPath);
          if (term is not null)
          {
            _content.AddTerm(term);
          }
        }

        _list.DataStore = _content;
      }
    }

    void ListKeyDownHandler(object sender, KeyEventArgs e)
    {
      if (e.Key == Keys.Delete || e.Key == Keys.Backspace)
      {
        // Only the single selected entry is removed, whether it is a topic or a term.
        if (_list.SelectedIndex >= 0)
        {
          _content.Remove(_list.SelectedValue);
          _list.DataStore = _content;
          e.Handled = true;
          return;
        }
      }
    }

    void SetupMenu()
    {
      var pdf = new Command { MenuText = "Export PDF" };
      var txt = new Command { MenuText = "Export Plain Text" };
      var cmn = new Command { MenuText = "Export CommonMark Text" };
      pdf.Executed += ExportPdfHandler;
      txt.Executed += ExportTxtHandler;
      
      Menu = new MenuBar
      {
        Items =
        {
          new ButtonMenuItem
          {
            Text = "File",
            Items = { txt, cmn, pdf },
          }
        }
      };
    }

    /// <summary>
    /// Writes all listed topics first, then all terms, each in its sorted order, separated by blank
    /// lines.
    /// </summary>
    void ExportTxtHandler(object sender, EventArgs e)
    {
      var sb = new StringBuilder();

      // emit topics
      foreach (var topic in _content.Topics)
      {
        sb.AppendLine("Topic: " + topic.Title + " at " + topic.Category + " by " + topic.Author);
        sb.AppendLine();

        sb.Append(topic.ContentSimple);
        sb.AppendLine();

        sb.Append(topic.ContentAdvanced);
        sb.AppendLine();

        sb.AppendLine();
      }

      // emit terms
      foreach (var term in _content.Terms)
      {
        // The heading is padded to 30 characters so IPA text lines up; for example "Term: Arc  "
        // is 11 characters, so 19 spaces come before the IPA.
        var heading = "Term: " + term.Word + "  ";
        heading = heading.PadRight(30, ' ');
        heading = heading + (term.IPA ?? string.Empty);

        sb.AppendLine(heading);
        sb.Append(term.Definition);
        sb.AppendLine();
        sb.AppendLine();
      }

      var saveFileDialog = new SaveFileDialog { Title = "Documentation Content Dump" };
      saveFileDialog.Filters.Add(new FileFilter("Text Files", ".txt"));
      if (saveFileDialog.ShowDialog(this) == DialogResult.Ok)
      {
        // Write failures are swallowed, so a failed save gives no message.
        try
        {
          File.WriteAllText(saveFileDialog.FileName, sb.ToString());
        }
        catch
        {
          // ignore
        }
      }
    }

    /// <summary>
    /// Lays out terms only, one below another, starting at the top margin of the first page and
    /// moving to a new page when one would cross the bottom margin.
    /// </summary>
    void ExportPdfHandler(object sender, EventArgs e)
    {
      var pdf = new PdfProject();
      pdf.AddPage();

      // Padding is in inches and is multiplied by 72 DPI: 2 inches left and right and 1 inch top
      // and bottom, so the A4 text area runs from x 144 to 451 and from y 72 to 770.
      pdf.Padding = new Padding(2, 1);
      pdf.SetupBodyFont("Times New Roman", 10);
      pdf.SetupCodeFont("Consolas", 10);

      // emit terms
      var margins = pdf.Margins;
      var frame = margins;
      // Terms arrive sorted by word, so the counter restarts on each new first letter: Arc, Area
      // and Box are labelled A1, A2 and B1.
      var indexLetter = '\0';
      var indexCount = 0;

      foreach (var term in _content.Terms)
      {
        // Upper-casing the letter makes words such as "arc" and "Area" share one count.
        var c = char.ToUpperInvariant(term.Word[0]);
        if (c != indexLetter)
        {
          indexLetter = c;
          indexCount = 1;
        }
        else
        {
          indexCount++;
        }

        // The layout is measured against the current frame, whose top is placed 30 units below the
        // previous term's body.
        var layout = new PdfTermLayout(pdf, frame, term);

        // move to a new page if the definition does not fit on this one
        var offset = 0f;
        var minOffset = 0f;
        var bodyRect = layout.BodyBox;
        // Only the body bottom is tested, and the whole term moves, so a definition longer than a
        // page still starts at the top of a fresh page.
        if (bodyRect.Bottom > margins.Bottom)
        {
          pdf.AddPage();
          var blockOffset = margins.Y;

          // shift the term to the top of the new page
          bodyRect = layout.WordBox;
          // The shift is applied when drawing, not by a new layout; for example a word box at y
          // 700 gets offset 72 - 700 = -628, placing it at the top margin. The frame is reset so
          // the next term is planned from the new page's top.
          offset = blockOffset - bodyRect.Y;
          minOffset = 0f;
          frame = margins;
        }

        // draw a line in the left gutter next to the word
        const float lineLength = 36f;
        const float halfGap = 18f;
        // With the left margin at 144 the rule runs from x 126 to 180, 3.6 units above the word's
        // top.
        var gutterLeft = margins.Left - halfGap;
        var gutterRight = margins.Left + lineLength * 1f;
        bodyRect = layout.WordBox;
        var gutterY = bodyRect.Top + offset - 3.6f;
        var gutterColour = Color.DimGray;
        var horiz = TextHorizontalAlignment.Right;
        var verti = TextVerticalAlignment.Middle;
        pdf.Document.DrawLine(pdf.PageIndex, new System.Drawing.PointF(gutterLeft, gutterY), new System.Drawing.PointF(gutterRight, gutterY), gutterColour, 0.2f);

        // alphabet index for book-like appearance
        var font = pdf.FindBestMatchFont(true, false, false);
        // The index label is right-aligned just left of the rule's start, in 6-unit italic.
        pdf.Document.DrawText(pdf.PageIndex, $"{indexLetter}{indexCount}", gutterLeft - 1, gutterY - 0.5f, 6f, font.RhinoFont, gutterColour, gutterColour, 0f, 0f, horiz, verti);

        // draw the term
        layout.Append(pdf, minOffset, offset);

        // plan next term on this page if it fits
        frame = new RectangleF(frame.X, layout.BodyBox.Bottom + offset + 30, frame.Width, frame.Height);
      }

      var saveFileDialog = new SaveFileDialog { Title = "Documentation Content Dump" };
      saveFileDialog.Filters.Add(new FileFilter("PDF Files", ".pdf"));
      if (saveFileDialog.ShowDialog(this) == DialogResult.Ok)
      {
        try
        {
          // The written PDF is opened with the shell, and any write or open failure is ignored.
          pdf.Document.Write(saveFileDialog.FileName);
          Process.Start(saveFileDialog.FileName);
        }
        catch
        {
          // ignore
        }
      }
    }

    /// <summary>
    /// Supplies the list's display text: a term's word, a topic's title, or ToString for anything
    /// else. Editing is not supported.
    /// </summary>
    sealed class IndirectBinder : IIndirectBinding<string>
    {
      public string GetValue(object dataItem)
      {
        if (dataItem is Term term)
          return term.Word;

        if (dataItem is Topic topic)
          return topic.Title;

        return dataItem.ToString();
      }

      public void SetValue(object dataItem, string value)
      {
        // not supported
      }

      public void Unbind()
      {
        // nothing to do
      }

      public void Update(BindingUpdateMode mode = BindingUpdateMode.Source)
      {
        // nothing to do
      }
    }

    /// <summary>
    /// Holds exactly two root items, topics and glossary, each built once from the database when
    /// the store is created.
    /// </summary>
    sealed class DocumentationTreeStore : ITreeGridStore<ITreeGridItem>
    {
      private readonly ITreeGridItem[] _items;

      public DocumentationTreeStore(Database db)
      {
        _items = new[] { CreateTopicItem(db), CreateGlossaryItem(db) };
      }

      private static ITreeGridItem CreateTopicItem(Database db)
      {
        var list = new List<ITreeGridItem>();
        foreach (var topic in db.Topics)
        {
          var item = new TreeGridItem(topic.Title)
          {
            Tag = topic
          };
          list.Add(item);
        }

        // Both roots start expanded so every item is visible for selection.
        return new TreeGridItem(list, "Topics")
        {
          Expanded = true
        };
      }

      private static ITreeGridItem CreateGlossaryItem(Database db)
      {
        var list = new List<ITreeGridItem>();
        foreach (var term in db.Terms)
        {
          var item = new TreeGridItem(term.Word)
          {
            Tag = term
          };
          list.Add(item);
        }

        return new TreeGridItem(list, "Glossary")
        {
          Expanded = true
        };
      }

      public ITreeGridItem this[int index] => _items[index];
      public int Count => _items.Length;
    }    
    
    /// <summary>
    /// Keeps chosen topics and terms in separate lists, which the exporters read directly, while
    /// enumeration shows them as one list for the ListBox.
    /// </summary>
    sealed class DocumentationListStore : IEnumerable<object>
    {
      public List<Topic> Topics { get; } = new List<Topic>();
      public List<Term> Terms { get; } = new List<Term>();

      public void AddTopic(Topic topic)
      {
        // Contains uses equality, so dropping the same item twice leaves one entry.
        if (Topics.Contains(topic))
          return;

        Topics.Add(topic);
        // The list is sorted again after each insert, so it stays ordered by title; terms are
        // ordered by word in the same way.
        Topics.Sort((a, b) => a.Title.CompareTo(b.Title));
      }

      public void AddTerm(Term term)
      {
        if (Terms.Contains(term))
          return;

        Terms.Add(term);
        Terms.Sort((a, b) => a.Word.CompareTo(b.Word));
      }

      /// <summary>
      /// Takes an untyped list value and removes it from whichever list matches its type, ignoring
      /// anything else.
      /// </summary>
      public void Remove(object data)
      {
        if (data is Topic topic)
        {
          Topics.Remove(topic);
        }

        if (data is Term term)
        {
          Terms.Remove(term);
        }
      }

      /// <summary>
      /// A new snapshot is built each time with all topics before all terms, which fixes the list's
      /// display order.
      /// </summary>
      public IEnumerator<object> GetEnumerator()
      {
        var list = new List<object>(Topics.Count + Terms.Count);
        list.AddRange(Topics);
        list.AddRange(Terms);
        return list.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }
    }

    /// <summary>
    /// Wraps a Rhino PDF file and tracks the current page, its size and DPI, and the body and code
    /// fonts used by the layout and drawing code.
    /// </summary>
    sealed class PdfProject
    {
      public const int Dpi = 72;
      public const int WidthA4 = 595;
      public const int HeightA4 = 842;

      public PdfProject()
      {
        Document = FilePdf.Create();
        // -1 means no page yet, and Margins returns an empty rectangle until AddPage is called.
        PageIndex = -1;
      }

      public FilePdf Document { get; }
      public int PageIndex { get; private set; }
      public Size PageSize { get; private set; }
      public int PageDpi { get; private set; }

      public Padding Padding { get; set; }

      public RectangleF Margins
      {
        get
        {
          if (PageIndex < 0)
            return RectangleF.Empty;

          // Each side is padding inches times page DPI, and the right and bottom are measured in
          // from the page size.
          var l = Padding.Left * PageDpi;
          var t = Padding.Top * PageDpi;
          var r = PageSize.Width - Padding.Right * PageDpi;
          var b = PageSize.Height - Padding.Bottom * PageDpi;
          return RectangleF.FromSides(l, t, r, b).Round();
        }
      }

      public void AddPage()
      {
        AddPage(WidthA4, HeightA4, Dpi);
      }

      public void AddPage(int width, int height, int dpi)
      {
        // Every later draw uses PageIndex, so after a new page is added all text goes to it.
        PageIndex = Document.AddPage(width, height, dpi);
        PageDpi = dpi;
        PageSize = new Size(width, height);
      }

      /// <summary>
      /// The constructor order is (bold, italic), so Emphasis is italic, DoubleEmphasis is bold and
      /// TripleEmphasis is both; the code font below follows the same pattern.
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
      /// The parameter order is (italic, bold, code). A bold-italic request falls back through
      /// bold, then italic, then regular if the earlier fonts are null.
      /// </summary>
      public PdfFont FindBestMatchFont(bool italic, bool bold, bool code)
      {
        PdfFont[] list;
        if (code)
        {
          if (bold & italic)
            list = new[] { FontCodeTripleEmphasis, FontCodeDoubleEmphasis, FontCodeEmphasis, FontCodeRegular };
          else if (bold)
            list = new[] { FontCodeDoubleEmphasis, FontCodeRegular };
          else if (italic)
            list = new[] { FontCodeEmphasis, FontCodeRegular };
          else
            list = new[] { FontCodeRegular, };
        }
        else
        {
          if (bold & italic)
            list = new[] { FontBodyTripleEmphasis, FontBodyDoubleEmphasis, FontBodyEmphasis, FontBodyRegular };
          else if (bold)
            list = new[] { FontBodyDoubleEmphasis, FontBodyRegular };
          else if (italic)
            list = new[] { FontBodyEmphasis, FontBodyRegular };
          else
            list = new[] { FontBodyRegular, };
        }

        for (int i = 0; i < list.Length; i++)
        {
          if (list[i] != null)
            return list[i];
        }

        // fallback
        return new PdfFont("Times New Roman", 10, false, false);
      }

      public void DrawText(PdfFont font, Color colour, string text, PointF point, float dx = 0f, float dy = 0f)
      {
        // Text is drawn top-left aligned at the point moved by dx and dy, with the same colour for
        // fill and stroke.
        Document.DrawText(PageIndex, text, point.X + dx, point.Y + dy, font.Size, font.RhinoFont, colour, colour, 0, 0, TextHorizontalAlignment.Left, TextVerticalAlignment.Top);
      }

      /// <summary>
      /// The tuple is read in the same order as FindBestMatchFont: italic, bold, code.
      /// </summary>
      public void DrawText((bool item1, bool item2, bool item3) style, Color colour, string text, PointF point, float dx = 0f, float dy = 0f)
      {
        var font = FindBestMatchFont(style.item1, style.item2, style.item3);
        DrawText(font, colour, text, point, dx, dy);
      }
    }

    sealed class PdfFont
    {
      public PdfFont(string family, float size, bool bold, bool italic)
      {
        // Keeps three forms of one face: a Rhino font for drawing into the PDF, an Eto font, and a
        // DPI-adjusted Eto font that the layout uses for measuring.
        RhinoFont = new Font(family,
          bold ? Rhino.DocObjects.Font.FontWeight.Bold : Rhino.DocObjects.Font.FontWeight.Normal,
          italic ? Rhino.DocObjects.Font.FontStyle.Italic : Rhino.DocObjects.Font.FontStyle.Upright,
          false, false);

        Size = size;

        var fs = FontStyle.None;
        if (bold) fs |= FontStyle.Bold;
        if (italic) fs |= FontStyle.Italic;

        Font = new Eto.Drawing.Font(family, size, fs);
        // On Windows the measuring font is built at three quarters of the size, so a 10-point font
        // measures as 7.5; elsewhere it is the same object as Font.
        if (Rhino.Runtime.HostUtils.RunningOnWindows)
        {
          // Windows needs a different DPI adjusted font size than Mac Rhino.
          DpiAdjustedFont = new Eto.Drawing.Font(family, size = size * 0.75f, fs);
        }
        else
        {
          DpiAdjustedFont = Font;
        }
      }

      /// <summary>
      /// Font size in points (1/72th inches)
      /// </summary>
      public float Size { get; }
      public Eto.Drawing.Font DpiAdjustedFont { get; }
      public Eto.Drawing.Font Font { get; }
      public Font RhinoFont { get; }
    }

    /// <summary>
    /// Measures one term's word, IPA and definition against a frame when created, then draws them
    /// with an optional shift, so the caller can test the boxes before deciding where the term
    /// goes.
    /// </summary>
    sealed class PdfTermLayout
    {
      public PdfTermLayout(PdfProject pdf, RectangleF frame, Term term)
      {
        Ipa = term.IPA ?? string.Empty;
        Word = term.Word;
        Body = term.Definition;

        // The IPA layout reads WordBox, so the word must be laid out first.
        WordBox = LayoutWord(frame, pdf);
        IpaBox = LayoutIpa(frame, pdf);
        BodyBoxes = LayoutBody(frame, pdf, Body);
        BodyBox = BodyBoxes.Bounds;
      }

      private RectangleF LayoutWord(RectangleF frame, PdfProject pdf)
      {
        var font = pdf.FindBestMatchFont(true, true, false);
        var size = font.DpiAdjustedFont.MeasureString(Word);
        return new RectangleF(frame.X, frame.Y, size.Width, size.Height);
      }

      private RectangleF LayoutIpa(RectangleF frame, PdfProject pdf)
      {
        // With no IPA, an empty box sits at the word's right edge with the word's height, so the
        // heading height in Append stays that of the word.
        if (Ipa.Length == 0)
        {
          return new RectangleF(WordBox.Right, WordBox.Top, 0f, WordBox.Height);
        }

        var font = pdf.FindBestMatchFont(true, false, false);
        var size = font.DpiAdjustedFont.MeasureString(Ipa);
        // The IPA goes below the word when it plus 50 units will not fit beside it. For example, a
        // 307-wide frame with a 100-wide word leaves 207, so a 160-wide IPA (210 with the gap)
        // drops to the next line; otherwise it is right-aligned on the word's line.
        if (size.Width + 50f > frame.Width - WordBox.Width)
        {
          return new RectangleF(frame.X, WordBox.Bottom, size.Width, size.Height);
        }

        return new RectangleF(frame.Right - size.Width, frame.Y, size.Width, size.Height);
      }

      private TeXCache LayoutBody(RectangleF frame, PdfProject pdf, string body)
      {
        var font = pdf.FontBodyRegular.DpiAdjustedFont;
        var tex = TeXSpacing.CreateFromFont(font);
        // The leading box of twice the font size indents the first line of each definition.
        tex = tex.WithLeadingBox(new TeXBox(2 * font.Size, 0.0, null));
        // The body is laid out from the frame's top-left, and Append pushes it below the heading.
        return TeXCache.CreateFromPlainText(body, frame, font, Colors.Black, tex);
      }

      public string Ipa { get; }
      public string Word { get; }
      public string Body { get; }

      public RectangleF IpaBox { get; }
      public RectangleF WordBox { get; }
      public RectangleF BodyBox { get; }
      public TeXCache BodyBoxes { get; }

      /// <summary>
      /// The word is drawn bold and the IPA gray italic, then dy grows by the combined height of
      /// both boxes so the body is drawn below them.
      /// </summary>
      public void Append(PdfProject pdf, float dx = 0, float dy = 0)
      {
        pdf.DrawText(pdf.FindBestMatchFont(false, true, false), Color.Black, Word, WordBox.Location, dx, dy);
        pdf.DrawText(pdf.FindBestMatchFont(true, false, false), Color.Gray, Ipa, IpaBox.Location, dx, dy);

        var rm = Math.Min(WordBox.Top, IpaBox.Top);
        var rx = Math.Max(WordBox.Bottom, IpaBox.Bottom);
        dy += rx - rm;

        for (var i = 0; i < BodyBoxes.Count; i++)
        {
          var (box, offset) = BodyBoxes[i];
          // Whitespace-only boxes are skipped because they draw nothing.
          if (string.IsNullOrWhiteSpace(box.Text))
            continue;

          var font = box.Font;
          var italic = font.Italic;
          var bold = font.Bold;
          // Definitions are plain text, so every run uses body fonts and only its bold and italic
          // flags carry over.
          var code = false;
          var colour = box.Colour.ToGdi();
          var text = box.Text;

          pdf.DrawText((italic, bold, code), colour, text, offset, dx, dy);
        }
      }
    }
  }
}
