/*
 * Hidden command that sets the plug-in's in-memory debug values at the command line. Each option
 * picked is written to ImportSvgPlugIn.Instance at once, and ReadFile copies these values into
 * SvgFileReadOptions on the next import.
 */
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.Input;

namespace Import_SVG
{
  /// <summary>
  /// Transparent lets the command run while another command is active.
  /// </summary>
  [CommandStyle(Style.Hidden | Style.Transparent)]
  public class TestDebugSvgCommand : Command
  {
    public override string EnglishName => "TestDebugSVG";

    /// <summary>
    /// Called by Rhino to evaluate a scripted call to this command.
    /// </summary>
    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      OptionToggle debugObjectNaming = new OptionToggle(ImportSvgPlugIn.Instance.DebugObjectNaming, "No", "Yes");
      OptionToggle addDebugCurves = new OptionToggle(ImportSvgPlugIn.Instance.AddDebugCurves, "No", "Yes");
      // Neither integer option is bounded, so any value, including negatives other than -1,
      // reaches the reader.
      OptionInteger debugPolylineStart = new OptionInteger(ImportSvgPlugIn.Instance.DebugStartCurveIndex);
      OptionInteger debugPolylineEnd = new OptionInteger(ImportSvgPlugIn.Instance.DebugEndCurveIndex);
      var gs = new GetOption();
      var optionIndex1 = gs.AddOptionToggle("DebugObjectNaming", ref debugObjectNaming);
      var optionIndex2 = gs.AddOptionToggle("AddDebugCurves", ref addDebugCurves);
      var optionIndex3 = gs.AddOptionInteger("StartCurveIndex", ref debugPolylineStart,"Use -1 for all before end index");
      var optionIndex4 = gs.AddOptionInteger("EndCurveIndex", ref debugPolylineEnd, "Use -1 for all after start index");
      
      GetResult res = GetResult.Option;
      // Any result other than an option click, such as Enter or Escape, ends the loop. Success is
      // returned either way, and values already written stay written.
      while (res == GetResult.Option)
      {
        res = gs.Get();

        if (GetResult.Option != res)
        {
          break;
        }

        // Comparing against the indexes returned when the options were added ensures each pick
        // updates only its own value.
        if (optionIndex1 == gs.OptionIndex())
        {
          ImportSvgPlugIn.Instance.DebugObjectNaming = debugObjectNaming.CurrentValue;
        }
        else if (optionIndex2 == gs.OptionIndex())
        {
          ImportSvgPlugIn.Instance.AddDebugCurves = addDebugCurves.CurrentValue;
        }
        else if (optionIndex3 == gs.OptionIndex())
        {
          ImportSvgPlugIn.Instance.DebugStartCurveIndex = debugPolylineStart.CurrentValue;
        }
        else if (optionIndex4 == gs.OptionIndex())
        {
          ImportSvgPlugIn.Instance.DebugEndCurveIndex = debugPolylineEnd.CurrentValue;
        }
      }

      return Result.Success;
    }
  }
}
