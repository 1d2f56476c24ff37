using System.Reflection;
using System.Runtime.InteropServices;

using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;

using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace GrasshopperPlugin;

/// <summary>
/// Lets you paint the Grasshopper 2 canvas through a display pipeline, 
/// which is how it draws on Mac and Linux.
/// </summary>
/// <remarks>
/// Hosting the canvas on a pipeline on Windows lets the viewport composite the
/// template overlay against geometry in the scene. No colour passes through Rhino
/// on the way, so Grasshopper 2 themes can use any of their own colours.
///
/// Only the canvas moves. The control bar, the location bar and the status bar stay
/// on the platform canvas when it is hosted. This is a test to see if this 
/// interaction type gives any useful additions to the existing style. 
/// </remarks>
[Guid("6B1E4D2A-93C7-4F0E-8A55-2D7C9E31B6F8")]
[CommandStyle(Style.ScriptRunner)]
public class TestGH2PipelineCanvasCommand : Rhino.Commands.Command
{
  // Anything still painted after a pipeline draw is redrawn in bright magenta.
  private static readonly PropertyInfo _magentaSwitch =
    typeof(Rhino.UI.EtoExtensions).GetProperty(
      "ShowRasterizedDrawingInMagenta",
      BindingFlags.Static | BindingFlags.NonPublic);

  public override string EnglishName => "TestGH2PipelineCanvas";

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    if (Editor.Instance?.Canvas is not Canvas canvas)
    {
      RhinoApp.WriteLine("The Grasshopper 2 editor is not running, there is no canvas to host. Run Grasshopper2 first.");
      return Result.Failure;
    }

    if (!FlexControl.CanHostOnDisplayPipeline(out var status))
    {
      RhinoApp.WriteLine(status);
      return Result.Failure;
    }

    // The toggle starts at the opposite of the current state, so pressing Enter right away flips
    // the hosting.
    var option = new OptionToggle(!canvas.IsHostedOnDisplayPipeline, "Off", "On");
    var magenta = new OptionToggle(
      _magentaSwitch?.GetValue(null) is bool value && value,
      "Skipped",
      "Magenta");

    using var gp = new GetOption();
    gp.SetCommandPrompt("Grasshopper 2 canvas on a display pipeline. Press Enter to apply");
    gp.AddOptionToggle("Pipeline", ref option);

    if (_magentaSwitch != null)
    {
      gp.AddOptionToggle("Rasterized", ref magenta);
    }

    gp.AcceptNothing(true);

    var ret = gp.Get();
    // Each toggle click only updates its value; nothing is applied until Enter, and any other
    // result cancels.
    while (ret == GetResult.Option)
    {
      ret = gp.Get();
    }

    if (ret != GetResult.Nothing)
    {
      return Result.Cancel;
    }

    // The magenta switch is set before hosting changes, so the first pipeline draw already uses
    // the chosen mode.
    _magentaSwitch?.SetValue(null, magenta.CurrentValue);

    if (!canvas.HostOnDisplayPipeline(option.CurrentValue, out status))
    {
      RhinoApp.WriteLine(status);
      return Result.Failure;
    }

    RhinoApp.WriteLine(canvas.IsHostedOnDisplayPipeline
      ? "The Grasshopper 2 canvas is painting through a display pipeline."
      : "The Grasshopper 2 canvas is painting through the platform again.");

    if (canvas.IsHostedOnDisplayPipeline && _magentaSwitch != null && !magenta.CurrentValue)
    {
      RhinoApp.WriteLine("  Rasterized drawing is SKIPPED, so expect parts of the canvas to be missing.");
    }

    // Forces a repaint so the change of renderer shows at once.
    canvas.Invalidate();
    return Result.Success;
  }
}
