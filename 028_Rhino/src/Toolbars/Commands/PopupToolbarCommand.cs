/*
 * Prompts for a toolbar name and pops that toolbar up at the mouse position. A blank name ends the
 * command with Result.Nothing.
 */
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden | Style.Transparent)]
  public class PopupToolbarCommand : Command
  {
    public PopupToolbarCommand()
    {
    }

    public override string EnglishName
    {
      get { return "PopupToolbarObsolete"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var tool_bar_name = "";
      var rc = RhinoGet.GetString(Rhino.UI.Localization.LocalizeString("Name of toolbar to open", 107), true, ref tool_bar_name);
      if (rc != Result.Success)
        return rc;
      if (string.IsNullOrWhiteSpace(tool_bar_name))
        return Result.Nothing;
      // The screen position is taken after the prompt returns.
      var mouse = System.Windows.Forms.Cursor.Position;

      // When a point or object pick is in progress, this native call is made before the toolbar
      // pops up.
      if (RhinoGet.InGetPoint(doc) || RhinoGet.InGetObject(doc))
        UnsafeNativeMethods.RHC_RhSetToolbarHasFocusInGet();

      RhinoXmlUiRuiManager.PopUpToolBar(mouse, tool_bar_name);
      return Result.Success;
    }
  }
}
