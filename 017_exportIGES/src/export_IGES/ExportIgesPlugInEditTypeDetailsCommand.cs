/*
 * Four hidden, transparent test commands that each open one of the plug-in's IGES dialogs
 * directly. The edit-type-details command passes a fresh IgesOptions by reference and returns the
 * dialog's Rhino Result unchanged. The other three pass a zero window handle and true. Each of
 * those three turns the IgesDialogResult into Success only when it equals Success, and into Cancel
 * otherwise.
 */
using System;
using Rhino.Commands;
using Result = Rhino.Commands.Result;

namespace export_IGES
{
  /// <summary>
  /// Hidden keeps the command out of command-name autocomplete, and Transparent lets it run while
  /// another command is active.
  /// </summary>
  [CommandStyle(Style.Hidden | Style.Transparent)]
  public class ExportIgesPlugInEditTypeDetailsCommand : Command
  {
    public override string EnglishName => "TestExportIGESPlugInEditTypeDetailsDialog";
    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // The options object is a local default instance, so any edits the dialog makes to it are
      // discarded when the command returns.
      IgesOptions opt = new IgesOptions();
      return ExportIgesPlugIn.Instance.ShowEditTypeDetailsDialog(ref opt);
    }
  }

  [CommandStyle(Style.Hidden | Style.Transparent)]
  public class ExportIgesPlugInDetailedDialogCommand : Command
  {
    public override string EnglishName => "TestExportIGESPlugInDetailedDialog";
    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // Every non-Success value, ShowDetailedDialog included, becomes Cancel.
      return (ExportIgesPlugIn.Instance.ShowDetailedDialog(IntPtr.Zero, true) != IgesDialogResult.Success) ? Rhino.Commands.Result.Cancel : Rhino.Commands.Result.Success;
    }
  }

  [CommandStyle(Style.Hidden | Style.Transparent)]
  public class ExportIgesPlugInEditTypesDialogCommand : Command
  {
    public override string EnglishName => "TestExportIGESPlugInEditTypesDialog";
    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      return (ExportIgesPlugIn.Instance.ShowEditTypesDialog(IntPtr.Zero, true) != IgesDialogResult.Success) ? Rhino.Commands.Result.Cancel : Rhino.Commands.Result.Success;
    }
  }

  [CommandStyle(Style.Hidden | Style.Transparent)]
  public class ExportIgesPlugInSimpleDialogCommand : Command
  {
    public override string EnglishName => "TestExportIGESPlugInSimpleDialog";
    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      return (ExportIgesPlugIn.Instance.ShowSimpleDialog(IntPtr.Zero, true) != IgesDialogResult.Success) ? Rhino.Commands.Result.Cancel : Rhino.Commands.Result.Success;
    }
  }
}
