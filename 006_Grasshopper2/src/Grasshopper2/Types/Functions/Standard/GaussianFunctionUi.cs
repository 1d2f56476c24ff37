/*
 * Edits a Gaussian curve through two grips: a peak grip at (mean, peak height) and a deviation
 * grip at the same height, one standard deviation to the side. The function is rebuilt from the
 * two grip locations. A stored Normalise flag makes every argument change run RepairGrips, which
 * keeps the grips describing a curve of unit area. The graph also shades the two tails lying more
 * than one deviation from the mean.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Graphing;

namespace Grasshopper2.Types.Functions.Standard
{
  [IoId("00000000-65ca-4517-96e0-c93ac2461a4c")]
  class GaussianFunctionUi : FunctionUi<GaussianFunction>
  {
    public GaussianFunctionUi(GaussianFunction function) : base(function, AbstractIcon.FromName(nameof(GaussianFunction)))
    {
      var y= function.Y(function.Mean);
      Arguments.AddVector(0, new Nomen("P", "Peak probability"), new Point2d(function.Mean, y));
      // The deviation grip moves only horizontally, so dragging it changes the width but not the
      // height.
      Arguments.AddVector(1, 0, new Nomen("D", "Standard deviation"), new Point2d(function.Mean + function.Deviation, y),
        GripShape.SolidDisc, GripFlourish.VerticalAxis).Motion = GripMotion.Horizontal;
      Arguments.ArgumentsChanged += ArgumentsChangedHandler;
      // Normalise starts on only when the function's Factor is within 1e-9 of 1.
      Normalise = Math.Abs(function.Factor - 1.0) < 1e-9;
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Boolean(nameof(Normalise), Normalise);
    }

    public GaussianFunctionUi(IReader reader) : base(reader)
    {
      Normalise = reader.Boolean(nameof(Normalise));

      // Pre-1.0 backwards compatibility:
      // Previously gaussian U grip was free motion. Normalisation is better with it being horizontal.

      var grip = Arguments.FindVector(1);
      // Stored data may lack a second grip; when one is present it is forced to horizontal motion.
      if (grip != null)
        grip.Motion = GripMotion.Horizontal;

      Arguments.ArgumentsChanged += ArgumentsChangedHandler;
    }

    public bool Normalise { get; set; }

    public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
    {
      base.PopulateMenu(menu, coordinate, parameter);

      menu.AddSeparator();

      menu.AddItem(Cmd.CreateCheck(
        "Normalise",
        "Normalise the function so that it always covers a region of area 1.",
        Normalise, (_, _) =>
        {
        Normalise = !Normalise;
        // Switching Normalise on repairs the grips at once; switching it off leaves them where
        // they are.
        if (Normalise)
          RepairGrips();
        }
      ));
    }

    void ArgumentsChangedHandler(object sender, ArgumentEventArgs e)
    {
      // Events are suspended while RepairGrips reassigns grip values, so those assignments are not
      // reported back into this handler.
      Arguments.SuspendEvents = true;
      RepairGrips();
      Arguments.SuspendEvents = false;
    }

    void RepairGrips()
    {
      Arguments[0].AsVector(out var p);
      Arguments[1].AsVector(out var s);
      if (Normalise)
      {
        // This is the signed horizontal offset of the deviation grip from the peak; its sign keeps
        // the deviation grip on the same side of the peak after repair.
        var mean = s.Location.X - p.Location.X;
        var y = GaussianFunction.NormalMeanElevation(mean);
        // Moving the peak, or anything other than the deviation grip alone, lets the height set
        // the width; moving only the deviation grip lets the width set the height.
        if (p.Selected || !s.Selected)
        {
          var d = Math.Abs(p.Location.Y);
          if (d > 1e-16)
          {
            // Unit area needs height × deviation × √(2π) = 1; e.g. height 0.4 gives deviation
            // 1/(0.4 × 2.5066) ≈ 0.997.
            var deviation = 1.0 / (d*2.5066282746310007);
            s.TryAssignValue(new Point2d(p.Location.X + Math.Sign(mean)*deviation, p.Location.Y));
          }
        }
        else
        {
          p.TryAssignValue(new Point2d(p.Location.X, y));
          s.TryAssignValue(new Point2d(s.Location.X, y));
        }
      }
    }

    protected override GaussianFunction CreateFromArguments()
    {
      var p = Arguments.FindVector(0);
      var s = Arguments.FindVector(1);
      return GaussianFunction.FromPoints(p.Location, s.Location);
    }

    protected override void BeforeDrawGraphSegments(FunctionGraphics graphics)
    {
      // Shaded regions beyond one standard deviation

      var color = TintFor(graphics.Background);
      var points = new List<PointF>();

      var start = graphics.Frame.X.Min;
      var end = Math.Min(graphics.Frame.X.Max, Func.Mean - Func.Deviation);
      var step = (graphics.Frame.X.Max - graphics.Frame.X.Min) / (graphics.Frame.X.Upper - graphics.Frame.X.Lower);
      for (var x = start; x <= end; x += step)
      {
        var pt = graphics.Frame.ToBoundary(new Point2d(x, Func.Y(x)));
        points.Add(pt);
      }

      // A fill needs at least two curve samples; the polygon is closed by dropping to the y = 0
      // baseline at both ends.
      if (points.Count > 1)
      {
        var bottom = graphics.Frame.ToBoundary(new Point2d(0, 0)).Y;
        points.Add(new PointF(points.Last().X, bottom));
        points.Add(new PointF(points.First().X, bottom));
        using var clip = new GraphicsPath();
        clip.AddLines(points);
        GraphicsExtensionMethods.FillMotif(graphics.Context.Graphics, clip, MotifFlavour.Lines, MotifStrength.Weak, color);
      }

      points.Clear();

      start = Math.Max(graphics.Frame.X.Min, Func.Mean + Func.Deviation);
      end = graphics.Frame.X.Max;
      for (var x = start; x <= end; x += step)
      {
        var pt = graphics.Frame.ToBoundary(new Point2d(x, Func.Y(x)));
        points.Add(pt);
      }

      if (points.Count > 1)
      {
        var bottom = graphics.Frame.ToBoundary(new Point2d(0, 0)).Y;
        points.Add(new PointF(points.Last().X, bottom));
        points.Add(new PointF(points.First().X, bottom));
        using var clip = new GraphicsPath();
        clip.AddLines(points);
        GraphicsExtensionMethods.FillMotif(graphics.Context.Graphics, clip, MotifFlavour.Lines, MotifStrength.Weak, color);
      }
    }
  }
}
