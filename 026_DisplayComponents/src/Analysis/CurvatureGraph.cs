using System;
using System.Collections.Generic;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Rhino.Geometry;


namespace DisplayComponents.Analysis
{
  /// <summary>
  /// CurvatureGraph component generates the graph of curvature values along a curve.
  /// </summary>
  [Author("JaneQ")]
  [IoId("00000000-d09e-470d-99dc-9c51d87901b0")]
  public sealed class CurvatureGraph : Component
  {
    public CurvatureGraph()
    : base(new Nomen("Curvature Graph", "Draw the curvature graph for a given curve.", "Display", "Analysis", 2, Rank.Normal))
    {

    }



    public CurvatureGraph(IReader reader)
    : base(reader)
    {

    }



    protected override void
      AddInputs
      (
        InputAdder inputs
      )
    {
      Curve test = Curve.CreateControlPointCurve(new Point3d[]
      {
        new Point3d(0, 0, 0),
        new Point3d(0, 1, 0),
        new Point3d(1, 1, 0),
        new Point3d(1, 1, 1)
      }, 3);
      inputs.AddCurve("Curve", "Cr", "Curve to analyze.", Access.Item, Requirement.MustExist).Set(test);
      inputs.AddNumber("Scale", "Sc", "Scaling factor.", new UiNumber(2, 2M, 0.1M, 100), Access.Item, Requirement.MustExist);
      inputs.AddInterval("Range", "Rn", "Optional range limit for graph. When specified, curvatures outside of the range will not be drawn.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void
      AddOutputs
      (
        OutputAdder outputs
      )
    {
      outputs.AddPolyline("Graph", "Gr", "Graph curve.", Access.Twig);
      outputs.AddLine("Spokes", "Sp", "Graph spokes.", Access.Twig);
    }

    protected override void
      Process
      (
        IDataAccess access
      )
    {
      // Get the source curve.
      object crv;
      Grasshopper2.Types.Assistant.ICurveAssistant assist;
      access.GetItemWithCurveAssistant(0, out crv, out assist);

      // Get the scaling value.
      double scale;
      access.GetItem(1, out scale);
      // Scale is forced positive before it is used to size the graph.
      access.RectifyPositive(ref scale, "scale");

      // Get the range limit value.
      bool limit = access.GetItem(2, out Interval lim);

      // Convert the source geometry to a rhino curve.
      Curve curve = assist.ConvertToRhinoCurve(crv);
      if (curve == null)
      {
        access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant type.");
        return;
      }

      // For each curve span, generate a polyline which connects the
      // endpoints of all the spokes in the span. Also, generate a
      // collection of line segments depicting the actual spokes in
      // the graph.
      int spans = curve.SpanCount;
      List<Polyline> graphs = new List<Polyline>(spans);
      // The capacity of 5 per span is only an estimate. The list grows past it when more spokes
      // are kept.
      List<Line> spokes = new List<Line>(5 * spans);


      // These buffers are reused for every section and wiped after each one. graph0, graph1 and
      // spoke0 stay index-aligned, one entry per kept sample.
      Polyline graph0 = new Polyline(1000);
      Polyline graph1 = new Polyline(1000);
      List<bool> spoke0 = new List<bool>(1000);



      
      void AddSpoke(Point3d p0, Point3d p1)
      {
        // Zero-length spokes, where the curvature is zero, are left out of the output.
        if (p0.DistanceTo(p1) > 1e-32)
        {
          spokes.Add(new Line(p0, p1));
        }
      }

      void AddAndWipeGraphs()
      {
        int lastAt = graph1.Count - 1;
        // A section with fewer than two tip points cannot form a polyline, so it is dropped. The
        // buffers are still cleared after this block.
        if (lastAt > 0)
        {
          AddSpoke(graph0[0], graph1[0]);
          // The first and last stored samples are skipped by this loop because they are always
          // drawn below. A section cut short by the range limit therefore still shows spokes at
          // both of its ends.
          for (int i = 1; i < spoke0.Count - 1; i++)
          {
            if (spoke0[i])
            {
              AddSpoke(graph0[i], graph1[i]);
            }
          }
          AddSpoke(graph0[lastAt], graph1[lastAt]);
          graph1.ReduceSegments(0.0001);
          graphs.Add(graph1.Duplicate());
        }

        graph0.Clear();
        graph1.Clear();
        spoke0.Clear();
      }



      for (int i = 0; i < spans; i++)
      {
        Interval spn = curve.SpanDomain(i);
        for (int j = 0; j <= 1000; j++)
        {
          double t = spn.ParameterAt((double)j / 1000.0);
          

          // If the parameter is at the extreme of the span, nudge
          // it slightly to the interior.
          if (t == spn.T0)
          {
            // The curvature is evaluated just inside the span. This keeps the value from being
            // taken on the span boundary, where adjacent spans meet.
            t = t.Next(8);
          }
          else if (t == spn.T1)
          {
            t = t.Prev(8);
          }

          // Evaluate the curvature vector at the parameter.
          Point3d  P = curve.PointAt(t);
          Vector3d v = curve.CurvatureAt(t);
          double   k = v.Length;

          // If a range is specifed and the curvature is outside of it,
          // add the last graph section and continue.
          if (limit && !lim.IncludesParameter(k))
          {
            // Leaving the range ends the current section. Samples that come back into range start
            // a new, separate polyline rather than being joined across the gap.
            AddAndWipeGraphs();
            continue;
          }
          
          // Add the spoke root, curvature tip and flag is spoke
          // is to be drawing in the final output.
          graph0.Add(P);
          // The tip is offset against the curvature vector and scaled, so a larger Scale gives
          // longer spokes. Points whose curvature vector is zero put the tip on the curve itself.
          graph1.Add(P - scale * v);
          // Only every hundredth sample is flagged as a drawn spoke, so a full span of 1001
          // samples gives at most 11 spokes, at j = 0, 100, ..., 1000.
          spoke0.Add(j % 100 == 0);
        }

        // Add spokes for the current span.
        AddAndWipeGraphs();
      }

      // Write output.
      access.SetTwig(0, graphs.ToArray());
      access.SetTwig(1, spokes.ToArray());
    }
  }
}
