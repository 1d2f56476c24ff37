using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace CurveComponents.Analysis
{
  /// <summary>
  /// Gallery component for <see cref="Curve.GetConicSectionType"/>.
  /// </summary>
  [IoId("00000000-d4f3-441b-b030-034a8f48fc4a")]
  [Author("ObleDor")]
  public sealed class ResolveConicSection : Component
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ResolveConicSection"/> class.
    /// </summary>
    public ResolveConicSection() : base(new Nomen("Resolve Conic", "Determine whether a curve is a type of conic section.", "Curve", "Analysis", 3, Rank.Normal))
    {
    }

    /// <summary>
    /// Deserialising constructor. Do not use.
    /// </summary>
    public ResolveConicSection(GrasshopperIO.IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Add inputs to the component.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      var i1 = inputs.AddCurve("Curve", "Cr", "Potential conic section.", Access.Item, Requirement.MustExist);
      // The default input is an ellipse in world XY with radii 3 and 2.
      i1.Set(new Ellipse(Plane.WorldXY, 3.0, 2.0).ToNurbsCurve());
    }

    /// <summary>
    /// Add outputs to the component.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddEnum<ConicSectionType>("Type", "Tp", "Type of conic section.", Access.Item);
      outputs.AddPoint("Focus 1", "Fa", "First focal point of conic section, if defined.", Access.Item);
      outputs.AddPoint("Focus 2", "Fb", "Second focal point of conic section, if defined.", Access.Item);
      outputs.AddPoint("Centre", "Ct", "Centre point of conic section, if defined.", Access.Item);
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
      var base_ = rcurve.GetConicSectionType(out var f0, out var f1, out var cen);

      // Set output data
      access.SetItem(0, (int)base_);
      // Undefined foci and centre come back invalid and are left unset, so those outputs stay
      // empty.
      if (f0.IsValid)
      {
        access.SetItem(1, f0);
      }
      if (f1.IsValid)
      {
        access.SetItem(2, f1);
      }
      else if (f0.IsValid)
      {
        // Many shapes (e.g. a circular arc) only have a single known focal point, which is mirrored on input;
        // we do similarly for consistency.
        access.SetItem(2, f0);
      }

      if (cen.IsValid)
      {
        access.SetItem(3, cen);
      }
    }
  }
}
