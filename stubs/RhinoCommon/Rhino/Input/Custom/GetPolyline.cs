// Stand-in for the host SDK: Rhino.Input.Custom.GetPolyline, asks for the points of a polyline, one
// prompt each, until Enter is given after the second point.
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetPolyline
  {
    public GetPolyline() { }

    public string FirstPointPrompt { get; set; } = "Start of polyline";
    public string SecondPointPrompt { get; set; } = "Next point of polyline";
    public string ThirdPointPrompt { get; set; } = "Next point of polyline";
    public string FourthPointPrompt { get; set; } = "Next point of polyline";

    public Result Get(out Polyline polyline)
    {
      polyline = null;
      var points = new Polyline();
      while (true)
      {
        string prompt = points.Count switch
        {
          0 => FirstPointPrompt,
          1 => SecondPointPrompt,
          2 => ThirdPointPrompt,
          _ => FourthPointPrompt
        };
        var rc = RhinoGet.GetPoint(prompt, points.Count >= 2, out var point);
        if (rc == Result.Nothing)
          break;
        if (rc != Result.Success)
          return rc;
        points.Add(point);
      }
      polyline = points;
      return Result.Success;
    }
  }
}
