/*
 * A dialog that edits the macros of one collection. Edits go into clones kept in m_edited, so the
 * collection is untouched until OK. Moving to another macro calls Select, which first runs Keep to
 * save the boxes into the current clone. OK runs Apply, which hands each clone that differs from
 * its original to ModifyItem. Cancel has no handler, so the clones are simply dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rhino.UI;

namespace Toolbars
{
  /// <summary>
  /// Edits the macros of a file: its list of macros, and for the one selected its name, button text,
  /// tool-tip, help text and script. OK puts the changed macros into the file.
  /// </summary>
  class MacroEditor : Form
  {
    readonly MacroCollection m_macros;
    /// <summary>
    /// One edited copy per visited macro, keyed by ID, so coming back to a macro shows the edits
    /// made earlier.
    /// </summary>
    readonly Dictionary<Guid, Macro> m_edited = new Dictionary<Guid, Macro>();
    readonly ListBox m_list = new ListBox { Name = "listMacros", Dock = DockStyle.Left, Width = 200, IntegralHeight = false };
    readonly TextBox m_name = new TextBox { Name = "textBoxName" };
    readonly TextBox m_button_text = new TextBox { Name = "textBoxButtonText" };
    readonly TextBox m_tool_tip = new TextBox { Name = "textBoxToolTip" };
    readonly TextBox m_help_text = new TextBox { Name = "textBoxHelpText" };
    readonly TextBox m_script = new TextBox { Name = "textBoxScript", Multiline = true, Height = 80, ScrollBars = ScrollBars.Vertical };
    /// <summary>
    /// Null while no macro is selected; the text boxes are then disabled and empty.
    /// </summary>
    Macro m_current;

    /// <summary>Selects the macro with the id, or else the one showing the picture, or else the one with the name; none when all are empty.</summary>
    public MacroEditor(MacroCollection macros, Guid selectMacroId, Guid selectBitmapId, string selectText)
    {
      m_macros = macros;
      Text = Localization.LocalizeString("Macro Editor", 406);
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      ClientSize = new System.Drawing.Size(560, 320);

      var fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
      fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
      fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
      AddField(fields, Localization.LocalizeString("Name", 407), m_name);
      AddField(fields, Localization.LocalizeString("Button text", 408), m_button_text);
      AddField(fields, Localization.LocalizeString("Tool-tip", 409), m_tool_tip);
      AddField(fields, Localization.LocalizeString("Help text", 410), m_help_text);
      AddField(fields, Localization.LocalizeString("Script", 411), m_script);

      var ok = new Button { Name = "buttonOK", Text = Localization.LocalizeString("OK", 404), DialogResult = DialogResult.OK, AutoSize = true };
      var cancel = new Button { Name = "buttonCancel", Text = Localization.LocalizeString("Cancel", 405), DialogResult = DialogResult.Cancel, AutoSize = true };
      // Apply runs from the Click handler before ShowDialog returns OK, so the caller finds the
      // changes already in the collection.
      ok.Click += (sender, e) => Apply();
      var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
      // With right-to-left flow, the first control (Cancel) sits at the right edge and OK sits to
      // its left.
      buttons.Controls.AddRange(new Control[] { cancel, ok });
      // The fill panel is added first so it gets the space left over once the list and the button
      // row have docked.
      Controls.Add(fields);
      Controls.Add(m_list);
      Controls.Add(buttons);
      AcceptButton = ok;
      CancelButton = cancel;

      // Sorted by name, case-insensitive, in the current culture; this list's indexes match the
      // list box's, which the IndexOf call below relies on.
      var list = macros.OrderBy(m => m.TextString, StringComparer.CurrentCultureIgnoreCase).ToList();
      m_list.Items.AddRange(list.Select(m => (object)new Entry(m)).ToArray());
      // Setting SelectedIndex in the constructor raises this event, so the initial choice also
      // passes through Select.
      m_list.SelectedIndexChanged += (sender, e) => Select((m_list.SelectedItem as Entry)?.Macro);
      // The id is tried first, then the picture, then the name. The guards keep an empty id or
      // name from matching: with an empty id and bitmap B, the first macro in name order that
      // shows B is chosen.
      var selected = list.FirstOrDefault(m => selectMacroId != Guid.Empty && m.ID == selectMacroId)
        ?? list.FirstOrDefault(m => selectBitmapId != Guid.Empty && m.BitmapId == selectBitmapId)
        ?? list.FirstOrDefault(m => !string.IsNullOrEmpty(selectText) && m.TextString == selectText);
      // When nothing matches, Select(null) still runs so the boxes start disabled and empty.
      if (selected != null)
        m_list.SelectedIndex = list.IndexOf(selected);
      else
        Select(null);
    }

    static void AddField(TableLayoutPanel fields, string label, TextBox box)
    {
      box.Dock = DockStyle.Fill;
      fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
      fields.Controls.Add(box);
    }

    /// <summary>Keeps the fields' values for the macro shown, and shows the macro (its edited copy when it has one).</summary>
    void Select(Macro macro)
    {
      Keep();
      // The first visit to a macro makes a clone, so typing never reaches the collection's own
      // macro.
      m_current = macro == null ? null : m_edited.TryGetValue(macro.ID, out var edited) ? edited : macro.Clone();
      foreach (var box in new[] { m_name, m_button_text, m_tool_tip, m_help_text, m_script })
        box.Enabled = m_current != null;
      m_name.Text = m_current?.TextString ?? string.Empty;
      m_button_text.Text = m_current?.ButtonTextString ?? string.Empty;
      m_tool_tip.Text = m_current?.ToolTipString ?? string.Empty;
      m_help_text.Text = m_current?.HelpText.Text ?? string.Empty;
      m_script.Text = m_current?.Script ?? string.Empty;
    }

    void Keep()
    {
      if (m_current == null)
        return;
      m_current.TextString = m_name.Text;
      m_current.ButtonTextString = m_button_text.Text;
      m_current.ToolTipString = m_tool_tip.Text;
      m_current.HelpText.Text = m_help_text.Text;
      m_current.Script = m_script.Text;
      // Stored even when nothing changed; Apply filters these out by comparing.
      m_edited[m_current.ID] = m_current;
    }

    /// <summary>Puts each macro that was changed into the file.</summary>
    void Apply()
    {
      // Saves what is in the boxes for the macro shown, which was never switched away from.
      Keep();
      foreach (var edited in m_edited.Values)
      {
        // With ids compared, an unchanged copy is skipped. If the macro is no longer in the
        // collection, ItemFrom gives null, Equals gives false, and ModifyItem returns false
        // because the id is not found.
        if (!Macro.Equals(m_macros.ItemFrom(edited.ID), edited, true))
          m_macros.ModifyItem(edited.ID, edited);
      }
    }

    sealed class Entry
    {
      public Entry(Macro macro) => Macro = macro;
      public Macro Macro { get; }
      /// <summary>
      /// Entry holds the collection's macro, not the edited copy, so the list keeps showing the
      /// name the macro had when the dialog opened.
      /// </summary>
      public override string ToString() => Macro.TextString;
    }
  }
}
