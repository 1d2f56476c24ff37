/*
 * Finds the points of maximum curvature on a curve and draws the osculating circle at each, with a
 * text dot at the circle's centre showing its radius. Process converts the input through its curve
 * assistant, stops with a warning on polylines, builds circles and dots in parallel lists, and
 * optionally colours both by radius through a gradient stored as display colour metadata. Circles
 * go to the first output; dots are set only when a second output exists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Eto.Drawing;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Doc;
using Grasshopper2.Types.Colour;
using Rhino;
using Grasshopper2.Types.Numeric;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-1342-4117-be09-9503296faa80")]
  [Author("ObleDor")]
  public sealed class OsculatingGraph : Component
  {
    public OsculatingGraph() : base(new Nomen
    (
      "Osculating Graph",
      "Draw osculating circles at the maximum curvature points of a curve.",
      "Display",
      "Analysis",
      2,
      (Rank)21
    )) { }

    public OsculatingGraph(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Set some default crinkly input with high variance.
      var pts = new List<Point3d>();
      // A fixed seed makes the default curve identical every time: 15 points around the origin,
      // every third at radius 1 to 2 and the rest at 3 to 4, closed by repeating the first point
      // and fitted with a degree 3 control point curve.
      var rand = new Random(1);
      for (int i = 0; i < 15; i++)
      {
        double a = 2 * Math.PI * i / 15;
        double r = i % 3 == 0 ? 1 + rand.NextDouble() : 3 + rand.NextDouble();
        pts.Add(new Point3d(r * Math.Cos(a), r * Math.Sin(a), 0));
      }
      pts.Add(pts[0]);

      var curveGh = Curve.CreateControlPointCurve(pts, 3);

      var curve = inputs.AddCurve
      (
        "Curve",
        "Cr",
        "Curve to analyze."
      );
      curve.Set(curveGh);

      var gradient = inputs.AddGradient
      (
        "Gradient",
        "Gr",
        "Optional gradient to be applied to the circles, based on their radii.",
        Grasshopper2.Parameters.Access.Item,
        Grasshopper2.Parameters.Requirement.MayBeMissing
      );
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCircle("Circles", "Cs", "Osculating circles.", Grasshopper2.Parameters.Access.Twig);
      outputs.AddDot("Radii", "Rd", "Circle radii.", Grasshopper2.Parameters.Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out object item, out var assistant);
      access.GetItem(1, out Gradient gradient);

      var curve = assistant.ConvertToRhinoCurve(item);
      if (curve is null)
      {
        access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant type.");
        return;
      }

      if (curve.IsPolyline())
      {
        access.AddWarning("Polyline Curve", "Polyline curves do not have curvature and are not compatible with the notion of osculating circles.");
        return;
      }

      // us receives the curve parameters of the maximum curvature points; when there are none, no
      // output is set.
      curve.MaxCurvaturePoints(out var us);
      if (us.IsNullOrEmpty())
        return;

      var fmt = NumberFormat.Honest.Modify(maximumDecimals: 6);
      var min = double.PositiveInfinity;
      var max = double.NegativeInfinity;

      var circles = new List<Circle>(us.Length);
      var dots = new List<TextDot>(us.Length);

      foreach (var u in us)
      {
        // CurvatureAt returns a vector pointing toward the centre of curvature whose length is the
        // curvature, so radius holds the curvature and curvI its reciprocal, the circle radius: a
        // curvature of 0.5 gives a radius of 2.
        var rawCurv = curve.CurvatureAt(u);
        var radius = rawCurv.Length;
        var curvI = 1.0 / radius;

        var center = curve.PointAt(u);
        var tangent = curve.TangentAt(u);
        // Scaling the unit curvature direction by the circle radius and adding it moves the curve
        // point to the circle centre, 2 units inward in the example above.
        rawCurv.Unitize();
        rawCurv *= curvI;
        center += rawCurv;

        // With the tangent as X axis and the reversed inward direction as Y, the curve point lies
        // on the circle at 90 degrees from the plane's X axis.
        var plane = new Plane(center, tangent, -rawCurv);
        circles.Add(new Circle(plane, curvI));

        dots.Add(new TextDot(fmt.Format(curvI), center));

        // Zero curvature gives an infinite radius; such circles are still added but are kept out
        // of the min and max used for the gradient.
        if (!double.IsNaN(curvI) && !double.IsInfinity(curvI))
        {
          min = Math.Min(min, curvI);
          max = Math.Max(max, curvI);
        }
      }

      if (circles.Count == 0)
        return;

      if (gradient is not null)
      {
        // Only a gradient with automatic bounds is remapped to the observed radius range; fixed
        // bounds are used as given.
        if (gradient.Mapping.HasAutomaticBounds)
          gradient = gradient.RemapAutomatic(min, max);
      }

      // These arrays are sized by us.Length, which equals circles.Count because each parameter
      // adds exactly one circle and one dot.
      var circlePears = new Pear<Circle>[us.Length];
      var dotPears = new Pear<TextDot>[us.Length];

      for (int i = 0; i < circles.Count; i++)
      {
        var circlePear = Garden.Pear(circles[i]);
        var dotDear = Garden.Pear(dots[i]);

        if (gradient is not null)
        {
          var col = gradient.ColourAt(circles[i].Radius);
          // The circle and its dot carry the same colour under the standard display colour name.
          var meta = MetaData.Empty.Add(StandardNames.Display.Colour, col);
          circlePear = circlePear.WithMeta(meta);
          dotDear = dotDear.WithMeta(meta);
        }

        circlePears[i] = circlePear;
        dotPears[i] = dotDear;
      }

      access.SetTwig(0, Garden.TwigFromPears(circlePears));

      if (access.CountOut > 1)
        access.SetTwig(1, Garden.TwigFromPears(dotPears));
    }
  }
}
