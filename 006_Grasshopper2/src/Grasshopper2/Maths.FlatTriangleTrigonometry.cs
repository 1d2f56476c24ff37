using System;
using System.Collections.Generic;

namespace Grasshopper2
{
  public static partial class Maths
  {
    /// <summary>
    /// The six properties of a plane triangle: the angles A, B, C (radians) at its corners and the
    /// lengths of the edges AB, BC, CA. Unknown properties are NaN; <see cref="Solve"/> deduces
    /// what it can from the known ones with the angle sum and the laws of sines and cosines.
    /// Edge BC lies opposite corner A, CA opposite B and AB opposite C.
    /// </summary>
    public sealed class FlatTriangleTrigonometry
    {
      public double A { get; set; } = double.NaN;
      public double B { get; set; } = double.NaN;
      public double C { get; set; } = double.NaN;
      public double AB { get; set; } = double.NaN;
      public double BC { get; set; } = double.NaN;
      public double CA { get; set; } = double.NaN;

      public bool HasA => !double.IsNaN(A);
      public bool HasB => !double.IsNaN(B);
      public bool HasC => !double.IsNaN(C);
      public bool HasAB => !double.IsNaN(AB);
      public bool HasBC => !double.IsNaN(BC);
      public bool HasCA => !double.IsNaN(CA);

      /// <summary>
      /// The number of known properties, from zero to six.
      /// </summary>
      public int KnownValues
      {
        get
        {
          int count = 0;
          foreach (double v in new[] { A, B, C, AB, BC, CA })
            if (!double.IsNaN(v)) count++;
          return count;
        }
      }

      /// <summary>
      /// Messages for every known property that no triangle can have.
      /// </summary>
      public IEnumerable<string> Validate()
      {
        foreach (var (name, value) in new[] { ("A", A), ("B", B), ("C", C) })
          if (!double.IsNaN(value) && (value <= 0.0 || value >= Math.PI))
            yield return $"Angle {name} must lie between 0° and 180°.";
        foreach (var (name, value) in new[] { ("AB", AB), ("BC", BC), ("CA", CA) })
          if (!double.IsNaN(value) && value <= 0.0)
            yield return $"Edge {name} must be longer than zero.";

        double sum = 0.0;
        int angles = 0;
        foreach (double value in new[] { A, B, C })
          if (!double.IsNaN(value)) { sum += value; angles++; }
        if (angles == 3 && Math.Abs(sum - Math.PI) > 1e-9)
          yield return "The three angles must add up to 180°.";
        else if (angles == 2 && sum >= Math.PI)
          yield return "Two angles must add up to less than 180°.";

        if (HasAB && HasBC && HasCA && (AB >= BC + CA || BC >= AB + CA || CA >= AB + BC))
          yield return "Each edge must be shorter than the other two together.";
      }

      /// <summary>
      /// Deduces unknown properties until nothing more follows. Returns how many were deduced.
      /// Two edges and an angle opposite one of them that allow two triangles are left open.
      /// </summary>
      public int Solve()
      {
        int before = KnownValues;
        bool changed = true;
        while (changed && KnownValues < 6)
        {
          changed = false;
          // Angle sum.
          if (HasA && HasB && !HasC) { C = Math.PI - A - B; changed = true; }
          if (HasA && HasC && !HasB) { B = Math.PI - A - C; changed = true; }
          if (HasB && HasC && !HasA) { A = Math.PI - B - C; changed = true; }

          // Law of cosines: three edges give the angles, two edges and their angle the third edge.
          if (HasAB && HasBC && HasCA)
          {
            if (!HasA) { A = AngleFromEdges(AB, CA, BC); changed = true; }
            if (!HasB) { B = AngleFromEdges(AB, BC, CA); changed = true; }
            if (!HasC) { C = AngleFromEdges(BC, CA, AB); changed = true; }
          }
          if (!HasBC && HasA && HasAB && HasCA) { BC = EdgeFromAngle(AB, CA, A); changed = true; }
          if (!HasCA && HasB && HasAB && HasBC) { CA = EdgeFromAngle(AB, BC, B); changed = true; }
          if (!HasAB && HasC && HasBC && HasCA) { AB = EdgeFromAngle(BC, CA, C); changed = true; }
          if (changed) continue;

          // Law of sines, from any angle whose opposite edge is known.
          double ratio = double.NaN;
          double knownAngle = double.NaN, knownEdge = double.NaN;
          foreach (var (angle, edge) in new[] { (A, BC), (B, CA), (C, AB) })
            if (!double.IsNaN(angle) && !double.IsNaN(edge))
            {
              ratio = edge / Math.Sin(angle);
              knownAngle = angle;
              knownEdge = edge;
              break;
            }
          if (double.IsNaN(ratio)) break;

          if (HasA && !HasBC) { BC = ratio * Math.Sin(A); changed = true; }
          if (HasB && !HasCA) { CA = ratio * Math.Sin(B); changed = true; }
          if (HasC && !HasAB) { AB = ratio * Math.Sin(C); changed = true; }
          if (changed) continue;

          // An edge without its angle: the angle opposite is unique only when the known angle is
          // not acute or the edge is not longer than the known edge.
          bool unique(double edge) => knownAngle >= HalfPi || edge <= knownEdge;
          if (!HasA && HasBC && unique(BC)) { A = Math.Asin(Math.Min(1.0, BC / ratio)); changed = true; }
          else if (!HasB && HasCA && unique(CA)) { B = Math.Asin(Math.Min(1.0, CA / ratio)); changed = true; }
          else if (!HasC && HasAB && unique(AB)) { C = Math.Asin(Math.Min(1.0, AB / ratio)); changed = true; }
        }
        return KnownValues - before;
      }

      /// <summary>
      /// The angle between edges a and b, opposite edge c.
      /// </summary>
      private static double AngleFromEdges(double a, double b, double c)
        => Math.Acos(Math.Max(-1.0, Math.Min(1.0, (a * a + b * b - c * c) / (2.0 * a * b))));

      /// <summary>
      /// The edge opposite the angle between edges a and b.
      /// </summary>
      private static double EdgeFromAngle(double a, double b, double angle)
        => Math.Sqrt(Math.Max(0.0, a * a + b * b - 2.0 * a * b * Math.Cos(angle)));
    }
  }
}
