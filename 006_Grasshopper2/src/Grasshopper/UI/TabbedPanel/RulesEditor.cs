/*
 * A window for viewing and editing the layout rulesets of a TabControl. A tree grid groups every
 * ruleset under a "Standard" root (predefined) and a "Custom" root, and a monospaced text area
 * shows the source of the selected ruleset. While a custom ruleset is selected, each text change
 * is reparsed: a clean parse replaces that grid item's rules and, if it is the owner's current
 * ruleset, reapplies the tab layout at once; warnings turn the editor red and go to the Rhino
 * command line. Edited rules are written back to the owner with AddRuleSet only when the selection
 * moves away or the form closes. Context-menu actions change the owner's rulesets and then rebuild
 * the grid store from the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Base;
using Grasshopper.Extensions;
using Grasshopper.UI.Primitive;
using Prose;
using Rhino;
using Rhino.UI;

namespace Grasshopper.UI.TabbedPanel
{
	public sealed class RulesEditor : Form
	{
		private readonly TabControl _owner;
		private readonly TreeGridView _grid;
		private readonly TextArea _text;

		public RulesEditor(TabControl owner)
		{
			// The owner must be non-null and have a SettingsFolder, or construction throws before
			// any control is built.
			_owner = owner ?? throw new ArgumentNullException(nameof(owner));
			if (owner.SettingsFolder == null) { throw new ArgumentException("The TabControl which owns this RulesEditor must be named."); }

			_grid = CreateRulesGrid();
			_text = CreateEditor();

			Menu = CreateMenu();
			Content = new Splitter {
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
			// The grid data and editor text are filled on Load, so the owner's current ruleset is
			// read when the form first shows, not when it is constructed.
			Load += LoadHandler;
		}

		private void LoadHandler(Object sender, EventArgs e)
		{
			// LoadedName is the ruleset marked with the orange dot in the name column.
			LoadedName = _owner.CurrentRuleSetName;
			var store = new RuleSetDataStore(_owner);
			_grid.DataStore = store;
			// FindItem returns null when no ruleset name matches, leaving no item selected.
			_grid.SelectedItem = store.FindItem(LoadedName);
			// Records which grid item the editor holds, so that item's rules are the ones saved
			// back later.
			_editedItem = _grid.SelectedItem;
			// Subscribed only after the first selection is set, so that assignment does not
			// trigger a save of a previous item.
			_grid.SelectedItemChanged += SelectedItemChangedHandler;

			var currentRuleset = _owner.CurrentRuleSet;
			// Detached while Text is assigned, so loading the source does not run the
			// parse-and-apply handler.
			_text.TextChanged -= EditorTextChangedHandler;
			_text.ReadOnly = currentRuleset.Predefined;
			_text.Text     = currentRuleset.ToString();
			_text.TextChanged += EditorTextChangedHandler;

			// Closing the form saves the rules of the last edited custom ruleset back to the
			// owner.
			Closed += (a, b) => MakeCurrentRulesPermanent();
		}
		private     string   LoadedName { get; set; }
		private     object   _editedItem;
		private MenuBar CreateMenu()
		{
			var hide = new ButtonMenuItem(Cmd.Create("Hide", "Insert a 'Hide' command.",              MenuHideHandler));
			var show = new ButtonMenuItem(Cmd.Create("Show", "Insert a 'Show' command.",              MenuShowHandler));
			var move = new ButtonMenuItem(Cmd.Create("Move", "Insert a 'Move' command.",              MenuMoveHandler));
			var slot = new ButtonMenuItem(Cmd.Create("Slot", "Insert a 'Slot' command.",              MenuSlotHandler));
			var rank = new ButtonMenuItem(Cmd.Create("Rank", "Insert a 'Rank' command.",              MenuRankHandler));
			var sort = new ButtonMenuItem(Cmd.Create("Sort", "Insert a 'Sort' command.",              MenuSortHandler));
			var tint = new ButtonMenuItem(Cmd.Create("Tint", "Insert a 'Tint' command.",              MenuTintHandler));
			var mute = new ButtonMenuItem(Cmd.Create("Cite", "Insert a 'Cite' command.",              MenuCiteHandler));
			var help = new ButtonMenuItem(Cmd.Create("Help", "Show the layout rules documentation.",  MenuHelpHandler));

			// The menu order differs from the declaration order: Slot and Rank come before Move.
			return new MenuBar(hide, show, slot, rank, move, sort, tint, mute, help);
		}
		private void  MenuHideHandler  (Object sender, EventArgs e) { InsertCommand("Hide Tab.Panel.*"); }
		private void  MenuShowHandler  (Object sender, EventArgs e) { InsertCommand("Show Tab.Panel.*"); }
		private void  MenuSlotHandler  (Object sender, EventArgs e) { InsertCommand("Slot Tab.Panel.Item <0,1,2,...>"); }
		private void  MenuRankHandler  (Object sender, EventArgs e) { InsertCommand("Rank Tab.Panel.Item <Vital, Important, Normal, Obscure>"); }
		private void  MenuMoveHandler  (Object sender, EventArgs e) { InsertCommand("Move Tab.Panel.* NewTab.NewPanel.*"); }
		private void  MenuSortHandler  (Object sender, EventArgs e) { InsertCommand("Sort Tab.Panel.* NewTab.NewPanel.*"); }
		private void  MenuTintHandler  (Object sender, EventArgs e) { InsertCommand("Tint Tab <Colour>"); }
		private void  MenuCiteHandler  (Object sender, EventArgs e) { InsertCommand("Cite <Name>"); }
		private void  MenuHelpHandler  (Object sender, EventArgs e) { RhinoApp.WriteLine("Show layout rule docs."); }
		/// <summary>
		/// Inserts a command template on a line of its own and selects it for overtyping. Nothing
		/// happens while the editor is read-only, for example when a predefined ruleset or a
		/// category is shown.
		/// </summary>
		private void InsertCommand(String command)
		{
			if (_text.ReadOnly) { return; }

			int startChar = _text.CaretIndex;
			var editText = _text.Text;

			var textChars = new CharIndexer(editText);
			var newLine   = Environment.NewLine;
			// preNL and curNL tell whether the characters just before and at the caret belong to a
			// line break.
			bool preNL = newLine.Contains(textChars[startChar - 1]);
			bool curNL = newLine.Contains(textChars[startChar]);

			// Caret at the end of a line: a break is put before the command. Caret at the start of
			// a line: a break goes after it. Caret inside a line: the insert point moves to that
			// line's end, or to the text end, with a break before it. On an empty line the command
			// is inserted bare. For example, with "Hide A.B.*" + NewLine + "Show" and the caret at
			// 4, both neighbours are ordinary characters, so insertion happens at 10.
			if      (!preNL &&  curNL) { command = newLine + command; }
			else if ( preNL && !curNL) { command = command + newLine; }
			else if (!preNL && !curNL) { command = newLine + command; int endOfLine = editText.IndexOf(newLine, startChar); startChar = endOfLine < 0 ? editText.Length : endOfLine; }

			_text.Text = editText.Insert(startChar, command);


			// The selection covers the inserted text minus any line break added around it. The
			// templates start and end with non-whitespace, so whitespace at either end can only be
			// that break.
			int selStart = startChar;
			int selEnd   = startChar + command.Length;

			if (Char.IsWhiteSpace(command[0])) { selStart += newLine.Length; }
			if (Char.IsWhiteSpace(command[command.Length - 1])) { selEnd -= newLine.Length; }

			_text.Selection = new Range<int>(selStart, selEnd);
		}

		/// <summary>
		/// Single selection is kept with empty selection disallowed. Both columns are painted by
		/// hand.
		/// </summary>
		private TreeGridView CreateRulesGrid()
		{
			var grid = new TreeGridView {
				AllowColumnReordering = false,
				AllowEmptySelection = false,
				AllowMultipleSelection = false,
			};
			grid.CellClick   += GridCellClickHandler;
			grid.CellDoubleClick += GridCellDoubleClickHandler;

			var namecell = new DrawableCell();
			var infocell = new DrawableCell();
			namecell.Paint += PaintNameCell;
			infocell.Paint += PaintInfoCell;

			var namecol = new GridColumn { Width = 150, AutoSize = false, Editable = false, Sortable = false, Resizable = true, DataCell = namecell, HeaderText = "Ruleset" };
			var infocol = new GridColumn { Width = 100, AutoSize = false, Editable = false, Sortable = false, Resizable = true, DataCell = infocell, HeaderText =  "Info" };
			grid.Columns.Add(namecol);
			grid.Columns.Add(infocol);
			return grid;
		}
		/// <summary>
		/// Rebuilds the tree from the owner after a ruleset is added, renamed or deleted.
		/// _editedItem is cleared first, so a selection change raised while the store is swapped
		/// has no stale item, such as a just-deleted ruleset, to save back.
		/// </summary>
		private void    ReloadStore()
		{
			_editedItem = null;
			LoadedName = _owner.CurrentRuleSetName;
			var store = new RuleSetDataStore(_owner);
			_grid.DataStore = store;
			_grid.SelectedItem = store.FindItem(_owner.CurrentRuleSetName);
			_editedItem = _grid.SelectedItem;
			_grid.Invalidate();
		}
		private void     PaintNameCell(Object sender, CellPaintEventArgs e)
		{
			PaintColours(e, out var back, out var fore);

			// Category roots and ruleset rows share the name column and are drawn differently.
			if (e.Item is RuleSetCategoryItem cate) { PaintCategoryCell(cate, back, fore, e); }
			if (e.Item is RuleSetInstanceItem inst) { PaintInstanceCell(inst, back, fore, e); }
		}
		private void PaintCategoryCell(RuleSetCategoryItem item, Color back, Color fore, CellPaintEventArgs e)
		{
			// The category label is italic and faded halfway toward the background colour.
			fore = fore.MoveTo(back, 0.5f);

			var font = SystemFonts.Label().Italicize();
			using (var brush = new SolidBrush(fore))
			{
				e.Graphics.DrawText(font, brush, e.ClipRectangle, item.Category, FormattedTextWrapMode.None, FormattedTextAlignment.Left, FormattedTextTrimming.CharacterEllipsis);
			}
		}
		private void PaintInstanceCell(RuleSetInstanceItem item, Color back, Color fore, CellPaintEventArgs e)
		{
			var clip = e.ClipRectangle;
			// The leftmost 12 pixels hold the loaded-ruleset marker and the rest holds the name.
			clip.SplitHorizontal(clip.X + 12, out var pivotrect, out var namerect);

			if (item.Rules.Name == LoadedName) { e.Graphics.DrawColourPivot(Colors.OrangeRed, pivotrect.Center, 4f); }

			var font = SystemFonts.Label();
			using (var brush = new SolidBrush(fore))
			{
				e.Graphics.DrawText(font, brush, namerect, item.Rules.Name, FormattedTextWrapMode.None, FormattedTextAlignment.Left, FormattedTextTrimming.CharacterEllipsis);
			}
		}
		/// <summary>
		/// The info column is drawn only for ruleset rows, never for category roots.
		/// </summary>
		private void     PaintInfoCell(Object sender, CellPaintEventArgs e)
		{
			if (e.Item is RuleSetInstanceItem inst)
			{
				// A non-null Previous marks a changed ruleset with a trailing asterisk. For
				// example, EffectiveCount 3 with Previous set draws "(3 rules)*", and
				// EffectiveCount 0 draws "empty".
				string tweaked = inst.Rules.Previous == null ? string.Empty : "*";
				string ruleset = "empty";
				if (inst.Rules.Rules.EffectiveCount > 1) { ruleset = $"({inst.Rules.Rules.EffectiveCount} rules)"; } 
				else
				if (inst.Rules.Rules.EffectiveCount > 0) { ruleset = $"(1 rule)"; }

				PaintColours(e, out var back, out var fore);
				// Info text is faded a quarter of the way toward the background.
				fore = fore.MoveTo(back, 0.25f);

				using (var font = SystemFonts.Label().Italicize())
				using (var brush = new SolidBrush(fore))
				{
					e.Graphics.DrawText(font, brush, e.ClipRectangle, ruleset + tweaked, FormattedTextWrapMode.None, FormattedTextAlignment.Left, FormattedTextTrimming.CharacterEllipsis);
				}
			}
		}
		/// <summary>
		/// The strong selection colours are used only while the grid has focus. A selected row in
		/// an unfocused grid gets the plain Control background.
		/// </summary>
		private void     PaintColours(CellPaintEventArgs e, out Color back, out Color fore)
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

		/// <summary>
		/// Saves the item being left before switching. TextChanged stays detached while the new
		/// text is set, so loading it is not parsed into the newly selected item.
		/// </summary>
		private void SelectedItemChangedHandler(Object sender, EventArgs e)
		{
			MakeCurrentRulesPermanent();

			_text.TextChanged -= EditorTextChangedHandler;

			var item = _grid.SelectedItem;

			// Category roots show read-only help text. A category name other than Standard or
			// Custom shows an empty editor.
			if (item is RuleSetCategoryItem cate)
			{
				_text.ReadOnly = true;
				if   (cate.Category.Equals("Standard", StringComparison.OrdinalIgnoreCase)) { _text.Text = "The '"+cate.Category+"' category contains all predefined layout rules." + Environment.NewLine + "These cannot be edited, although they may be duplicated or referenced."; }
				else
				if (cate.Category.Equals("Custom", StringComparison.OrdinalIgnoreCase))     { _text.Text = "The '"+cate.Category+"' category contains all user defined layout rules." + Environment.NewLine + "Select one to edit the rule set."; }
				else                                                                        { _text.Text = String.Empty; }
			}
			else
			if (item is RuleSetInstanceItem inst)
			{
				var source = inst.Rules.ToString();
				_text.ReadOnly = inst.Rules.Predefined;
				_text.Text     = source;
			}
			else
			{
				_text.Text = String.Empty;
			}

			_editedItem = item;
			_text.TextChanged += EditorTextChangedHandler;
		}
		/// <summary>
		/// Opens a menu only on a right-click over a ruleset row. Rename and Delete are disabled
		/// for predefined rulesets, while Reference and Duplicate are always offered.
		/// </summary>
		private void GridCellClickHandler(Object sender, GridCellMouseEventArgs e)
		{
			if ((e.Buttons == MouseButtons.Alternate) && e.Item is RuleSetInstanceItem item)
			{
				var menu = new ContextMenu();
				var rename  = menu.AddItem(Cmd.Create("Rename…", $"Rename the '{item.Rules.Name}' layout ruleset.",     (a, b) => RenameItemClickHandler(item)));
				var delete  = menu.AddItem(Cmd.Create("Delete",  $"Delete the '{item.Rules.Name}' layout ruleset.",     (a, b) => DeleteItemClickHandler(item)));

				rename.Enabled = !item.Rules.Predefined;
				delete.Enabled = !item.Rules.Predefined;

				menu.AddSeparator();

									 menu.AddItem( Cmd.Create("Reference…", $"Create a new layout ruleset which references '{item.Rules.Name}'.", (a, b) => CiteItemClickHandler(item)));
									 menu.AddItem( Cmd.Create("Duplicate…", $"Duplicate the '{item.Rules.Name}' layout ruleset.",      (a, b) => CopyItemClickHandler(item)));

				menu.Show(_grid, e.Location);
				// Marks the click handled after the menu is shown.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Creates a new ruleset holding a Cite rule that names the chosen ruleset, plus a note
		/// line as a starting point.
		/// </summary>
		private void CiteItemClickHandler(RuleSetInstanceItem item)
		{
			string instName = GetNewName(string.Empty);
			if (string.IsNullOrWhiteSpace(instName)) { return; }

			var c = Rule.CreateCiteRule(item.Rules.Name);
			var n = Rule.CreateNote("# Add more layout commands here.");
			// Returns without change if the name prompt is cancelled or rejected.
			var newRules = new NamedRules(instName, Rules.Empty.Add(c, n));
			_owner.AddRuleSet(newRules, true);
			ReloadStore();
		}
		private void CopyItemClickHandler(RuleSetInstanceItem item)
		{
			string instName = GetNewName(string.Empty);
			if (string.IsNullOrWhiteSpace(instName)) { return; }

			// Duplicates the chosen ruleset's rules under the name entered by the user.
			var newRules = item.Rules.WithName(instName);
			_owner.AddRuleSet(newRules, true);
			ReloadStore();
		}
		/// <summary>
		/// Renames by deleting the old entry and adding a copy under the new name.
		/// </summary>
		private void RenameItemClickHandler(RuleSetInstanceItem item)
		{
			var result = GetNewName(item.Rules.Name);
			if (string.IsNullOrWhiteSpace(result)) { return; }

			var newRules = item.Rules.WithName(result);
			_owner.DeleteRuleSet(item.Rules.Name);
			_owner.AddRuleSet(newRules, false);
			ReloadStore();
		}
		private void DeleteItemClickHandler(RuleSetInstanceItem item)
		{
			_owner.DeleteRuleSet(item.Rules.Name);
			ReloadStore();
		}
		/// <summary>
		/// Returns null on cancel, blank input, an unchanged name (ordinal compare), or the
		/// reserved names Default and None in any case. A match with an existing custom name,
		/// ignoring case, asks whether to overwrite, and any answer but Yes returns null. For
		/// example, renaming "Foo" to "foo" passes the unchanged check but then asks about the
		/// conflict with "Foo".
		/// </summary>
		private string GetNewName(string currentName, bool warnOnConflict = true)
		{
			var handled = Dialogs.ShowEditBox("Layout Ruleset Name", "Specify a new name for a layout ruleset.", currentName, false, out string name);

			if (!handled)                                                             { return null; }
			if (string.IsNullOrWhiteSpace(name))                                      { return null; }
			if (string.Equals(currentName, name, StringComparison.Ordinal))           { return null; }
			if (string.Equals(name, "Default", StringComparison.OrdinalIgnoreCase))
			{ Dialogs.ShowMessage("The 'Default' name is predefined and may not be used for user rulesets.", "Invalid ruleset name", ShowMessageButton.OK, ShowMessageIcon.Information); return null; }
			if (string.Equals(name,    "None", StringComparison.OrdinalIgnoreCase))
			{ Dialogs.ShowMessage("The 'None' name is predefined and may not be used for user rulesets.",    "Invalid ruleset name", ShowMessageButton.OK, ShowMessageIcon.Information); return null; }

			if (warnOnConflict) foreach (string extName in _owner.CustomRuleSetNames)
			{
				var similar  = string.Equals(extName, name, StringComparison.OrdinalIgnoreCase);
				if   (similar && Dialogs.ShowMessage($"There is already a ruleset called '{extName}'. Do you want to overwrite that data with the new rules?", "Conflicting ruleset name", ShowMessageButton.YesNoCancel, ShowMessageIcon.Question) != ShowMessageResult.Yes) { return null; }
			}
			return name;
		}

		/// <summary>
		/// A double-click makes the ruleset current: it is loaded into the owner, applied and laid
		/// out, then the grid is repainted to move the marker. Double-clicking the ruleset that is
		/// already loaded does nothing.
		/// </summary>
		private void GridCellDoubleClickHandler(Object sender, GridCellMouseEventArgs e)
		{
			if (e.Item is RuleSetInstanceItem item)
			{
				if (item.Rules.Name == LoadedName) { return; }
				LoadedName = item.Rules.Name;
				_owner.CurrentRuleSetName = LoadedName;
				_owner.LoadedRules = item.Rules.Rules;
				_owner.ApplyLoadedRules();
				_owner.PerformTabLayout();
				_grid.Invalidate();
			}
		}

		/// <summary>
		/// Tabs and returns are accepted so rules can be typed freely.
		/// </summary>
		private TextArea CreateEditor()
		{
			var area = new TextArea { AllowDrop = true,  AcceptsTab = true,  AcceptsReturn = true  };
			area.Font = StandardFonts.Mono();
			area.TextChanged += EditorTextChangedHandler;
			return area;
		}
		/// <summary>
		/// Runs on each keystroke. Category roots and predefined rulesets are never parsed or
		/// changed.
		/// </summary>
		private void EditorTextChangedHandler(Object sender, EventArgs e)
		{
			if (_grid.SelectedItem is RuleSetInstanceItem item)
			{
				if (item.Rules.Predefined) { return; }

				var rules = Rules.FromString(_text.Text, out var warnings);
				if (warnings.IsNullOrEmpty())
				{
					_text.BackgroundColor = SystemColors.ControlBackground;
					_text.TextColor       = SystemColors.ControlText;

					// The parsed rules replace the item's rules through WithRules. The owner's
					// stored copy is updated later, by MakeCurrentRulesPermanent.
					item.Append(rules);
					_grid.Invalidate();

					// Only when the edited ruleset is the owner's current one, matched ignoring
					// case, does the layout update live.
					if (item.Rules.Name.Equals(_owner.CurrentRuleSetName, StringComparison.OrdinalIgnoreCase))
					{
						_owner.LoadedRules = rules;
						_owner.ApplyLoadedRules();
						_owner.PerformTabLayout();
					}
				}
				else
				{
					// Text with warnings is left unapplied, and the last valid rules stay in
					// effect.
					_text.BackgroundColor = OpenColor.Red9;
					_text.TextColor       = OpenColor.Red0;

					foreach (var warn in warnings) { RhinoApp.WriteLine(warn); }
				}
			}
		}
		/// <summary>
		/// Writes the edited item's rules back to the owner, skipping predefined rulesets and
		/// non-ruleset items.
		/// </summary>
		private void MakeCurrentRulesPermanent()
		{
			if (_editedItem is RuleSetInstanceItem item)
			{
				var rules = item.Rules;
				if (rules.Predefined) { return; }

				_owner.AddRuleSet(rules, false);
			}
		}

		/// <summary>
		/// Exposes exactly two root rows, Standard at index 0 and Custom at index 1. Any other
		/// index throws.
		/// </summary>
		private sealed class RuleSetDataStore : ITreeGridStore<TreeGridItem>
		{
			private readonly RuleSetCategoryItem _standard;
			private readonly RuleSetCategoryItem _custom;

			public RuleSetDataStore(TabControl owner)
			{
				// Materialised once, so both categories filter the same snapshot of the owner's
				// rulesets.
				var all = owner.AllRuleSets.ToArray();

				_standard = new RuleSetCategoryItem(all, true);
				_custom   = new RuleSetCategoryItem(all, false);
			}
			TreeGridItem IDataStore<TreeGridItem>.this[int index]
			{
				get
				{
					if (index == 0) { return _standard; }
					if (index == 1) { return _custom; }
					throw new IndexOutOfRangeException();
				}
			}
			int IDataStore<TreeGridItem>.Count => 2;

			/// <summary>
			/// Searches Standard before Custom and compares names ignoring case. It returns null
			/// when nothing matches.
			/// </summary>
			public RuleSetInstanceItem FindItem(string name)
			{
				foreach (var category in new[] { _standard, _custom })
				{
					foreach (var item in category.Children)
					{
						if (item is RuleSetInstanceItem inst && inst.Rules.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) { return inst; }
					}
				}
				return null;
			}
		}
		private sealed class RuleSetCategoryItem : TreeGridItem
		{
			public RuleSetCategoryItem(IEnumerable<NamedRules> rulesets, bool immutable)
			{
				Expanded = true;
				Category = immutable ? "Standard" : "Custom";

				foreach (var rules in rulesets)
				{
					// A ruleset joins the Standard root when it is predefined and the Custom root
					// otherwise, so each appears under exactly one root.
					if (rules.Predefined == immutable) { Children.Add(new RuleSetInstanceItem(rules)); }
				}
			}
			public String Category { get; }
		}
		private sealed class RuleSetInstanceItem : TreeGridItem
		{
			public RuleSetInstanceItem(NamedRules rules) : base(rules.Name) { Rules = rules; }
			public NamedRules Rules { get; private set; }
			/// <summary>
			/// Keeps the ruleset's name and swaps in the new rules through WithRules.
			/// </summary>
			public void Append(Rules newRules) { Rules = Rules.WithRules(newRules); }
		}

	}
}
