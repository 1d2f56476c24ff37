/*
 * Provides a window for editing a single documentation item, which is a glossary term, a component
 * spec or an in-depth topic, and for writing it to its file. The constructor lays out labelled
 * rows. Every later read goes through Find, which locates a control by its row label, so the
 * labels given to row are the keys that CreateTerm, CreateSpec and CreateTopic use to rebuild the
 * content. Some edits only set Modified, which redraws the title with a trailing asterisk. Other
 * edits also rebuild the content and pass it to Docs.SwapContent, keeping the returned handle
 * until the next swap or until the window closes. Save and SaveAs choose a folder through
 * GetFolder and the FolderStructure, check for an existing file, write the file and then clear
 * Modified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Documentation;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Toolbar;
using Rhino.UI;
#pragma warning disable 1591

namespace Grasshopper.DocumentationEditor
{
    /// <summary>
    /// A form with one two-column table: a right-aligned label on the left and an editing control
    /// on the right. Its behaviour is decided by which of the three Contains flags the constructor
    /// set.
    /// </summary>
    public class Editor : Form
    {
        /// <summary>
        /// Holds every row, starting with the toolbar. Find scans it by label text, so it is the
        /// only store of the values being edited.
        /// </summary>
        readonly TableLayout _table;
        /// <summary>
        /// Handle returned by the first Docs.SwapContent call for the item as it was loaded. It is
        /// disposed only when the form closes.
        /// </summary>
        IDisposable _initialState;
        /// <summary>
        /// Handle returned by the most recent SwapContent call. Each new swap disposes the previous
        /// handle before replacing it.
        /// </summary>
        IDisposable _intermediateState;
        /// <summary>
        /// Backing field for Modified. Write it only through the property, so that the title stays
        /// in step with it.
        /// </summary>
        bool _modified;

        public Editor(
          DocumentationPlatform.Content item,
          string file,
          DocumentationPlatform.Database database,
          FolderStructure structure)
        {
            // The three flags come from the runtime type of item. For any other Content type all
            // three stay false, so Save and SaveAs return false and the title reads "Unknown
            // Content".
            ContainsTerm = item is DocumentationPlatform.Term;
            ContainsSpec = item is DocumentationPlatform.Spec;
            ContainsTopic = item is DocumentationPlatform.Topic;
            AllowDrop = true;
            FilePath = file;
            // A null database is replaced by an empty one, so Database is never null.
            Database = database ?? new DocumentationPlatform.Database();
            Structure = structure;
            Settings = SettingsFile.InDefaultFolder("DocumentationEditor");
            // Stored sizes default to 400 by 650. They are then raised to at least 300 by 450, so
            // a stored width of 250 opens at 300, which matches MinimumSize.
            var width = Settings.Get("Width", 400);
            var height = Settings.Get("Height", 650);
            width = Math.Max(width, 300);
            height = Math.Max(height, 450);
            Size = new Size(width, height);
            MinimumSize = new Size(300, 450);
            // The table must be filled by SetupItemEditor before it is assigned as Content and
            // before the key handlers are attached below, because that loop walks the rows it
            // created.
            _table = new TableLayout {Padding = new Padding(10), Spacing = new Size(5, 1)};
            SetupItemEditor(_table, item);
            Content = _table;
            // Called only after the rows exist. The handle is kept in _initialState.
            _initialState = Docs.SwapContent(null, item);
            // setup events
            Shown += (_, __) =>
                     {
                         // UpdateTitle reads the row controls, so it runs once the form is shown
                         // rather than in the constructor.
                         UpdateTitle();
                         // SizeChanged is attached only after the form is shown, so layout resizes
                         // before that point are not written to the settings.
                         SizeChanged += FormSizeChangedHandler;
                     };
            Closing += ClosingHandler;
            // This Closing handler runs after ClosingHandler and unhooks the size handler even if
            // that handler cancelled the close. A cancelled close then stops saving window sizes
            // for the rest of the session.
            Closing += (_, __) => SizeChanged -= FormSizeChangedHandler;
            // The intermediate handle is disposed before the initial one, which is the reverse of
            // the order they were created. Either may be null.
            Closed += (_, __) => { _intermediateState?.Dispose(); _initialState?.Dispose(); };
            KeyDown += SaveShortcutsHandler;
            // Text controls get the save shortcut directly because they take key presses
            // themselves. Every other control depends on the form-level KeyDown handler above.
            foreach (var control in _table.Controls)
            {
                if (control is TextBox box) box.KeyDown += SaveShortcutsHandler;
                else if (control is TextArea area) area.KeyDown += SaveShortcutsHandler;
            }
        }

        void FormSizeChangedHandler(object sender, EventArgs e)
        {
            // Only the normal window state is stored, so a maximised or minimised size never
            // becomes the next default.
            if (WindowState == WindowState.Normal)
            {
                Settings.Set("Width", Width);
                Settings.Set("Height", Height);
            }
        }

        void ClosingHandler(object sender, CancelEventArgs e)
        {
            // Closing is cancelled only when there are unsaved changes and the user answers No. No
            // is the default button, so pressing Enter keeps the window open.
            if (Modified && MessageBox.Show(
                  "There are unsaved changes. Close anyway?",
                  "Unsaved Changes",
                  MessageBoxButtons.YesNo,
                  MessageBoxType.Warning,
                  MessageBoxDefaultButton.No)
                == DialogResult.No)
                e.Cancel = true;
        }

        void SaveShortcutsHandler(object sender, KeyEventArgs e)
        {
            // Cmd (Keys.Application) is used on macOS and Ctrl elsewhere.
            var modifier = Application.Instance.Platform.IsMac
              ? Keys.Application
              : Keys.Control;
            // Modifiers must match exactly, so for example Ctrl+Shift+S does not save. The result
            // of Save is ignored, and the key is marked handled even when saving fails.
            if (e.Modifiers != modifier || e.Key != Keys.S) return;
            Save();
            e.Handled = true;
        }

        Control SetupToolbar()
        {
            var bar = new Bar();
            // The bar's style is replaced with a copy that has no categories.
            bar.Style = bar.Style.WithoutCategories();
            bar.ElementHeight = 24;
            var save = AbstractIcon.FromName("FileSave");
            var saveAs = AbstractIcon.FromName("FileSaveAs");
            // The bool returned by Save is discarded, so a failed save from this button gives no
            // feedback apart from the title keeping its asterisk.
            bar.AddPushButton(
              save,
              new Nomen("Save", "Save this content to file.", "File", "Save"),
              () => Save());
            bar.AddPushButton(
              saveAs,
              new Nomen("Save As…", "Save this content to a different file.", "File", "Save"),
              () => SaveAs());
            bar.AddSpacer();
            // No icon is supplied, so this button relies on its Nomen text alone.
            bar.AddPushButton(
              null,
              new Nomen("Show", "Show this content in the Documentation Viewer."),
              () => ShowInDocs());
            return new BarControl(bar);
        }

        void SetupItemEditor(TableLayout table, DocumentationPlatform.Content item)
        {
            // Adds one label/control row. The label text is both the visible caption and the key
            // that Find matches on. The Tag copy is not read anywhere in this class. With scale
            // set to true the row takes extra vertical space.
            void row(string text, Control control, bool scale)
            {
                var label = new Label {Text = text, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Top};
                control.Tag = text;
                var tableRow = new TableRow(label, control) {ScaleHeight = scale};
                table.Rows.Add(tableRow);
            }

            // The toolbar row is added first. Find skips it only if its label does not match, so
            // no other row may use the label "Actions".
            row("Actions", SetupToolbar(), false);
            if (item is DocumentationPlatform.Term term)
            {
                SetupTermEditor(term, row);
            }
            else if (item is DocumentationPlatform.Spec spec)
            {
                SetupSpecEditor(spec, row);
            }
            else if (item is DocumentationPlatform.Topic topic)
            {
                SetupTopicEditor(topic, row);
            }
            // Internal and External are shown one entry per line. FindStrings reads them back by
            // splitting lines, because it is called without a separator.
            var internalControl = new TextArea { ToolTip = "List of links to internal topics. One per line.", Text = item.Internal.ToString(), Height = 35, AcceptsTab = false };
            var externalControl = new TextArea { ToolTip = "List of links to external webpages. One per line.", Text = item.External.ToString(), Height = 35, AcceptsTab = false };
            var authorControl = new TextBox { ToolTip = "Name of author or organisation, possibly including copyright.", Text = item.Author };
            var noteControl = new TextArea { Text = item.Notes, ToolTip = "Personal notes by the author.", Height = 40, AcceptsTab = false, Font = StandardFonts.Mono(FontSize.Normal, FontStyle.Italic) };
            var stateControl = new ProcessStateButton { State = item.State };
            // Link and state edits rebuild the preview through SwapHandler. Author and notes edits
            // only mark the form modified, because they are not passed into a swap until one of
            // the other fields changes.
            internalControl.TextChanged += SwapHandler;
            externalControl.TextChanged += SwapHandler;
            // AutoReplaceAbbreviation is attached before ModifyHandler, so a replacement it makes
            // fires TextChanged again and still reaches ModifyHandler.
            authorControl.TextChanged += AutoReplaceAbbreviation;
            authorControl.TextChanged += ModifyHandler;
            noteControl.TextChanged += ModifyHandler;
            stateControl.ProcessStateChanged += SwapHandler;
            row("Internals", internalControl, false);
            row("Externals", externalControl, false);
            row("Author", authorControl, false);
            row("Notes", noteControl, false);
            row("State", stateControl, false);
        }

        void SetupTermEditor(DocumentationPlatform.Term term, Action<string, Control, bool> row)
        {
            // The text shown is term.Word followed by term.Kind, and it cannot be edited.
            // CreateTerm reads this exact text back as the word, so SaveTerm's file name depends
            // on it.
            var word = new TextBox { ToolTip = "The filename specifies the word for this glossary entry." + Environment.NewLine + "You cannot set it through the interface.", Text = term.Word + term.Kind, ReadOnly = true, BackgroundColor = SystemColors.Control.MoveTo(SystemColors.ControlText, 0.2f, true) };
            var ipa = new TextBox { ToolTip = "Pronunciation key using the International-Phonetic-Alphabet.", Text = term.IPA };
            // The placeholder shows the plural that English.Pluralise would give. An empty box
            // reads back as an empty string through FindText.
            var plural = new TextBox { ToolTip = "Plural override. Type '0' or 'none for zero-plurals.", Text = term.Plural, PlaceholderText = DocumentationPlatform.English.Pluralise(term.Word) };
            var definition = new TextArea { ToolTip = "Definition of term. CommonMark formatting supported.", Text = term.Definition, AcceptsTab = false };
            var autolink = new CheckBox { ToolTip = "Sets whether to insert automatic links to this word in other content.", Text = "Automatic", Height = 24, Checked = term.AutoLink };
            Embiggen(definition);
            ipa.TextChanged += SwapHandler;
            plural.TextChanged += ModifyHandler;
            definition.TextChanged += SwapHandler;
            autolink.CheckedChanged += ModifyHandler;
            row("Word", word, false);
            row("I.P.A.", ipa, false);
            row("Plural", plural, false);
            row("Definition", definition, true);
            row("Linking", autolink, false);
        }

        void SetupSpecEditor(DocumentationPlatform.Spec spec, Action<string, Control, bool> row)
        {
            // Guid.Empty is shown as an empty box so that the drop placeholder appears. Typing is
            // still allowed, and CreateSpec returns null until the text parses as a Guid.
            var id = new TextBox {ToolTip = "The 128-bit identifier of the target object.", Text = spec.Id == Guid.Empty ? string.Empty : spec.Id.ToString(), PlaceholderText = "Drop a component here to load its ID.", AllowDrop = true, TextAlignment = TextAlignment.Center};
            // Keywords are joined with ", " and later split on "," by FindStrings with empty
            // entries removed. Any space after a comma stays on the split piece unless Strings
            // trims it.
            var keywords = new TextBox {ToolTip = "Comma separated keywords.", Text = spec.Keywords.ToString(", ")};
            var across = new TextAreaSimpleAdvanced { ToolTip = "Spec content text. CommonMark formatting supported.", AcceptsTab = false };
            var examples = new TextArea { ToolTip = "List of example file names. One per line.", Text = spec.Examples.ToString(), Height = 35, AcceptsTab = false };
            // Simple and advanced content are loaded together, and FindSimpleText and
            // FindAdvancedText read them back separately from the same "Content" row.
            across.LoadText(spec.ContentSimple, spec.ContentAdvanced);
            id.TextChanged += SwapHandler;
            // This handler is attached after SwapHandler and gives immediate feedback. A red
            // background means the text is not a Guid. A yellow background means it is a Guid but
            // ObjectProxies has no object with that id. System colours mean a matching object
            // exists.
            id.TextChanged += (_, __) =>
                              {
                                  if (Guid.TryParse(id.Text, out var guid))
                                  {
                                      if (ObjectProxies.FindById(guid) is null)
                                      {
                                          id.TextColor = OpenColor.Gray0;
                                          id.BackgroundColor = OpenColor.Yellow9;
                                      }
                                      else
                                      {
                                          id.TextColor = SystemColors.ControlText;
                                          id.BackgroundColor = SystemColors.ControlBackground;
                                      }
                                  }
                                  else
                                  {
                                      id.TextColor = OpenColor.Gray0;
                                      id.BackgroundColor = OpenColor.Red8;
                                  }
                                  // The spec title is the name of the object found by id, so it
                                  // has to be recomputed on every edit of the identifier.
                                  UpdateTitle();
                              };
            id.DragEnter += IdentifierDragEnterHandler;
            id.DragDrop += IdentifierDragDropHandler;
            keywords.TextChanged += ModifyHandler;
            across.TextChanged += SwapHandler;
            examples.TextChanged += SwapHandler;
            Embiggen(across);
            row("Identifier", id, false);
            row("Keywords", keywords, false);
            row("Content", across, true);
            row("Examples", examples, false);
        }


        void SetupTopicEditor(DocumentationPlatform.Topic topic, Action<string, Control, bool> row)
        {
            var title = new TextBox {ToolTip = "Title of in-depth topic. Keep it short.", Text = topic.Title, PlaceholderText = "An in-depth topic must have a title.", TextAlignment = TextAlignment.Left};
            var category = new TextBox {ToolTip = "Category of in-depth topic.", Text = topic.Category, PlaceholderText = "An in-depth topic must have a category.", TextAlignment = TextAlignment.Left};
            var keywords = new TextBox {ToolTip = "Comma separated keywords.", Text = topic.Keywords.ToString(", ")};
            var across = new TextAreaSimpleAdvanced {ToolTip = "Topic content text. CommonMark formatting supported.", AcceptsTab = false};
            across.LoadText(topic.ContentSimple, topic.ContentAdvanced);
            title.TextChanged += SwapHandler;
            category.TextChanged += SwapHandler;
            keywords.TextChanged += ModifyHandler;
            across.TextChanged += SwapHandler;
            Embiggen(across);
            row("Title", title, false);
            row("Category", category, false);
            row("Keywords", keywords, false);
            row("Content", across, true);
        }

        /// <summary>
        /// Used for fields that need no preview rebuild. The Modified setter updates the title only
        /// when the value actually changes.
        /// </summary>
        void ModifyHandler(object sender, EventArgs e)
        {
            Modified = true;
        }

        /// <summary>
        /// Marks the form modified and pushes a rebuilt preview. It runs on every keystroke in the
        /// fields it is attached to.
        /// </summary>
        void SwapHandler(object sender, EventArgs e)
        {
            Modified = true;
            SwapContent();
        }

        void AutoReplaceAbbreviation(object sender, EventArgs e)
        {
            // Triggers only when the whole trimmed text equals the abbreviation, ignoring case.
            // Text such as " ESL " is replaced, but "esl2" is not.
            if (sender is TextBox control && control.Text.Trim().Equals("esl", StringComparison.OrdinalIgnoreCase))
            {
                // The handler is detached while the text is set, so the TextChanged event raised
                // by the assignment does not run it a second time.
                control.TextChanged -= AutoReplaceAbbreviation;
                control.Text = "Example Software Ltd";
                control.TextChanged += AutoReplaceAbbreviation;
            }
        }

        void IdentifierDragEnterHandler(object sender, DragEventArgs e)
        {
            // Drops are refused by default. They are allowed only when the dragged data is text
            // that parses as a Guid.
            e.Effects = DragEffects.None;
            if (e.Data.ContainsText && Guid.TryParse(e.Data.Text, out _))
            {
                // Selecting the current text makes it clear that a drop replaces the whole
                // identifier rather than inserting into it.
                if (sender is TextBox box) box.SelectAll();
                e.Effects = e.AllowedEffects;
                e.SetDropDescription("Primary information", "Secondary information.");
            }
        }

        void IdentifierDragDropHandler(object sender, DragEventArgs e)
        {
            if (e.Data.ContainsText && Guid.TryParse(e.Data.Text, out var id))
            {
                // The text is rewritten in the standard Guid format. This raises TextChanged,
                // which runs the colour check, UpdateTitle and SwapHandler.
                if (sender is TextBox box) box.Text = id.ToString();
            }
        }

        /// <summary>
        /// Replaces the font with one 2 points larger in the same typeface and decoration, for
        /// example 10 becomes 12. If the font cannot be built, the exception is swallowed and the
        /// control keeps its original font.
        /// </summary>
        static void Embiggen(TextArea control)
        {
            try
            {
                var f = control.Font;
                f = new Font(f.Typeface, f.Size + 2, f.FontDecoration);
                control.Font = f;
            }
            catch { }
        }

        /// <summary>
        /// Returns the control in the first two-cell row whose left cell is a Label with exactly
        /// this text, or null when there is none. Matching is case-sensitive.
        /// </summary>
        Control Find(string name)
        {
            for (var index = 0; index < _table.Rows.Count; index++)
            {
                var tableRow = _table.Rows[index];
                if (tableRow.Cells.Count != 2) continue;
                if (!(tableRow.Cells[0].Control is Label label) || label.Text != name) continue;
                return tableRow.Cells[1].Control;
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string for a missing row or for any control that is neither a TextBox
        /// nor a TextArea, so callers never receive null from this method.
        /// </summary>
        string FindText(string name)
        {
            var control = Find(name);
            switch (control)
            {
                case TextBox box:   return box.Text;
                case TextArea area: return area.Text;
                default:           return string.Empty;
            }
        }

        string FindSimpleText(string name)
        {
            // Returns an empty string when the row is missing or holds a different control type.
            if (Find(name) is TextAreaSimpleAdvanced control)
                return control.TextSimple;
            return string.Empty;
        }

        string FindAdvancedText(string name)
        {
            if (Find(name) is TextAreaSimpleAdvanced control)
                return control.TextAdvanced;
            return string.Empty;
        }

        /// <summary>
        /// A TextArea is split on line breaks unless a separator is given. A TextBox is split on
        /// the separator, or on spaces by default, with empty entries dropped. For example "a,,b"
        /// with "," gives "a" and "b". A missing row gives an empty Strings.
        /// </summary>
        DocumentationPlatform.Strings FindStrings(string name, string separator = null)
        {
            var control = Find(name);
            if (control is TextArea area)
            {
                return separator is null
                  ? area.Text.SplitLines()
                  : area.Text.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            }
            if (control is TextBox box)
            {
                return box.Text.Split(new[] { separator ?? " " }, StringSplitOptions.RemoveEmptyEntries);
            }
            return new DocumentationPlatform.Strings();
        }

        /// <summary>
        /// A CheckBox in the indeterminate state (Checked is null) reads as false, as does a
        /// missing row.
        /// </summary>
        bool FindBool(string name)
        {
            var control = Find(name);
            if (control is CheckBox box)
                return box.Checked ?? false;
            if (control is RadioButton button)
                return button.Checked;
            return false;
        }

        /// <summary>
        /// Without a "State" row the content is treated as Experimental.
        /// </summary>
        DocumentationPlatform.ProcessState FindState()
        {
            if (Find("State") is ProcessStateButton button)
                return button.State;
            return DocumentationPlatform.ProcessState.Experimental;
        }

        /// <summary>
        /// Dispatches on content kind. Any exception in the save path is swallowed and reported
        /// only as false.
        /// </summary>
        bool Save()
        {
            try
            {
                if (ContainsTerm) return SaveTerm();
                if (ContainsSpec) return SaveSpec();
                if (ContainsTopic) return SaveTopic();
                return false;
            }
            catch { } return false;
        }

        /// <summary>
        /// Returns false, and writes nothing, when the word is blank or no folder can be found.
        /// </summary>
        bool SaveTerm()
        {
            var term = CreateTerm();
            if (string.IsNullOrWhiteSpace(term.Word)) return false;
            var folder = GetFolder(term);
            if (folder is null) return false;
            // The target path is computed from the term itself, so it changes whenever the word
            // text or the state changes, because the state can change the folder.
            var path = term.SuggestedFilePath(folder);
            // old file needs to be deleted if the path differs
            if (!string.Equals(path, FilePath, StringComparison.InvariantCulture))
            {
                // When the target path differs from the current file, the old file is deleted if
                // it exists. If it does not exist, the user is asked before an existing file at
                // the new path is overwritten. The comparison is case-sensitive.
                if (File.Exists(FilePath)) File.Delete(FilePath);
                else if (!CanOverwrite(path, path)) return false;
            }
            // SaveToFile is given the folder and names the file itself. FilePath is then set to
            // the separately computed path, so both are assumed to agree.
            term.SaveToFile(folder);
            FilePath = path;
            Modified = false;
            return true;
        }

        bool SaveSpec()
        {
            var spec = CreateSpec();
            // A spec needs a parseable, non-empty identifier. Otherwise nothing is written.
            if (spec is null || spec.Id == Guid.Empty) return false;
            var folder = GetFolder(spec);
            if (folder is null) return false;
            var suggested = string.Empty;
            // An existing file keeps its base name. For example "Move.spec" stays "Move" even if
            // the identifier now points at a different component.
            if (!string.IsNullOrWhiteSpace(FilePath))
                suggested = Path.GetFileNameWithoutExtension(FilePath);
            if (string.IsNullOrWhiteSpace(suggested))
            {
                // For a new spec, the name is suggested from the component found by id and
                // cleaned. The user can edit it, and cancelling or leaving it blank aborts the
                // save.
                var proxy = ObjectProxies.FindById(spec.Id);
                if (proxy is not null) suggested = ToCompliantFileString(proxy.Nomen.Name);
                if (!Dialogs.ShowEditBox("Specification Name", "Pick the specification file name.", suggested, false, out suggested))
                    return false;
                if (string.IsNullOrWhiteSpace(suggested)) return false;
                suggested = ToCompliantFileString(suggested.Trim());
            }
            // The folder is joined to the name with Path.Combine, so a trailing separator on the
            // folder string is optional.
            var path = Path.Combine(folder, suggested + ".spec");
            // old file needs to be deleted if the path differs
            if (!string.Equals(path, FilePath, StringComparison.InvariantCulture))
            {
                if (File.Exists(FilePath)) File.Delete(FilePath);
                else if (!CanOverwrite(path, path)) return false;
            }
            spec.SaveToFile(path);
            FilePath = path;
            Modified = false;
            return true;
        }

        bool SaveTopic()
        {
            var topic = CreateTopic();
            // A topic with a blank title is not saved. Its file path is derived from the topic in
            // the same way as for terms.
            if (string.IsNullOrWhiteSpace(topic.Title)) return false;
            var folder = GetFolder(topic);
            if (folder is null) return false;
            var path = topic.SuggestedFilePath(folder);
            // old file needs to be deleted if the path differs
            if (!string.Equals(path, FilePath, StringComparison.InvariantCulture))
            {
                if (File.Exists(FilePath)) File.Delete(FilePath);
                else if (!CanOverwrite(path, path)) return false;
            }
            // As in SaveTerm, the file is written from the folder, and FilePath takes the path
            // computed just before.
            topic.SaveToFile(folder);
            FilePath = path;
            Modified = false;
            return true;
        }

        /// <summary>
        /// An existing file whose state is Official stays in its own directory, but only when that
        /// directory does not start with Structure.Base. All other cases use the kind's folder for
        /// the content's current state. Unknown kinds give null, which the save methods treat as
        /// failure.
        /// </summary>
        string GetFolder(DocumentationPlatform.Content content)
        {
            if (!string.IsNullOrWhiteSpace(FilePath) && content.State == DocumentationPlatform.ProcessState.Official)
            {
                var folder = Path.GetDirectoryName(FilePath);
                // StartsWith uses the current culture and is case-sensitive.
                if (!folder.StartsWith(Structure.Base)) return folder;
            }
            if (content is DocumentationPlatform.Term) return Structure.GetTermFolder(content.State);
            if (content is DocumentationPlatform.Spec) return Structure.GetSpecFolder(content.State);
            if (content is DocumentationPlatform.Topic) return Structure.GetTopicFolder(content.State);
            return null;
        }


        /// <summary>
        /// Keeps letters and digits, drops spaces, and turns every other character into an
        /// underscore. For example "Move Point (2)!" becomes "MovePoint_2__".
        /// </summary>
        static string ToCompliantFileString(string text)
        {
            var builder = new StringBuilder();
            foreach (var c in text)
            {
                if (char.IsLetterOrDigit(c)) builder.Append(c);
                else if (c != ' ') builder.Append('_');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Same dispatch and exception handling as Save.
        /// </summary>
        bool SaveAs()
        {
            try
            {
                if (ContainsTerm) return SaveAsTerm();
                if (ContainsSpec) return SaveAsSpec();
                if (ContainsTopic) return SaveAsTopic();
                return false;
            }
            catch { } return false;
        }

        bool SaveAsTerm()
        {
            var term = CreateTerm();
            // CreateTerm never returns null, so this check does not stop anything. The real guard
            // is the dialog below.
            if (term is null) return false;
            if (Dialogs.ShowEditBox(
                  "Save Term As", 
                  "Specify a different word.",
                  term.Word,
                  false,
                  out var word))
            {
                // Giving the same word, ignoring case, counts as no change, and nothing is saved.
                if (string.Equals(term.Word, word, StringComparison.InvariantCultureIgnoreCase))
                    return false;
                // The copy takes the new word but drops the plural and IPA, and is reset to
                // Experimental. The current file is left on disk.
                term = new DocumentationPlatform.Term(
                  word, 
                  term.Definition, 
                  null, 
                  null, 
                  term.Internal, 
                  term.External, 
                  term.Author, 
                  term.Notes, 
                  term.AutoLink,
                  DocumentationPlatform.ProcessState.Experimental);
                var folder = GetFolder(term);
                if (folder is null) return false;
                var path = term.SuggestedFilePath(folder);
                // Because both arguments are the same path, this only asks the user when a file
                // already exists there.
                if (!CanOverwrite(path, path)) return false;
                var control = Find("Word") as TextBox;
                // Updating the Word box keeps later saves, and the title, in line with the new
                // file. Setting Text here does not mark the form modified, because that box has no
                // change handlers.
                if (control != null) control.Text = word;
                term.SaveToFile(folder);
                FilePath = path;
                Modified = false;
                return true;
            }
            return false;
        }

        bool SaveAsSpec()
        {
            var spec = CreateSpec();
            if (spec is null) return false;
            var explicitPath = FilePath;
            // With no current file there is no name to change, so a normal save is done instead.
            if (string.IsNullOrWhiteSpace(explicitPath)) return SaveSpec(); // saveas makes no sense, just save
            var suggested = Path.GetFileNameWithoutExtension(explicitPath);
            if (Dialogs.ShowEditBox(
                "SaveAs Spec",
                "Specify a different spec file name.",
                suggested,
                false,
                out var path))
            {
                // Keeping the same name, ignoring case, aborts the save. The old file is kept, and
                // FilePath moves to the new file.
                if (string.Equals(suggested, path, StringComparison.InvariantCultureIgnoreCase))
                    return false;
                var folder = GetFolder(spec);
                if (folder is null) return false;
                // The cleaned name is appended directly to the folder string and given the .spec
                // extension.
                explicitPath = folder + ToCompliantFileString(path) + ".spec";
                if (!CanOverwrite(explicitPath, explicitPath)) return false;
                spec.SaveToFile(explicitPath);
                FilePath = explicitPath;
                Modified = false;
                return true;
            }
            return false;
        }

        bool SaveAsTopic()
        {
            return false;
        }

        bool ShowInDocs()
        {
            return false;
        }

        /// <summary>
        /// Rebuilds the item from the current fields and replaces the previous preview handle. If
        /// CreateSpec returns null because the identifier is invalid, the previous swap stays in
        /// place.
        /// </summary>
        void SwapContent()
        {
            DocumentationPlatform.Content content = null;
            if (ContainsTerm) content = CreateTerm();
            else if (ContainsSpec) content = CreateSpec();
            else if (ContainsTopic) content = CreateTopic();
            if (content is not null)
            {
                // The old handle is disposed before the new swap is requested, so at most one
                // intermediate handle is held at a time.
                _intermediateState?.Dispose();
                _intermediateState = Docs.SwapContent(null, content);
            }
        }

        /// <summary>
        /// Returns true when the two names differ, ignoring case, or when nothing exists at the
        /// path. Otherwise it asks the user, naming the kind of file by its extension.
        /// </summary>
        static bool CanOverwrite(string existingFile, string newFile)
        {
            if (!string.Equals(existingFile, newFile, StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (!File.Exists(existingFile)) return true;
            var type = "A file";
            // Unlisted extensions keep the generic wording "A file".
            switch (Path.GetExtension(newFile).ToLowerInvariant())
            {
                case ".term": type = "A glossary term"; break;
                case ".spec": type = "A component specification"; break;
                case ".topic": type = "An in-depth topic"; break;
                case ".ghz":  type = "A grasshopper file"; break;
            }
            if (MessageBox.Show(
                  type + " with this name already exists, are you sure you want to overwrite it?",
                  "Overwrite Warning",
                  MessageBoxButtons.YesNo,
                  MessageBoxType.Warning,
                  MessageBoxDefaultButton.No)
                == DialogResult.No) return false;

            return true;
        }

        DocumentationPlatform.Term CreateTerm()
        {
            // A blank definition is replaced with a fixed sentence, so a saved term never has an
            // empty definition.
            var definition = FindText("Definition");
            if (string.IsNullOrWhiteSpace(definition)) definition = "Nobody has written a definition for this term yet.";
            return new DocumentationPlatform.Term(
              FindText("Word"),
              definition,
              FindText("Plural"),
              FindText("I.P.A."),
              FindStrings("Internals"),
              FindStrings("Externals"),
              FindText("Author"),
              FindText("Notes"),
              FindBool("Linking"),
              FindState());
        }

        DocumentationPlatform.Spec CreateSpec()
        {
            // An identifier that does not parse returns null instead of a spec. SaveSpec,
            // SaveAsSpec and SwapContent each check for this.
            if (!Guid.TryParse(FindText("Identifier"), out var id)) return null;
            return new DocumentationPlatform.Spec(
              id,
              FindSimpleText("Content"),
              FindAdvancedText("Content"),
              FindStrings("Keywords", ","),
              FindStrings("Examples"),
              FindStrings("Internals"),
              FindStrings("Externals"),
              FindText("Author"),
              FindText("Notes"),
              FindState());
        }

        DocumentationPlatform.Topic CreateTopic()
        {
            // Title and category are passed as typed. SaveTopic rejects only a blank title, so an
            // empty category can still be saved.
            return new DocumentationPlatform.Topic(
              FindText("Title"),
              FindText("Category"),
              FindSimpleText("Content"),
              FindAdvancedText("Content"),
              FindStrings("Keywords", ","),
              FindStrings("Internals"),
              FindStrings("Externals"),
              FindText("Author"),
              FindText("Notes"),
              FindState());
        }

        public DocumentationPlatform.Database Database { get; }
        SettingsFile Settings { get; }
        FolderStructure Structure { get; }
        public bool ContainsTerm { get; }
        public bool ContainsSpec { get; }
        public bool ContainsTopic { get; }
        public string FilePath { get; private set; }
        /// <summary>
        /// Setting Modified to the value it already has does nothing, so repeated keystrokes do not
        /// rewrite the title.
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
        /// The name comes from the Word row, the identifier's object, or the Title row, with a
        /// fixed fallback text for each kind. A trailing asterisk marks unsaved changes.
        /// </summary>
        void UpdateTitle()
        {
            string name;
            if (ContainsTerm)
            {
                name = FindText("Word");
                if (string.IsNullOrWhiteSpace(name)) name = "Unset Term";
            }
            else if (ContainsSpec)
            {
                // The spec title is looked up through ObjectProxies on every call, and it
                // separates an id that does not parse from one that has no matching object.
                if (Guid.TryParse(FindText("Identifier"), out var guid))
                {
                    var proxy = ObjectProxies.FindById(guid);
                    if (proxy is null) name = "Unknown Identifier";
                    else name = proxy.Nomen.Name;
                }
                else name = "Invalid Identifier";
            }
            else if (ContainsTopic)
            {
                name = FindText("Title");
                if (string.IsNullOrWhiteSpace(name)) name = "Unnamed Topic";
            }
            else name = "Unknown Content";
            if (Modified) Title = name + "*";
            else Title = name;
        }
    }
}
#pragma warning restore 1591
