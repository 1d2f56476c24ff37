/*
 * Grasshopper 2 components for the Surface > Analysis category. Each one reads a surface-like
 * input and computes measurements or derived geometry from it. AddInputs and AddOutputs fix the
 * parameter order, and Process reads and writes by those same indices, so the two must stay in
 * step. Most classes convert the raw input through SurfaceBroker, while SurfacePlanarity and
 * SurfaceUVDirections go through a surface assistant instead. Failures are reported through
 * access.AddError, usually followed by an early return that leaves outputs unset. The classes
 * share no state; each has a Nomen-building default constructor and an IReader constructor that
 * hands the reader to the base.
 */
using System;
using Rhino.Geometry;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using IReader = GrasshopperIO.IReader;
using IWriter = GrasshopperIO.IWriter;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;

namespace SurfaceComponents.Analysis
{
  /// <summary>
  /// Computes a geodesic between two loci. It works in the surface's own (u,v) parameter space
  /// rather than on world points.
  /// </summary>
  [Grasshopper2.Author("ObleDor")]
  [GrasshopperIO.IoId("00000000-5aae-471b-9ba6-e098bf15a15c")]
  public sealed class SurfaceGeodesic : Component
  {
    public SurfaceGeodesic() : base(new Nomen("Surface Geodesic", "Find the shortest curve connecting two points on a surface.", "Surface", "Analysis", 19, Rank.Normal)) { }
    public SurfaceGeodesic(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf", "Underlying surface for geodesic curve.");
      inputs.AddSurfaceLocus("Start", "Pa", "Geodesic start point.");
      inputs.AddSurfaceLocus("End", "Pb", "Geodesic end point.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Geodesic curve.");
      outputs.AddNumber("Length", "Ln", "Length of geodesic curve.");
    }

    protected override void Process(IDataAccess access)
    {
      // The surface input is read as a plain object because it may hold several surface-like
      // kinds; SurfaceBroker.ToSurface narrows it and returns null plus a message when it cannot.
      access.GetItem(0, out object value);
      access.GetItem(1, out SurfaceLocus start);
      access.GetItem(2, out SurfaceLocus end);

      var surface = SurfaceBroker.ToSurface(value, out var message);
      if (surface == null) { access.AddError("Unsupported Surface", message); return; }

      // Each locus is resolved against the converted surface to get (u,v) for the start and (s,t)
      // for the end; a locus that cannot be matched stops processing before any output is set.
      if (!start.ResolveToParameter(surface, out double u, out double v)) { access.AddError("Invalid Locus", "Geodesic start point can not be matched to the surface."); return; }
      if (!end.ResolveToParameter(surface, out double s, out double t)) { access.AddError("Invalid Locus", "Geodesic end point can not be matched to the surface."); return; }

      // ShortPath takes both end-points as parameter-space Point2d values with a 0.0001 tolerance,
      // and yields null when no path is found.
      var curve = surface.ShortPath(new Point2d(u, v), new Point2d(s, t), 0.0001);
      if (curve == null) { access.AddError("Geodesic Failure", "Geodesic could not be created between the given end-points."); return; }

      access.SetItem(0, curve);
      // The length uses a fractional tolerance of 1e-6, so it is accurate relative to the curve's
      // size rather than to an absolute distance.
      access.SetItem(1, curve.GetLength(1e-6));
    }
  }

  [Grasshopper2.Author("ObleDor")]
  [GrasshopperIO.IoId("00000000-d6d6-489c-b241-9f7615023ae0")]
  public sealed class SurfaceInnermostPoint : Component
  {
    public SurfaceInnermostPoint() : base(new Nomen("Surface Innermost Point", "Find the innermost point on a surface interior.", "Surface", "Analysis", 20, Rank.Normal)) { }
    public SurfaceInnermostPoint(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf", "Surface for innermost point search.");
      inputs.AddNumber("Precision", "Pr", "Optional precision of the search. If omitted, the search will be accurate to within 1% of the surface size.", requirement: Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Point", "Pt", "Point on surface furthest away from all edges.");
      outputs.AddSurfaceLocus("Locus", "Lc", "Surface locus furthest away from all edges.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object value);

      Brep brep = null;
      // CastOrConvert reports which kind the input is and fills only the matching out variable.
      // Every accepted kind is turned into a Brep so the search below has a single code path.
      switch (SurfaceBroker.CastOrConvert(value, out var surface, out var b, out var subd))
      {
        case SurfaceLikeType.Surf:
          brep = surface.ToBrep();
          break;

        case SurfaceLikeType.Brep:
          brep = b;
          break;

        case SurfaceLikeType.SubD:
          // A multi-face SubD is rejected before conversion, since the search below only looks at
          // the first face.
          if (subd.Faces.Count > 1) { access.AddError("Invalid Input", "This component only works on single-face surfaces."); return; }
          brep = subd.ToBrep(SubDToBrepOptions.DefaultPacked);
          break;

        default:
          access.AddError($"The '{access.NameIn(0)}' input does not contain known data.", $"Data of type '{Grasshopper2.Types.Naming.Format(value.GetType())}' is not a recognised kind of surface.");
          return;
      }

      // Checked again after conversion because a Brep input, or a surface turned into a Brep, can
      // also carry several faces.
      if (brep.Faces.Count > 1) { access.AddError("Invalid Input", "This component only works on single-face surfaces."); return; }

      // Without a precision input, the default is 1% of the bounding box diagonal; a flat 10 by 10
      // surface has a diagonal of about 14.14, giving a precision of about 0.1414.
      if (!access.GetItem(1, out double precision))
        precision = brep.GetBoundingBox(true).Diagonal.Length * 0.01;

      Point2d uv = default;
      // PointOnInterior returns the world point and writes the matching (u,v) in the face's own
      // parameter domain.
      var point = brep.Faces[0].PointOnInterior(precision, out uv);
      // Both parameters are mapped into 0..1 so the locus is independent of the face domain; with
      // a U domain of [2,6], u = 3 becomes 0.25.
      uv.X = brep.Faces[0].Domain(0).NormalizedParameterAt(uv.X);
      uv.Y = brep.Faces[0].Domain(1).NormalizedParameterAt(uv.Y);

      access.SetItem(0, point);
      access.SetItem(1, SurfaceLocus.FromNormalised(uv, 0));
    }
  }

  [Grasshopper2.Author("ObleDor")]
  [GrasshopperIO.IoId("00000000-2787-4703-8b0d-9b6d5123a7c6")]
  public sealed class SurfaceIsoCurves : Component
  {
    /// <summary>
    /// Extracts the U and V isocurves through a locus. On Breps the trim-aware variant is used, so
    /// only pieces inside the trims are returned.
    /// </summary>
    public SurfaceIsoCurves() : base(new Nomen("Surface Isocurves", "Extract the surface isocurves coincident with a given locus. The isocurves will be limited to the interior of trimmed surfaces.", "Surface", "Analysis", 19, Rank.Normal)) { }
    public SurfaceIsoCurves(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf", "Surface for isocurve extraction in the U and V directions.");
      inputs.AddSurfaceLocus("Locus", "Lc", "Surface locus.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("U Curve", "Cu", "Curve through the locus in the surface U direction.");
      outputs.AddCurve("V Curve", "Cv", "Curve through the locus in the surface V direction.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object value);
      access.GetItem(1, out SurfaceLocus locus);

      var style = SurfaceBroker.CastOrConvert(value, out var surface, out var brep, out var subd);

      switch (style)
      {
        case SurfaceLikeType.Surf:
          // IsoCurve direction 0 runs along U at a fixed V, so the U curve uses sv and the V curve
          // uses su; the same crossing applies in the Brep case below.
          if (!locus.ResolveToParameter(surface, out double su, out double sv)) { access.AddError("Invalid Locus", "Locus could not be resolved."); return; }

          access.SetItem(0, surface.IsoCurve(0, sv));
          access.SetItem(1, surface.IsoCurve(1, su));

          break;

        case SurfaceLikeType.Brep:
          if (!locus.ResolveToParameter(brep, out double bu, out double bv, out int index)) { access.AddError("Failed Locus", "Surface locus cannot be resolved to a valid face (u,v) coordinate."); return; }

          var face = brep.Faces[index];
          // A trimmed face can split one isocurve into several pieces, and the result may be null.
          // The loops below keep only the piece that passes through the locus.
          var ucurves = face.TrimAwareIsoCurve(0, bv); // Faces get 'locked' to the parameter of the locus.
          var vcurves = face.TrimAwareIsoCurve(1, bu);
          Curve ucurve = null, vcurve = null;

          if (ucurves != null)
          {
            foreach (var c in ucurves)
            {
              var d = c.Domain;
              // The domain is widened by 1e-6 on each side so a locus sitting on a trim boundary
              // still matches. A piece spanning [0.5, 1.0] accepts bu = 1.0000005.
              d = new Interval(d.Min - 1e-6, d.Max + 1e-6);

              if (d.IncludesParameter(bu)) { ucurve = c; break; }
            }
          }

          if (vcurves != null)
          {
            foreach (var c in vcurves)
            {
              var d = c.Domain;
              d = new Interval(d.Min - 1e-6, d.Max + 1e-6);

              if (d.IncludesParameter(bv)) { vcurve = c; break; }
            }
          }

          // If no piece contained the parameter, or the list was null, a null curve is written for
          // that direction.
          access.SetItem(0, ucurve);
          access.SetItem(1, vcurve);

          break;

        // Any other kind returned by CastOrConvert has no case here, so it produces neither output
        // nor error.
        case SurfaceLikeType.SubD:
          access.AddError("Invalid Input", "SubDs do not have U and V domains and can therefore not be used as an input.");

          break;
      }
    }
  }

  [Grasshopper2.Author("ObleDor")]
  [GrasshopperIO.IoId("00000000-35e9-4b1b-9190-257d8025f898")]
  public sealed class SurfaceKnotVectors : Component
  {
    public SurfaceKnotVectors() : base(new Nomen("Surface Knot Vectors", "Extract the knot vectors of a NURBS surface.", "Surface", "Analysis", 20, Rank.Normal)) { }
    public SurfaceKnotVectors(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Non-NURBS inputs are converted to NURBS before extraction, as the input description warns.
      inputs.AddSurface("Surface", "Sf", "Surface for knot vector extraction. Note that if this surface is of a type other than NURBS, it does not have intrinsic knot vectors. Automatic conversion into NURBS data will allow this component to output values, but those values do not necessarily say anything useful about the original surface.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("U Knots", "Ku", "Knot vector in the surface U direction.", access: Access.Twig);
      outputs.AddNumber("V Knots", "Kv", "Knot vector in the surface V direction.", access: Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object value);

      // ToNurbsSurface converts any accepted surface kind. An error text is reported when present,
      // and knots are written whenever a NURBS surface came back, even alongside an error.
      var nurbs = SurfaceBroker.ToNurbsSurface(value, out var warning, out var error);

      if (!string.IsNullOrWhiteSpace(error)) access.AddError($"The '{access.NameIn(0)}' input contains invalid data.", error);
      if (nurbs != null)
      {
        access.SetTwig(0, ToArray(nurbs.KnotsU));
        access.SetTwig(1, ToArray(nurbs.KnotsV));
      }
    }

    /// <summary>
    /// Copies the knot list into a plain array so it can be written as a twig. An empty knot list
    /// gives an empty array.
    /// </summary>
    public static double[] ToArray(Rhino.Geometry.Collections.NurbsSurfaceKnotList knots)
    {
      var result = new double[knots.Count];

      for (int i = 0; i < knots.Count; i++) result[i] = knots[i];

      return result;
    }
  }

  [Grasshopper2.Author("EvvaLia")]
  [GrasshopperIO.IoId("00000000-ea67-460a-a3ae-c859b75cd619")]
  public sealed class SurfacePlanarity : Component, IPinCushion
  {
    public SurfacePlanarity() : base(new Nomen("Surface Planarity", "Determine the planarity of a surface.", "Surface", "Analysis", 20, Rank.Normal)) { }
    public SurfacePlanarity(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default input is a 4 by 4 planar patch on WorldXY, centred on the origin.
      var defs = new PlaneSurface(Plane.WorldXY, new Interval(-2, 2), new Interval(-2, 2));

      inputs.AddSurface("Surface", "Sf", "Surface to examine.").Set(defs);
      inputs.AddNumber("Tolerance", "Tl", "Optional planarity tolerance. If omitted, the absolute tolerance pin is used.", new UiNumber(4, 0, 0, 0.1m), requirement: Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Planarity State", "Is", "True if the surface is planar.");
      outputs.AddPlane("Plane", "Pl", "Plane which approximates the surface.");
    }

    /// <summary>
    /// Declares the absolute tolerance pin as the only pin this component supports.
    /// </summary>
    System.Collections.Generic.IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return AbsoluteTolerancePin.Id; } }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithSurfaceAssistant(0, out var surface, out var assistant);

      // An explicit tolerance input takes priority; otherwise the tolerance comes from
      // access.GetTolerance.
      if (!access.GetItem(1, out double tolerance))
        access.GetTolerance(out tolerance);

      Plane plane = default;
      double error = default;
      // IsPlanar supplies the fitted plane and a deviation. The planarity output is decided by
      // comparing that deviation to the tolerance, so a deviation of 0.002 against a tolerance of
      // 0.01 gives true.
      assistant.IsPlanar(surface, out plane, out error);

      access.SetItem(0, error <= tolerance);
      access.SetItem(1, plane);
    }
  }

  [Grasshopper2.Author("ObleDor")]
  [GrasshopperIO.IoId("00000000-5edf-4794-931f-97b75978698e")]
  public sealed class SurfacePointCount : Component
  {
    public SurfacePointCount() : base(new Nomen("Surface Point Count", "Extract the U and V control-point count of a surface.", "Surface", "Analysis", 20, Rank.Normal)) { }
    public SurfacePointCount(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf", "Surface for control point count. Note that if this surface is of a type other than NURBS, it may not have intrinsic control points. Automatic conversion into NURBS data will allow this component to output values, but those values do not necessarily say anything useful about the original surface.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("U Count", "Nu", "Number of control points in the surface U direction.");
      outputs.AddInteger("V Count", "Nv", "Number of control points in the surface V direction.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object value);

      // The counts are the control-point grid sizes of the converted NURBS surface, so non-NURBS
      // inputs report the grid of their conversion.
      var nurbs = SurfaceBroker.ToNurbsSurface(value, out var warning, out var error);

      if (!string.IsNullOrWhiteSpace(error)) access.AddError($"The '{access.NameIn(0)}' input contains invalid data.", error);
      if (nurbs != null)
      {
        access.SetItem(0, nurbs.Points.CountU);
        access.SetItem(1, nurbs.Points.CountV);
      }
    }
  }

  [Grasshopper2.Author("ObleDor")]
  [GrasshopperIO.IoId("00000000-5b39-45c0-8ebb-c2437985c63f")]
  public sealed class SurfaceTrimDomains : Component
  {
    /// <summary>
    /// Lists the parameter intervals inside the trims along the two isocurves through a locus. It
    /// also gives the index of the interval nearest to the locus in each direction.
    /// </summary>
    public SurfaceTrimDomains() : base(new Nomen("Surface Interior Domains", "Extract the domains on the interior of a natural or trimmed surface, starting at a given locus.", "Surface", "Analysis", 20, Rank.Normal)) { }
    public SurfaceTrimDomains(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf", "Surface for domain extraction in the U and V directions.");
      inputs.AddSurfaceLocus("Locus", "Lc", "Surface locus.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("U Domains", "Du", "Parameter domains in the surface U direction.", access: Access.Twig);
      outputs.AddInteger("Nearest U", "Nu", "Index of interior U domain nearest to the given locus.");
      outputs.AddInterval("V Domains", "Dv", "Parameter domains in the surface V direction.", access: Access.Twig);
      outputs.AddInteger("Nearest V", "Nv", "Index of interior V domain nearest to the given locus.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object value);
      access.GetItem(1, out SurfaceLocus locus);

      var style = SurfaceBroker.CastOrConvert(value, out var surface, out var brep, out var subd);

      switch (style)
      {
        case SurfaceLikeType.Surf:
          if (locus.IndexCount > 0)
          {
            if (locus.IndexAt(0) >= 0)
            {
              access.AddError("Invalid Locus", "The surface locus face index does not point to a valid face.");
              return;
            }
          }
          
          // An untrimmed surface has exactly one interval per direction, namely its full domain,
          // so the nearest index is always 0.
          access.SetTwig(0, new[] { surface.Domain(0) });
          access.SetItem(1, 0);
          access.SetTwig(2, new[] { surface.Domain(1) });
          access.SetItem(3, 0);

          break;

        case SurfaceLikeType.Brep:
          // Resolving against a Brep also yields the face index, so the intervals come from the
          // face the locus lies on.
          if (!locus.ResolveToParameter(brep, out double bu, out double bv, out int index)) { access.AddError("Failed Locus", "Surface locus cannot be resolved to a valid face (u,v) coordinate."); return; }

          var face = brep.Faces[index];
          // U intervals are measured along the isocurve at constant bv, so they span U and are
          // compared against bu below; the V intervals are taken at constant bu and use bv.
          var uIntervals = face.TrimAwareIsoIntervals(0, bv); // Faces get 'locked' to the parameter of the locus.
          var vIntervals = face.TrimAwareIsoIntervals(1, bu);

          // Get nearest intervals.
          var umin = new Grasshopper2.Maths.MinimumSearch<int>();
          var vmin = new Grasshopper2.Maths.MinimumSearch<int>();

          // Seeding with positive infinity paired with -1 makes -1 the reported index when an
          // interval list is empty.
          umin.Consider(double.PositiveInfinity, -1);
          vmin.Consider(double.PositiveInfinity, -1);

          for (int i = 0; i < uIntervals.Length; i++)
          {
            // An interval containing the parameter gets a distance of -1, below any real distance,
            // so it wins and the loop stops there.
            if (uIntervals[i].IncludesParameter(bu))
            {
              // Overlaps
              umin.Consider(-1, i);

              break;
            }
            else
            {
              // Determine least distance to the interval.
              double distance = Math.Min(Math.Abs(uIntervals[i].Min - bu), Math.Abs(uIntervals[i].Max - bu));
              umin.Consider(distance, i);
            }
          }

          for (int i = 0; i < vIntervals.Length; i++)
          {
            if (vIntervals[i].IncludesParameter(bv))
            {
              // Overlaps
              vmin.Consider(-1, i);

              break;
            }
            else
            {
              // Determine least distance to the interval.
              double distance = Math.Min(Math.Abs(vIntervals[i].Min - bv), Math.Abs(vIntervals[i].Max - bv));
              vmin.Consider(distance, i);
            }
          }

          access.SetTwig(0, uIntervals);
          // umin.Instance is the index paired with the smallest distance considered, or -1 if only
          // the seed was considered.
          access.SetItem(1, umin.Instance);
          access.SetTwig(2, vIntervals);
          access.SetItem(3, vmin.Instance);

          break;

        case SurfaceLikeType.SubD:
          access.AddError("Invalid Input", "SubDs do not have trims or U and V domains and can therefore not be used as an input.");

          break;
      }
    }
  }

  [Grasshopper2.Author("ObleDor")]
  [GrasshopperIO.IoId("00000000-8f54-4a06-b3d2-232918883e23")]
  public sealed class SurfaceUVDirections : Component
  {
    public SurfaceUVDirections() : base(new Nomen("Surface UV Directions", "Compute the U and V directions at a surface locus.", "Surface", "Analysis", 3, Rank.Normal)) { }
    public SurfaceUVDirections(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Defaults are a tube on WorldXY and a locus at the normalised centre (0.5, 0.5), so the
      // component gives output with no wiring.
      inputs.AddSurface("Surface", "Sf", "Surface to evaluate.").Set(new Tube(Plane.WorldXY, 6, 1, 3));
      inputs.AddSurfaceLocus("Locus", "Lc", "Evaluation locus.").Set(SurfaceLocus.FromNormalised(new Point2d(0.5, 0.5)));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("U Direction", "U", "Vector pointing along surface U direction.");
      outputs.AddVector("V Direction", "V", "Vector pointing along surface V direction.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithSurfaceAssistant(0, out var surface, out var assistant);
      access.GetItem(1, out SurfaceLocus location);

      // The position is evaluated before the direction check; it is used only as anchor metadata
      // on the output vectors.
      var pos = assistant.EvaluatePosition(surface, location);

      Vector3d u = default, v = default;
      // EvaluateUV returns false when the assistant cannot give U and V directions here, and the
      // outputs stay unset.
      if (!assistant.EvaluateUV(surface, location, out u, out v)) { access.AddError("Unsupported Surface", "The U and V directions could not be determined for this surface at this locus."); return; }

      // Each vector is wrapped with the evaluated position under the Display.Anchor metadata key,
      // so the vector carries its surface point alongside it.
      access.SetPear(0, Grasshopper2.Data.Garden.Pear(u, Grasshopper2.Data.Meta.MetaData.Empty.Add(Grasshopper2.Data.Meta.StandardNames.Display.Anchor, pos)));
      access.SetPear(1, Grasshopper2.Data.Garden.Pear(v, Grasshopper2.Data.Meta.MetaData.Empty.Add(Grasshopper2.Data.Meta.StandardNames.Display.Anchor, pos)));
    }
  }
}
