/*
 * Stores the inputs of a splop deformation, namely a plane, a surface, a uv point, a scale and an
 * angle. It persists them under fixed keys and builds the matching Rhino SplopSpaceMorph on
 * demand. The angle arrives as an Angle value and is kept in radians, which is the form Store
 * writes and the reader constructor reads back.
 */
using System;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Morphs;

namespace Grasshopper2.Types.Shapes
{
  [IoId("00000000-de26-4065-ba92-db8b66a5425d")]
  public sealed class SplopDeform : Deform
  {
    public SplopDeform(Plane plane, Surface surface, Point2d uv, double scale, Numeric.Angle angle)
    {
      Plane = plane;
      Surface = surface;
      UV = uv;
      Scale = scale;
      Angle = angle.Radians;
    }

    /// <summary>
    /// Every field is read before the surface check, so a missing or non-surface object throws only
    /// after the whole record has been read.
    /// </summary>
    public SplopDeform(IReader reader)
    {
      Plane = reader.Plane("Plane");
      Surface = reader.CommonObject("Surface") as Surface;
      UV = reader.Point2d("UV");
      Scale = reader.Number64("Scale");
      Angle = reader.Number64("Angle");

      if (Surface == null)
        throw new GrasshopperIO.StorableException("Could not deserialise Rhino surface.");
    }

    public override void Store(IWriter writer)
    {
      writer.Plane("Plane", Plane);
      writer.CommonObject("Surface", Surface);
      writer.Point2d("UV", UV);
      writer.Number64("Scale", Scale);
      writer.Number64("Angle", Angle);
    }

    public override string ToString()
    {
      return "Splop";
    }

    public override string ToStringDetails()
    {
      // Converts radians to degrees for display. Angle π/2 with Scale 0.5 reads as 90.0° 50%.
      double angle = 180.0 / Math.PI * Angle;
      return string.Format("{0:0.0}\u00b0 {1:0.#}%", angle, Scale * 100.0);
    }

    public override bool IsValid(out string reasonWhyNot)
    {
      if (!Plane.IsValid)
      {
        reasonWhyNot = "Plane is invalid.";
        return false;
      }

      if (double.IsNaN(Angle) || double.IsInfinity(Angle))
      {
        reasonWhyNot = "Splop angle is invalid.";
        return false;
      }

      // A scale of zero, or within 1e-32 of zero, is rejected, while negative scales pass.
      if (double.IsNaN(Scale) || Math.Abs(Scale) < 1e-32)
      {
        reasonWhyNot = "Splop scale is invalid.";
        return false;
      }

      reasonWhyNot = null;
      return true;
    }

    public Plane Plane { get; }
    public Surface Surface { get; }
    public Point2d UV { get; }
    public double Scale { get; }
    public double Angle { get; }

    public override SpaceMorph CreateMorph()
    {
      return new SplopSpaceMorph(Plane, Surface, UV, Scale, Angle);
    }
  }
}
