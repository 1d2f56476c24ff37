// Stand-in for the host SDK: Rhino.Input.Custom.GetLine, asks for the two ends of a line.
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetLine
  {
    public GetLine() { }

    public bool AcceptZeroLengthLine { get; set; } = true;
    public string FirstPointPrompt { get; set; } = "Start of line";
    public string MidPointPrompt { get; set; } = "Middle of line";
    public string SecondPointPrompt { get; set; } = "End of line";

    /// <summary>The prompts here ask for two points only; the other ways of drawing a line are not offered.</summary>
    public void EnableAllVariations(bool enable) { }

    public Result Get(out Line line)
    {
      line = Line.Unset;
      var rc = RhinoGet.GetPoint(FirstPointPrompt, false, out var from);
      if (rc != Result.Success)
        return rc;
      while (true)
      {
        rc = RhinoGet.GetPoint(SecondPointPrompt, false, out var to);
        if (rc != Result.Success)
          return rc;
        if (AcceptZeroLengthLine || from.DistanceTo(to) > 0.0)
        {
          line = new Line(from, to);
          return Result.Success;
        }
      }
    }
  }
}
