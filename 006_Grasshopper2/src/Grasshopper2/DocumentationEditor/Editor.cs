/*
 * A form for editing one documentation item, which is a glossary term, a component spec or an
 * in-depth topic, and for writing that item back to its file. The form is built as a table of
 * labelled rows, and it later reads every value back by searching for the row's label text, so the
 * label strings are the shared keys between the setup code and the Find/Create methods. Each edit
 * sets Modified, which puts an asterisk on the title. Edits that change the rendered item also
 * kick a delayed rebuild that hands a fresh item to Docs as a preview, and closing the form
 * restores the original item. Saving picks a folder from the item's process state, asks before
 * overwriting, writes the file, deletes the old file if the path changed, and always refreshes the
 * docs database.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Documentation;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Toolbar;
using Rhino.UI;
using DocumentationPlatform;

namespace Grasshopper2.DocumentationEditor
{
  public class Editor : Form
  {
    private readonly TableLayout _table;
    /// <summary>
    /// Last category of the notes text from NotesState (0 blank, 1 text, 2 contains '!'). It is
    /// kept so that the preview is rebuilt only when the category changes, not on every keystroke
    /// in the notes.
    /// </summary>
    private int _notesTag;
    /// <summary>
    /// Wraps SwapContent with a one-second interval. SwapHandler and NotesChangedHandler call Kick
    /// on it rather than calling SwapContent directly.
    /// </summary>
    private readonly DelayedMethod _invokeSwapContent;
    private bool _modified;

    public Editor(Content item, string file, Database database, FolderStructure structure)
    {
      _invokeSwapContent = new DelayedMethod(SwapContent, TimeSpan.FromSeconds(1), int.MaxValue, true);

      // Save, SaveAs, SwapContent and UpdateTitle test these flags in the order term, spec, topic,
      // and the first true one decides. If none is true, saves return false and the title reads
      // Unknown Content.
      ContainsTerm = item is Term;
      ContainsSpec = item is Spec;
      ContainsTopic = item is Topic;

      AllowDrop = true;

      FilePath = file;
      Database = database ?? new Database();
      Structure = structure;

      Settings = SettingsFile.InDefaultFolder("DocumentationEditor");

      // The stored size is clamped to the minimum size. For example, a stored 250 x 400 becomes
      // 300 x 450.
      var w = Settings.Get("Width", 400);
      var h = Settings.Get("Height", 650);
      w = Math.Max(w, 300);
      h = Math.Max(h, 450);
      Size = new Size(w, h);

      MinimumSize = new Size(300, 450);

      _table = new TableLayout { Padding = new Padding(10), Spacing = new Size(5, 1) };
      SetupItemEditor(_table, item);
      Content = _table;

      // Size tracking is attached only once the form is shown, so sizing done during construction
      // is not written to the settings.
      Shown += (_, _) =>
      {
        UpdateTitle();
        SizeChanged += FormSizeChangedHandler;
      };

      Closing += ClosingHandler;

      // Stops persisting the window size once closing begins.
      Closing += (_, _) =>
      {
        SizeChanged -= FormSizeChangedHandler;
      };

      // The preview may have replaced the item in Docs with edited content, so the original item
      // is put back when the window closes.
      Closed += (_, _) =>
      {
        Docs.RestoreContent(item);
      };

      KeyDown += SaveShortcutsHandler;

      // Text fields take key presses themselves, so the save shortcut is also hooked on each
      // TextBox and TextArea found in the table, not only on the form.
      foreach (var control in _table.Controls)
      {
        if (control is TextBox tb)
        {
          tb.KeyDown += SaveShortcutsHandler;
        }
        else if (control is TextArea ta)
        {
          ta.KeyDown += SaveShortcutsHandler;
        }
      }
    }

    /// <summary>
    /// Only the Normal window state is stored, so maximised or minimised sizes never replace the
    /// remembered size.
    /// </summary>
    private void FormSizeChangedHandler(object sender, EventArgs e)
    {
      if (WindowState == WindowState.Normal)
      {
        Settings.Set("Width", Width);
        Settings.Set("Height", Height);
      }
    }

    /// <summary>
    /// With unsaved edits the user is asked to confirm, and the default button is No. Answering No
    /// cancels the close and keeps the edits.
    /// </summary>
    private void ClosingHandler(object sender, CancelEventArgs e)
    {
      if (Modified)
      {
        var answer = MessageBox.Show("There are unsaved changes. Close anyway?", "Unsaved Changes", MessageBoxButtons.YesNo, MessageBoxType.Warning, MessageBoxDefaultButton.No);

        if (answer == DialogResult.No)
        {
          e.Cancel = true;
          return;
        }
      }
    }

    /// <summary>
    /// Command on a Mac and Control elsewhere. Modifiers must match exactly, so Ctrl+Shift+S does
    /// not save. The result of Save is discarded.
    /// </summary>
    private void SaveShortcutsHandler(object sender, KeyEventArgs e)
    {
      var save = Application.Instance.Platform.IsMac ? Keys.Application : Keys.Control;
      if (e.Modifiers == save && e.Key == Keys.S)
      {
        _ = Save();
        e.Handled = true;
      }
    }

    private Control SetupToolbar()
    {
      var bar = new Bar();
      bar.Style = bar.Style.WithoutCategories();
      bar.ElementHeight = 24;

      var savePicture = AbstractIcon.FromName("FileSave");
      var saveAsPicture = AbstractIcon.FromName("FileSaveAs");

      _ = bar.AddPushButton(savePicture,
                            new Nomen("Save", "Save this content to file.", "File", "Save"),
                            () => _ = Save());

      _ = bar.AddPushButton(saveAsPicture,
                            new Nomen("Save As…", "Save this content to a different file.", "File", "Save"),
                            () => _ = SaveAs());

      bar.AddSpacer();

      _ = bar.AddPushButton(null,
                            new Nomen("Syntax", "Show the formatting syntax cheat sheet.", null, null),
                            () => CheatSheet.ShowOneAndOnly());

      return new BarControl(bar);
    }

    /// <summary>
    /// Row adds a right-aligned label and its control, and also stores the label text in the
    /// control's Tag. Find later matches on that label text, so the names given here must stay
    /// identical to those used in the Create methods. Rows with scale set absorb extra window
    /// height.
    /// </summary>
    private void SetupItemEditor(TableLayout table, Content item)
    {
      void Row(string text, Control control, bool scale)
      {
        var label = new Label { Text = text, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        control.Tag = text;
        var row = new TableRow(label, control) { ScaleHeight = scale };
        table.Rows.Add(row);
      }

      // The toolbar row comes first, then the type-specific rows, then the rows shared by every
      // item type.
      Row("Actions", SetupToolbar(), false);

      switch (item)
      {
        case Term term:
        {
          SetupTermEditor(term, Row);

          break;
        }

        case Spec spec:
        {
          SetupSpecEditor(spec, Row);

          break;
        }

        case Topic topic:
        {
          SetupTopicEditor(topic, Row);

          break;
        }
      }

      // Internal and External links are shown one per line. FindStrings splits them back into
      // lines when the item is rebuilt.
      var internals = new TextArea { Height = 35, AcceptsTab = false, Text = item.Internal.ToString(), ToolTip = "List of links to internal topics. One per line." };
      var externals = new TextArea { Height = 35, AcceptsTab = false, Text = item.External.ToString(), ToolTip = "List of links to external webpages. One per line." };
      var author = new TextBox { Text = item.Author, ToolTip = "Name of author or organisation, possibly including copyright." };
      var notes = new TextArea { Height = string.IsNullOrWhiteSpace(item.Notes) ? 24 : 80, Text = item.Notes, AcceptsTab = false, Font = StandardFonts.Mono(FontSize.Normal, FontStyle.Italic), ToolTip = "Personal notes by the author." };
      // Records the starting notes category so the first edit only triggers a preview if the
      // category actually changes.
      _notesTag = NotesState(item.Notes);

      var state = new ProcessStateButton { State = item.State };

      // SwapHandler both marks the form modified and schedules a preview rebuild. ModifyHandler
      // only marks it modified, so fields wired to ModifyHandler (author, notes, alternates) are
      // not previewed on every edit.
      internals.TextChanged += SwapHandler;
      externals.TextChanged += SwapHandler;
      // The shorthand replacement is attached before ModifyHandler, so both run for the same text
      // change.
      author.TextChanged += AutoReplaceShorthand;
      author.TextChanged += ModifyHandler;
      notes.TextChanged += ModifyHandler;
      notes.TextChanged += NotesChangedHandler;
      state.ProcessStateChanged += SwapHandler;

      Row("Internals", internals, false);
      Row("Externals", externals, false);
      Row("Author", author, false);
      Row("Notes", notes, false);
      Row("State", state, false);
    }

    private void SetupTermEditor(Term term, Action<string, Control, bool> row)
    {
      // The word comes from the file name, so it is read-only. Its background is moved 20% from
      // the control colour toward the text colour to show it cannot be edited.
      var word = new TextBox { Text = term.Word + (term.Kind ?? string.Empty), ToolTip = "The filename specifies the word for this glossary entry." + Environment.NewLine + "You cannot set it through the interface.", ReadOnly = true };
      word.BackgroundColor = SystemColors.Control.MoveTo(SystemColors.ControlText, 0.2f, true);

      var ipa = new TextBox { Text = term.IPA, ToolTip = "Pronunciation key using the International-Phonetic-Alphabet." };
      var alternates = new TextBox { Text = term.Plural };
      var wordClass = new WordClassPicker { Class = term.Class };
      // Shows the automatically generated forms as grey placeholder text, using the term's
      // original word and the picker's current class. It runs once now and again on each class
      // change.
      void RefreshForms(object _, EventArgs __)
      {
        alternates.PlaceholderText = string.Join(", ", Term.AutomaticForms(term.Word, wordClass.Class));
        alternates.ToolTip = AlternatesTooltip(wordClass.Class);
      }
      RefreshForms(null, EventArgs.Empty);
      wordClass.WordClassChanged += RefreshForms;

      var definition = new TextArea { Text = term.Definition, ToolTip = "Definition of term. CommonMark formatting supported.", AcceptsTab = false };
      var linking = new CheckBox { Text = "Automatic", Height = 24, Checked = term.AutoLink, ToolTip = "Sets whether to insert automatic links to this word in other content." };

      // Enlarges the definition font by two points.
      Embiggen(definition);

      ipa.TextChanged += SwapHandler;
      alternates.TextChanged += ModifyHandler;
      wordClass.WordClassChanged += ModifyHandler;
      definition.TextChanged += SwapHandler;
      linking.CheckedChanged += ModifyHandler;

      row("Word", word, false);
      row("I.P.A.", ipa, false);
      row("Alternates", alternates, false);
      row("Class", wordClass, false);
      row("Definition", definition, true);
      row("Linking", linking, false);
    }

    /// <summary>
    /// Builds the Alternates tooltip from a fixed opening, a line of guidance for the given word
    /// class, and a note about leaving the field blank or typing '0' or 'none'. An unspecified or
    /// unknown class gets the noun guidance.
    /// </summary>
    private static string AlternatesTooltip(WordClass wordClass)
    {
      var guidance = wordClass switch
                     {
                       WordClass.Noun => "A noun needs only its plural.",
                       WordClass.Verb => "A verb wants its conjugations. Only regular verbs are generated correctly, "
                                       + "so type the forms out yourself for the likes of sweep, swept, sweeping.",
                       WordClass.Adjective => "An adjective gets its adverb, which is the form a reader is most likely to meet.",
                       _ => "A word without a class is taken for a noun and gets a plural.",
                     };

      return "Alternate forms of this word, separated by commas. " + guidance + Environment.NewLine
           + "Leave this blank for the generated forms shown in grey, "
           + "or type '0' or 'none' for a word which has no alternate forms.";
    }

    private void SetupSpecEditor(Spec spec, Action<string, Control, bool> row)
    {
      // An empty Guid is shown as empty text so that the drop-hint placeholder appears.
      var identifier = new TextBox { Text = spec.Id == Guid.Empty ? string.Empty : spec.Id.ToString(), PlaceholderText
                                                                                                            = "Drop a component here to load its ID.", AllowDrop = true, TextAlignment = TextAlignment.Center, ToolTip = "The 128-bit identifier of the target object." };

      var keywords = new TextBox { Text = spec.Keywords.ToString(", "), ToolTip = "Comma separated keywords." };
      var simple = new TextAreaSimpleAdvanced { ToolTip = "Spec content text. CommonMark formatting supported.", AcceptsTab = false };
      var examples = new TextArea { Text = spec.Examples.ToString(), Height = 35, ToolTip = "List of example file names. One per line.", AcceptsTab = false };

      // The simple and advanced content go into one combined control. FindSimpleText and
      // FindAdvancedText read them back separately.
      simple.LoadText(spec.ContentSimple, spec.ContentAdvanced);

      identifier.TextChanged += SwapHandler;
      // Colour-codes the identifier. Text that does not parse as a Guid turns red. A Guid with no
      // matching object proxy turns yellow. A known Guid uses the system colours. The title is
      // refreshed because it shows the proxy's name.
      identifier.TextChanged += (_, _) =>
      {
        if (Guid.TryParse(identifier.Text, out var guid))
        {
          if (ObjectProxies.FindById(guid) == null)
          {
            identifier.TextColor = OpenColor.Gray0;
            identifier.BackgroundColor = OpenColor.Yellow9;
          }
          else
          {
            identifier.TextColor = SystemColors.ControlText;
            identifier.BackgroundColor = SystemColors.ControlBackground;
          }
        }
        else
        {
          identifier.TextColor = OpenColor.Gray0;
          identifier.BackgroundColor = OpenColor.Red8;
        }

        UpdateTitle();
      };
      // Dragging a component onto the box supplies its ID as text.
      identifier.DragEnter += IdentifierDragEnterHandler;
      identifier.DragDrop += IdentifierDragDropHandler;
      keywords.TextChanged += ModifyHandler;
      simple.TextChanged += SwapHandler;
      examples.TextChanged += SwapHandler;

      Embiggen(simple);

      row("Identifier", identifier, false);
      row("Keywords", keywords, false);
      row("Content", simple, true);
      row("Examples", examples, false);
    }

    /// <summary>
    /// A topic has no file-name row. Its path comes from the title, and SaveTopic refuses to save a
    /// topic with a blank title.
    /// </summary>
    private void SetupTopicEditor(Topic topic, Action<string, Control, bool> row)
    {
      var title = new TextBox { Text = topic.Title, PlaceholderText = "An in-depth topic must have a title.", TextAlignment = TextAlignment.Left, ToolTip = "Title of in-depth topic. Keep it short." };
      var category = new TextBox { Text = topic.Category, PlaceholderText = "An in-depth topic must have a category.", TextAlignment = TextAlignment.Left, ToolTip = "Category of in-depth topic." };
      var keywords = new TextBox { Text = topic.Keywords.ToString(", "), ToolTip = "Comma separated keywords." };
      var simple = new TextAreaSimpleAdvanced { ToolTip = "Topic content text. CommonMark formatting supported.", AcceptsTab = false };

      simple.LoadText(topic.ContentSimple, topic.ContentAdvanced);

      title.TextChanged += SwapHandler;
      category.TextChanged += SwapHandler;
      keywords.TextChanged += ModifyHandler;
      simple.TextChanged += SwapHandler;

      Embiggen(simple);

      row("Title", title, false);
      row("Category", category, false);
      row("Keywords", keywords, false);
      row("Content", simple, true);
    }

    private void ModifyHandler(object sender, EventArgs e)
    {
      Modified = true;
    }

    /// <summary>
    /// Notes always mark the form modified through ModifyHandler. This handler adds a preview
    /// rebuild only when the notes category changes, and grows the box from 24 to 80 pixels once it
    /// holds non-blank text.
    /// </summary>
    private void NotesChangedHandler(object sender, EventArgs e)
    {
      if (sender is TextArea area)
      {
        var state = NotesState(area.Text);
        if (state != _notesTag)
        {
          _notesTag = state;
          _invokeSwapContent.Kick();
        }

        area.Height = string.IsNullOrWhiteSpace(area.Text) ? 24 : 80;
      }
    }

    /// <summary>
    /// Examples: "" and "  " give 0, "check later" gives 1, and "check later!" gives 2.
    /// </summary>
    private static int NotesState(string notes)
    {
      if (string.IsNullOrWhiteSpace(notes)) { return 0; }
      if (notes.Contains("!")) { return 2; }

      return 1;
    }

    /// <summary>
    /// Wired to edits that change the rendered item, so both the modified flag and the delayed
    /// preview are updated.
    /// </summary>
    private void SwapHandler(object sender, EventArgs e)
    {
      Modified = true;
      _invokeSwapContent.Kick();
    }

    private void AutoReplaceShorthand(object sender, EventArgs e)
    {
      // Typing the shorthand, in any case and with surrounding spaces ignored, replaces the whole
      // author text with a fixed full name.
      if (sender is TextBox tbox && string.Equals(tbox.Text.Trim(), "eds", StringComparison.OrdinalIgnoreCase))
      {
        // avoid recursion.
        tbox.TextChanged -= AutoReplaceShorthand;
        tbox.Text = "Example Design Studio";
        tbox.TextChanged += AutoReplaceShorthand;
      }
    }

    /// <summary>
    /// The drop is refused unless the dragged text parses as a Guid. On accept, the box's text is
    /// selected to show it will be replaced.
    /// </summary>
    private void IdentifierDragEnterHandler(object sender, DragEventArgs e)
    {
      e.Effects = DragEffects.None;

      if (e.Data.ContainsText && Guid.TryParse(e.Data.Text, out var guid))
      {
        if (sender is TextBox tb)
        {
          tb.SelectAll();
        }

        e.Effects = e.AllowedEffects;
        e.SetDropDescription("Primary information", "Secondary information.");
      }
    }

    /// <summary>
    /// Writes the Guid in its standard hyphenated form. This raises TextChanged, which recolours
    /// the box, refreshes the title and schedules a preview.
    /// </summary>
    private void IdentifierDragDropHandler(object sender, DragEventArgs e)
    {
      if (e.Data.ContainsText && Guid.TryParse(e.Data.Text, out var guid))
      {
        if (sender is TextBox tb)
        {
          tb.Text = guid.ToString();
        }
      }
    }

    /// <summary>
    /// Raises the font size by two points and keeps the style. On any failure the control keeps its
    /// original font.
    /// </summary>
    private static void Embiggen(TextArea control)
    {
      try
      {
        var oldFont = control.Font;
        var newFont = new Font(oldFont.Typeface, oldFont.Size + 2f, oldFont.FontDecoration).WithStyleOf(oldFont);
        control.Font = newFont;
      }
      catch
      {
        // It is not important to have a larger font size for when something goes wrong here.
      }
    }

    /// <summary>
    /// Linear search over rows that have exactly two cells and a Label in the first. It returns the
    /// control of the first row whose label text equals the name, or null if there is none.
    /// </summary>
    private Control Find(string name)
    {
      for (var idx = 0; idx < _table.Rows.Count; idx++)
      {
        var row = _table.Rows[idx];
        if (row.Cells.Count == 2 && row.Cells[0].Control is Label label)
        {
          if (label.Text == name)
          {
            return row.Cells[1].Control;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Returns an empty string when the row is missing or its control is not a TextBox or TextArea.
    /// </summary>
    private string FindText(string name)
    {
      var control = Find(name);
      if (control is TextBox textbox)
      {
        return textbox.Text;
      }
      if (control is TextArea textarea)
      {
        return textarea.Text;
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns an empty string unless the named row holds the combined simple/advanced control.
    /// </summary>
    private string FindSimpleText(string name)
    {
      var control = Find(name);
      if (control is TextAreaSimpleAdvanced tsa)
      {
        return tsa.TextSimple;
      }

      return string.Empty;
    }

    private string FindAdvancedText(string name)
    {
      var control = Find(name);
      if (control is TextAreaSimpleAdvanced tsa)
      {
        return tsa.TextAdvanced;
      }

      return string.Empty;
    }

    /// <summary>
    /// A TextArea without a separator is split into lines. With a separator, or for a TextBox, the
    /// text is split on the separator (a space by default) and empty entries are dropped. For
    /// example, "a,,b" with "," gives two entries, "a" and "b".
    /// </summary>
    private Strings FindStrings(string name, string separator = null)
    {
      var control = Find(name);
      if (control is TextArea textarea)
      {
        return separator == null ? textarea.Text.SplitLines() :
               textarea.Text.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
      }
      if (control is TextBox textbox)
      {
        return textbox.Text.Split(new[] { separator ?? " " }, StringSplitOptions.RemoveEmptyEntries);
      }

      return new Strings();
    }

    /// <summary>
    /// An indeterminate or missing check box counts as false.
    /// </summary>
    private bool FindBool(string name)
    {
      var control = Find(name);
      if (control is CheckBox cbox) return cbox.Checked.GetValueOrDefault();
      if (control is RadioButton rbutton) return rbutton.Checked;

      return false;
    }

    private WordClass FindClass()
    {
      var control = Find("Class");
      if (control is WordClassPicker picker)
      {
        return picker.Class;
      }

      return WordClass.Unspecified;
    }

    /// <summary>
    /// With no State row the item counts as Finished.
    /// </summary>
    private ProcessState FindState()
    {
      var control = Find("State");
      if (control is ProcessStateButton picker)
      {
        return picker.State;
      }

      return ProcessState.Finished;
    }

    /// <summary>
    /// Dispatches on the content flags. Any exception becomes false, and the finally block
    /// refreshes the Docs database whether the save succeeded, failed or threw.
    /// </summary>
    private bool Save()
    {
      try
      {
        if (ContainsTerm)
        {
          return SaveTerm();
        }

        if (ContainsSpec)
        {
          return SaveSpec();
        }

        if (ContainsTopic)
        {
          return SaveTopic();
        }

        return false;
      }
      catch
      {
        return false;
      }
      finally
      {
        Docs.UpdateDatabase();
      }
    }

    /// <summary>
    /// The target path is the term's suggested path inside the folder for its current state. If the
    /// state has changed, the folder changes too, so the save counts as a rename: the user confirms
    /// any overwrite, the new file is written, and then the old one is deleted.
    /// </summary>
    private bool SaveTerm()
    {
      var term = CreateTerm();
      if (string.IsNullOrWhiteSpace(term.Word)) { return false; }

      var folder = GetFolder(term);
      if (folder == null) { return false; }

      var file = term.SuggestedFilePath(folder);

      // This is a case-sensitive comparison, so a path that differs only in letter case also
      // counts as a rename.
      var renamed = !string.Equals(file, FilePath, StringComparison.InvariantCulture);
      if ((renamed && !CanOverwrite(file)))
      {
        return false;
      }

      term.SaveToFile(folder);

      if (renamed)
      {
        DeleteFormerFile();
      }

      // FilePath is updated only after DeleteFormerFile, because that method deletes whatever
      // FilePath still points at.
      FilePath = file;
      Modified = false;

      return true;
    }

    /// <summary>
    /// A spec has no name field. It keeps its existing file name, and if there is none, the user is
    /// asked for one, pre-filled from the target object's name. Cancelling the dialog or giving a
    /// blank name aborts the save.
    /// </summary>
    private bool SaveSpec()
    {
      var spec = CreateSpec();
      if (spec == null || spec.Id == Guid.Empty) { return false; }

      var folder = GetFolder(spec);
      if (folder == null) { return false; }

      var file = string.Empty;
      if (!string.IsNullOrWhiteSpace(FilePath))
      {
        file = Path.GetFileNameWithoutExtension(FilePath);
      }

      if (string.IsNullOrWhiteSpace(file))
      {
        var proxy = ObjectProxies.FindById(spec.Id);
        if (proxy != null)
        {
          file = ToCompliantFileString(proxy.Nomen.Name);
        }

        if (!Dialogs.ShowEditBox("Specification Name", "Pick the specification file name.", file, false, out file))
        {
          return false;
        }

        if (string.IsNullOrWhiteSpace(file)) return false;

        file = ToCompliantFileString(file.Trim());
      }

      // The folder string and the name are concatenated directly, with no separator added between
      // them.
      var full = folder + file + ".spec";

      var renamed = !string.Equals(full, FilePath, StringComparison.InvariantCulture);
      if ((renamed && !CanOverwrite(full)))
      {
        return false;
      }

      spec.SaveToFile(full);

      if (renamed)
      {
        DeleteFormerFile();
      }

      FilePath = full;
      Modified = false;

      return true;
    }

    private bool SaveTopic()
    {
      var topic = CreateTopic();
      if (string.IsNullOrWhiteSpace(topic.Title)) { return false; }

      var folder = GetFolder(topic);
      if (folder == null) { return false; }

      var full = topic.SuggestedFilePath(folder);

      var renamed = !string.Equals(full, FilePath, StringComparison.InvariantCulture);
      if ((renamed && !CanOverwrite(full)))
      {
        return false;
      }

      topic.SaveToFile(full);

      if (renamed)
      {
        DeleteFormerFile();
      }

      FilePath = full;
      Modified = false;

      return true;
    }

    /// <summary>
    /// Each content type has its own folder, chosen by the item's process state. Null is returned
    /// for any other type, and callers treat that as a failed save.
    /// </summary>
    private string GetFolder(Content content)
    {
      if (content is Term)
      {
        return Structure.GetTermFolder(content.State);
      }
      if (content is Spec)
      {
        return Structure.GetSpecFolder(content.State);
      }
      if (content is Topic)
      {
        return Structure.GetTopicFolder(content.State);
      }

      return null;
    }

    /// <summary>
    /// Keeps letters and digits, drops spaces, and turns every other character into an underscore.
    /// For example, "Move Points (2)" gives "MovePoints_2_".
    /// </summary>
    private static string ToCompliantFileString(string text)
    {
      var builder = new StringBuilder();
      foreach (var c in text)
      {
        if (char.IsLetterOrDigit(c))
        {
          builder.Append(c);
        }
        else if (c != ' ')
        {
          builder.Append('_');
        }
      }

      return builder.ToString();
    }

    /// <summary>
    /// Follows the same dispatch, failure handling and database refresh as Save.
    /// </summary>
    private bool SaveAs()
    {
      try
      {
        if (ContainsTerm)
        {
          return SaveAsTerm();
        }

        if (ContainsSpec)
        {
          return SaveAsSpec();
        }

        if (ContainsTopic)
        {
          return SaveAsTopic();
        }

        return false;
      }
      catch
      {
        return false;
      }
      finally
      {
        Docs.UpdateDatabase();
      }
    }

    /// <summary>
    /// Asks for a new word. The same word, ignoring case, counts as no change and returns false.
    /// The new term is built without alternates or IPA (the third and fifth constructor arguments),
    /// and the previous file is left in place.
    /// </summary>
    private bool SaveAsTerm()
    {
      var term = CreateTerm();
      if (term == null) return false;

      if(Dialogs.ShowEditBox("Save Term As", "Specify a different word.", term.Word, false, out var word))
      {
        if (string.Equals(term.Word, word, StringComparison.InvariantCultureIgnoreCase))
        {
          return false;
        }

        term = new Term(word, term.Definition, null, term.Class, null, term.Internal, term.External, term.Author, term.Notes, term.AutoLink, term.State);

        var folder = GetFolder(term);
        if (folder == null) return false;

        var file= term.SuggestedFilePath(folder);
        if (!CanOverwrite(file)) return false;

        // Updates the read-only Word box so that later saves and the title use the new word.
        if (Find("Word") is TextBox tbox) tbox.Text = word;

        term.SaveToFile(folder);
        FilePath = file;
        Modified = false;

        return true;
      }

      return false;
    }

    /// <summary>
    /// A spec that has never been saved falls back to SaveSpec, which asks for a name itself.
    /// Otherwise the new name must differ from the current one, ignoring case, and the original
    /// file is kept.
    /// </summary>
    private bool SaveAsSpec()
    {
      var spec = CreateSpec();
      if (spec == null) return false;

      var file = FilePath;
      if (string.IsNullOrWhiteSpace(file))
      {
        return SaveSpec();
      }

      var old = Path.GetFileNameWithoutExtension(file);
      if (Dialogs.ShowEditBox("SaveAs Spec", "Specify a different spec file name.", old, false, out var name))
      {
        if (string.Equals(old, name, StringComparison.InvariantCultureIgnoreCase))
        {
          return false;
        }

        var folder = GetFolder(spec);
        if (folder == null) return false;

        file = folder + ToCompliantFileString(name) + ".spec";

        if (!CanOverwrite(file)) return false;

        spec.SaveToFile(file);
        FilePath = file;
        Modified = false;
        return true;
      }

      return false;
    }

    private bool SaveAsTopic()
    {
      return false;
    }

    private bool ShowInDocs()
    {
      return false;
    }


    /// <summary>
    /// Rebuilds the item from the current control values and hands it to Docs for preview. A spec
    /// whose identifier does not parse yields null, and no preview happens.
    /// </summary>
    private void SwapContent()
    {
      Content content = null;
      if (ContainsTerm)
      {
        content = CreateTerm();
      }
      else if (ContainsSpec)
      {
        content = CreateSpec();
      }
      else if (ContainsTopic)
      {
        content = CreateTopic();
      }

      if (content != null)
      {
        Docs.SwapContent(content);
      }
    }

    /// <summary>
    /// Failures are logged rather than thrown, so the save that called this still reports success.
    /// </summary>
    private void DeleteFormerFile()
    {
      try
      {
        if (!string.IsNullOrWhiteSpace(FilePath) && File.Exists(FilePath))
        {
          File.Delete(FilePath);
        }
      }
      catch (Exception e)
      {
        Logger.Add(e, "Editor.DeleteFormerFile()");
      }
    }

    /// <summary>
    /// Returns true when nothing exists at the path. Otherwise the user is asked, with the file
    /// kind taken from the extension; for example, "x.SPEC" is described as a component
    /// specification.
    /// </summary>
    private static bool CanOverwrite(string newFile)
    {
      if (!File.Exists(newFile)) { return true; }

      var filetype = "A file";
      switch (Path.GetExtension(newFile).ToLowerInvariant())
      {
        case ".term":
          filetype = "A glossary term";
          break;
        case ".spec":
          filetype = "A component specification";
          break;
        case ".topic":
          filetype = "An in-depth topic";
          break;
        case ".ghz":
          filetype = "A grasshopper file";
          break;
      }

      var answer = MessageBox.Show(filetype + " with this name already exists, are you sure you want to overwrite it?", "Overwrite Warning", MessageBoxButtons.YesNo, MessageBoxType.Warning, MessageBoxDefaultButton.No);

      if (answer == DialogResult.No)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// A blank definition is replaced by a fixed default sentence before the term is built.
    /// </summary>
    private Term CreateTerm()
    {
      var tags = FindStrings("Internals");
      var links = FindStrings("Externals");
      var alternates = FindText("Alternates");
      var author = FindText("Author");
      var notes = FindText("Notes");
      var ipa = FindText("I.P.A.");
      var auto = FindBool("Linking");
      var definition = FindText("Definition");

      if (string.IsNullOrWhiteSpace(definition)) { definition = "Nobody has written a definition for this term yet."; }

      var @class = FindClass();
      var state = FindState();
      return new Term(FindText("Word"), definition, alternates, @class, ipa, tags, links, author, notes, auto, state);
    }

    /// <summary>
    /// Returns null when the Identifier text does not parse as a Guid, and callers treat that as a
    /// failed save or a skipped preview.
    /// </summary>
    private Spec CreateSpec()
    {
      var tags = FindStrings("Internals");
      var links = FindStrings("Externals");
      var author = FindText("Author");
      var notes = FindText("Notes");

      var keys = FindStrings("Keywords", ",");
      var simple = FindSimpleText("Content");
      var advanced = FindAdvancedText("Content");
      var examples = FindStrings("Examples");

      if (Guid.TryParse(FindText("Identifier"), out var id))
      {
        return new Spec(id, simple, advanced, keys, examples, tags, links, author, notes, FindState());
      }

      return null;
    }

    private Topic CreateTopic()
    {
      var tags = FindStrings("Internals");
      var links = FindStrings("Externals");
      var author = FindText("Author");
      var notes = FindText("Notes");

      var keys = FindStrings("Keywords", ",");
      var simple = FindSimpleText("Content");
      var advanced = FindAdvancedText("Content");

      var title = FindText("Title");
      var category = FindText("Category");

      return new Topic(title, category, simple, advanced, keys, tags, links, author, notes, FindState());
    }

    public Database Database { get; }
    private SettingsFile Settings { get; }
    private FolderStructure Structure { get; }

    public bool ContainsTerm { get; }
    public bool ContainsSpec { get; }
    public bool ContainsTopic { get; }

    public string FilePath { get; private set; }

    /// <summary>
    /// The title is updated only when the value actually changes.
    /// </summary>
    public bool Modified
    {
      get => _modified;
      private set
      {
        if (value == _modified) return;
        _modified = value;
        UpdateTitle();
      }
    }

    /// <summary>
    /// The title shows the word, the name of the spec's target object, or the topic title, with
    /// placeholder text when these are blank or invalid. An asterisk marks unsaved changes, so
    /// "Curve" becomes "Curve*".
    /// </summary>
    private void UpdateTitle()
    {
      string descr;
      if (ContainsTerm)
      {
        descr = FindText("Word");
        if (string.IsNullOrWhiteSpace(descr)) { descr = "Unset Term"; }
      }
      else if (ContainsSpec)
      {
        if (Guid.TryParse(FindText("Identifier"), out var guid))
        {
          var proxy = ObjectProxies.FindById(guid);
          descr = proxy == null ? "Unknown Identifier" : proxy.Nomen.Name;
        }
        else
        {
          descr = "Invalid Identifier";
        }
      }
      else if (ContainsTopic)
      {
        descr = FindText("Title");
        if (string.IsNullOrWhiteSpace(descr)) { descr = "Unnamed Topic"; }
      }
      else
      {
        descr = "Unknown Content";
      }

      if (Modified)
      {
        Title = descr + "*";
      }
      else
      {
        Title = descr;
      }
    }
  }
}
