/*
 * Supplies the general type services for Polyline values: comparison, sorting, display text,
 * validation, serialisation, transforms, preview, picking and measurement. Two polylines are the
 * same only when their vertices match exactly and in order. Storage is the vertex array alone, so
 * Write and Read must agree on that single Point3d array. Transforms work on a duplicate and space
 * morphs go through a NURBS curve, so the incoming polyline is left unmodified by either.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Prose;
using Grasshopper.Types.Assistant;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Extensions.Collections;

namespace Grasshopper.Types.Assistants
{
  public sealed class PolylineTypeAssistant : TypeAssistant<Polyline>
  {
    public PolylineTypeAssistant() : base("Polyline") { }

    public override bool Same(Polyline a, Polyline b)
    {
      if (ReferenceEquals(a, b))
        return true;
      if (a == null || b == null)
        return false;

      if (a.Count != b.Count)
        return false;

      for (var i = 0; i < a.Count; i++)
      {
        if (!a[i].Equals(b[i]))
          return false;
      }

      return true;
    }

    public override int Sort(Polyline a, Polyline b)
    {
      if (ReferenceEquals(a, b))
        return 0;
      // Null sorts before any polyline, and non-null polylines are ordered by total length.
      if (a == null)
        return -1;
      if (b == null)
        return 1;
      return a.Length.CompareTo(b.Length);
    }

    public override Text Text(Polyline instance)
    {
      return Prose.Text.Create("curve length:", instance.Length, " start:", instance[0], " end:", instance[instance.Count - 1], " n:", instance.Count - 1);
    }

    public override Polyline Copy(Polyline instance)
    {
      return instance.Duplicate();
    }

    public override bool Write(IWriter writer, Name location, Polyline instance)
    {
      writer.Point3dArray(location, instance.ToArray());
      return true;
    }

    public override bool Read(IReader reader, Name location, out Polyline instance)
    {
      if (reader.HasItem(location))
      {
        instance = new Polyline(reader.Point3dArray(location));
        return true;
      }

      instance = null;
      return false;
    }

    public override bool Test(Polyline instance, out string invalidReason)
    {
      // A polyline is rejected for fewer than two points, for any invalid vertex, or for two
      // consecutive identical vertices, which would give a zero-length segment.
      if (instance.Count < 2)
      {
        invalidReason = "Insufficient points.";
        return false;
      }

      for (var i = 0; i < instance.Count; i++)
      {
        if (!instance[i].IsValid)
        {
          invalidReason = $"Polyline vertex at index {i} is invalid.";
          return false;
        }
      }

      for (var i = 0; i < instance.Count - 1; i++)
      {
        if (instance[i].Equals(instance[i + 1]))
        {
          invalidReason = $"Polyline vertices {i} and {i + 1} are coincident.";
          return false;
        }
      }

      invalidReason = null;
      return true;
    }

    public override string DescribePrimary(Pear<Polyline> pear)
    {
      var vertices = pear.Item.Count;
      // A closed polyline repeats its first point at the end, so that duplicate is not counted. A
      // closed square stored as five points is described as "4 vertices".
      if (pear.Item.IsClosed)
        vertices -= 1;
      switch (vertices)
      {
        case 0:
          return "no vertices";

        case 1:
          return "1 vertex";

        default:
          return $"{vertices} vertices";
      }
    }

    public override string DescribeSecondary(Pear<Polyline> pear)
    {
      if (pear.Meta.HasReferenceId())
        return "referenced";
      if (!pear.Item.IsValid)
        return "invalid";
      return pear.Item.IsClosed ? "closed" : "open";
    }

    public override object Transform(Polyline instance, Transform matrix)
    {
      instance = instance.Duplicate();
      instance.Transform(matrix);
      return instance;
    }

    public override object Deform(Polyline instance, SpaceMorph morph)
    {
      var nurbs = instance.ToNurbsCurve();
      // A morph can bend straight segments, so the result is a NURBS curve rather than a polyline,
      // and null is returned if the morph fails.
      return morph.Morph(nurbs) ? nurbs : null;
    }

    public override IEnumerable<GeometryBase> ToGeometry(Pear<Polyline> pear)
    {
      if (pear.Item.IsValid)
        yield return new PolylineCurve(pear.Item);
    }

    public override void Draw(Pear<Polyline> pear, PreviewBag bag)
    {
      bag.AddCurve(pear);
    }

    public override bool Pick(Pear<Polyline> existing, out Pear<Polyline> pear)
    {
      if (StandardPickers.GetPolyline(out var polyline, "Start of polyline", "Second point of polyline",
          "Third point of polyline", "Fourth point of polyline") == Rhino.Commands.Result.Success)
      {
        pear = new Pear<Polyline>(polyline);
        return true;
      }
      pear = Garden.PearEmpty<Polyline>();
      return false;
    }

    public override bool Length(Polyline instance, out double length)
    {
      length = instance.Length;
      return true;
    }

    /// <summary>
    /// Each vertex is projected into the fitted plane's (A, B) coordinates. Each edge, including
    /// the wrap-around edge from the last vertex to the first, adds its A-span times its mean B
    /// value. The trapezoid sum gives the signed enclosed area, and taking the absolute value
    /// removes the dependence on winding direction. For a closed polyline the wrap edge joins two
    /// equal points and adds zero.
    /// </summary>
    public override bool Area(Polyline instance, out double area)
    {
      Plane plane;
      var vs = instance.ToArray();

      // The local function reads plane from the enclosing method, and it is only called after
      // FitPlaneToPoints has assigned it.
      double A(int κ)
      {
        var κp = (κ + 1) % vs.Length;
        plane.ClosestParameter(vs[κ], out var A0, out var B0);
        plane.ClosestParameter(vs[κp], out var A1, out var B1);
        var ΔA = A1 - A0;
        var B = 0.5 * B0 + 0.5 * B1;
        return ΔA * B;
      }

      if (Plane.FitPlaneToPoints(instance, out plane) == PlaneFitResult.Failure)
      {
        area = double.NaN;
        return false;
      }

      area = 0.0;
      for (var i = 0; i < vs.Length; i++)
      {
        area += A(i);
      }
      area = Math.Abs(area);

      return true;
    }

    public override bool Volume(Polyline instance, out double volume)
    {
      // A curve encloses no volume, so zero is reported as a successful result.
      volume = 0.0;
      return true;
    }

    public override BoundingBox BoundingBox(Polyline instance)
    {
      return instance.BoundingBox;
    }

    public override BoundingBox TransformBox(Polyline instance, Transform transformation)
    {
      // Transforming the vertices before boxing gives a tight box around the moved polyline, since
      // the polyline lies inside the hull of its vertices.
      return new BoundingBox(transformation.TransformList(instance));
    }
  }
}
