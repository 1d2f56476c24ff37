/*
 * Implements a floating Eto form for editing the display rule sets stored in a Grasshopper
 * document. A name box and a drop-down pick the active set, a monospaced text area holds its
 * rules, and a meta data feed below shows keys relevant to the line under the caret. Typed edits
 * flow from the text area through ActionHandleRuleChange into a delayed UpdateRulesFromText, which
 * parses the text and writes it into the document under the trimmed name. The _handleRuleChanges
 * flag is cleared whenever code rather than the user fills the boxes, so loading or switching sets
 * is not written back as an edit. The Document property ties the form to the canvas document and
 * its solution events, and menus insert rule commands at the caret, import, export and save sets,
 * and persist sizes and command defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Documentation;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;
using Grasshopper2.Data.Meta.Summary;

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'StackLayout.HorizontalContentAlignment' is unsupported on: 'macos', 'maccatalyst'

namespace Grasshopper2.Display
{
  /// <summary>Display rule editor panel.</summary>
  public sealed class DisplayRuleEditor : Form
  {
    private readonly TextBox _nameBox;
    private readonly TextArea _ruleBox;
    private readonly MetaDataFeed _metaFeed;

    /// <summary>
    /// Gate for writing editor text into the document; cleared around every programmatic change of
    /// the name or rule box, so the TextChanged path ignores those changes.
    /// </summary>
    private bool _handleRuleChanges;
    /// <summary>
    /// Created on the first user edit and reused afterwards; it defers UpdateRulesFromText instead
    /// of parsing on each keystroke.
    /// </summary>
    private DelayedMethod _invokeUpdate;
    /// <summary>
    /// Copies of the rule text and caret kept by the TextArea handlers; FindRelevantMetaName and
    /// UpdateFeed read these instead of the control.
    /// </summary>
    private string _editText;
    private int _editCaret;
    /// <summary>
    /// Compared with _editText and _editCaret in UpdateFeed to skip a refresh when nothing moved;
    /// UpdateMetaDictionary sets them to values that cannot match a real caret position, which
    /// forces the refresh.
    /// </summary>
    private int _mostRecentCaret;
    private string _mostRecentText;
    /// <summary>
    /// Held so a newer feed update can cancel the one still running before it starts its own.
    /// </summary>
    private CancellationTokenSource _cancellationSource;

    private readonly SettingsFile _settings;

    /// <summary>
    /// Defaults inserted after the "-&gt;" of the command templates; loaded from the settings file
    /// with fixed fallbacks, for example "Pink 8" for colours and "20" for radii.
    /// </summary>
    private string _defaultColour;
    private string _defaultRadius;
    private string _defaultSymbol;
    private string _defaultStroke;
    private string _defaultDashes;

    /// <summary>Create a new display rule edit panel.</summary>
    /// <param name="canvas">Parent canvas.</param>
    public DisplayRuleEditor(Canvas canvas)
    {
      // Settings load first because it fills the default fields and supplies the saved sizes read
      // further down.
      _settings = LoadSettings();

      _nameBox = CreateNameBox();
      _ruleBox = CreateRuleEditControl();
      _metaFeed = CreateFeedArea();

      // Assigned only after the name box, rule box and feed exist, because the Document setter
      // fills those controls and starts a feed update. If the canvas has no document, the setter
      // returns at once since the backing field is still null.
      Document = canvas.Document;

      var fieldRule = new StackLayout
      {
        Orientation = Orientation.Horizontal,
        Padding = 0,
        Spacing = 5,
        VerticalContentAlignment = VerticalAlignment.Stretch
      };
      fieldRule.Items.Add(new StackLayoutItem(_nameBox, expand: true));
      fieldRule.Items.Add(new StackLayoutItem(CreateDropDownButton()));

      var topArea = new StackLayout
      {
        Padding = 0,
        Spacing = 5,
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
      };
      topArea.Items.Add(new StackLayoutItem(fieldRule));
      topArea.Items.Add(new StackLayoutItem(_ruleBox, expand: true));

      var feedLayout = new Scrollable
      {
        Content = _metaFeed,
        ExpandContentWidth = true,
        ExpandContentHeight = false
      };

      var splitLayout = new Splitter
      {
        Orientation = Orientation.Vertical,
        SplitterWidth = 5,
        Panel1MinimumSize = 50,
        Panel2MinimumSize = 0,
        Panel1 = topArea,
        Panel2 = feedLayout,
        FixedPanel = SplitterFixedPanel.Panel2
      };

      Title = "Display Rules";
      Padding = 5;
      MinimumSize = new Size(200, 200);
      // Saved sizes are clipped to the minimum size and 2000, so a stored width of 2500 opens at
      // 2000 and a stored width of 50 opens at 200.
      Width = _settings.Get("Width", 300).Clip(MinimumSize.Width, 2000);
      Height = _settings.Get("Height", 500).Clip(MinimumSize.Height, 2000);
      _ruleBox.Height = _settings.Get("RuleHeight", 100);
      feedLayout.Height = _settings.Get("FeedHeight", 200);

      Content = splitLayout;
      Menu = CreateMenu();

      // Edits only start reaching the document once the form has loaded; until then the text set
      // during construction is not handled.
      LoadComplete += (sender, e) => { _handleRuleChanges = true; };

      Closing += (_, __) =>
      {
        // Both splitter panel heights are stored on close and reapplied on the next open to the
        // rule box and to the feed scroller.
        _settings.Set("Width", Width);
        _settings.Set("Height", Height);
        _settings.Set("RuleHeight", splitLayout.Panel1.Height);
        _settings.Set("FeedHeight", splitLayout.Panel2.Height);
        _settings.TrySaveSettingsToFile();

        // The handlers are detached on close so a closed editor stops following document changes on
        // the canvas and solutions of its document.
        canvas.DocumentChanged -= DocumentChangedHandler;
        if (_document != null) Document.Solution.SolutionCompleted -= SolutionCompletedHandler;
      };

      // Starts the first background feed refresh; the canvas subscription follows so later
      // document swaps on that canvas reach the Document setter.
      UpdateMetaDictionary();
      canvas.DocumentChanged += DocumentChangedHandler;
    }

    private void DocumentChangedHandler(object sender, EventArgs e)
    {
      // Only a Canvas sender is honoured; the setter itself returns early when the document did
      // not change.
      if (sender is Canvas canvas) Document = canvas.Document;
    }

    private static MetaDataFeed CreateFeedArea() => new MetaDataFeed
    {
      BackgroundColor = OsColours.WindowBackground,
      ToolTip = "Relevant meta data from the document will be shown here."
    };

    #region Data Management
    private TextBox CreateNameBox()
    {
      var box = new TextBox
      {
        TextAlignment = TextAlignment.Center,
        AutoSelectMode = AutoSelectMode.OnFocus,
        PlaceholderText = "Rule Set Name",
        ToolTip = "Edit the name of the currently loaded rule set."
      };

      // Tag holds the trimmed name at the moment focus arrives, so ActionHandleNameChange on focus
      // loss knows which set to rename; the tag is cleared again afterwards.
      box.GotFocus += (_, __) => { box.Tag = box.Text.Trim(); };
      box.LostFocus += (_, __) => { ActionHandleNameChange(); box.Tag = null; };

      box.TextChanged += (_, __) => { };

      return box;
    }

    /// <summary>Helper method that creates a split button menu for handling all
    /// rule set operations related to management and selection.</summary>
    private Control CreateDropDownButton()
    {
      // Tag doubles as the hover flag read by Paint: true while the mouse is over the button,
      // which draws the blue highlight square behind the arrow.
      var button = new Drawable { Tag = false, Width = 24, Height = 24, CanFocus = true, ToolTip = "Show the list of available rule sets in this document." };
      var arrowIcon = AbstractIcon.FromName("DropDownArrow");

      button.MouseEnter += (a, _) => { button.Tag = true; button.Invalidate(); };
      button.MouseLeave += (a, _) => { button.Tag = false; button.Invalidate(); };
      button.Paint += (a, e) => {
        Color background = OsColours.WindowBackground;
        e.Graphics.Clear(background);

        Rectangle outer = new Rectangle(0, 0, button.Width, button.Height).ToInnerSquare();
        if (button.Tag is bool highlight && highlight)
        {
          background = OpenColor.Blue2;
          Rectangle inner = outer.AdjustSides(-1);
          e.Graphics.FillRectangle(background, inner);
          e.Graphics.DrawRectangle(OpenColor.Blue9, inner);
        }

        Rectangle center = outer.AdjustSides(-3);
        var context = new IconContext(Context.CreateFromGraphics(e.Graphics, background), center, background);
        arrowIcon.Draw(context);
      };
      button.MouseDown += (a, e) =>
      {
        // The menu is built anew on every press, so it always lists the document's current rule
        // names and the files presently in the rules folder.
        var menu = new ContextMenu();

        menu.Items.Add(Cmd.Create("New Rule Set…", "Add a new, empty ruleset to this document.", (_, __) => ActionCreateNewRule()));
        menu.Items.Add(Cmd.Create("Duplicate…", "Add a duplicate of this ruleset under a new name.", (_, __) => ActionDuplicateRule()));
        menu.Items.AddSeparator();

        menu.Items.AddLabel("Document Rules", "List of display rules stored in the document.");
        int count = 0;
        var collection = menu.Items;
        foreach (string name in Document.Display.DocumentRuleNames)
        {
          // The counter rises before the test, so names 1 to 9 go on the top level, and at the
          // 10th a "More" submenu is added that receives the 10th and every later name; the count
          // never returns to 10, so only one "More" is created.
          if (++count is 10)
          {
            var more = new SubMenuItem { Text = "More" };
            collection.Add(more);
            collection = more.Items;
          }
          // The set whose name matches the trimmed name box text exactly is shown checked.
          bool activated = string.Equals(name, _nameBox.Text.Trim(), StringComparison.InvariantCulture);
          collection.Add(Cmd.CreateCheck(name, $"Load the '{name}' rule set.", activated, (__, _) => ActionLoadNamedRules(name)));
        }
        if (count is 0) menu.Items.AddLabel("Empty", "This document contains no display rules.");

        // Add pre-existing rule sets from file folder
        count = 0;
        // Counter and target collection are reset so the folder files get their own top-level run
        // of nine and their own "More" submenu; the separator appears even when the folder holds
        // no files.
        collection = menu.Items;
        collection.AddSeparator();
        // Only .txt files directly in the display rules folder are listed, each under its file
        // name without extension.
        string[] rulesInFolder = Directory.GetFiles(Folders.DisplayRulesFolder, "*.txt");
        if (!rulesInFolder.IsNullOrEmpty())
        {
          foreach (string file in rulesInFolder)
          {
            if (++count is 10)
            {
              var more = new SubMenuItem { Text = "More" };
              collection.Add(more);
              collection = more.Items;
            }

            string name = Path.GetFileNameWithoutExtension(file);
            // The full path is captured for the loader; document sets and folder files are handled
            // by different actions.
            collection.Add(Cmd.Create(name, $"Load the standard '{name}' rule set.", (__, _) => ActionLoadFileRules(file)));
          }
        }
        menu.Show();
      };

      return button;
    }
    #endregion

    #region Rule Management
    private TextArea CreateRuleEditControl()
    {
      var area = new TextArea
      {
        Font = StandardFonts.Mono(FontSize.Large),
        AcceptsReturn = true,
        AcceptsTab = false,
        AllowDrop = true,
        ToolTip = "All the instructions inside the currently active rule set.",
        Wrap = false
      };

      // Every text change updates the edit copy and the feed's relevant key before the change is
      // considered for storing in the document.
      area.TextChanged += (sender, e) =>
      {
        _editText = area.Text;
        _metaFeed.RelevantName = FindRelevantMetaName();
        ActionHandleRuleChange();
      };
      // Caret moves alone only retarget the feed; they never write to the document.
      area.CaretIndexChanged += (sender, e) =>
      {
        _editCaret = area.CaretIndex;
        _metaFeed.RelevantName = FindRelevantMetaName();
      };
      return area;
    }

    private void ActionHandleNameChange()
    {
      // An empty or missing tag becomes the empty name, which stands for the set being renamed
      // when no name existed before focus.
      string oldName = _nameBox.Tag as string;
      if (string.IsNullOrEmpty(oldName)) oldName = string.Empty;

      string newName = _nameBox.Text?.Trim();
      // A blank name with a blank rule box removes the set under the old name and clears the
      // current set; with rules present the set keeps existing under a generated unique name
      // instead.
      if (string.IsNullOrWhiteSpace(newName))
      {
        if (string.IsNullOrWhiteSpace(_ruleBox.Text))
        {
          Document.Display.ModifyRules(oldName, null);
          Document.Display.CurrentRuleSetName = null;
          return;
        }
        string name = Document.Display.UniqueName("unnamed");
        _nameBox.Text = name;
        Document.Display.RenameRules(oldName, name);
        return;
      }

      // Check name conflict
      if (!string.IsNullOrWhiteSpace(oldName) && DoesNameConflict(oldName, newName))
      {
        // Renaming is refused when the new name differs from the old one and matches another set,
        // for example renaming "A" to "B" while "B" exists; the box reverts to "A". A set that had
        // no previous name skips this check.
        MessageBox.Show($"Another rule set in this file is already named '{newName}'. " +
                        $"You must pick a different name.", "Name Conflict", MessageBoxButtons.OK, MessageBoxType.Warning, MessageBoxDefaultButton.OK);
        _nameBox.Text = oldName;
        return;
      }

      // Rename the rule set
      Document.Display.RenameRules(oldName, newName);
    }

    private void ActionHandleRuleChange()
    {
      // Programmatic text changes end here, so loading a set does not rewrite it.
      if (!_handleRuleChanges) return;

      string name = _nameBox.Text;
      // Typing into an unnamed editor creates a uniquely named set at once, parses the text into
      // it and makes it current, rather than waiting for the delayed update.
      if (string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(_ruleBox.Text))
      {
        name = Document.Display.UniqueName("Unnamed");
        DisplayRules rule = DisplayRules.Parse(_ruleBox.Text);

        _nameBox.Text = name;
        Document.Display.ModifyRules(name, rule);
        Document.Display.CurrentRuleSetName = name;
        return;
      }

      // Later edits go through the DelayedMethod with a 250 millisecond span, which eventually
      // calls UpdateRulesFromText.
      if (_invokeUpdate == null)
      {
        _invokeUpdate = new DelayedMethod(UpdateRulesFromText, TimeSpan.FromMilliseconds(250), int.MaxValue, true);
      }
      _invokeUpdate.Kick();
    }

    private bool DoesNameConflict(string oldName, string newName)
    {
      // Keeping the same name never counts as a conflict; otherwise any exact, case-sensitive
      // match among the document's set names does.
      if (!string.Equals(newName, oldName, StringComparison.InvariantCulture))
      {
        foreach (string name in Document.Display.DocumentRuleNames)
        {
          if (string.Equals(newName, name, StringComparison.InvariantCulture))
            return true;
        }
      }
      return false;
    }

    private void ActionCreateNewRule()
    {
      // The flag is off while both boxes are emptied so the clears are not stored, and the current
      // set name becomes empty until the user types.
      _ruleBox.Focus();

      _handleRuleChanges = false;
      _ruleBox.Text = string.Empty;
      _nameBox.Text = string.Empty;
      Document.Display.CurrentRuleSetName = string.Empty;
      _handleRuleChanges = true;
    }

    private void ActionDuplicateRule()
    {
      _ruleBox.Focus();

      // The rules are fetched before the dialog so the duplicate copies the set as stored under
      // the displayed name.
      string name = _nameBox.Text;
      DisplayRules rules = Document.Display.FindRuleSet(name);
      if (!Rhino.UI.Dialogs.ShowEditBox("Rule Set Name", "Name of duplicated rules.", Document.Display.UniqueName(name + " copy"), false, out string newName))
        return;

      // Cancelling the dialog leaves everything unchanged; a blank answer falls back to "<name>
      // copy", and any answer is passed through UniqueName so the duplicate never replaces an
      // existing set.
      if (string.IsNullOrWhiteSpace(newName)) newName = Document.Display.UniqueName($"{name} copy");
      else newName = Document.Display.UniqueName(newName);

      Document.Display.ModifyRules(newName, rules);
      Document.Display.CurrentRuleSetName = newName;

      _handleRuleChanges = false;
      _nameBox.Text = newName;
      _handleRuleChanges = true;
    }

    private void ActionLoadNamedRules(string name)
    {
      // The document's current set is switched first, then both boxes are filled with the flag
      // off; a name with no stored set leaves the rule box text null.
      _handleRuleChanges = false;

      Document.Display.CurrentRuleSetName = name;
      _nameBox.Text = name;
      _ruleBox.Text = Document.Display.FindRuleSet(name)?.ToString();

      _handleRuleChanges = true;
    }

    private void ActionLoadFileRules(string name)
    {
      _handleRuleChanges = false;

      // Like an import, the loaded set gets a unique name, so it never overwrites a document set.
      string setName = Document.Display.UniqueName(Path.GetFileNameWithoutExtension(name));
      // The file text is shown in the editor exactly as read, while the document receives its
      // parsed form.
      string fileText = File.ReadAllText(name);
      Document.Display.ModifyRules(setName, DisplayRules.Parse(fileText));
      Document.Display.CurrentRuleSetName = setName;
      _nameBox.Text = setName;
      _ruleBox.Text = fileText;

      _handleRuleChanges = true;
    }

    private void UpdateRulesFromText()
    {
      // Checked again because the delayed call can arrive after a load has started; with no
      // document nothing is stored.
      if (!_handleRuleChanges) return;

      Document doc = Document;
      if (doc is null) return;

      // The trimmed name is the key, so surrounding spaces typed in the name box never become part
      // of a set name.
      string name = _nameBox.Text.Trim();
      var rule = DisplayRules.Parse(_ruleBox.Text);

      doc.Display.ModifyRules(name, rule);
    }
    #endregion

    #region Menu
    private MenuBar CreateMenu()
    {
      var menu = new MenuBar { IncludeSystemItems = MenuBarSystemItems.None };
      if (HostUtils.RunningOnOSX)
      {
        // Rhino doesn't have a service menu - but Eto apps require one to pass the MacCatalyst bundling validation.
        menu.Items.Add(new SubMenuItem { Text = "Grasshopper", Items = { new ButtonMenuItem { Text = "Chicken", ToolTip = "I never know what to put here." } } });
      }

      menu.Items.Add(CreateRulesMenu());
      menu.Items.Add(CreateEditMenu());
      menu.Items.Add(CreateCommandsMenu());
      menu.Items.Add(CreateHelpMenu());
      return menu;
    }

    private MenuItem CreateRulesMenu()
    {
      var rules = new SubMenuItem { Text = "Rules" };

      // Rules menu shortcuts combine EditorMainMenu.CKey with a letter; Save As Standard has no
      // shortcut.
      rules.Items.Add(Cmd.Create("New", "Start a new rule set within this document.", (_, __) => ActionCreateNewRule(), EditorMainMenu.CKey | Keys.N));
      rules.Items.Add(Cmd.Create("Duplicate…", "Duplicate the current rule set under a new name.", (_, __) => ActionDuplicateRule(), EditorMainMenu.CKey | Keys.D));
      rules.Items.Add(Cmd.Create("Import…", "Import an existing display rule set into this document.", (_, __) => CmdImport(), EditorMainMenu.CKey | Keys.I));
      rules.Items.Add(Cmd.Create("Export…", "Export the current display rule set to a file.", (_, __) => CmdExport(), EditorMainMenu.CKey | Keys.E));
      rules.Items.Add(Cmd.Create("Save As Standard…", "Store the current rule set as a common standard.", (_, __) => CmdSaveCommon()));

      return rules;
    }

    private MenuItem CreateEditMenu()
    {
      var edit = new SubMenuItem { Text = "Edit" };

      edit.Items.Add(Cmd.Create("Undo", "Undo the most recent change.", (_, __) => { }, EditorMainMenu.CKey | Keys.Z));
      edit.Items.Add(Cmd.Create("Redo", "Redo the most recently undone change.", (_, __) => { }, EditorMainMenu.CKey | Keys.Y));
      edit.Items[0].Enabled = false;
      edit.Items[1].Enabled = false;

      edit.Items.AddSeparator();
      // Cut and Copy act on the rule box selection only, never on the name box.
      edit.Items.Add(Cmd.Create("Cut", "Cut the selected rule text.", (_, __) => { Clipboard.Instance.Text = _ruleBox.SelectedText; _ruleBox.SelectedText = string.Empty; }, EditorMainMenu.CKey | Keys.X));
      edit.Items.Add(Cmd.Create("Copy", "Copy the selected rule text.", (_, __) => { Clipboard.Instance.Text = _ruleBox.SelectedText; }, EditorMainMenu.CKey | Keys.C));
      // Paste does nothing when the clipboard holds no text or empty text; otherwise it replaces
      // the current selection.
      edit.Items.Add(Cmd.Create("Paste", "Paste the text in the clipboard into the rule editor.", (_, __) => { if (Clipboard.Instance.ContainsText) { var text = Clipboard.Instance.Text; if (!string.IsNullOrEmpty(text)) _ruleBox.SelectedText = text; } }, EditorMainMenu.CKey | Keys.V));

      edit.Items.AddSeparator();
      edit.Items.Add(Cmd.Create("Normalise", "Reformat the rules to reflect the interpreted state.", (_, __) =>
      {
        // The text is replaced by the RuleText of each parsed rule, one per line, so anything the
        // parser does not turn into a rule disappears. The flag is not cleared, so the new text is
        // handled like a typed edit.
        DisplayRules rule = DisplayRules.Parse(_ruleBox.Text);

        var builder = new StringBuilder();
        for (int i = 0; i < rule.Count; i++)
        {
          if (i > 0) builder.AppendLine();
          builder.Append(rule[i].RuleText);
        }
        _ruleBox.Text = builder.ToString();
      }));

      return edit;
    }

    private MenuItem CreateCommandsMenu()
    {
      var commands = new SubMenuItem { Text = "Commands" };

      commands.Items.Add(Cmd.Create("Show Instruction…", "Insert a command for showing previously hidden shapes.", (_, __) => CmdShow()));
      commands.Items.Add(Cmd.Create("Hide Instruction…", "Insert a command for hiding shapes.", (_, __) => CmdHide()));
      commands.Items.Add(Cmd.Create("Tint Instruction…", "Insert a command for overriding the colour of shapes.", (_, __) => CmdTint()));
      commands.Items.Add(Cmd.Create("Wipe Instruction…", "Insert a command for clearing any previously assigned properties to shapes.", (_, __) => CmdWipe()));

      // Lines
      commands.Items.AddSeparator();
      commands.Items.Add(Cmd.Create("Stroke Instruction…", "Insert a command for overriding the width of curves.", (_, __) => CmdStroke()));
      commands.Items.Add(Cmd.Create("Dashes Instruction…", "Insert a command for overriding the dash patterns of curves.", (_, __) => CmdDashes()));

      // Points
      commands.Items.Add(Cmd.Create("Symbol Instruction…", "Insert a command for overriding the symbol for points.", (_, __) => CmdSymbol()));
      commands.Items.Add(Cmd.Create("Radius Instruction…", "Insert a command for overriding the size of points.", (_, __) => CmdRadius()));

      commands.Items.AddSeparator();
      commands.Items.Add(Cmd.Create("Cite Instruction…", "Insert a command for importing another rule set.", (_, __) => CmdCite()));

      return commands;
    }

    private MenuItem CreateHelpMenu()
    {
      var help = new SubMenuItem { Text = "Help", };

      help.Items.Add(Cmd.Create("Viewport Display…", "Show the 'Viewport Display' topic.", (_, __) => Docs.ShowTermInNewWindow("Viewport Display")));
      help.Items.Add(Cmd.Create("Display Rules…", "Show the 'Display Rules' topic.", (_, __) => Docs.ShowTermInNewWindow("Display Rules")));

      return help;
    }
    #endregion

    private void UpdateMetaDictionary()
    {
      _ = Task.Run(() =>
      {
        // Runs on a worker thread; the sentinel values defeat the unchanged-state test in
        // UpdateFeed so the refresh always proceeds.
        _mostRecentText = "forceupdate"; _mostRecentCaret = int.MinValue;
        UpdateFeed();
      });
    }

    private string FindRelevantMetaName()
    {
      // The caret is clipped to the text, so a stale caret beyond a shortened text still addresses
      // its last line.
      string text = _editText ?? string.Empty;
      int caret = _editCaret.Clip(0, text.Length);

      int keyBegin = 0;
      // The backwards scan starts at the character before the caret. For empty text or a caret at
      // the start the loop never runs and keyBegin stays 0.
      for (int i = caret - 1; i >= 0; i--)
      {
        if (text[i] is '\n' or '\r')
        {
          keyBegin = i + 1;
          break;
        }
      }

      // The forward scan starts at the caret, so the line runs up to but not including the next CR
      // or LF, or to the end of the text.
      int keyEnd = text.Length;
      for (int i = caret; i < text.Length; i++)
      {
        if (text[i] is '\n' or '\r')
        {
          keyEnd = i;
          break;
        }
      }

      // The key is taken from the caret's line: after the first space when that space lies past
      // index 2, then before "->" when that lies past index 2. For "Tint Colour -> Red" the space
      // at 4 leaves "Colour -> Red", and "->" at 7 leaves "Colour". Lines without such a space, or
      // with nothing left, yield "*".
      string keyText = text.Substring(keyBegin, Math.Max(keyEnd - keyBegin, 0));

      int filterBegin = keyText.IndexOf(' ');
      if (filterBegin > 2)
      {
        keyText = keyText.Substring(filterBegin + 1).Trim();
        int filterEnd = keyText.IndexOf("->");
        if (filterEnd > 2)
        {
          keyText = keyText.Substring(0, filterEnd).Trim();
        }
        if (string.IsNullOrEmpty(keyText)) return "*";
        return keyText;
      }
      return "*";
    }

    private void UpdateFeed()
    {
      // Nothing is restarted when text and caret equal the last recorded state.
      if (string.Equals(_mostRecentText, _editText) && _mostRecentCaret == _editCaret) return;

      // Any running feed update is cancelled before a new source replaces it, and the new token
      // goes to a worker-thread call of the token overload.
      _cancellationSource?.Cancel();
      _cancellationSource = new CancellationTokenSource();
      Task.Run(() => UpdateFeed(_cancellationSource.Token));
    }

    private void UpdateFeed(CancellationToken token)
    {
      // The feed rebuilds from the current document; the token lets a later UpdateFeed call
      // abandon this pass.
      _metaFeed.BeginUpdate(Document, token);
    }

    private SettingsFile LoadSettings()
    {
      // Each default is read with its fallback and kept in its field; the returned file is later
      // used for sizes and for writing changed defaults.
      var settings = SettingsFile.InDefaultFolder("DisplayRuleEditor");
      _defaultColour = settings.Get("DefaultColour", "Pink 8");
      _defaultRadius = settings.Get("DefaultRadius", "20");
      _defaultSymbol = settings.Get("DefaultSymbol", "Circle");
      _defaultStroke = settings.Get("DefaultStroke", "6");
      _defaultDashes = settings.Get("DefaultDashes", "Medium");

      return settings;
    }

    private string DefaultColour
    {
      get => _defaultColour;
      set
      {
        // Each default setter treats null as its fallback, trims the value and writes it straight
        // to the settings file, which is saved to disk when the form closes.
        _defaultColour = (value ?? "Pink 8").Trim();
        _settings.Set("DefaultColour", _defaultColour);
      }
    }
    private string DefaultRadius
    {
      get => _defaultRadius;
      set
      {
        _defaultRadius = (value ?? "20").Trim();
        _settings.Set("DefaultRadius", _defaultRadius);
      }
    }
    private string DefaultSymbol
    {
      get => _defaultSymbol;
      set
      {
        _defaultSymbol = (value ?? "Circle").Trim();
        _settings.Set("DefaultSymbol", _defaultSymbol);
      }
    }
    private string DefaultStroke
    {
      get => _defaultStroke;
      set
      {
        _defaultStroke = (value ?? "6").Trim();
        _settings.Set("DefaultStroke", _defaultStroke);
      }
    }
    private string DefaultDashes
    {
      get => _defaultDashes;
      set
      {
        _defaultDashes = (value ?? "Medium").Trim();
        _settings.Set("DefaultDashes", _defaultDashes);
      }
    }

    private Document _document;
    /// <summary>Accesses the document that is affected by this tool panel.</summary>
    public Document Document
    {
      get => _document;
      set
      {
        // Assigning the same document again does nothing, so the contents and feed are not reset
        // needlessly.
        if (_document == value) return;
        // The old document's solution handler is removed before the swap, so only the newest
        // document triggers feed refreshes.
        if (_document != null) Document.Solution.SolutionCompleted -= SolutionCompletedHandler;

        _document = value;
        UpdateContents();
        UpdateMetaDictionary();

        if (_document != null) Document.Solution.SolutionCompleted += SolutionCompletedHandler;
      }
    }

    private void SolutionCompletedHandler(object sender, EventArgs e)
    {
      UpdateMetaDictionary();
    }

    /// <summary>Ensures that the current ruleset is visible in the contents.</summary>
    public void UpdateContents()
    {
      // The flag is cleared so filling the boxes is not stored as an edit, and the finally block
      // turns it back on even if reading the document fails.
      _handleRuleChanges = false;
      try
      {
        _nameBox.Text = Document.Display.CurrentRuleSetName ?? string.Empty;
        _ruleBox.Text = Document.Display.FindRuleSet(Document.Display.CurrentRuleSetName)?.ToString() ?? string.Empty;
      }
      finally
      {
        _handleRuleChanges = true;
      }
    }

    #region Commands
    private void CmdImport()
    {
      var openFile = new global::Eto.Forms.OpenFileDialog
      {
        MultiSelect = true,
        Title = "Display Rule Import",
        Filters =
        {
          new FileFilter("Display Rule File", ".txt"),
          new FileFilter("Grasshopper 2 File", ".ghz")
        }
      };

      if (openFile.Show() is DialogResult.Ok)
      {
        foreach (string file in openFile.Filenames)
        {
          // Extensions are compared in lower case, so ".TXT" files import too; each file is
          // handled independently.
          string ext = Path.GetExtension(file).ToLowerInvariant();
          switch (ext)
          {
            case ".txt":
              string defaultName = Path.GetFileNameWithoutExtension(file);
              defaultName = Document.Display.UniqueName(defaultName);
              string[] lines = File.ReadAllLines(file);
              // Lines are rejoined with the platform newline before parsing, and the set is stored
              // under a unique file-based name, so it never replaces an existing set and does not
              // become current.
              var rule = DisplayRules.Parse(string.Join(Environment.NewLine, lines));

              // Files that parse to a blank rule set are skipped.
              if (!rule.IsBlank) Document.Display.ModifyRules(defaultName, rule);
              break;
          }

        }
      }
    }

    private void CmdExport()
    {
      var saveFile = new SaveFileDialog
      {
        Title = "Display Rule Export",
        Filters =
        {
          new FileFilter("Display Rule File", ".txt")
        }
      };

      if (saveFile.Show() is DialogResult.Ok)
      {
        // The raw editor text is written, including lines the parser would drop.
        File.WriteAllText(saveFile.FileName, _ruleBox.Text);
      }
    }

    private void CmdSaveCommon()
    {
      if (!Rhino.UI.Dialogs.ShowEditBox("Standard Rule Name", "Specify the name under which these rules will be standardised.", _nameBox.Text.Trim(), false, out string fileName)) return;
      if (string.IsNullOrWhiteSpace(fileName)) return;
      // The standard is written as "<name>.txt" in the display rules folder, which is where the
      // drop-down menu lists standards from.
      string file = Folders.DisplayRulesFolder + fileName + ".txt";

      if (File.Exists(file))
      {
        DialogResult response = MessageBox.Show("Do you want to overwrite the existing standard rules of the same name?",
                                                "Overwrite Warning", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.No);
        // Overwriting needs an explicit Yes; the dialog defaults to No, and any other answer keeps
        // the existing file.
        if (response is not DialogResult.Yes) return;
      }
      File.WriteAllText(file, _ruleBox.Text);
    }

    private void CmdShow()
    {
      // Show and Wipe offer only the document's meta keys, while the other commands also offer "*"
      // at the top of the list.
      string filter = CmdRuleSelect();
      CmdInsertCommand($"Show {filter}");
    }

    private void CmdHide()
    {
      string filter = CmdRuleSelect("*");
      CmdInsertCommand($"Hide {filter}");
    }

    private void CmdTint()
    {
      string filter = CmdRuleSelect("*");
      // Tint, Stroke, Dashes, Symbol and Radius templates end in "-> value", filled from the
      // stored defaults, for example "Tint * -> Pink 8".
      CmdInsertCommand($"Tint {filter} -> {DefaultColour}");
    }

    private void CmdStroke()
    {
      string filter = CmdRuleSelect("*");
      CmdInsertCommand($"Stroke {filter} -> {DefaultStroke}");
    }

    private void CmdDashes()
    {
      string filter = CmdRuleSelect("*");
      CmdInsertCommand($"Dashes {filter} -> {DefaultDashes}");
    }

    private void CmdSymbol()
    {
      string filter = CmdRuleSelect("*");
      CmdInsertCommand($"Symbol {filter} -> {DefaultSymbol}");
    }

    private void CmdRadius()
    {
      string filter = CmdRuleSelect("*");
      CmdInsertCommand($"Radius {filter} -> {DefaultRadius}");
    }

    private void CmdWipe()
    {
      string filter = CmdRuleSelect();
      CmdInsertCommand($"Wipe {filter}");
    }

    private void CmdCite()
    {
      // The current set is excluded from the cite targets, so a set is not offered to cite itself.
      string target = CmdCiteTarget(_nameBox.Text.Trim());
      CmdInsertCommand($"Cite -> {target}");
    }
    #endregion

    #region UI
    private string CmdRuleSelect(params string[] specialFilters)
    {
      var items = new List<IListItem>();
      // Special filters come first in the list, in the given order; blank ones are left out.
      if (!specialFilters.IsNullOrEmpty())
      {
        foreach (string filter in specialFilters)
        {
          if (!string.IsNullOrWhiteSpace(filter))
            items.Add(new ListItem { Text = filter, Key = Guid.NewGuid().ToCompressedString() });
        }
      }
      // The meta data keys present in the document are listed as text and sorted, so the list is
      // stable however the summary orders them.
      var summary = _document.Objects.MetaDataSummaries(CancellationToken.None);
      var names = new List<string>();
      foreach (MetaName key in summary.Keys)
      {
        names.Add(key.ToString());
      }
      names.Sort();
      foreach (string key in names)
      {
        items.Add(new ListItem { Text = key, Key = Guid.NewGuid().ToCompressedString() });
      }

      var text = new TextBox { Width = 200, PlaceholderText = "Meta filter", ToolTip = "Specify the meta data key filter for applying this command", TextAlignment = TextAlignment.Center };
      // The list height follows the item count at 20 per item, clipped to 48 through 500: 1 item
      // gives 48, 3 give 60 and 30 give 500.
      var list = new ListBox { Width = 200, Height = (items.Count * 20).Clip(48, 500), BackgroundColor = OsColours.WindowBackground, };
      list.Items.AddRange(items);

      list.SelectedIndexChanged += (_, __) =>
      {
        // Picking an item copies it into the text box and selects it, so it can be accepted as is
        // or overtyped.
        text.Text = list.Items[list.SelectedIndex].Text;
        text.SelectAll();
      };

      var container = new StackLayout { Spacing = 5, Orientation = Orientation.Vertical, HorizontalContentAlignment = HorizontalAlignment.Stretch };
      container.Items.Add(new StackLayoutItem(text, false));
      container.Items.Add(new StackLayoutItem(list, true));

      var dialog = new Dialog<string>
      {
        Title = "Meta Data Filter",
        Padding = 10,
        Content = container,
        ShowInTaskbar = false,
        Result = string.Empty
      };
      // OK returns the text box content, None returns the empty string, and double-clicking an
      // item returns that item directly.
      dialog.DefaultButton = new Button { Text = "OK" };
      dialog.AbortButton = new Button { Text = "None" };

      dialog.DefaultButton.Click += (_, __) => dialog.Close(text.Text);
      dialog.AbortButton.Click += (_, __) => dialog.Close(string.Empty);
      dialog.PositiveButtons.Add(dialog.DefaultButton);
      dialog.NegativeButtons.Add(dialog.AbortButton);

      list.MouseDoubleClick += (_, __) =>
      {
        if (list.SelectedIndex < 0) return;
        dialog.Close(list.Items[list.SelectedIndex].Text);
      };

      // A dialog closed without a result yields the empty string, so the inserted command then has
      // an empty filter.
      return dialog.ShowModal() ?? string.Empty;
    }

    private string CmdCiteTarget(string filter)
    {
      var items = new List<IListItem>();

      foreach (string name in Document.Display.DocumentRuleNames)
      {
        // The comparison is exact and case-sensitive, so only the identically named set is
        // excluded.
        if (string.Equals(name, filter, StringComparison.InvariantCulture)) continue;

        // Set names serve as item keys here, unlike the meta filter dialog, which gives each item
        // a fresh key.
        items.Add(new ListItem { Text = name, Key = name });
      }

      var text = new TextBox { Width = 200, PlaceholderText = "Cite target", ToolTip = "Name of the rules to cite.", TextAlignment = TextAlignment.Center };
      var list = new ListBox { Width = 200, Height = (items.Count * 20).Clip(48, 500), BackgroundColor = OsColours.WindowBackground, };
      list.Items.AddRange(items);

      list.SelectedIndexChanged += (_, __) =>
      {
        text.Text = list.Items[list.SelectedIndex].Text;
        text.SelectAll();
      };

      var container = new StackLayout { Spacing = 5, Orientation = Orientation.Vertical, HorizontalContentAlignment = HorizontalAlignment.Stretch };
      container.Items.Add(new StackLayoutItem(text, false));
      container.Items.Add(new StackLayoutItem(list, true));

      var dialog = new Dialog<string>
      {
        Title = "Cite Target",
        Padding = 10,
        Content = container,
        ShowInTaskbar = false,
        Result = string.Empty
      };
      dialog.DefaultButton = new Button { Text = "OK" };
      dialog.AbortButton = new Button { Text = "None" };

      dialog.DefaultButton.Click += (_, __) => dialog.Close(text.Text);
      dialog.AbortButton.Click += (_, __) => dialog.Close(string.Empty);
      dialog.PositiveButtons.Add(dialog.DefaultButton);
      dialog.NegativeButtons.Add(dialog.AbortButton);

      list.MouseDoubleClick += (_, __) =>
      {
        if (list.SelectedIndex < 0) return;
        dialog.Close(list.Items[list.SelectedIndex].Text);
      };

      return dialog.ShowModal() ?? string.Empty;
    }
    #endregion

    private void CmdInsertCommand(string command)
    {
      string text = _ruleBox.Text;
      int caret = _ruleBox.CaretIndex;

      // The separator already used in the text is reused, CR-LF taking precedence; text without
      // any line break falls back to the platform newline.
      string iLineSeparator = text.Contains("\r\n") ? "\r\n" :
                              text.Contains("\r") ? "\r" :
                              text.Contains("\n") ? "\n" : Environment.NewLine;

      // The caret's line is found around the caret. For "Hide A\nShow B" with the caret at 3, the
      // line starts at 0 and ends at the LF at 6.
      int iStartOfThisLine = text.LastIndexOfAny(new[] { '\r', '\n' }, Math.Max(0, caret - 1)) + 1;
      int iEndOfThisLine = text.IndexOfAny(new[] { '\r', '\n' }, caret);
      if (iEndOfThisLine == -1) iEndOfThisLine = text.Length;

      // Correct for a CR-LF instead of just a CR that we found
      if (iEndOfThisLine < (text.Length - 1) && text[iEndOfThisLine] == '\r' && text[iEndOfThisLine + 1] == '\n') iEndOfThisLine++;

      // A blank or whitespace-only caret line is replaced by the command, and the caret and
      // selection are placed over the inserted command.
      if (string.IsNullOrWhiteSpace(text.Substring(iStartOfThisLine, iEndOfThisLine - iStartOfThisLine)))
      {
        text = text.Remove(iStartOfThisLine, iEndOfThisLine - iStartOfThisLine).Insert(iStartOfThisLine, command);
        _ruleBox.Text = text;
        _ruleBox.CaretIndex = iStartOfThisLine + command.Length;
        _ruleBox.Selection = new Range<int>(iStartOfThisLine, iStartOfThisLine + command.Length);
        return;
      }

      // Otherwise the command goes on a new line after the caret's line; in the example it is
      // inserted at 6, and the selection covers the separator plus the command.
      command = iLineSeparator + command;
      text = text.Insert(iEndOfThisLine, command);
      _ruleBox.Text = text;
      _ruleBox.CaretIndex = iEndOfThisLine + command.Length;
      _ruleBox.Selection = new Range<int>(iEndOfThisLine, iEndOfThisLine + command.Length);
    }
  }
}
