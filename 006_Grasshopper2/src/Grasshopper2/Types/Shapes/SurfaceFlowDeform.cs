/*
 * Flows geometry from a box onto a surface: a point's position across the box's X and Y intervals
 * picks surface parameters within the U and V domains, and its height through the box becomes an
 * offset along the surface normal scaled by Factor. The deform holds the settings, stores and
 * restores them under fixed keys, checks them in IsValid, and CreateMorph hands them to the
 * private FlowDeform that does the per-point mapping.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using Rhino.Geometry.Morphs;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// Represents a space morph type which maps the contents of a box onto a given surface.
  /// </summary>
  [IoId("00000000-f632-4a8c-9029-c2d40d0cde5e")]
  public sealed class SurfaceFlowDeform : Deform
  {
    public SurfaceFlowDeform(Box source, Surface target, Interval u, Interval v, double factor)
    {
      Source = source;
      Target = target ?? throw new ArgumentNullException(nameof(target));
      Factor = factor;
      U = u;
      V = v;
    }

    /// <summary>
    /// Serialisation constructor
    /// </summary>
    public SurfaceFlowDeform(IReader reader)
    {
      Source = reader.Box("Source");
      // A stored object that isn't a Surface fails here rather than later in the morph.
      Target = reader.CommonObject("Target") as Surface ?? throw new StorableException("Could not deserialise Rhino surface.");
      Factor = reader.Number64("Factor");
      U = reader.Interval("U");
      V = reader.Interval("V");
    }

    /// <summary>
    /// Keys must match those read by the serialisation constructor.
    /// </summary>
    public override void Store(IWriter writer)
    {
      writer.Box("Source", Source);
      writer.CommonObject("Target", Target);
      writer.Number64("Factor", Factor);
      writer.Interval("U", U);
      writer.Interval("V", V);
    }

    public override string ToString() => "Surface Flow";
    public override string? ToStringDetails() => null;

    public override bool IsValid(out string? reasonWhyNot)
    {
      const double tol = 1E-16;
      // Absolute values are tested, so reversed domains and a negative factor pass; only near-zero
      // sizes are rejected, since they would collapse the mapping.
      if (Math.Abs(U.Length) < tol)
      {
        reasonWhyNot = "The U domain should not have a near zero length.";
        return false;
      }
      if (Math.Abs(V.Length) < tol)
      {
        reasonWhyNot = "The V domain should not have a near zero length.";
        return false;
      }
      if (Math.Abs(Factor) < tol)
      {
        reasonWhyNot = "The normal scaling factor should not have a near zero value.";
        return false;
      }
      if (Math.Abs(Source.X.Length) < tol)
      {
        reasonWhyNot = "The source box should not have a near zero width.";
        return false;
      }
      if (Math.Abs(Source.Y.Length) < tol)
      {
        reasonWhyNot = "The source box should not have a near zero depth.";
        return false;
      }
      if (Math.Abs(Source.Z.Length) < tol)
      {
        reasonWhyNot = "The source box should not have a near zero height.";
        return false;
      }
      if (!Source.IsValid)
      {
        reasonWhyNot = "Source box is invalid.";
        return false;
      }
      if (!Target.IsValid)
      {
        reasonWhyNot = "Target surface is invalid.";
        return false;
      }

      reasonWhyNot = null;
      return true;
    }

    public Box Source { get; }
    public Surface Target { get; }
    public double Factor { get; }
    public Interval U { get; }
    public Interval V { get; }

    public override SpaceMorph CreateMorph() => new FlowDeform(Source, Target, U, V, Factor);

    private sealed class FlowDeform : SpaceMorph
    {
      private readonly Box _box;
      private readonly Surface _surface;
      private readonly double _factor;
      private readonly Interval _u;
      private readonly Interval _v;

      public FlowDeform(Box box, Surface surface, Interval u, Interval v, double factor)
      {
        _box = box;
        _surface = surface;
        _factor = factor;
        _u = u;
        _v = v;
      }

      public override Point3d MorphPoint(Point3d point)
      {
        _box.Plane.ClosestParameter(point, out double t_u, out double t_v);

        // DistanceTo is signed, so points below the box plane get a negative offset.
        double dist = _box.Plane.DistanceTo(point);

        // Converts plane coordinates and signed height into fractions of the box intervals; for an
        // X interval of 0 to 10, a coordinate of 2.5 becomes 0.25.
        t_u = _box.X.NormalizedParameterAt(t_u);
        t_v = _box.Y.NormalizedParameterAt(t_v);
        dist = _box.Z.NormalizedParameterAt(dist);

        // With a U domain of 0 to 4, 0.25 maps to 1; a height fraction of 0.5 with factor 3
        // becomes an offset of 1.5.
        t_u = _u.ParameterAt(t_u);
        t_v = _v.ParameterAt(t_v);
        dist *= _factor;

        var pt = _surface.PointAt(t_u, t_v);
        var normal = _surface.NormalAt(t_u, t_v);

        return pt + normal * dist;
      }
    }
  }
}
