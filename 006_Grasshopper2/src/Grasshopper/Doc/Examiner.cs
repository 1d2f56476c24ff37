/*
 * Opens a Grasshopper archive file and shows what it contains, either as indented text in the
 * Rhino command line or as a browsable tree in a window. The constructor always produces an
 * Archive: files with a compressed-archive extension are read directly, and any other file is read
 * as one serialised node and wrapped in a new archive. Both views walk the archive through
 * Archive.EnumerateAndExecute and supply callbacks for text, binary data, roots, nodes and items.
 * Each callback passes a token to the next level: an indent depth in the console view, or the
 * parent tree row in the UI view. The UI view also marks text items whose labels suggest scripts
 * or code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Rhino;
using Rhino.UI;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Holds one loaded archive and its source path, and renders it on request; ShowInConsole and
  /// ShowInUi can each be called any number of times.
  /// </summary>
  public sealed class Examiner
  {
    /// <summary>
    /// Throws on a null path. The extension test ignores case, so "File.GHZ" is read as an archive.
    /// Any other extension goes down the single-node path, and the file itself is stored under the
    /// root name "file.root".
    /// </summary>
    public Examiner(string path)
    {
      Path = path ?? throw new ArgumentNullException(nameof(path));
      if (path.EndsWith(".ghz", StringComparison.OrdinalIgnoreCase) ||
          path.EndsWith(".ghbackup", StringComparison.OrdinalIgnoreCase) ||
          path.EndsWith(".ghautosave", StringComparison.OrdinalIgnoreCase))
      {
        Archive = Archive.Read(path);
      }
      else
      {
        // The `as Node` cast yields null rather than throwing when the read object is not a Node.
        var node = IO.ReadNodeFromFile(path) as Node;
        Archive = new Archive(path);
        Archive.RecordNote($"This archive was created as a wrapper around a serialised node at '{path}'.");
        Archive.AddRoot("file.root", node);
      }
    }

    public string Path { get; }
    public Archive Archive { get; }

    public void ShowInConsole()
    {
      // The three shared-storage callbacks are passed as null here. The console view only receives
      // text, data, roots, nodes and items.
      Archive.EnumerateAndExecute(TextMethodConsole, DataMethodConsole, RootMethodConsole, NodeMethodConsole, ItemMethodConsole, null, null, null);
    }

    /// <summary>
    /// Texts longer than 20 characters are cut to their first 20 plus an ellipsis.
    /// </summary>
    void TextMethodConsole(string path, string text)
    {
      RhinoApp.WriteLine($"Text content encountered in archive: {path}");
      if (text.Length <= 20)
        RhinoApp.WriteLine(text);
      else
        RhinoApp.WriteLine($"{text.Substring(0, 20)}…");
    }
    /// <summary>
    /// Prints the bytes in hexadecimal without padding (10 prints as "A"). It stops after indices 0
    /// to 20, so at most 21 bytes appear, followed by an ellipsis.
    /// </summary>
    void DataMethodConsole(string path, byte[] data)
    {
      RhinoApp.WriteLine($"Data content encountered in archive: {path}");
      RhinoApp.WriteLine($"Data array contains {data.Length} bytes.");
      for (int i = 0; i < data.Length; i++)
      {
        if (i > 20)
        {
          RhinoApp.WriteLine("…");
          return;
        }
        RhinoApp.Write($"{data[i]:X} ");
      }
    }
    /// <summary>
    /// The token 1 becomes the indent level that NodeMethodConsole and ItemMethodConsole read. Both
    /// cast it straight to int, so any other token type would throw.
    /// </summary>
    bool RootMethodConsole(string path, Node root, out object token)
    {
      RhinoApp.WriteLine($"Root node encountered in archive: {path}");
      token = 1;
      return true;
    }
    /// <summary>
    /// Indents by two spaces per level and passes level + 1 down. A node reached with token 1 gets
    /// 2 spaces, and items under it receive 2 and get 4 spaces.
    /// </summary>
    bool NodeMethodConsole(Node node, object incoming, out object outgoing)
    {
      var level = (int)incoming;
      var indent = new string(' ', level * 2);
      RhinoApp.WriteLine($"{indent}node encountered in archive: {node.Name}");
      outgoing = level + 1;
      return true;
    }
    void ItemMethodConsole(Item item, object incoming)
    {
      var level = (int)incoming;
      var indent = new string(' ', level * 2);
      RhinoApp.WriteLine($"{indent}{item.Name} = {item.Value.RawData}");
    }

    /// <summary>
    /// locFont and valFont are the same plain sans face, and typFont and msgFont are both italic.
    /// monoFont is used only for rows flagged as code-like.
    /// </summary>
    readonly Font locFont = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
    readonly Font typFont = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
    readonly Font valFont = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
    readonly Font msgFont = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
    readonly Font monoFont = StandardFonts.Mono(FontSize.Normal, FontStyle.None);

    /// <summary>
    /// Builds a non-modal window with a three-column tree (location, type, value) over an
    /// ArchiveStore that is filled once, when this method runs.
    /// </summary>
    public void ShowInUi()
    {
      var tree = new TreeGridView
      {
        GridLines = GridLines.Horizontal,
        AllowEmptySelection = true,
        BackgroundColor = OpenColor.Gray2,
        AllowColumnReordering = false,
        AllowMultipleSelection = false
      };

      tree.CellFormatting += TreeCellFormattingHandler;
      tree.CellDoubleClick += TreeCellDoubleClickHandler;

      // The Location and Type columns size themselves to their content, so expanding, collapsing
      // or resizing can change their width. The Value column is then recomputed to fill what
      // remains.
      tree.Expanded += (_, __) => AutoResizeThirdColumn(tree);
      tree.Collapsed += (_, __) => AutoResizeThirdColumn(tree);
      tree.SizeChanged += (_, __) => AutoResizeThirdColumn(tree);

      // Each cell's number is the index into the values of each TreeGridItem: 0 is the name or
      // path, 1 is the type text, 2 is the value text. The formatting handler tells columns apart
      // by their header text.
      var location = new TextBoxCell(0) { TextAlignment = TextAlignment.Left };
      var type = new TextBoxCell(1) { TextAlignment = TextAlignment.Right };
      var value = new TextBoxCell(2) { TextAlignment = TextAlignment.Left };
      var locCol = new GridColumn() { AutoSize = true, Editable = false, DataCell = location, HeaderText = "Location", Resizable = true, Sortable = false };
      var typCol = new GridColumn() { AutoSize = true, Editable = false, DataCell = type, HeaderText = "Type", Resizable = false, Sortable = false };
      var valCol = new GridColumn() { AutoSize = false, Editable = false, DataCell = value, HeaderText = "Value", Resizable = false, Sortable = false };
      tree.Columns.Add(locCol);
      tree.Columns.Add(typCol);
      tree.Columns.Add(valCol);
      tree.DataStore = new ArchiveStore(Archive);

      var form = new Form();
      form.Owner = RhinoEtoApp.MainWindow;
      form.Size = new Size(500, 800);
      form.Resizable = true;
      form.Title = $"Archive: {Archive.Location}";
      form.Content = tree;
      form.Show();
    }

    /// <summary>
    /// Gives the Value column the tree width minus the other two columns and a 20-pixel margin. For
    /// example, a width of 500 with columns of 150 and 60 gives 270. If fewer than 20 pixels are
    /// left, the width is not changed.
    /// </summary>
    void AutoResizeThirdColumn(TreeGridView tree)
    {
      var col = tree.Columns[2].Width;
      var max = tree.Width - (tree.Columns[0].Width + tree.Columns[1].Width + 20);
      if (max < 20) return;
      if (col != max) tree.Columns[2].Width = max;
    }

    /// <summary>
    /// Flat list of top-level rows for the tree grid, built in one pass by the constructor. The
    /// archive callbacks below append rows to _top or attach children to the parent row passed as
    /// the token.
    /// </summary>
    sealed class ArchiveStore : ITreeGridStore<TreeGridItem>
    {
      readonly List<TreeGridItem> _top;

      public ArchiveStore(Archive archive)
      {
        _top = new List<TreeGridItem>();

        // The Location check picks the label for an archive that has no backing file.
        if (archive.Location == null)
        {
          _top.Add(new TreeGridItem("File Path", "uri", "[exists in-memory only]"));
        }
        else
        {
          _top.Add(new TreeGridItem("File Path", "uri", archive.Location ?? "unset"));
        }

        // Errors come first, then warnings, then notes, all before any archive content.
        foreach (var error in archive.Errors)
          _top.Add(new ErrorItem(error));
        foreach (var warning in archive.Warnings)
          _top.Add(new WarningItem(warning));
        foreach (var note in archive.Notes)
          _top.Add(new NoteItem(note));

        // Remembers where the enumerated content starts, so the security row can later be inserted
        // just above it and below the messages.
        var offset = _top.Count;

        // The callbacks run during this call and fill _suspiciousExpressions, so the security
        // summary must be built afterwards.
        archive.EnumerateAndExecute(TextMethod, DataMethod, RootMethod, NodeMethod, ItemMethod, SharedStorageMethod, SharedNodeMethod, SharedItemMethod);

        var securityCount = _suspiciousStrings.Count + _suspiciousExpressions.Count;
        if (securityCount > 0)
        {
          // Picks the singular "datum" for exactly one entry and "data" otherwise.
          var datum = securityCount == 1 ? "datum" : "data";
          var alert = new TreeGridItem("Security", "data", $"View {securityCount} potentially suspicious {datum} in this file.");
          var expr = _suspiciousExpressions.ToArray();
          // Shorter entries are listed first; a null expression is treated as length zero.
          Array.Sort(expr, delegate (string a, string b) { return (a?.Length ?? 0).CompareTo(b?.Length ?? 0); });
          foreach (var s in expr)
            alert.Children.Add(new SecurityItem("Expression", SecurityType.Code, s));
          var text = _suspiciousStrings.ToArray();
          Array.Sort(text, delegate (string a, string b) { return a.Length.CompareTo(b.Length); });
          foreach (var s in text)
            alert.Children.Add(new SecurityItem("Text Literal", SecurityType.Text, s));
          _top.Insert(offset, alert);
        }
      }

      readonly HashSet<string> _suspiciousStrings = new HashSet<string>();
      readonly HashSet<string> _suspiciousExpressions = new HashSet<string>();

      public int Count => _top.Count;
      public TreeGridItem this[int index] => _top[index];

      /// <summary>
      /// Adds one row per text entry, with a code-like child row for each line. Lines are numbered
      /// from 1. Three lines totalling 57 characters give "3 lines, 57 characters"; a single line
      /// keeps the singular "line".
      /// </summary>
      public void TextMethod(string path, string text)
      {
        var lines = text.SplitLines();
        var unit = "line";
        if (lines.Length > 1) unit = Prose.ToPlural(unit);
        var textItem = new TreeGridItem(path, "file", $"{lines.Length} {unit}, {text.Length} characters");
        for (int i = 0; i < lines.Length; ++i)
        {
          var line = new Item(new Name("line", i + 1), lines[i]);
          textItem.Children.Add(new ValueItem(line, true));
        }
        _top.Add(textItem);
      }

      /// <summary>
      /// Paths ending in .png, .jpg or .bmp (any case) are decoded only to read their size. The
      /// bitmap is disposed right away, and data that cannot be decoded shows as invalid instead of
      /// throwing. The type column text "image" and the raw bytes stored in Tag are exactly what
      /// TreeCellDoubleClickHandler checks to open a preview.
      /// </summary>
      public void DataMethod(string path, byte[] data)
      {
        string kind, value;
        if
        (
          path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
          path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
          path.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase)
        )
        {
          kind = "image";
          try
          {
            var bmp = new Bitmap(data);
            value = $"width:{bmp.Width} height:{bmp.Height}";
            bmp.Dispose();
          }
          catch
          {
            value = "<invalid image data>";
          }
        }
        else
        {
          kind = "byte[]";
          value = data.Format("XX", ", ", 50, int.MaxValue);
        }
        var dataItem = new TreeGridItem(path, kind, value) { Tag = data };
        _top.Add(dataItem);
      }

      /// <summary>
      /// The root row is itself the token, so nodes and items under this root are attached to it as
      /// children. Root rows start expanded; node rows start collapsed.
      /// </summary>
      public bool RootMethod(string path, Node root, out object token)
      {
        var rootItem = new TreeGridItem(path, string.Empty, string.Empty) { Tag = root, Expanded = true };
        _top.Add(rootItem);
        token = rootItem;
        return true;
      }

      /// <summary>
      /// Requires the incoming token to be a TreeGridItem. The new row becomes the parent of this
      /// node's own nodes and items.
      /// </summary>
      public bool NodeMethod(Node node, object incoming, out object outgoing)
      {
        var nodeItem = new TreeGridItem(node.Name.ToString(), string.Empty, node.ToString()) { Tag = node, Expanded = false };
        ((TreeGridItem)incoming).Children.Add(nodeItem);
        outgoing = nodeItem;
        return true;
      }

      /// <summary>
      /// Besides adding the row, records text values whose lowercased label contains "expr",
      /// "code", "c#", "py" or "content". For example, "Expression" and "PythonScript" both match.
      /// Arrays add every element, and the HashSet keeps each distinct string once.
      /// </summary>
      public void ItemMethod(Item item, object incoming)
      {
        ((TreeGridItem)incoming).Children.Add(new ValueItem(item));
        if (item.Type == DataType.Text)
        {
          var label = item.Name.Label.ToLowerInvariant();
          if (label.Contains("expr") || label.Contains("code") || label.Contains("c#") || label.Contains("py") || label.Contains("content"))
          {
            if (item.IsArray) _suspiciousExpressions.UnionWith(item.Value.GetStringArray);
            else _suspiciousExpressions.Add(item.Value.GetString);
          }
        }
      }

      /// <summary>
      /// The shared storage item is added to _top and returned as the parent for shared nodes and
      /// items.
      /// </summary>
      public bool SharedStorageMethod(SharedStorage storage, object incoming, out object outgoing)
      {
        // The value column shows the storage's item and node counts.
        var sharedRoot = new TreeGridItem("Shared Storage", string.Empty, $"items:{storage.ItemCount} nodes:{storage.NodeCount}") { Tag = storage, Expanded = false };
        _top.Add(sharedRoot);
        outgoing = sharedRoot;
        return true;
      }

      /// <summary>
      /// Inserts a row holding the GUID key between the parent and the node row. The node row is
      /// returned as the token, so the node's contents sit under the node and not beside the key.
      /// </summary>
      public bool SharedNodeMethod(Guid key, Node node, object incoming, out object outgoing)
      {
        var keyNode = new ValueItem(new Item("Node Key", key), false) { Expanded = true };
        var valNode = new TreeGridItem(node.Name.ToString(), string.Empty, node.ToString()) { Tag = node, Expanded = false };
        keyNode.Children.Add(valNode);
        ((TreeGridItem)incoming).Children.Add(keyNode);
        outgoing = valNode;
        return true;
      }

      /// <summary>
      /// Routing the item through ItemMethod with the key row as parent puts it under its key. This
      /// also applies the suspicious-text check to shared items.
      /// </summary>
      public void SharedItemMethod(Guid key, Item item, object incoming)
      {
        var keyNode = new ValueItem(new Item("Item Key", key), false) { Expanded = true };
        ItemMethod(item, keyNode);
        ((TreeGridItem)incoming).Children.Add(keyNode);
      }
    }

    /// <summary>
    /// Security rows open their full, unabbreviated text. Image rows reuse the bytes stored in Tag
    /// by DataMethod. If decoding fails, the handler returns without marking the event handled.
    /// </summary>
    void TreeCellDoubleClickHandler(object sender, GridCellMouseEventArgs e)
    {
      if (e.Item is SecurityItem security)
      {
        Rhino.UI.Dialogs.ShowTextDialog(security.Data, "Suspicious Data");
        e.Handled = true;
        return;
      }
      if (e.Item is TreeGridItem item)
      {
        if (item.GetValue(1).ToString() == "image")
        {
          var raw = item.Tag as byte[];
          if (raw != null)
          {
            Bitmap img;
            try { img = new Bitmap(raw); }
            catch { return; }
            // ShowModal blocks until the dialog closes, so the bitmap used by the Paint handler is
            // disposed only after it can no longer be painted.
            using (img)
            {
              var window = new Dialog()
              {
                Size = new Size(700, 500),
                Resizable = true,
                Minimizable = false,
                Maximizable = false,
                ShowInTaskbar = false,
                Title = "Image Preview",
                MinimumSize = new Size(100, 100),
                WindowStyle = WindowStyle.Utility
              };
              // Centres the dialog on the primary screen by moving its top-left corner half its
              // size up and to the left of the screen centre.
              window.Location = Eto.Forms.Screen.PrimaryScreen.Bounds.Center.ToPoint() - new Size(window.Width / 2, window.Height / 2);
              var panel = new Drawable();
              window.Content = panel;
              panel.Paint += (_, args) =>
              {
                var g = args.Graphics;
                var clientArea = new RectangleF(0f, 0f, panel.Width, panel.Height);
                g.Clear(SystemColors.Control);
                g.FillMotif(clientArea, MotifFlavour.Lines, MotifStrength.Medium, new Color(0f, 0f, 0f, 0.1f));
                // Insets the client area by 10 pixels and fits the image's size inside it; the
                // same rectangle is used for the image and its black outline.
                var inn = clientArea.AdjustSides(-10).ToInnerRectangle(img.Size);
                g.DrawImage(img, inn);
                g.DrawRectangle(Colors.Black, inn);
              };
              window.ShowModal();
            }
            e.Handled = true;
            return;
          }
        }
      }
    }

    /// <summary>
    /// The order of checks sets priority. The Type column is styled first for every row, including
    /// message rows. Error, warning, note and security rows then style their remaining columns.
    /// After that the Location column is styled, and finally value cells are coloured by their data
    /// type.
    /// </summary>
    void TreeCellFormattingHandler(object sender, GridCellFormatEventArgs e)
    {
      if (e.Column.HeaderText.Equals("Type", StringComparison.OrdinalIgnoreCase))
      {
        e.BackgroundColor = OpenColor.Gray2;
        e.ForegroundColor = OpenColor.Gray6;
        e.Font = typFont;
        return;
      }

      if (e.Item is ErrorItem)
      {
        e.BackgroundColor = OpenColor.Red7;
        e.ForegroundColor = OpenColor.Red0;
        e.Font = msgFont;
        return;
      }
      if (e.Item is WarningItem)
      {
        e.BackgroundColor = OpenColor.Yellow8;
        e.ForegroundColor = OpenColor.Yellow1;
        e.Font = msgFont;
        return;
      }
      if (e.Item is NoteItem)
      {
        e.BackgroundColor = OpenColor.Gray2;
        e.ForegroundColor = OpenColor.Gray5;
        e.Font = msgFont;
        return;
      }
      if (e.Item is SecurityItem sec)
      {
        // Collected text literals use the warning colours; expressions use orange.
        if (sec.Type == SecurityType.Text)
        {
          e.BackgroundColor = OpenColor.Yellow8;
          e.ForegroundColor = OpenColor.Yellow1;
          e.Font = msgFont;
        }
        else
        {
          e.BackgroundColor = OpenColor.Orange8;
          e.ForegroundColor = OpenColor.Orange1;
          e.Font = msgFont;
        }
        return;
      }

      if (e.Column.HeaderText.Equals("Location", StringComparison.OrdinalIgnoreCase))
      {
        e.BackgroundColor = OpenColor.Gray2;
        e.ForegroundColor = OpenColor.Gray8;
        e.Font = locFont;
        return;
      }

      e.Font = valFont;
      e.BackgroundColor = OpenColor.Gray2;
      e.ForegroundColor = OpenColor.Gray8;

      // Only ValueItem rows get type colours and, if code-like, the monospace font. Other rows
      // keep the grey defaults set just above.
      if (e.Item is ValueItem val)
      {
        var (back, fore) = EntryToColour((val.Tag as Item));
        e.BackgroundColor = back;
        e.ForegroundColor = fore;
        if (val.CodeLike) e.Font = monoFont;
      }
    }

    /// <summary>
    /// Groups data types into colour families; for example, any integer width gives cyan and Float,
    /// Double or Decimal give lime. A null entry or an unlisted type falls back to grey.
    /// </summary>
    static (Color Background, Color Foreground) EntryToColour(Item entry)
    {
      if (entry != null)
      {
        if (entry.Type == DataType.Bool || entry.Type == DataType.Blob)
          return (OpenColor.Teal2, OpenColor.Teal9);

        if (entry.Type == DataType.Int32 || entry.Type == DataType.UInt32 || entry.Type == DataType.Int64 || entry.Type == DataType.UInt64 || entry.Type == DataType.Int256)
          return (OpenColor.Cyan2, OpenColor.Cyan9);

        if (entry.Type == DataType.Float || entry.Type == DataType.Double || entry.Type == DataType.Decimal)
          return (OpenColor.Lime2, OpenColor.Lime9);

        if (entry.Type == DataType.Text)
          return (OpenColor.Blue2, OpenColor.Blue9);

        if (entry.Type == DataType.Uri)
          return (OpenColor.Grape2, OpenColor.Grape9);

        if (entry.Type == DataType.Guid)
          return (OpenColor.Pink2, OpenColor.Pink9);

        if (entry.Type == DataType.Iserial)
          return (OpenColor.Violet2, OpenColor.Violet9);

        if (entry.Type == DataType.Date || entry.Type == DataType.Version)
          return (OpenColor.Green2, OpenColor.Green9);
      }
      return (OpenColor.Gray2, OpenColor.Gray8);
    }

    /// <summary>
    /// Row for one archive Item, with the Item kept in Tag so the formatting handler can colour the
    /// row by its data type.
    /// </summary>
    sealed class ValueItem : TreeGridItem
    {
      public ValueItem(Item entry, bool codeLike = false) :
        base(entry.Name.ToString(), FormatType(entry), FormatValue(entry))
      {
        Tag = entry;
        CodeLike = codeLike;
      }

      static string FormatType(Item entry)
      {
        string coded = TypeToCode(entry.Type);
        if (entry.IsArray) coded += "[]";
        return coded;
      }

      /// <summary>
      /// Arrays show at most five elements. The sixth triggers the ending, so {1,2,3,4,5,6,7} shows
      /// as "{1, 2, 3, 4, 5, …}".
      /// </summary>
      static string FormatValue(Item entry)
      {
        if (entry.IsArray)
        {
          var sb = new StringBuilder();
          var data = (Array)entry.Value.RawData;
          sb.Append("{");
          int j = 0;
          foreach (var obj in data)
          {
            if (j > 4)
            {
              sb.Append(", …}");
              return sb.ToString();
            }
            if (j > 0) sb.Append(", ");
            sb.Append(obj.ToString());
            ++j;
          }
          sb.Append("}");
          return sb.ToString();
        }
        else
        {
          var value = entry.Value.RawData.ToString();
          // Only single, non-indexed values get an annotation. Int32 values with known labels have
          // the matching enum name appended, and "Code" is annotated only when the number is a
          // defined SpecialColour.
          if (!entry.IsArray && !entry.Name.IsIndexed)
          {
            if (entry.Type == DataType.Int32)
            {
              switch (entry.Name.Label)
              {
                case "Access": return value + $" ({(Parameters.Access)entry.Value.RawData})";
                case "AccessVariability": return value + $" ({(Parameters.AccessVariability)entry.Value.RawData})";
                case "Requirement": return value + $" ({(Parameters.Requirement)entry.Value.RawData})";
                case "Stature": return value + $" ({(UI.Rank)entry.Value.RawData})";
                case "Activity": return value + $" ({(ObjectActivity)entry.Value.RawData})";
                case "Selection": return value + $" ({(ObjectSelection)entry.Value.RawData})";
                case "Relevance": return value + $" ({(ObjectRelevance)entry.Value.RawData})";
                case "Preview": return value + $" ({(ObjectPreview)entry.Value.RawData})";
                case "PreviewStyle": return value + $" ({(ObjectPreviewStyle)entry.Value.RawData})";
                case "Threading": return value + $" ({(Components.ThreadingState)entry.Value.RawData})";
                case "Code":
                  if (Enum.IsDefined(typeof(UI.Icon.SpecialColour), entry.Value.RawData))
                  {
                    var code = (UI.Icon.SpecialColour)entry.Value.RawData;
                    return value + " (" + code.UiName() + ")";
                  }
                  else
                  {
                    return value;
                  }
              }
            }
            // A "__ioid" GUID is resolved to the name of the type it identifies, or shown with
            // "(…)" when IO.ResolveType finds none.
            if (entry.Type == DataType.Guid && entry.Name.Label == "__ioid")
            {
              var type = IO.ResolveType((Guid)entry.Value.RawData);
              if (type == null) return value + " (…)";
              return value + " (" + type.Name + ")";
            }
          }
          return value;
        }
      }

      /// <summary>
      /// Short names for the Type column; any type not listed falls back to the enum's own name.
      /// </summary>
      static string TypeToCode(DataType type)
      {
        switch (type)
        {
          case DataType.Int256: return "intX";
          case DataType.Bool: return "bool";
          case DataType.Blob: return "byte";
          case DataType.Date: return "date";
          case DataType.Decimal: return "decimal";
          case DataType.Float: return "float";
          case DataType.Double: return "double";
          case DataType.Guid: return "guid";
          case DataType.Int32: return "int";
          case DataType.Int64: return "long";
          case DataType.Iserial: return "serializable";
          case DataType.Text: return "text";
          case DataType.Uri: return "path";
          case DataType.UInt32: return "uint";
          case DataType.UInt64: return "ulong";
          case DataType.Version: return "version";
          default: return type.ToString();
        }
      }

      public bool CodeLike { get; }
    }

    /// <summary>
    /// ErrorItem, WarningItem and NoteItem add no data. Their class alone tells the formatting
    /// handler which colours to use.
    /// </summary>
    sealed class ErrorItem : TreeGridItem
    {
      public ErrorItem(string message) : base("Error", string.Empty, message) { }
    }

    sealed class WarningItem : TreeGridItem
    {
      public WarningItem(string message) : base("Warning", string.Empty, message) { }
    }

    sealed class NoteItem : TreeGridItem
    {
      public NoteItem(string message) : base("Note", string.Empty, message) { }
    }

    enum SecurityType { Text, Code }

    /// <summary>
    /// The grid shows an abbreviated message, while Data keeps the full text for the dialog that
    /// opens on double-click.
    /// </summary>
    sealed class SecurityItem : TreeGridItem
    {
      public SecurityItem(string threat, SecurityType type, string message) : base(threat, TypeToText(type), Abbreviate(message))
      {
        Type = type;
        Data = message ?? "(none)";
      }

      /// <summary>
      /// Gives the Type column "text" for collected literals and "expr" for expressions.
      /// </summary>
      static string TypeToText(SecurityType type)
      {
        switch (type)
        {
          case SecurityType.Text: return "text";
          case SecurityType.Code: return "expr";
          default: return type.ToString();
        }
      }

      public SecurityType Type { get; }
      /// <summary>
      /// Messages over 40 characters are cut to 39 plus an ellipsis, giving exactly 40 characters;
      /// a null message shows as "(none)", as in Data.
      /// </summary>
      static string Abbreviate(string message)
      {
        if (message == null) return "(none)";
        if (message.Length <= 40) return message;
        return message.Substring(0, 39) + "…";
      }

      public string Data { get; }
    }
  }
}
