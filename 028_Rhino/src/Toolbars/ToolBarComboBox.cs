using System;
using System.Linq;
using System.Windows.Forms;
using Toolbars;
using ToolBar = Toolbars.ToolBar;

namespace Rhino.UI.Controls
{
  /// <summary>A drop-down list of the toolbars of a file, with "(none)" first.</summary>
  class ToolBarComboBox : ComboBox
  {
    /// <summary>Lists the toolbars (by name) and selects the one with the id, or "(none)".</summary>
    public void Initialize(ToolBarCollection toolBars, Guid selectedId)
    {
      Items.Clear();
      Items.Add(Localization.LocalizeString("(none)", 401));
      foreach (var toolBar in toolBars.OrderBy(t => t.TextString, StringComparer.CurrentCultureIgnoreCase))
        Items.Add(new Entry(toolBar));
      var selected = Items.OfType<Entry>().FirstOrDefault(e => e.ToolBar.ID == selectedId);
      SelectedItem = (object)selected ?? Items[0];
    }

    /// <summary>The toolbar selected; null for "(none)".</summary>
    public ToolBar SelectedToolBar => (SelectedItem as Entry)?.ToolBar;

    sealed class Entry
    {
      public Entry(ToolBar toolBar) => ToolBar = toolBar;
      public ToolBar ToolBar { get; }
      public override string ToString() => ToolBar.TextString;
    }
  }
}
