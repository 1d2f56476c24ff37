/*
 * Localizes Windows Forms text through Localization.LocalizeDialogItem, keying items by a
 * top-level control name, a dot and the item's name, and passing the current text in.
 */
namespace RhinoWindows.WindowsLocalization;

using System.Reflection;
using System.Windows.Forms;
using Rhino.UI;

/// <summary>
/// Localizes Windows Forms controls: each control's text is looked up under "Parent.Name" in the
/// strings of the given assembly.
/// </summary>
public class LocalizationUtils
{
  public static void LocalizeForm(Assembly assembly, int languageId, Control control)
  {
    if (control is null)
      return;
    // Descendants are done first, then the control's own text, which is looked up under its bare
    // name.
    LocalizeChildren(assembly, control.Name, control);
    control.Text = Localization.LocalizeDialogItem(assembly, control.Name, control.Text);
  }

  public static void LocalizeToolStripItemCollection(Assembly assembly, int languageId, Control parent, ToolStripItemCollection collection)
  {
    foreach (ToolStripItem item in collection)
    {
      item.Text = Localization.LocalizeDialogItem(assembly, parent.Name + "." + item.Name, item.Text);
      if (item is ToolStripDropDownItem dropDown)
        LocalizeToolStripItemCollection(assembly, languageId, parent, dropDown.DropDownItems);
    }
  }

  static void LocalizeChildren(Assembly assembly, string parent, Control control)
  {
    foreach (Control child in control.Controls)
    {
      child.Text = Localization.LocalizeDialogItem(assembly, parent + "." + child.Name, child.Text);
      // The same top name passes down, so a button ok inside panel p of form Main is keyed
      // Main.ok, not p.ok.
      LocalizeChildren(assembly, parent, child);
    }
  }
}
