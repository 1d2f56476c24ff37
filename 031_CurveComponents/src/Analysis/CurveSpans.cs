/*
 * Lists the parameter domains of a curve's spans and the parameters where one span meets the next.
 * For n spans there are n + 1 transitions: the start of the first span followed by the end of each
 * span.
 */
using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace CurveComponents.Analysis;

[IoId("00000000-db0c-4bbb-8479-afb8471fb3d8")]
[Author("ObleDor")]
public sealed class CurveSpans
  : Component
{
  public CurveSpans()
    : base(new Nomen("Curve Spans", "Find the domains of all the spans that make up a curve.", "Curve", "Analysis", 5, Rank.Vital))
  {
  }

  public CurveSpans(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve to examine.", Access.Item, Requirement.MustExist)
      .Set(new Circle(Plane.WorldXY, 1.0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInterval("Span Domains", "Sp", "Domains of all spans.", Access.Twig);
    outputs.AddCurveLocus("Span Transitions", "Tr", "Transition parameters between all spans.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var curve, out var curveAssistant);

    var spans = curveAssistant.GetSpans(curve);
    // For spans [0,1] and [1,2], the array becomes loci 0, 1, 2. Each span's T1 serves as the
    // boundary it shares with the following span.
    var transitionsArray = new CurveLocus[spans.Length + 1];
    transitionsArray[0] = (CurveLocus)spans[0].T0;
    for (var i = 0; i < spans.Length; i++)
    {
      transitionsArray[i + 1] = (CurveLocus)spans[i].T1;
    }

    access.SetTwig(0, spans); // Times
    access.SetTwig(1, transitionsArray); // Transitions
  }
}
