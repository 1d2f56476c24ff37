/*
 * Extension methods that localize a WinForms control, form or tool strip item collection in the
 * current host language. The text comes from the assembly that defines the control's type.
 */
namespace RhinoWindows.WindowsLocalization;

using System.Windows.Forms;
using Rhino.UI;

public static class WinFormExtensions
{
  public static void LocalizeForm(this Form form)
  {
    form.LocalizeControl();
  }

  public static void LocalizeControl(this Control control)
  {
    // Null controls and sessions running in English are left unchanged.
    if (control is null || Localization.RunningAsEnglish)
      return;
    LocalizationUtils.LocalizeForm(control.GetType().Assembly, Localization.CurrentLanguageId, control);
  }

  public static void LocalizeToolStripItemCollection(this Control parent, ToolStripItemCollection collection)
  {
    if (parent is null || collection is null || Localization.RunningAsEnglish)
      return;
    LocalizationUtils.LocalizeToolStripItemCollection(parent.GetType().Assembly, Localization.CurrentLanguageId, parent, collection);
  }
}
