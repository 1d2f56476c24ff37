/*
 * Prompts for a toolbar name and asks RhinoXmlUiRuiManager.ShowToolBar to show that toolbar. A
 * blank name ends with Result.Nothing. A false result also ends with Result.Nothing, after
 * printing a message.
 */
using System;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace Toolbars.Commands
{
  class ShowToolbarCommand : Command
  {
    public override string EnglishName
    {
      get { return Rhino.UI.LOC.COMMANDNAME("ShowToolbarObsolete"); }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var tool_bar_name = "";
      var rc = RhinoGet.GetString(Rhino.UI.Localization.LocalizeString("Name of toolbar to show", 117), true, ref tool_bar_name);
      // A cancelled or failed prompt returns the prompt's own result unchanged.
      if (rc != Result.Success)
        return rc;
      if (string.IsNullOrWhiteSpace(tool_bar_name))
        return Result.Nothing;

      var is_open = RhinoXmlUiRuiManager.ShowToolBar(false, Guid.Empty, tool_bar_name, true);
      if (!is_open)
      {
        RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString("Unable to locate toolbar {0}", 118), tool_bar_name));
        return Result.Nothing;
      }
      return Result.Success;
    }
  }
}
