/*
 * Draws a point list in the viewports as markers or labelled dots, with segments and arrows
 * between consecutive points, and produces no outputs. Each Process call turns one twig into a
 * PointOrderDisplay tagged with the current solution id and adds it to a shared list under a lock.
 * DisplayWires later draws the entries belonging to the current solution and discards older ones.
 * An optional gradient from the supported display pin gives each iteration its own colour by its
 * position among all iterations, and selection replaces that colour with the selected guise
 * colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Rhino.DocObjects;
using GrasshopperIO;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-6529-4e41-a3ae-7bf5b0e4beec")]
  [Author("ObleDor")]
  public sealed class PointOrder : Component, IPinCushion
  {
    #region Fields
    /// <summary>
    /// Per-iteration snapshot of what to draw; each array stays null when its style case was not
    /// taken.
    /// </summary>
    private sealed class PointOrderDisplay
    {
      public readonly SolutionId _solution;
      public readonly Point3d[] _points;
      public readonly string[] _labels;
      public readonly Line[] _lines;
      public readonly Line[] _arrows;
      public readonly Color? _colour;

      public PointOrderDisplay(SolutionId solution, Color? colour, Point3d[] points, string[] labels, Line[] lines, Line[] arrows)
      {
        this._solution = solution;
        this._points = points;
        this._labels = labels;
        this._lines = lines;
        this._arrows = arrows;
        this._colour = colour;
        // An empty label array never matches a non-empty point array, so Draw falls back to plain
        // markers for unlabelled points.
        if (this._labels is null && this._points is not null)
        {
          this._labels = new string[0];
        }
      }

      public void Draw(DisplayPipeline pipeline, Color colour, float stroke)
      {
        // Stroke is at least one pixel, and line thickness is in screen space so it stays constant
        // under zoom.
        stroke = Math.Max(1.0f, stroke);
        if (this._lines is not null && this._lines.Length > 0)
        {
          DisplayPen pen = new DisplayPen
          {
            Color = colour.ToGdi(),
            Thickness = stroke,
            ThicknessSpace = CoordinateSystem.Screen
          };

          for (int i = this._lines.Length - 1; i >= 0; i--)
          {
            pipeline.DrawLine(this._lines[i], pen);
          }
        }
        if (this._arrows is not null && this._arrows.Length > 0)
        {
          for (int i = this._arrows.Length - 1; i >= 0; i--)
          {
            pipeline.DrawVectorArrow(this._arrows[i], 0.1, colour, stroke);
          }
        }

        if (this._points is not null && this._points.Length > 0)
        {
          DepthMode oldDepth = pipeline.DepthMode;
          // Points and labels draw in front of all geometry, and the previous depth mode is
          // restored afterwards so later drawing is unaffected.
          pipeline.DepthMode = DepthMode.AlwaysInFront;
          System.Drawing.Color pointFill = colour.ToGdi();
          System.Drawing.Color pointText = colour.Contrast(0.8f).ToGdi();
          if (this._labels.Length == this._points.Length)
          {
            for (int i = this._points.Length - 1; i >= 0; i--)
            {
              pipeline.DrawDot(this._points[i], this._labels[i], pointFill, pointText);
            }
          }
          else
          {
            pipeline.DrawPoints(this._points, PointStyle.RoundActivePoint, 4, pointFill);
          }
          pipeline.DepthMode = oldDepth;
        }
      }
    }

    /// <summary>
    /// Shared between Process, which adds entries, and DisplayWires, which draws and prunes them;
    /// both lock on the list itself.
    /// </summary>
    private readonly List<PointOrderDisplay> _displays = new List<PointOrderDisplay>();
    #endregion Fields

    #region Constructors
    public PointOrder() : base(new Nomen(
      "Point Order Display",
      "Draw connecting lines and indices in the viewports for lists of points.",
      "Display", "Visuals", 1, Rank.Normal))
    {
    }

    public PointOrder(IReader reader) : base(reader)
    {
    }
    #endregion Constructors

    protected override void AddInputs(InputAdder inputs)
    {
      // Default of 15 points at evenly spaced angles around a ring with random radii between 3 and
      // 4 and a fixed seed, so the sequence order reads around the circle.
      Point3d[] cloud = new Point3d[15];
      Random rand = new Random(2);
      for (int i = 0; i < cloud.Length; i++)
      {
        double angle = 2.0 * Math.PI * i / cloud.Length;
        double radius = rand.NextDouble(3, 4);
        cloud[i] = new Point3d(radius * Math.Cos(angle), radius * Math.Sin(angle), 0.0);
      }
      inputs.AddPoint("Points", "Pt", "Point list to display.", Access.Twig).Set(cloud);
      inputs.AddEnum("Point Style", "Ps", "Styling of point display.", GraphicalPointStyle.Index);
      inputs.AddEnum("Line Style", "Ls", "Styling of line display.", GraphicalLineStyle.MidArrow);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
    }

    /// <summary>
    /// Declares the gradient pin that Process reads by DisplayGradientPin.Id.
    /// </summary>
    public IEnumerable<Guid> SupportedPins
    {
      get { yield return DisplayGradientPin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Point3d> points);
      access.GetItem(1, out GraphicalPointStyle pointStyle);
      access.GetItem(2, out GraphicalLineStyle lineStyle);
      access.GetItem(DisplayGradientPin.Id, out Gradient gradient);

      Color? colour = null;
      if (gradient is not null)
      {
        double range = gradient.ApparentDomain.Item2 - gradient.ApparentDomain.Item1;
        // With one iteration or a collapsed gradient domain the start colour is used, which also
        // avoids dividing by Iterations - 1 = 0.
        if (access.Iterations == 1 || range <= 1e-24)
        {
          colour = gradient.ColourAt(gradient.ApparentDomain.Item1);
        }
        else
        {
          // Spreads iterations evenly over the domain: with 5 iterations, index 2 gives 0.5, the
          // middle of the gradient.
          double lerp = (double)access.Index / (access.Iterations - 1.0);
          lerp = gradient.ApparentDomain.Item1 + lerp * range;
          colour = gradient.ColourAt(lerp);
        }
      }

      // An empty twig adds no display entry for this iteration.
      if (points.ItemCount == 0) return;

      Point3d[] pointArray = null;
      string[] labelArray = null;
      Line[] lineArray = null;
      Line[] arrowArray = null;

      switch (pointStyle)
      {
        case GraphicalPointStyle.Circle:
          pointArray = points.NonNullItems.ToArray();
          break;

        case GraphicalPointStyle.Index:
          List<Point3d> indexedPoints = new List<Point3d>(points.ItemCount);
          List<string> indexLabels = new List<string>(points.ItemCount);
          // Labels are the original leaf indices, so skipped null or invalid points leave gaps:
          // leaves 0, null, 2 are labelled "0" and "2".
          for (int i = 0; i < points.LeafCount; i++)
          {
            if (points.NullAt(i)) continue;
            Point3d pt = points.ItemAt(i);
            if (!pt.IsValid) continue;
            indexedPoints.Add(pt);
            indexLabels.Add(i.ToString());
          }
          pointArray = indexedPoints.ToArray();
          labelArray = indexLabels.ToArray();
          break;

        case GraphicalPointStyle.Fraction:
          List<Point3d> fractPoints = new List<Point3d>(points.ItemCount);
          List<string> fractLabels = new List<string>(points.ItemCount);
          for (int i = 0; i < points.LeafCount; i++)
          {
            if (points.NullAt(i)) continue;
            Point3d pt = points.ItemAt(i);
            if (!pt.IsValid) continue;
            fractPoints.Add(pt);
            // The numerator counts only kept points while the denominator is the full leaf count,
            // so three leaves with one null give 1/3 and 2/3.
            fractLabels.Add((fractLabels.Count + 1) + "/" + points.LeafCount);
          }
          pointArray = fractPoints.ToArray();
          labelArray = fractLabels.ToArray();
          break;
      }

      switch (lineStyle)
      {
        case GraphicalLineStyle.Line:
          List<Line> lines = new List<Line>(points.ItemCount);
          // Only adjacent leaves form segments: a null or invalid point removes both segments
          // touching it rather than bridging across, and pairs 1e-8 or less apart are dropped.
          for (int i = 0; i < points.LeafCount - 1; i++)
          {
            if (points.NullAt(i) || points.NullAt(i + 1)) continue;
            Point3d pt = points.ItemAt(i);
            Point3d ptNext = points.ItemAt(i + 1);
            if (!pt.IsValid || !ptNext.IsValid) continue;
            if (pt.DistanceTo(ptNext) <= 1e-8) continue;
            lines.Add(new Line(pt, ptNext));
          }
          lineArray = lines.ToArray();
          break;

        case GraphicalLineStyle.TipArrow:
          List<Line> tips = new List<Line>(points.ItemCount);
          for (int i = 0; i < points.LeafCount - 1; i++)
          {
            if (points.NullAt(i) || points.NullAt(i + 1)) continue;
            Point3d pt = points.ItemAt(i);
            Point3d ptNext = points.ItemAt(i + 1);
            if (!pt.IsValid || !ptNext.IsValid) continue;
            if (pt.DistanceTo(ptNext) <= 1e-8) continue;
            tips.Add(new Line(pt, ptNext));
          }
          arrowArray = tips.ToArray();
          break;

        case GraphicalLineStyle.MidArrow:
          List<Line> midLines = new List<Line>(points.ItemCount);
          List<Line> midArrows = new List<Line>(points.ItemCount);
          for (int i = 0; i < points.LeafCount - 1; i++)
          {
            if (points.NullAt(i) || points.NullAt(i + 1)) continue;
            Point3d pt = points.ItemAt(i);
            Point3d ptNext = points.ItemAt(i + 1);
            if (!pt.IsValid || !ptNext.IsValid) continue;
            if (pt.DistanceTo(ptNext) <= 1e-8) continue;
            midLines.Add(new Line(pt, ptNext));
            // The arrow runs from the segment midpoint to 60% along it, so from (0,0) to (10,0) it
            // spans x=5 to x=6.
            midArrows.Add(new Line(0.5 * pt + 0.5 * ptNext, 0.4 * pt + 0.6 * ptNext));
          }
          lineArray = midLines.ToArray();
          arrowArray = midArrows.ToArray();
          break;
      }

      // Reached when neither switch matched a case, leaving nothing to draw.
      if (pointArray is null && lineArray is null && arrowArray is null) return;

      // Tagging with the solution id lets DisplayWires tell current entries from stale ones.
      PointOrderDisplay display = new PointOrderDisplay(access.Solution.Id, colour, pointArray, labelArray, lineArray, arrowArray);
      lock (this._displays)
      {
        this._displays.Add(display);
      }
    }

    #region Display
    public override void DisplayWires(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
    {
      base.DisplayWires(pipeline, guises, ref extents);

      // Base colour and stroke come from the standard curve guise; when selected, the selected
      // guise overrides only the parts it defines.
      GuiseCurve guise = guises.Standard.FindAppropriateGuise(CurveKind.Curve);
      Color colour = guise.Colour;
      float stroke = guise.Stroke;

      if (this.Selected)
      {
        guise = guises.Selected.FindAppropriateGuise(CurveKind.Curve);
        if (guise.HasColour) colour = guise.Colour;
        if (guise.HasStroke) stroke = guise.Stroke;
      }

      SolutionId currentId = this.State.CurrentId;
      lock (this._displays)
      {
        // Reverse iteration lets RemoveAt run without skipping entries.
        for (int i = this._displays.Count - 1; i >= 0; i--)
        {
          // Entries from earlier solutions are removed; entries with a newer id are kept but not
          // drawn until they become current.
          if (this._displays[i]._solution < currentId)
          {
            this._displays.RemoveAt(i);
            continue;
          }
          if (this._displays[i]._solution != currentId) continue;
          Color localColour = this._displays[i]._colour ?? colour;
          // Selection colour overrides the per-iteration gradient colour.
          if (this.Selected) localColour = colour;
          this._displays[i].Draw(pipeline, localColour, stroke);
        }
      }
    }
    #endregion Display
  }
}
