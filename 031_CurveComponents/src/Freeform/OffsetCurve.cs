/*
 * Offsets a curve by a distance within a plane, using either a supplied plane or one deduced from
 * the curve. Each of the two components only reads its style inputs, then hands its own input
 * indices to the shared PerformOffset routine. The obsolete one first maps Rhino's corner style to
 * the local style enum, and ToCornerStyle maps it back. PerformOffset projects a copy of the curve
 * onto the plane, picks a side point from the curve's bounds and calls Rhino's offset. It outputs
 * either all results or only the longest, depending on the output's access. Both components offer
 * absolute and angular tolerance pins.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  /// <summary>
  /// G2 curve component to offset a curve in a specified plane.
  /// </summary>
  [IoId("00000000-EB25-4796-ACA2-2FDB22B46102")]
  [Author("ObleDor")]
  public sealed class OffsetCurve : ModularComponent, IPinCushion
  {
    public OffsetCurve()
      :base (new Nomen("Offset Curve", "Offset a curve in a plane.",
                       "Curve", "Freeform", slot:5,
                       rank:Rank.Normal))
    { }

    public OffsetCurve(IReader reader) : base(reader) { }

    protected override void AddInputs(ModularInputAdder inputs)
    {
       // The default arc spans 4 radians on a unit circle in world XY.
       var arc = new Arc(plane:Plane.WorldXY, radius:1.0, angleRadians:4.0);
       inputs.RegularAdder.AddCurve("Curve", "Cr", "Curve to offset.").Set(arc);

       inputs.RegularAdder.AddNumber("Distance", "Ds", "Offset distance.").Set(0.5);
       inputs.RegularAdder.AddEnum("Style", "St", "Offset style to use.",
                                   initial:OffsetStyle.Round);
       // The cap style starts at the enum's first value.
       inputs.RegularAdder.AddEnum<CurveOffsetEndStyle>("Cap", "Cp", "Cap shapes at open offset ends.", default);

       // The hidden plane becomes input 4, which is the index Process passes as the plane input.
       AddHiddenPlane(inputs);
    }

    internal static void AddHiddenPlane(ModularInputAdder inputs)
    {
      // The plane may be missing, in which case PerformOffset deduces one from the curve.
      var opts = inputs.AddHiddenPlane("Plane", code:"Pl", info:"Optional offset plane.",
                                       category:"Other", colour:OpenColor.Blue4,
                                       access:Access.Item,
                                       requirement:Requirement.MayBeMissing);

      opts.CustomValues.Set("__icon", "OffsetPlane");
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      // Twig access lets every offset piece be output together rather than only the longest.
      outputs.RegularAdder.AddCurve("Curve", "Cr", "Offset curve.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(2, out OffsetStyle cornerStyle);
      access.GetItem(3, out CurveOffsetEndStyle caps);
      // Inputs 0, 1 and 4 are curve, distance and the hidden plane; the styles were read from 2
      // and 3.
      PerformOffset(access, 0,1,4, cornerStyle, caps);
    }

    /// <summary>
    /// Loose has no case here and falls back to Sharp; looseness is passed to the offset call as a
    /// separate flag.
    /// </summary>
    internal static CurveOffsetCornerStyle ToCornerStyle(OffsetStyle style)
    {
      switch(style)
      {
        case OffsetStyle.Segment:
          return CurveOffsetCornerStyle.None;
        case OffsetStyle.Sharp:
          return CurveOffsetCornerStyle.Sharp;
        case OffsetStyle.Chamfer:
          return CurveOffsetCornerStyle.Chamfer;
        case OffsetStyle.Round:
          return CurveOffsetCornerStyle.Round;
        case OffsetStyle.Smooth:
          return CurveOffsetCornerStyle.Smooth;
      }

      return CurveOffsetCornerStyle.Sharp;
    }

    /// <summary>
    /// This never yields Loose, so callers that go through this mapping always get a non-loose
    /// offset.
    /// </summary>
    internal static OffsetStyle ToOffsetStyle(CurveOffsetCornerStyle style)
    {
      switch(style)
      {
        case CurveOffsetCornerStyle.None:
          return OffsetStyle.Segment;
        case CurveOffsetCornerStyle.Sharp:
          return OffsetStyle.Sharp;
        case CurveOffsetCornerStyle.Chamfer:
          return OffsetStyle.Chamfer;
        case CurveOffsetCornerStyle.Round:
          return OffsetStyle.Round;
        case CurveOffsetCornerStyle.Smooth:
          return OffsetStyle.Smooth;
      }

      return OffsetStyle.Sharp;
    }

    /// <summary>
    /// Uses the supplied plane if there is one, otherwise the curve's own plane. It then moves the
    /// origin 100 units below the curve's bounds in plane coordinates; for example, a bounds
    /// minimum of (2,3) puts the origin at plane point (-98,-97).
    /// </summary>
    internal static bool FindOffsetPlane(IDataAccess access, int index, Curve curve, out Plane plane)
    {
      if(!access.GetItem(index, out plane))
      {
        if(!curve.TryGetPlane(out plane) || !plane.IsValid)
        {
          access.AddError("Non-planar Input", "Input curve does not have a clear plane. You must specify one yourself.");
          return false;
        }
      }
      //Find min/max so we can project onto the preferred plane (which may not pass through the curve)
      var bounds = curve.GetBoundingBox(plane);
      plane.Origin = plane.PointAt(bounds.Min.X - 100, bounds.Min.Y - 100);
      return true;
    }

    internal static void PerformOffset(IDataAccess access, int curveInput, int distanceInput, int planeInput,
                                       OffsetStyle style, CurveOffsetEndStyle caps)
    {
      access.GetItemWithCurveAssistant(curveInput, out object? objCurve, out var curveAsst);
      access.GetItem(distanceInput, out double distance);
      // A near-zero distance returns the input unchanged, either as a single item or as a
      // one-element twig to suit the output's access.
      if(Math.Abs(distance) < 1e-32)
      {
        if(access.AccessOut(index:0) == Access.Item)
          access.SetItem(0, objCurve);
        else
          access.SetTwig(0, new[] { objCurve });
        return;
      }

      //Return an error if we can't deduce a valid plane
      access.GetTolerance(out double absTol);
      // Both tolerances come from the pins listed in SupportedPins and are passed to the offset
      // call.
      Angle angTol = default;
      access.GetTolerance(out angTol);

      double deviation = 0.0;
      // Without a supplied plane, the curve assistant's best-fit plane is used, and an invalid one
      // stops the solution with an error.
      if(!access.GetItem(planeInput, out Plane plane))
      {
        curveAsst.IsPlanar(objCurve, out plane, out deviation);
        if(!plane.IsValid)
        {
          access.AddError("Non-planar Input", "Input curve does not have a clear plane. You must specify one yourself.");
          return;
        }
      }

      //Convert to a sensible, curve, project it onto the plane, and get the bounds
      var rhinoCurve = curveAsst.ConvertToRhinoCurve(objCurve);
      if(rhinoCurve is null)
      {
        access.AddError("Invalid Curve", "Curve input could not be converted into a valid Rhino-compliant curve.");
        return;
      }

      // The converted curve is copied before being flattened onto the plane, so the projection
      // cannot change the object it came from.
      rhinoCurve = rhinoCurve.DuplicateCurve();
      rhinoCurve.Transform(Transform.PlanarProjection(plane));
      var bounds = rhinoCurve.GetBoundingBox(plane);

      //Find a good direction point
      Point3d direction;
      // For a closed curve, a point beyond the maximum corner of its bounds lies outside it and
      // marks the side.
      if(rhinoCurve.IsClosed)
        direction = plane.PointAt(bounds.Max.X + 10, bounds.Max.Y + 10);
      else
      {
        // For an open curve, the midpoint is pushed away from the bounds centre by the bounds
        // diagonal. For a straight line from (0,0) to (4,0) the midpoint equals the centre, so
        // normal × tangent (+Y) is used instead, giving (2,4).
        direction = rhinoCurve.PointAtNormalizedLength(0.5);
        var instDir = direction - plane.PointAt(0.5 * bounds.Min.X + 0.5 * bounds.Max.X,
                                                0.5 * bounds.Min.Y + 0.5 * bounds.Max.Y);
        if(instDir.Length <= absTol)
        {
          rhinoCurve.NormalizedLengthParameter(0.5, out double midT);
          instDir = Vector3d.CrossProduct(plane.Normal, rhinoCurve.TangentAt(midT));
        }
        instDir.Unitize();
        direction += instDir * bounds.Diagonal.Length;
      }

      var corners = ToCornerStyle(style);
      // The loose flag is only true for the Loose style, which ToCornerStyle has mapped to Sharp
      // corners.
      var results = rhinoCurve.Offset(direction, plane.Normal, distance, absTol, angTol.Radians,
                                      style == OffsetStyle.Loose, corners, caps);
      if(results.IsNullOrEmpty())
      {
        access.AddError("Invalid inputs.", "This combination of inputs does not yield a valid offset result.");
        return;
      }

      // Only an item output needs a single curve; the longest result by length replaces the first
      // entry.
      if(access.AccessOut(index:0) == Access.Item)
      {
        if(results.Length > 1)
        {
          access.AddWarning("Ambiguous inputs.","This combination of inputs yields multiple results, " +
                                                "of which only the longest will be kept.");
          var search = new MaximumSearch<Curve>();
          foreach(var c in results)
            search.Consider(c.GetLength(), c);
          results[0] = search.Instance;
        }

        access.SetItem(0, results[0]);
      }
      else
        access.SetTwig(0, results);
    }
  }

  /// <summary>
  /// The plane is input 2 here, and the corner style uses Rhino's enum, which is converted to the
  /// local style enum before the shared routine runs. Its output is declared with item access, so
  /// multiple results are reduced to the longest.
  /// </summary>
  [Obsolete]
  [IoId("00000000-906B-42F9-A4F8-3A4C7670BC9E")]
  [Author("ObleDor")]
  public sealed class OffsetCurve_WithoutLoose : Component, IPinCushion
  {
    public OffsetCurve_WithoutLoose()
      :base (new Nomen("Offset Curve", "Offset a curve in a plane.",
                       "Curve", "Freeform", slot:5,
                       rank:Rank.Normal))
    { }

    public OffsetCurve_WithoutLoose(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var arc = new Arc(plane:Plane.WorldXY, radius:1.0, angleRadians:4.0);
      inputs.AddCurve("Curve",  "Cr", "Curve to offset.").Set(arc);

      inputs.AddNumber("Distance", "Ds", "Offset distance.").Set(0.5);
      inputs.AddPlane   ("Plane",    "Pl", "Optional offset plane.",
                         access:     Access.Item,
                         requirement:Requirement.MayBeMissing);
      inputs.AddEnum<CurveOffsetCornerStyle>("Corner Style", "Cs", "Styling applied to sharp curve corners.",
                                             initial:CurveOffsetCornerStyle.Round);
      inputs.AddEnum<CurveOffsetEndStyle>("End Style", "Es", "Styling applied to open curve ends.", default);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Offset curve.");
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(3, out CurveOffsetCornerStyle cornerStyle);
      access.GetItem(4, out CurveOffsetEndStyle caps);
      OffsetCurve.PerformOffset(access, 0,1,2, OffsetCurve.ToOffsetStyle(cornerStyle), caps);
    }
  }
}
