using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace CurveComponents.Analysis
{
  /// <summary>
  /// Gallery component for <see cref="Curve.TryGetArc(out Arc, double)"/>.
  /// </summary>
  [IoId("00000000-c90d-4eb2-af8b-9a4360749283")]
  [Author("ObleDor")]
  public sealed class ResolveCircularArc : Component
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ResolveCircularArc"/> class.
    /// </summary>
    public ResolveCircularArc() : base(new Nomen("Resolve Arc", "Determine whether a curve is a circular arc.", "Curve", "Analysis", 3, Rank.Normal))
    {
    }

    /// <summary>
    /// Deserialising constructor. Do not use.
    /// </summary>
    public ResolveCircularArc(GrasshopperIO.IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Add inputs to the component.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      var i1 = inputs.AddCurve("Curve", "Cr", "Potentially circular arc.", Access.Item, Requirement.MustExist);
      // The default input is a unit-radius arc in world XY spanning one radian.
      i1.Set(new Arc(Plane.WorldXY, 1.0, 1.0).ToNurbsCurve());
    }

    /// <summary>
    /// Add outputs to the component.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Arc State", "As", "True if the curve is a circular arc.", Access.Item);
      outputs.AddArc("Arc", "Ar", "Analytic arc coincident with curve, if there is any.", Access.Item);
    }

    /// <summary>
    /// Process data. This happens when inputs are set and the component solution expires.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Retrieve input data.
      access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
      var rcurve = assistant.ConvertToRhinoCurve(curve);
      if (rcurve is null)
      {
        access.AddError("Unknown curve type.", "Curve value could not be converted into a Rhino compliant curve.");
        return;
      }

      // Process.
      double tol = Rhino.RhinoMath.ZeroTolerance;
      var rescode = rcurve.TryGetArc(out var rarc, tol) ? 0 : -1;

      // Set output data
      access.SetItem(0, rescode is not -1);
      // The arc output is set only when the returned arc is valid, whatever the test reported.
      if (rarc.IsValid)
      {
        access.SetItem(1, rarc);
      }
    }
  }
}
