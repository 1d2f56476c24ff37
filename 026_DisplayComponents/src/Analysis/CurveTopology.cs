/*
 * Analyses a single curve and outputs marker points and vectors tagged with display metadata.
 * Process converts the input to a Rhino curve, or reports an error and stops. It then runs three
 * independent passes and writes them to outputs 0 to 3 in the order they were added: span
 * transitions with their tangents, local curvature maxima, and inflection points. Each result is a
 * Pear carrying metadata such as symbol, size and anchor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace DisplayComponents.Analysis;

[IoId("00000000-1157-4caf-b5e9-f06169d1a97a")]
[Author("ObleDor")]
public sealed class CurveTopology : Component
{
  public CurveTopology()
    : base(new Nomen("Curve Topology", "Display symbols identifiying topological and geometrical properties of a curve.", "Display", "Analysis", 1, Rank.Normal))
  {
  }

  public CurveTopology(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    // A degree-3 curve through five control points serves as the default input.
    var box = Curve.CreateControlPointCurve(new[]
      {
        new Point3d(0, 0, 0),
        new Point3d(0, 4, 0),
        new Point3d(4, 4, 0),
        new Point3d(4, 4, 4),
        new Point3d(4, 8, 4)
      },
      3);

    inputs
      .AddCurve(
        "Curve",
        "Cr",
        "Curve to analyze.")
      .Set(box);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Spans", "Sp", "Points marking the transitions between all curve spans.", Grasshopper2.Parameters.Access.Twig).ColourOverride = Grasshopper2.Eto.Drawing.OpenColor.Teal8;
    outputs.AddVector("Tangents", "St", "Tangent vectors at all span transitions.", Grasshopper2.Parameters.Access.Twig).ColourOverride = Grasshopper2.Eto.Drawing.OpenColor.Teal8;
    outputs.AddPoint("Curvatures", "Cx", "Points marking the local maximum curvatures.", Grasshopper2.Parameters.Access.Twig).ColourOverride = Grasshopper2.Eto.Drawing.OpenColor.Yellow8;
    outputs.AddPoint("Inflections", "If", "Points marking the curve inflections.", Grasshopper2.Parameters.Access.Twig).ColourOverride = Grasshopper2.Eto.Drawing.OpenColor.Blue8;
  }
  
  protected override void Process(IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var o, out var a);
    var curve = a.ConvertToRhinoCurve(o);
    if (curve is null)
    {
      access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant type.");
      return;
    }

    SpanMarkers(curve, out var points, out var tangents);
    CurvatureMarkers(curve, out var curvatures);
    InflectionMarkers(curve, out var inflections);

    access.SetTwig(0, Garden.TwigFromPears(points));
    access.SetTwig(1, Garden.TwigFromPears(tangents));
    access.SetTwig(2, Garden.TwigFromPears(curvatures));
    access.SetTwig(3, Garden.TwigFromPears(inflections));
  }

  /// <summary>
  /// Visits the start of every span plus the end of the last span. At each parameter, tangents are
  /// sampled just below and just above it, so a kink shows up as an angle between them.
  /// </summary>
  private static void SpanMarkers(Curve curve, out Pear<Point3d>[] transitions, out Pear<Vector3d>[] tangents)
  {
    var points = new List<Pear<Point3d>>();
    var vectors = new List<Pear<Vector3d>>();

    void AddSpansAndTangents(double t)
    {
      // The tolerance is in radians, about 0.1 degree, and is compared with Vector3d.VectorAngle.
      const double angleTolerance = 0.0017453292519943296;

      var point = curve.PointAt(t);
      var before = curve.TangentAt(t.Prev(8)) * 100;
      var after = curve.TangentAt(t.Next(8)) * 100;

      var meta = MetaData.Empty;
      // Every tangent vector is anchored at the transition point and flagged to draw as an arrow.
      // Only the point marker gets the symbol metadata.
      var m_anchor = MetaData.Empty.Add(StandardNames.Display.Anchor, point).Add(StandardNames.Display.Arrow, 1);

      // At the curve start only the outgoing tangent is known. On a closed curve, the seam is
      // tested against the tangent just before the domain end, which adds either both tangents
      // with symbol 1 or the outgoing one again with symbol 5.
      if (t <= curve.Domain.T0.Next(16))
      {
        vectors.Add(Pear<Vector3d>.Create(after, m_anchor));

        if (curve.IsClosed)
        {
          before = curve.TangentAt(curve.Domain.T1.Prev(8));
          if (Vector3d.VectorAngle(before, after) > angleTolerance)
          {
            vectors.Add(Pear<Vector3d>.Create(before, m_anchor));
            vectors.Add(Pear<Vector3d>.Create(after, m_anchor));
            meta = meta.Add(StandardNames.Display.Symbol, 1);
          }
          else
          {
            vectors.Add(Pear<Vector3d>.Create(after, m_anchor));
            meta = meta.Add(StandardNames.Display.Symbol, 5);
          }
        }
      }
      else if (t >= curve.Domain.T1.Prev(16))
      {
        // The end of a closed curve returns before adding a point, because the seam was already
        // marked at the start.
        vectors.Add(Pear<Vector3d>.Create(before, m_anchor));

        if (curve.IsClosed)
          return;
      }
      else if (Vector3d.VectorAngle(before, after) > angleTolerance)
      {
        vectors.Add(Pear<Vector3d>.Create(before, m_anchor));
        vectors.Add(Pear<Vector3d>.Create(after, m_anchor));
        meta = meta.Add(StandardNames.Display.Symbol, 1);
      }
      else
      {
        // At a smooth interior transition, one averaged tangent stands in for the two.
        vectors.Add(Pear<Vector3d>.Create(0.5 * before + 0.5 * after, m_anchor));
        meta = meta.Add(StandardNames.Display.Symbol, 5);
      }

      points.Add(Pear<Point3d>.Create(point, meta));
    }

    for (var s = 0; s < curve.SpanCount; ++s)
    {
      var span = curve.SpanDomain(s);
      AddSpansAndTangents(span.T0);
      // Only the last span contributes its end, so shared span boundaries are not visited twice.
      if (s == curve.SpanCount - 1)
      {
        AddSpansAndTangents(span.T1);
      }
    }

    transitions = points.ToArray();
    tangents = vectors.ToArray();
  }

  private static void CurvatureMarkers(Curve curve, out Pear<Point3d>[] points)
  {
    var p = curve.MaxCurvaturePoints();
    // A null or empty result becomes an empty array, so the output twig is empty rather than
    // missing.
    if (p.IsNullOrEmpty())
    {
      points = Array.Empty<Pear<Point3d>>();
      return;
    }

    points = new Pear<Point3d>[p.Length];
    for (var i = 0; i < p.Length; ++i)
    {
      points[i] = Pear<Point3d>.Create(p[i], MetaData.Empty.Add(StandardNames.Display.Symbol, 15).Add(StandardNames.Display.Size, 20).Add(StandardNames.Display.AltSize, 0).Add(StandardNames.Display.SymbolAngle, 90));
    }
  }

  private static void InflectionMarkers(Curve curve, out Pear<Point3d>[] points)
  {
    var p = curve.InflectionPoints();
    // Handled the same way as the curvature pass: no inflections yields an empty array.
    if (p.IsNullOrEmpty())
    {
      points = Array.Empty<Pear<Point3d>>();
      return;
    }

    points = new Pear<Point3d>[p.Length];
    for (var i = 0; i < p.Length; ++i)
    {
      points[i] = Pear<Point3d>.Create(p[i], MetaData.Empty.Add(StandardNames.Display.Size, 20).Add(StandardNames.Display.AltSize, 8).Add(StandardNames.Display.Symbol, 13));
    }
  }
}
