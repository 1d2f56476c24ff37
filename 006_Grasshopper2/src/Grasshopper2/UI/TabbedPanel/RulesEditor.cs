/*
 * Shows a window for browsing and editing a tab control's named layout rule sets. A tree grid
 * lists the sets under a predefined "Standard" row and a user "Custom" row, and a text area beside
 * it shows the selected set as text. Every edit is parsed; valid text replaces the rules held by
 * the grid row, and if that row is the owner's current set, the owner reapplies it and lays out
 * its tabs again. The row being edited is written back to the owner when the selection moves and
 * when the form closes. Context menu actions add, rename or delete sets on the owner, then rebuild
 * the grid from the owner's list.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.UI.TabbedPanel
{
  /// <summary>
  /// The editor holds no rule sets of its own beyond the grid rows; the owner stores them, and the
  /// rows are rebuilt from it after any add, rename or delete.
  /// </summary>
  public sealed class RulesEditor : Form
  {
    readonly TabControl _owner;
    readonly TreeGridView _grid;
    readonly TextArea _text;

    public RulesEditor(TabControl owner)
    {
      _owner = owner ?? throw new ArgumentNullException(nameof(owner));
      // A non-null SettingsFolder is the required sign that the owner is named; without it
      // construction fails with ArgumentException.
      if (owner.SettingsFolder == null)
        throw new ArgumentException("The TabControl which owns this RulesEditor must be named.");

      _grid = CreateRulesGrid();
      _text = CreateEditor();
      Menu = CreateMenu();
      // The grid panel keeps its width when the form is resized, and it starts 200 pixels wide.
      Content = new Splitter
      {
        FixedPanel = SplitterFixedPanel.Panel1,
        Panel1MinimumSize = 100,
        Panel2MinimumSize = 100,
        Panel1 = _grid,
        Panel2 = _text,
        Position = 200,
        Orientation = Orientation.Horizontal,
      };

      Width = 700;
      Height = 600;

      // Data is read in Load rather than here, so the owner's current set is taken when the form
      // is shown.
      Load += LoadHandler;
    }

    void LoadHandler(object sender, EventArgs e)
    {
      LoadedName = _owner.CurrentRuleSetName;
      var store = new RuleSetDataStore(_owner);
      _grid.DataStore = store;
      // The first selection is made before SelectedItemChanged is subscribed, so it does not
      // trigger a save of a row that was never edited.
      _grid.SelectedItem = store.FindItem(LoadedName);
      _editedItem = _grid.SelectedItem;
      _grid.SelectedItemChanged += SelectedItemChangedHandler;

      var rules = _owner.CurrentRuleSet;

      // The handler is detached while the text is filled in, so loading the text is not parsed and
      // stored back as an edit.
      _text.TextChanged -= EditorTextChangedHandler;
      _text.ReadOnly = rules.Predefined;
      _text.Text = rules.ToString();
      _text.TextChanged += EditorTextChangedHandler;

      Closed += (a, b) => MakeCurrentRulesPermanent();
    }

    private string LoadedName { get; set; }
    /// <summary>
    /// Row whose rules the text area currently shows; this is the row that
    /// MakeCurrentRulesPermanent saves.
    /// </summary>
    private object _editedItem;

    /// <summary>
    /// Exposes exactly two root rows, index 0 for Standard and index 1 for Custom; any other index
    /// throws.
    /// </summary>
    private sealed class RuleSetDataStore : ITreeGridStore<TreeGridItem>
    {
      readonly RuleSetCategoryItem _standard;
      readonly RuleSetCategoryItem _custom;

      public RuleSetDataStore(TabControl owner)
      {
        // The sequence is read once, so both categories split the same snapshot.
        var rulesets = owner.AllRuleSets.ToArray();

        _standard = new RuleSetCategoryItem(rulesets, immutable: true);
        _custom = new RuleSetCategoryItem(rulesets, immutable: false);
      }

      TreeGridItem IDataStore<TreeGridItem>.this[int index]
      {
        get
        {
          if (index == 0) return _standard;
          if (index == 1) return _custom;
          throw new IndexOutOfRangeException();

        }
      }
      int IDataStore<TreeGridItem>.Count => 2;

      /// <summary>
      /// Case-insensitive lookup that searches Standard before Custom and returns the first match,
      /// or null when nothing matches.
      /// </summary>
      public RuleSetInstanceItem FindItem(string name)
      {
        foreach (var cat in new[] { _standard, _custom })
          foreach (var child in cat.Children)
            if (child is RuleSetInstanceItem inst && inst.Rules.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
              return inst;

        return null;
      }
    }

    private sealed class RuleSetCategoryItem : TreeGridItem
    {
      public RuleSetCategoryItem(IEnumerable<NamedRules> rulesets, bool immutable)
      {
        Expanded = true;
        Category = immutable ? "Standard" : "Custom";

        foreach (var rls in rulesets)
        {
          // Each set lands in exactly one category: predefined sets in the immutable one, the rest
          // in the other.
          if (rls.Predefined != immutable)
            continue;

          Children.Add(new RuleSetInstanceItem(rls));
        }
      }

      public string Category { get; }

    }

    private sealed class RuleSetInstanceItem : TreeGridItem
    {
      public RuleSetInstanceItem(NamedRules rules) : base(rules.Name)
      {
        Rules = rules;
      }

      public NamedRules Rules { get; private set; }

      /// <summary>
      /// Replaces the row's set with the result of WithRules; the name painted in the grid is read
      /// from Rules each time.
      /// </summary>
      public void Append(Rules newRules)
      {
        Rules = Rules.WithRules(newRules);
      }
    }

    private MenuBar CreateMenu()
    {
      var hide = new ButtonMenuItem(Cmd.Create("Hide", "Insert a 'Hide' command.", MenuHideHandler));
      var show = new ButtonMenuItem(Cmd.Create("Show", "Insert a 'Show' command.", MenuShowHandler));
      var move = new ButtonMenuItem(Cmd.Create("Move", "Insert a 'Move' command.", MenuMoveHandler));
      var slot = new ButtonMenuItem(Cmd.Create("Slot", "Insert a 'Slot' command.", MenuSlotHandler));
      var rank = new ButtonMenuItem(Cmd.Create("Rank", "Insert a 'Rank' command.", MenuRankHandler));
      var sort = new ButtonMenuItem(Cmd.Create("Sort", "Insert a 'Sort' command.", MenuSortHandler));
      var tint = new ButtonMenuItem(Cmd.Create("Tint", "Insert a 'Tint' command.", MenuTintHandler));
      var cite = new ButtonMenuItem(Cmd.Create("Cite", "Insert a 'Cite' command.", MenuCiteHandler));
      var help = new ButtonMenuItem(Cmd.Create("Help", "Show the layout rules documentation.", MenuHelpHandler));

      // Menu order differs from creation order: Slot and Rank come before Move.
      return new MenuBar(new MenuItem[]
      {
        hide,
        show,
        slot,
        rank,
        move,
        sort,
        tint,
        cite,
        help,
      });
    }

    /// <summary>
    /// Each menu handler inserts a template line whose placeholders the user then overwrites.
    /// </summary>
    void MenuHideHandler(object sender, EventArgs e)
    {
      InsertCommand("Hide Tab.Panel.*");
    }

    void MenuShowHandler(object sender, EventArgs e)
    {
      InsertCommand("Show Tab.Panel.*");
    }

    void MenuSlotHandler(object sender, EventArgs e)
    {
      InsertCommand("Slot Tab.Panel.Item <0,1,2,...>");
    }

    void MenuRankHandler(object sender, EventArgs e)
    {
      InsertCommand("Rank Tab.Panel.Item <Vital, Important, Normal, Obscure>");
    }

    void MenuMoveHandler(object sender, EventArgs e)
    {
      InsertCommand("Move Tab.Panel.* NewTab.NewPanel.*");
    }

    void MenuSortHandler(object sender, EventArgs e)
    {
      InsertCommand("Sort Tab.Panel.* NewTab.NewPanel.*");
    }

    void MenuTintHandler(object sender, EventArgs e)
    {
      InsertCommand("Tint Tab <Colour>");
    }

    void MenuCiteHandler(object sender, EventArgs e)
    {
      InsertCommand("Cite <Name>");
    }

    void MenuHelpHandler(object sender, EventArgs e)
    {
      RhinoApp.WriteLine("Show layout rule docs.");
    }

    void InsertCommand(string command)
    {
      // Read-only text means a predefined set or a category row is shown, so templates are not
      // inserted.
      if (_text.ReadOnly)
        return;

      var index = _text.CaretIndex;
      var text = _text.Text;
      var cind = new CharIndexer(text);

      var newline = Environment.NewLine;

      // Contains tests the single character against every character of the newline string, so
      // either half of a two-character newline counts.
      bool before = newline.Contains(cind[index - 1]);
      bool after = newline.Contains(cind[index]);

      // Both sides are newline characters, so the caret is on an empty line and the command goes
      // in unchanged.
      if (before && after)
      {
        // We're between two lines. Do nothing.
      }
      else if (!before && after)
      {
        // The caret is at the end of a non-empty line, so the command starts a new line below it.
        command = newline + command;
      }
      else if (before && !after)
      {
        // The caret is at the start of a non-empty line, so that line is pushed down below the
        // command.
        command = command + newline;
      }
      else
      {
        // The caret is mid-line, so insertion moves to the end of that line. With "\n" as newline,
        // text "Hide A\nX" and the caret at 2, index becomes 6 and "\nShow Tab.Panel.*" is
        // inserted there.
        command = newline + command;
        var next = text.IndexOf(newline, index);
        if (next < 0)
          index = text.Length;
        else
          index = next;
      }

      _text.Text = text.Insert(index, command);

      int from = index;
      int to = index + command.Length;

      // Added newlines are left out of the selection; in the trace above, the selection runs from
      // 7 to 23 and covers just the 16 command characters.
      if (char.IsWhiteSpace(command[0])) from += newline.Length;
      if (char.IsWhiteSpace(command[command.Length - 1])) to -= newline.Length;

      _text.Selection = new Range<int>(from, to);
    }

    TreeGridView CreateRulesGrid()
    {
      // With empty selection disallowed, a row stays selected, and that row decides what the text
      // area shows.
      var grid = new TreeGridView
      {
        AllowColumnReordering = false,
        AllowEmptySelection = false,
        AllowMultipleSelection = false,
      };
      grid.CellClick += GridCellClickHandler;
      grid.CellDoubleClick += GridCellDoubleClickHandler;

      // Both columns are drawn by hand in PaintNameCell and PaintInfoCell.
      var nameCell = new DrawableCell();
      var infoCell = new DrawableCell();

      nameCell.Paint += PaintNameCell;
      infoCell.Paint += PaintInfoCell;

      var nameCol = new GridColumn
      {
        Width = 150,
        AutoSize = false,
        Editable = false,
        Sortable = false,
        Resizable = true,
        DataCell = nameCell,
        HeaderText = "Ruleset",
      };

      var infoCol = new GridColumn
      {
        Width = 100,
        AutoSize = false,
        Editable = false,
        Sortable = false,
        Resizable = true,
        DataCell = infoCell,
        HeaderText = "Info",
      };

      grid.Columns.Add(nameCol);
      grid.Columns.Add(infoCol);

      return grid;
    }

    void ReloadStore()
    {
      // Cleared first, so any selection change fired while the store is swapped saves nothing, and
      // a set just deleted or renamed is not written back under its old name.
      _editedItem = null;
      LoadedName = _owner.CurrentRuleSetName;
      var store = new RuleSetDataStore(_owner);
      _grid.DataStore = store;
      _grid.SelectedItem = store.FindItem(_owner.CurrentRuleSetName);
      _editedItem = _grid.SelectedItem;
      _grid.Invalidate();
    }

    private void PaintNameCell(object sender, CellPaintEventArgs e)
    {
      PaintColours(e, out var back, out var fore);

      if (e.Item is RuleSetCategoryItem category)
        PaintCategoryCell(category, back, fore, e);
      else if (e.Item is RuleSetInstanceItem instance)
        PaintInstanceCell(instance, back, fore, e);
    }

    void PaintCategoryCell(RuleSetCategoryItem item, Color back, Color fore, CellPaintEventArgs e)
    {
      // Moves the text colour halfway toward the background, so category labels look dimmer than
      // set names.
      fore = fore.MoveTo(back, 0.5f);

      var font = OsFonts.Label().Italicize();

      using (var foreBrush = new SolidBrush(fore))
      {
        e.Graphics.DrawText
        (
          font,
          foreBrush,
          e.ClipRectangle,
          item.Category,
          FormattedTextWrapMode.None,
          FormattedTextAlignment.Left,
          FormattedTextTrimming.CharacterEllipsis
        );
      }
    }

    void PaintInstanceCell(RuleSetInstanceItem item, Color back, Color fore, CellPaintEventArgs e)
    {
      // A 12-pixel strip on the left is kept for the marker, and the name is drawn in the rest.
      e.ClipRectangle.SplitHorizontal(e.ClipRectangle.X + 12, out var flag, out var tail);

      // The orange marker flags the set the owner currently has loaded.
      if (item.Rules.Name == LoadedName)
        e.Graphics.DrawColourPivot(Colors.OrangeRed, flag.Center, 4f);

      var font = OsFonts.Label();

      using (var foreBrush = new SolidBrush(fore))
      {
        e.Graphics.DrawText
        (
          font,
          foreBrush,
          tail,
          item.Rules.Name,
          FormattedTextWrapMode.None,
          FormattedTextAlignment.Left,
          FormattedTextTrimming.CharacterEllipsis
        );
      }
    }

    void PaintInfoCell(object sender, CellPaintEventArgs e)
    {
      if (e.Item is RuleSetInstanceItem item)
      {
        // An asterisk marks a set whose Previous is not null. For example, 3 effective rules with
        // a Previous give "(3 rules)*", and 0 rules give "empty".
        var amend = item.Rules.Previous == null ? string.Empty : "*";
        var note = "empty";
        if (item.Rules.Rules.EffectiveCount == 1)
          note = "(1 rule)";
        else if (item.Rules.Rules.EffectiveCount > 1)
          note = $"({item.Rules.Rules.EffectiveCount} rules)";

        PaintColours(e, out var back, out var fore);
        // A quarter blend dims the info text less than the category labels.
        fore = fore.MoveTo(back, 0.25f);

        using (var font = OsFonts.Label().Italicize())
        using (var foreBrush = new SolidBrush(fore))
        {
          e.Graphics.DrawText
          (
            font,
            foreBrush,
            e.ClipRectangle,
            note + amend,
            FormattedTextWrapMode.None,
            FormattedTextAlignment.Left,
            FormattedTextTrimming.CharacterEllipsis
          );
        }
      }
    }

    /// <summary>
    /// Selection colours are used only while the grid has focus; a selected row in an unfocused
    /// grid gets the plain control background.
    /// </summary>
    private void PaintColours(CellPaintEventArgs e, out Color back, out Color fore)
    {
      if (_grid.HasFocus)
      {
        if (e.CellState == CellStates.Selected)
        {
          back = SystemColors.Selection;
          fore = SystemColors.SelectionText;
        }
        else
        {
          back = SystemColors.ControlBackground;
          fore = SystemColors.ControlText;
        }
      }
      else
      {
        if (e.CellState == CellStates.Selected)
        {
          back = SystemColors.Control;
          fore = SystemColors.ControlText;
        }
        else
        {
          back = SystemColors.ControlBackground;
          fore = SystemColors.ControlText;
        }
      }
    }

    private void SelectedItemChangedHandler(object sender, EventArgs e)
    {
      // The set edited so far is saved first, because the grid's selection already points at the
      // new item by the time this runs.
      MakeCurrentRulesPermanent();
      _text.TextChanged -= EditorTextChangedHandler;
      var item = _grid.SelectedItem;

      // Category rows are read-only and show an explanation rather than rules; the handler stays
      // detached so this text is never parsed.
      if (item is RuleSetCategoryItem cat)
      {
        _text.ReadOnly = true;
        if (cat.Category.Equals("Standard", StringComparison.OrdinalIgnoreCase))
        {
          _text.Text = $"The '{cat.Category}' category contains all predefined layout rules.{Environment.NewLine}These cannot be edited, although they may be duplicated or referenced.";
        }
        else if (cat.Category.Equals("Custom", StringComparison.OrdinalIgnoreCase))
        {
          _text.Text = $"The '{cat.Category}' category contains all user defined layout rules.{Environment.NewLine}Select one to edit the rule set.";
        }
        else
        {
          _text.Text = string.Empty;
        }
      }
      else if (item is RuleSetInstanceItem inst)
      {
        var txt = inst.Rules.ToString();

        _text.ReadOnly = inst.Rules.Predefined;
        _text.Text = txt;
      }
      else
      {
        _text.Text = string.Empty;
      }

      _editedItem = item;
      _text.TextChanged += EditorTextChangedHandler;
    }

    private void GridCellClickHandler(object sender, GridCellMouseEventArgs e)
    {
      // Only a right-click on a set row opens the menu. Predefined sets cannot be renamed or
      // deleted, but they can still be referenced or duplicated.
      if (e.Buttons == MouseButtons.Alternate)
      {
        if (e.Item is RuleSetInstanceItem item)
        {
          var menu = new ContextMenu();

          var rename = menu.AddItem(Cmd.Create("Rename…", $"Rename the '{item.Rules.Name}' layout ruleset.", (a, b) => RenameItemClickHandler(item)));
          var delete = menu.AddItem(Cmd.Create("Delete", $"Delete the '{item.Rules.Name}' layout ruleset.", (a, b) => DeleteItemClickHandler(item)));
          rename.Enabled = !item.Rules.Predefined;
          delete.Enabled = !item.Rules.Predefined;

          menu.AddSeparator();

          menu.AddItem(Cmd.Create("Reference…", $"Create a new layout ruleset which references '{item.Rules.Name}'.", (a, b) => CiteItemClickHandler(item)));
          menu.AddItem(Cmd.Create("Duplicate…", $"Duplicate the '{item.Rules.Name}' layout ruleset.", (a, b) => CopyItemClickHandler(item)));

          menu.Show(_grid, e.Location);
          e.Handled = true;
        }
      }
    }

    private void CiteItemClickHandler(RuleSetInstanceItem item)
    {
      // A null or blank name means the user cancelled or the name was rejected, so nothing is
      // created.
      var name = GetNewName(string.Empty);
      if (string.IsNullOrWhiteSpace(name))
        return;

      var c = Rule.CreateCiteRule(item.Rules.Name);
      var n = Rule.CreateNote("# Add more layout commands here.");

      // The new set holds a Cite rule pointing at the chosen set plus a note line, and it becomes
      // the owner's active set.
      var nr = new NamedRules(name, Rules.Empty.Add(c, n));

      _owner.AddRuleSet(nr, makeActive: true);
      ReloadStore();
    }

    private void CopyItemClickHandler(RuleSetInstanceItem item)
    {
      var name = GetNewName(string.Empty);
      if (string.IsNullOrWhiteSpace(name))
        return;

      // The copy keeps the source's rules under the new name and is made active.
      var nr = item.Rules.WithName(name);

      _owner.AddRuleSet(nr, makeActive: true);
      ReloadStore();
    }

    private void RenameItemClickHandler(RuleSetInstanceItem item)
    {
      var name = GetNewName(item.Rules.Name);
      if (string.IsNullOrWhiteSpace(name))
        return;

      var nr = item.Rules.WithName(name);

      // The old entry is deleted before the renamed one is added, and the renamed set is not made
      // active.
      _owner.DeleteRuleSet(item.Rules.Name);
      _owner.AddRuleSet(nr, makeActive: false);

      ReloadStore();
    }

    private void DeleteItemClickHandler(RuleSetInstanceItem item)
    {
      _owner.DeleteRuleSet(item.Rules.Name);

      ReloadStore();
    }

    private string GetNewName(string currentName, bool warnOnConflict = true)
    {
      // The result is null on cancel, a blank name, a name identical to the current one, a
      // reserved "Default" or "None" in any case, or a declined overwrite. The identity check is
      // ordinal, so a change of letter case alone is accepted.
      if (Dialogs.ShowEditBox("Layout Ruleset Name", "Specify a new name for a layout ruleset.", currentName, false, out var name))
      {
        if (string.IsNullOrWhiteSpace(name))
          return null;
        if (string.Equals(currentName, name, StringComparison.Ordinal))
          return null;

        if (string.Equals(name, "Default", StringComparison.OrdinalIgnoreCase))
        {
          Dialogs.ShowMessage("The 'Default' name is predefined and may not be used for user rulesets.", "Invalid ruleset name", ShowMessageButton.OK, ShowMessageIcon.Information);
          return null;
        }

        if (string.Equals(name, "None", StringComparison.OrdinalIgnoreCase))
        {
          Dialogs.ShowMessage("The 'None' name is predefined and may not be used for user rulesets.", "Invalid ruleset name", ShowMessageButton.OK, ShowMessageIcon.Information);
          return null;
        }

        if (warnOnConflict)
        {
          foreach (var rn in _owner.CustomRuleSetNames)
          {
            if (string.Equals(rn, name, StringComparison.OrdinalIgnoreCase))
            {
              var overwrite = Dialogs.ShowMessage($"There is already a ruleset called '{rn}'. Do you want to overwrite that data with the new rules?", "Conflicting ruleset name", ShowMessageButton.YesNoCancel, ShowMessageIcon.Question);

              // Only Yes goes on; No and Cancel both abort the whole prompt.
              if (overwrite != ShowMessageResult.Yes)
                return null;
            }
          }
        }

        return name;
      }

      return null;
    }

    private void GridCellDoubleClickHandler(object sender, GridCellMouseEventArgs e)
    {
      // Double-clicking a set row makes it the owner's current set; the same name again does
      // nothing.
      if (e.Item is RuleSetInstanceItem item)
      {
        if (item.Rules.Name == LoadedName)
          return;

        LoadedName = item.Rules.Name;
        _owner.CurrentRuleSetName = LoadedName;
        _owner.LoadedRules = item.Rules.Rules;
        _owner.ApplyLoadedRules();
        _owner.PerformTabLayout();
        // The repaint moves the orange marker to the newly loaded row.
        _grid.Invalidate();
      }
    }

    TextArea CreateEditor()
    {
      var txt = new TextArea
      {
        AllowDrop = true,
        AcceptsTab = true,
        AcceptsReturn = true,
      };

      txt.Font = StandardFonts.Mono();
      // Hooked here so typing is parsed live; Load and SelectedItemChanged detach it only while
      // they set the text.
      txt.TextChanged += EditorTextChangedHandler;

      return txt;
    }

    private void EditorTextChangedHandler(object sender, EventArgs e)
    {
      if (_grid.SelectedItem is RuleSetInstanceItem item)
      {
        if (item.Rules.Predefined)
          return;

        // The whole text is parsed again on every change.
        var rules = Rules.FromString(_text.Text, out var errors);

        if (errors.IsNullOrEmpty())
        {
          _text.BackgroundColor = SystemColors.ControlBackground;
          _text.TextColor = SystemColors.ControlText;

          // Only valid text updates the row, and the repaint refreshes its rule count in the info
          // column.
          item.Append(rules);
          _grid.Invalidate();

          // Edits to the owner's current set, matched without regard to case, take effect on the
          // tabs at once.
          if (item.Rules.Name.Equals(_owner.CurrentRuleSetName, StringComparison.OrdinalIgnoreCase))
          {
            _owner.LoadedRules = rules;
            _owner.ApplyLoadedRules();
            _owner.PerformTabLayout();
          }
        }
        else
        {
          // Invalid text turns the editor red and writes the errors to the command line; the row
          // keeps its last valid rules.
          _text.BackgroundColor = OpenColor.Red9;
          _text.TextColor = OpenColor.Red0;

          foreach (var error in errors)
          {
            RhinoApp.WriteLine(error);
          }
        }
      }
    }

    /// <summary>
    /// This stores the edited custom rule set on the owner. It runs when the selection changes
    /// and when the form closes. Predefined sets and category rows are never stored.
    /// </summary>
    private void MakeCurrentRulesPermanent()
    {
      // Category rows and null fall through, so nothing is saved for them.
      if (_editedItem is RuleSetInstanceItem item)
      {
        var rls = item.Rules;

        if (rls.Predefined)
          return;

        // The set is handed back to the owner without becoming active, so storing it does not
        // change which set is loaded.
        _owner.AddRuleSet(rls, makeActive: false);
      }
    }

    void MakePermanentHandler(object a, EventArgs b)
    {
      MakeCurrentRulesPermanent();
    }
  }
}
