using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace CurveComponents.Analysis
{
  /// <summary>
  /// Component which finds the intra-span cusps of a curve.
  /// </summary>
  [IoId("00000000-fe4d-45ac-8415-6a9394bc64a7")]
  [Author("ObleDor")]
  public sealed class FindCusps : Component
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FindCusps"/> class.
    /// </summary>
    public FindCusps() : base(new Nomen("Cusp Test", "Find the intra-span cusps of a curve.", "Curve", "Analysis", 5, Rank.Hidden))
    {
    }

    /// <summary>
    /// Deserialising constructor. Do not use.
    /// </summary>
    public FindCusps(GrasshopperIO.IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Add inputs to the component.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cr", "Curve to analyse.", Access.Item, Requirement.MustExist);
    }

    /// <summary>
    /// Add outputs to the component.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurveLocus("Loci", "Lc", "Loci of all curve cusps.", Access.Twig);
      outputs.AddDot("Dots", "Dt", "Text dots at all cusps", Access.Twig);
    }

    /// <summary>
    /// Process data. This happens when inputs are set and the component solution expires.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curve, out var assistant);

      // Compute cusp parameters.
      var cusps = assistant.ConvertToNurbsCurve(curve).FindCusps().ToArray();

      // Build output items
      var loci = new CurveLocus[cusps.Length];
      var dots = new TextDot[cusps.Length];

      // Loci and dots share one index, so both outputs always have the same count and order; an
      // empty cusp array gives two empty twigs.
      for (var i = 0; i < cusps.Length; i++)
      {
        loci[i] = CurveLocus.FromParameter(cusps[i]);
        // The position is evaluated on the original curve, not on the NURBS copy, at the same cusp
        // parameter.
        var pt = assistant.EvaluatePosition(curve, cusps[i]);
        dots[i] = new TextDot("C", pt);
      }

      // Store in output parameters
      access.SetTwig(0, loci);
      access.SetTwig(1, dots);
    }
  }
}
