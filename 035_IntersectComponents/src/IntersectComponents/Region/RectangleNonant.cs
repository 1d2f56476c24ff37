/*
 * Reports which of the nine regions around a reference rectangle a point or curve touches, as an
 * ascending list of indices from 1 to 9. The shape is mapped so the rectangle's plane becomes
 * WorldXY, then compared against the rectangle's X and Y intervals. Curves are split into spans,
 * and every span is sampled. Each region hit sets one slot of a shared flag array, which Process
 * turns into the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace IntersectComponents.Region
{

  [IoId("00000000-dea1-44c1-bb57-c537acd43f9d")]
  public sealed class RectangleNonant : Component
  {
    public RectangleNonant() : base(new Nomen("Rectangle Nonant", "Test in which rectangle nonant region a shape resides.", "Intersect", "Relation", 1, (Rank)10, null))
    {
    }

    public RectangleNonant(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Point or curve to categorise.").Set(new Circle(new Point3d(1, 1, 0), 0.35));
      inputs.AddRectangle("Rectangle", "Rc", "Reference rectangle.").Set(new Rectangle3d(Plane.WorldXY, 1, 1));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Nonant Index", "Ni", "List of all nonant indices that intersect with the shape.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object item);
      access.GetItem(1, out Rectangle3d rect);

      // Slot 0 is never set or read; slots 1 to 9 match the region indices.
      bool[] array = new bool[10];
      array.SetAll(false);
      Transform xform = Transform.PlaneToPlane(rect.Plane, Plane.WorldXY);

      Interval dx = rect.X;
      Interval dy = rect.Y;
      // Ensures T0 <= T1, so the less-than and greater-than tests hold even when the rectangle has
      // a negative width or height.
      dx.MakeIncreasing();
      dy.MakeIncreasing();

      if (item is Point3d point)
      {
        point.Transform(xform);
        Nonante(point, dx, dy, array);
      }
      else
      {
        access.VerifyCurveAssistant(item, out ICurveAssistant assistant);
        NurbsCurve curve = assistant.ConvertToNurbsCurve(item);
        if (curve is null) { access.AddError("Invalid Data", "Only data which can be converted into Nurbs curves can be used in this component."); return; }

        curve.Transform(xform);

        for (int i = 0; i < curve.SpanCount; i++)
        {
          Interval dc = curve.SpanDomain(i);
          Curve span = curve.Trim(dc);

          if (!(span is null))
          {
            Nonante(span, dx, dy, array);
            span.Dispose();
          }
        }
      }


      int[] indices = new int[] { };
      // Starting at 1 skips the unused slot, and the list comes out ascending.
      for (int i = 1; i < array.Length; i ++)
      {
        if (array[i]) indices = indices.Append(i);
      }

      if (indices.Length == 0)
      {
        access.AddError("Undefined Relation.", "No valid nonant relationship could be determined.");
        return;
      }

      access.SetTwig(0, Garden.TwigFromList(indices));
    }

    /// <summary>
    /// The center is 1, and the rest run clockwise from the top-left: 2, 3 and 4 above, 5 to the
    /// right, 6, 7 and 8 below, and 9 to the left. The tests are strict, so a point on the
    /// rectangle's edge counts as inside its band. With X and Y both 0..1, (1.5, 0.5) gives 5 and
    /// (1, 0.5) gives 1.
    /// </summary>
    private static void Nonante(Point3d point, Interval dx, Interval dy, bool[] array)
    {
      if (point.X < dx.T0)
      {
        if (point.Y < dy.T0)
        {
          array[8] = true;
        }
        else if (point.Y > dy.T1)
        {
          array[2] = true;
        }
        else
        {
          array[9] = true;
        }
      }
      else if (point.X > dx.T1)
      {
        if (point.Y < dy.T0)
        {
          array[6] = true;
        }
        else if (point.Y > dy.T1)
        {
          array[4] = true;
        }
        else
        {
          array[5] = true;
        }
      }
      else
      {
        if (point.Y < dy.T0)
        {
          array[7] = true;
        }
        else if (point.Y > dy.T1)
        {
          array[3] = true;
        }
        else
        {
          array[1] = true;
        }
      }
    }

    /// <summary>
    /// Unlike the quadrant test, there is no bounding-box shortcut: every span is sampled at
    /// degree*50 segments including both ends, plus its X and Y extreme points.
    /// </summary>
    private static void Nonante(Curve span, Interval dx, Interval dy, bool[] array)
    {
      span.DivideByCount(span.Degree * 50, true, out Point3d[] points);
      foreach (Point3d point in points)
        Nonante(point, dx, dy, array);

      foreach (double t in span.ExtremeParameters(Vector3d.XAxis))
        Nonante(span.PointAt(t), dx, dy, array);

      foreach (double t in span.ExtremeParameters(Vector3d.YAxis))
        Nonante(span.PointAt(t), dx, dy, array);
    }
  }
}
