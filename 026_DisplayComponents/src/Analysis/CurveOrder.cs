/*
 * Draws the order of a list of curves in the viewport. It puts index or fraction labels on each
 * curve and chains consecutive curves with arrowed lines. Process turns one twig of curves into
 * label points, label texts and link lines, then stores them with the solution id and an optional
 * gradient colour in a locked list. DisplayWires draws the entries whose id matches the current
 * solution and drops older ones, so nothing is drawn until Process has run for that solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;

namespace DisplayComponents.Analysis;

[IoId("00000000-d07e-4e75-bc65-cdef257ffc08")]
[Author("ObleDor")]
public sealed class CurveOrder : Component, Grasshopper2.Parameters.IPinCushion
{
  /// <summary>
  /// Shared between Process and DisplayWires, so every access goes through a lock on the list
  /// itself.
  /// </summary>
  private readonly List<CurveOrderDisplay> _displays = new List<CurveOrderDisplay>();

  public CurveOrder()
    : base(new Nomen("Curve Order Display", "Display connecting lines and indices for lists of curves.", "Display", "Visuals", 1, Rank.Normal))
  {
  }

  public CurveOrder(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    // The three default arcs give a visible sample when nothing is connected.
    inputs
      .AddCurve(
        "Curves",
        "Cr",
        "Curve list to display.",
        access: Grasshopper2.Parameters.Access.Twig)
      .Set(new Arc(new Point3d(0, 0, 0), new Point3d(-0.5, 2, 0), new Point3d(0, 4, 0)), new Arc(new Point3d(2, 0, 0), new Point3d(2, 2, 2), new Point3d(2, 4, 0)), new Arc(new Point3d(4, 0, 0), new Point3d(5, 2, 0), new Point3d(4, 4, 0)));

    inputs.AddEnum(
      "Text Style",
      "Ts",
      "Styling of curve label display.",
      GraphicalCurveStyle.IndexAtMiddle);

    inputs.AddEnum(
      "Line Style",
      "Ls",
      "Styling of connecting arrow display.",
      GraphicalLinkStyle.Light);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
  }

  /// <summary>
  /// Declares the display gradient pin, which Process reads by its id rather than by an input
  /// index.
  /// </summary>
  public IEnumerable<Guid> SupportedPins
  {
    get
    {
      yield return Grasshopper2.Parameters.Standard.DisplayGradientPin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetITwig(0, out var curves);
    access.GetItem(1, out GraphicalCurveStyle textStyle);
    access.GetItem(2, out GraphicalLinkStyle lineStyle);
    access.GetItem(Grasshopper2.Parameters.Standard.DisplayGradientPin.Id, out Gradient gradient);
    // A twig with no items produces no display entry, so nothing is drawn for this iteration.
    if (curves.ItemCount == 0)
      return;

    Color? colour = null;
    if (gradient != null)
    {
      if (gradient.Mapping.HasAutomaticBounds)
        access.AddAutoGradientWarning();

      // With one iteration the colour comes from the lower end of the gradient's apparent domain.
      // Otherwise iterations spread over 0 to 1 by index. For example, with 3 iterations, indices
      // 0, 1 and 2 map to 0, 0.5 and 1.
      if (access.Iterations == 1)
      {
        colour = gradient.ColourAt(gradient.ApparentDomain.lower);
      }
      else
      {
        var p = (double)access.Index / (access.Iterations - 1);
        colour = gradient.ColourAt(p);
      }
    }

    // Null leaves keep a null assistant, and every later loop skips them. Indices stay tied to
    // leaf positions, so labels keep gaps: with a null at leaf 1, the labels read 0 and 2.
    var curve_assistants = new ICurveAssistant?[curves.LeafCount];
    for (var i = 0; i < curves.LeafCount; i++)
    {
      if (!curves.NullAt(i))
      {
        curve_assistants[i] = TypeAssistantServer.FindCurveAssistant(curves.ItemAt(i));
      }
    }

    Point3d[]? label_points = null;
    string[]? label_texts = null;
    Line[]? link_lines = null;
    // A text style other than the four handled cases leaves the label arrays null, and no labels
    // are drawn.
    switch (textStyle)
    {
      case GraphicalCurveStyle.IndexAtStart:
      case GraphicalCurveStyle.FractionAtStart:
        {
          var points = new List<Point3d>(curves.ItemCount);
          var texts = new List<string>(curves.ItemCount);
          for (var i = 0; i < curves.LeafCount; ++i)
          {
            var assist = curve_assistants[i];
            if (assist is not null)
            {
              Point3d p0 = default, p1 = default;
              assist.GetEndPoints(curves.ItemAt(i), out p0, out p1);
              points.Add(p0);
              if (textStyle == GraphicalCurveStyle.IndexAtStart)
              {
                texts.Add(i.ToString());
              }
              else
              {
                // Fraction labels are one-based over the total leaf count, so leaf 2 of 5 reads
                // "3/5", while index labels stay zero-based.
                texts.Add($"{i + 1}/{curves.LeafCount}");
              }
            }
          }

          label_points = points.ToArray();
          label_texts = texts.ToArray();
          break;
        }

      case GraphicalCurveStyle.IndexAtMiddle:
      case GraphicalCurveStyle.FractionAtMiddle:
        {
          var points = new List<Point3d>(curves.ItemCount);
          var texts = new List<string>(curves.ItemCount);
          for (var i = 0; i < curves.LeafCount; ++i)
          {
            var assist = curve_assistants[i];
            if (assist is not null)
            {
              var item = curves.ItemAt(i);
              var length = assist.GetLength(item);
              // The midpoint is found by arc length, half the total length, not by half the
              // parameter domain, so it stays central on unevenly parameterised curves.
              assist.ParameterAtLength(item, length / 2, out var t);
              points.Add(assist.EvaluatePosition(item, t));
              if (textStyle == GraphicalCurveStyle.IndexAtMiddle)
              {
                texts.Add(i.ToString());
              }
              else
              {
                texts.Add($"{i + 1}/{curves.LeafCount}");
              }
            }
          }

          label_points = points.ToArray();
          label_texts = texts.ToArray();
          break;
        }
    }

    if (lineStyle != GraphicalLinkStyle.None)
    {
      // Each entry holds the anchor points of one non-null curve in order. The link pass later
      // joins entry i to entry i+1.
      var points = new List<Point3d[]>(curves.LeafCount);
      switch (lineStyle)
      {
        case GraphicalLinkStyle.AtStart:
          {
            for (var i = 0; i < curves.LeafCount; ++i)
            {
              if (curve_assistants[i] is not null)
              {
                Point3d p0 = default, p1 = default;
                curve_assistants[i]!.GetEndPoints(curves.ItemAt(i), out p0, out p1);
                points.Add(new[] { p0 });
              }
            }
            break;
          }

        case GraphicalLinkStyle.AtEnds:
          {
            for (var i = 0; i < curves.LeafCount; ++i)
            {
              if (curve_assistants[i] is not null)
              {
                Point3d p0 = default, p1 = default;
                curve_assistants[i]!.GetEndPoints(curves.ItemAt(i), out p0, out p1);
                points.Add(new[] { p0, p1 });
              }
            }
            break;
          }

        case GraphicalLinkStyle.AtMiddle:
          {
            for (var i = 0; i < curves.LeafCount; ++i)
            {
              if (curve_assistants[i] is not null)
              {
                var item = curves.ItemAt(i);
                var length = curve_assistants[i]!.GetLength(item);
                curve_assistants[i]!.ParameterAtLength(item, length / 2, out var t);
                var p = curve_assistants[i]!.EvaluatePosition(item, t);
                points.Add(new[] { p });
              }
            }
            break;
          }

        case GraphicalLinkStyle.AtSpans:
          {
            for (var i = 0; i < curves.LeafCount; ++i)
            {
              if (curve_assistants[i] is not null)
              {
                var item = curves.ItemAt(i);
                var spans = curve_assistants[i]!.GetSpans(item);

                // A curve with 3 spans gives 4 points: the start of the first span, then the end
                // of each span.
                var connections = new Point3d[spans.Length + 1];
                connections[0] = curve_assistants[i]!.EvaluatePosition(item, spans[0].T0);

                for (var k = 0; k < spans.Length; ++k)
                {
                  connections[k + 1] = curve_assistants[i]!.EvaluatePosition(item, spans[k].T1);
                }

                points.Add(connections);
              }
            }
            break;
          }

        case GraphicalLinkStyle.Sparse:
        case GraphicalLinkStyle.Light:
        case GraphicalLinkStyle.Medium:
        case GraphicalLinkStyle.Dense:
          {
            // The link density maps to a count of 3, 5, 9 or 20. The value minus one is passed to
            // DivideByCount, and however many parameters come back are evaluated.
            var divisions = 0;
            switch (lineStyle)
            {
              case GraphicalLinkStyle.Sparse:
                {
                  divisions = 3;
                  break;
                }

              case GraphicalLinkStyle.Light:
                {
                  divisions = 5;
                  break;
                }

              case GraphicalLinkStyle.Medium:
                {
                  divisions = 9;
                  break;
                }

              case GraphicalLinkStyle.Dense:
                {
                  divisions = 20;
                  break;
                }
            }

            for (var i = 0; i < curves.LeafCount; ++i)
            {
              if (curve_assistants[i] is not null)
              {
                var span_params = curve_assistants[i]!.DivideByCount(curves.ItemAt(i), divisions - 1);
                var connections = new Point3d[span_params.Length];
                for (var k = 0; k < span_params.Length; ++k)
                {
                  connections[k] = curve_assistants[i]!.EvaluatePosition(curves.ItemAt(i), span_params[k]);
                }

                points.Add(connections);
              }
            }
            break;
          }
      }

      var links = new List<Line>();
      // Joins the anchors of each curve to those of the next curve. The side with more anchors
      // sets the line count, and the other side's indices are scaled by rounded integer division.
      // For example, with pn = 2 and cn = 4, n is 4. Then pj runs 0,1,1,2,2 and cj runs 0,1,2,3,4.
      // A single-anchor side always uses index 0, which fans its lines out. Because a zero pn or
      // cn is never divided by, the case where both are zero gives one line.
      for (var i = 0; i < points.Count - 1; ++i)
      {
        var ppts = points[i];
        var cpts = points[i + 1];
        var pn = ppts.Length - 1;
        var cn = cpts.Length - 1;

        var n = Math.Max(pn, cn);
        for (var j = 0; j <= n; ++j)
        {
          var pj = pn == 0 ? 0 : (j * pn + (n / 2)) / n;
          var cj = cn == 0 ? 0 : (j * cn + (n / 2)) / n;
          var p0 = ppts[pj];
          var p1 = cpts[cj];
          links.Add(new Line(p0, p1));
        }
      }

      link_lines = links.ToArray();
    }

    // An entry is stored only when there is something to draw.
    if (label_points is null && link_lines is null)
      return;

    var result = new CurveOrderDisplay(access.Solution.Id, colour, label_points, label_texts, link_lines);
    // Process may run on several threads, so the add is locked.
    lock (_displays)
    {
      _displays.Add(result);
    }
  }

  /// <summary>
  /// An immutable snapshot of one iteration's drawing data, tagged with the solution that made it.
  /// </summary>
  private sealed class CurveOrderDisplay
  {
    public readonly SolutionId _solution;
    public readonly Point3d[]? _points;
    public readonly string[]? _labels;
    public readonly Line[]? _arrows;
    public readonly Color? _colour;

    public CurveOrderDisplay(SolutionId solution, Color? colour, Point3d[]? points, string[]? labels, Line[]? arrows)
    {
      this._solution = solution;
      this._points = points;
      this._labels = labels;
      this._arrows = arrows;
      this._colour = colour;
    }

    public void Draw(DisplayPipeline pipeline, Color colour, float stroke)
    {
      // The stroke is clamped to at least one pixel, since the pen thickness is measured in screen
      // space.
      stroke = Math.Max(1, stroke);
      if (_arrows is not null && _arrows.Length > 0)
      {
        var d = new DisplayPen
        {
          Color = colour.ToGdi(),
          Thickness = stroke,
          ThicknessSpace = Rhino.DocObjects.CoordinateSystem.Screen
        };

        // Each link is drawn in full, then a vector arrow runs from its start to its midpoint, so
        // the arrowhead marks the direction of order halfway along.
        for (var i = _arrows.Length - 1; i >= 0; --i)
        {
          pipeline.DrawLine(_arrows[i], d);
          pipeline.DrawVectorArrow(new Line(_arrows[i].From, _arrows[i].PointAt(0.5)), 0.1, colour, stroke);
        }
      }

      // Labels are drawn only when every point has a text. Depth mode is forced in front so dots
      // are not hidden by geometry, then restored for later drawing.
      if (_points is not null && _labels is not null && _labels.Length == _points.Length)
      {
        var depthMode = pipeline.DepthMode;
        pipeline.DepthMode = DepthMode.AlwaysInFront;

        var front_colour = colour.ToGdi();
        var back_colour = colour.Contrast(0.8f).ToGdi();
        for (var i = _points.Length - 1; i >= 0; --i)
        {
          pipeline.DrawDot(_points[i], _labels[i], front_colour, back_colour);
        }

        pipeline.DepthMode = depthMode;
      }
    }
  }

  public override void DisplayWires(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
  {
    base.DisplayWires(pipeline, guises, ref extents);
    // Starts from the standard naked-edge guise. When the component is selected, the selected
    // guise overrides colour and width only where it defines them.
    var g = guises.Standard.FindAppropriateGuise(CurveKind.NakedEdge);
    var stroke = g.Colour;
    var width = g.Stroke;
    if (this.Selected)
    {
      g = guises.Selected.FindAppropriateGuise(CurveKind.NakedEdge);
      if (g.HasColour)
        stroke = g.Colour;

      if (g.HasStroke)
        width = g.Stroke;
    }

    var current_solution = State.CurrentId;
    lock (_displays)
    {
      // Walks backwards so that RemoveAt does not skip entries. Entries from earlier solutions are
      // removed, entries from the current one are drawn, and entries from later ids are kept
      // untouched.
      for (var i = _displays.Count - 1; i >= 0; --i)
      {
        if (_displays[i]._solution < current_solution)
        {
          _displays.RemoveAt(i);
        }
        else if (_displays[i]._solution == current_solution)
        {
          // The stroke comes from the guise. The gradient colour stored in the entry is used when
          // present and the component is not selected, otherwise the guise colour.
          _displays[i].Draw(pipeline, this.Selected ? stroke : _displays[i]._colour ?? stroke, width);
        }
      }
    }
  }
}
