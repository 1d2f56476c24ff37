/*
 * Edits an InterpolationFunction through draggable vector grips, one per sample, plus a
 * context-menu choice of algorithm. The constructor copies the function's samples into grips and
 * its algorithm into _algorithm. CreateFromArguments later rebuilds a function from the current
 * grip locations and that algorithm. Choosing a menu entry changes _algorithm and raises
 * OnFunctionChanged. The algorithm is the only state kept beyond the base class, and it is saved
 * and loaded under its own key. Drawing branches on it: two algorithms get extra grip markings,
 * and two get graphs built here from the sorted samples instead of the base class's curve.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using Command = Eto.Forms.Command;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-37c6-42f4-8c8f-40e4b35f851e")]
  internal class InterpolationFunctionUi : FunctionUi<InterpolationFunction>
  {
    /// <summary>
    /// Current algorithm, read by CreateFromArguments, by the menu check marks and by both drawing
    /// switches.
    /// </summary>
    private InterpolationAlgorithm _algorithm;

    public InterpolationFunctionUi(InterpolationFunction function)
      : base(function, AbstractIcon.FromName("InterpolationFunction"))
    {
      _algorithm = function.Algorithm;

      // Samples become grips numbered 0, 1, 2… in the order the function lists them, with no name
      // attached.
      int k = 0;
      foreach (var sample in function.Samples)
        Arguments.AddVector(k++, (Nomen)null, sample);
    }

    public InterpolationFunctionUi(IReader reader)
      : base(reader)
    {
      // The enum is stored as a 32-bit integer under the same key Store writes, so this cast must
      // mirror the one there.
      _algorithm = (InterpolationAlgorithm) reader.Integer32("InterpolationAlgorithm");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("InterpolationAlgorithm", (int) _algorithm);
    }

    /// <summary>
    /// Sample points are taken in grip order, unsorted, so any ordering is left to
    /// InterpolationFunction.
    /// </summary>
    protected override InterpolationFunction CreateFromArguments()
    {
      var points = new List<Point2d>();
      foreach (var vector in Arguments.AllVectors)
        points.Add(vector.Location);
      return new InterpolationFunction(_algorithm, points);
    }

    protected override bool VariableArguments
    {
      get { return true; }
    }

    /// <summary>
    /// Removal is refused once only two grips remain, so the edited function keeps at least two
    /// samples.
    /// </summary>
    protected override bool CanRemoveVector(VectorArgument v)
    {
      return Arguments.VectorCount > 2;
    }

    public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
    {
      // Each check item carries its algorithm as the command parameter for SetAlgorithmHandler and
      // is ticked when it matches _algorithm.
      var block = Cmd.CreateCheck("Block", "Block interpolation.", _algorithm == InterpolationAlgorithm.NearestNeighbour, SetAlgorithmHandler, InterpolationAlgorithm.NearestNeighbour);
      var linear = Cmd.CreateCheck("Linear", "Linear interpolation.", _algorithm == InterpolationAlgorithm.Linear, SetAlgorithmHandler, InterpolationAlgorithm.Linear);
      var loglin = Cmd.CreateCheck("Log-Linear", "Logarithmic interpolation (positive values only).", _algorithm == InterpolationAlgorithm.LogLinear, SetAlgorithmHandler, InterpolationAlgorithm.LogLinear);
      var cubicStandard = Cmd.CreateCheck("Cubic", "Cubic interpolation.", _algorithm == InterpolationAlgorithm.Cubic, SetAlgorithmHandler, InterpolationAlgorithm.Cubic);
      var cubicMonotone = Cmd.CreateCheck("Cubic Monotone", "Monotonic interpolation.", _algorithm == InterpolationAlgorithm.CubicMonotone, SetAlgorithmHandler, InterpolationAlgorithm.CubicMonotone);
      var akima = Cmd.CreateCheck("Akima", "Akima spline interpolation.", _algorithm == InterpolationAlgorithm.Akima, SetAlgorithmHandler, InterpolationAlgorithm.Akima);
      var equidistant = Cmd.CreateCheck("Equidistant Polynomial", "Polynomial interpolation designed for equi-spaced samples.", _algorithm == InterpolationAlgorithm.EquidistantPolynomial, SetAlgorithmHandler, InterpolationAlgorithm.EquidistantPolynomial);
      var neville = Cmd.CreateCheck("Neville Polynomial", "Neville polynomial interpolation.", _algorithm == InterpolationAlgorithm.NevillePolynomial, SetAlgorithmHandler, InterpolationAlgorithm.NevillePolynomial);
      var floaterHormann = Cmd.CreateCheck("Floater-Hormann", "Floater-Hormann rational interpolation.", _algorithm == InterpolationAlgorithm.FloaterHormann, SetAlgorithmHandler, InterpolationAlgorithm.FloaterHormann);
      var bulirschStoer = Cmd.CreateCheck("Bulirsch-Stoer", "Bulirsch-Stoer rational interpolation.", _algorithm == InterpolationAlgorithm.BulirschStoer, SetAlgorithmHandler, InterpolationAlgorithm.BulirschStoer);

      // Each item is inserted at index 0, ahead of what is already there, so the final order is
      // reversed: Bulirsch-Stoer ends on top, then Floater-Hormann, Neville, Equidistant, the
      // separator, and Akima down to Block, followed by any items the menu already held.
      menu.Items.Add(block, 0);
      menu.Items.Add(linear, 0);
      menu.Items.Add(loglin, 0);
      menu.Items.Add(cubicStandard, 0);
      menu.Items.Add(cubicMonotone, 0);
      menu.Items.Add(akima, 0);
      menu.Items.AddSeparator(0);
      menu.Items.Add(equidistant, 0);
      menu.Items.Add(neville, 0);
      menu.Items.Add(floaterHormann, 0);
      menu.Items.Add(bulirschStoer, 0);
    }
    private void SetAlgorithmHandler(object sender, EventArgs e)
    {
      // Senders that are not commands, or whose parameter is not an algorithm, are ignored.
      var command = sender as Command;
      if (command != null)
        if (command.CommandParameter is InterpolationAlgorithm algorithm)
        {
          _algorithm = algorithm;
          OnFunctionChanged();
        }
    }

    public override void DrawGripShapes(FunctionGraphics graphics)
    {
      // Log-linear and cubic monotone add their markings first, and both then still draw the
      // normal grips through the base class.
      switch (_algorithm)
      {
        case InterpolationAlgorithm.LogLinear:
          DrawLogLinearGrips(graphics);
          break;

        case InterpolationAlgorithm.CubicMonotone:
          DrawMonotoneGrips(graphics);
          break;

        default:
          base.DrawGripShapes(graphics);
          break;
      }
    }

    /// <summary>
    /// Marks each interior sample that is a strict local peak or trough among its x-sorted
    /// neighbours with a horizontal double arrow reaching 60 pixels each way. For ys 1, 3, 2 the
    /// middle sample is a peak and is marked, while equal neighbours, as in 1, 3, 3, mark nothing.
    /// </summary>
    private void DrawMonotoneGrips(FunctionGraphics graphics)
    {
      var xval = new double[Arguments.Count];
      var yval = new double[Arguments.Count];
      int ptr = 0;
      foreach (var vector in Arguments.AllVectors)
      {
        xval[ptr] = vector.Location.X;
        yval[ptr] = vector.Location.Y;
        ptr++;
      }
      // Array.Sort reorders yval along with xval, keeping each sample's pair together.
      Array.Sort(xval, yval);
      for (int i = 1; i < xval.Length - 1; i++)
      {
        double y0 = yval[i - 1];
        double y1 = yval[i];
        double y2 = yval[i + 1];
        if ((y1 > y0 && y1 > y2) || (y1 < y0 && y1 < y2))
        {
          // Converting pixels to graph units keeps the arrows the same on-screen size at any zoom.
          double offset = 60.0 * graphics.UnitsPerPixel;
          var pt0 = new Point2d(xval[i] - offset, y1);
          var pt1 = new Point2d(xval[i] + offset, y1);
          graphics.DrawLine(pt0, pt1, _inner);
          graphics.DrawSolidArrow(8.0f, pt0, new Vector2d(-1, 0), _inner);
          graphics.DrawSolidArrow(8.0f, pt1, new Vector2d(1, 0), _inner);
        }
      }

      base.DrawGripShapes(graphics);
    }

    /// <summary>
    /// Flags each sample whose y is negative or NaN (the negated test also catches NaN). It draws a
    /// line from the sample up to an upward arrow placed 8 pixels below the x axis. A sample
    /// exactly on y = 0 is not flagged.
    /// </summary>
    private void DrawLogLinearGrips(FunctionGraphics graphics)
    {
      foreach (var vector in Arguments.AllVectors)
      {
        var top = vector.Location;
        if (!(top.Y >= 0))
        {
          top.Y = -8.0 * graphics.UnitsPerPixel;
          graphics.DrawSolidArrow(8.0f, top, new Vector2d(0, 1), _inner);
          graphics.DrawLine(vector.Location, top, _inner);
        }
      }

      base.DrawGripShapes(graphics);
    }

    protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
    {
      // Only nearest-neighbour and linear are drawn from the samples directly; every other
      // algorithm is plotted by the base class.
      switch(_algorithm)
      {
        case InterpolationAlgorithm.NearestNeighbour:
          return GraphPointsNearestNeighbour(graphics);

        case InterpolationAlgorithm.Linear:
          return GraphPointsLinear(graphics);

        default:
          return base.GraphSegments(graphics);
      }
    }

    /// <summary>
    /// Builds one polyline of horizontal runs. Each sample covers x from the midpoint with its left
    /// neighbour to the midpoint with its right neighbour, and the outer runs reach one unit past
    /// the frame. Consecutive runs share their midpoint x, so the polyline joins them with vertical
    /// steps. For x = 0, 2, 6 and y = a, b, c the runs are Min−1..1 at a, 1..4 at b and 4..Max+1 at
    /// c.
    /// </summary>
    private IEnumerable<Point2d[]> GraphPointsNearestNeighbour(FunctionGraphics graphics)
    {
      var xval = new double[Arguments.VectorCount];
      var yval = new double[xval.Length];
      int k = 0;
      foreach (var vector in Arguments.AllVectors)
      {
        xval[k] = vector.Location.X;
        yval[k] = vector.Location.Y;
        k++;
      }
      // A single sample has no neighbour to take a midpoint with, so it becomes one flat line
      // across the frame.
      if (xval.Length == 1)
      {
        yield return
          new Point2d[]
          {
            new Point2d(graphics.Frame.X.Min - 1.0, yval[0]), 
            new Point2d(graphics.Frame.X.Max + 1.0, yval[0])
          };
        yield break;
      }

      Array.Sort(xval, yval);
      // Two points per sample, the start and end of its run, stored at indices 2i and 2i+1.
      var points = new Point2d[2 * Arguments.VectorCount];
      for (int i = 0; i < xval.Length; i++)
      {
        k = i * 2;
        if (i == 0)
        {
          points[k] = new Point2d(graphics.Frame.X.Min - 1.0, yval[i]);
          points[k + 1] = new Point2d(0.5 * xval[i] + 0.5 * xval[i + 1], yval[i]);
          continue;
        }
        if (i == xval.Length - 1)
        {
          points[k] = new Point2d(0.5 * xval[i] + 0.5 * xval[i - 1], yval[i]);
          points[k + 1] = new Point2d(graphics.Frame.X.Max + 1.0, yval[i]);
          continue;
        }

        points[k] = new Point2d(0.5 * xval[i] + 0.5 * xval[i - 1], yval[i]);
        points[k + 1] = new Point2d(0.5 * xval[i] + 0.5 * xval[i + 1], yval[i]);
      }
      yield return points;
    }

    /// <summary>
    /// Keeps the interior x-sorted samples as vertices. The first and last are replaced with points
    /// evaluated through Func ten units beyond each frame edge, so the polyline spans the visible
    /// width.
    /// </summary>
    private IEnumerable<Point2d[]> GraphPointsLinear(FunctionGraphics graphics)
    {
      var func = Func;

      var xval = new double[Arguments.VectorCount];
      var yval = new double[xval.Length];
      int k = 0;
      foreach (var vector in Arguments.AllVectors)
      {
        xval[k] = vector.Location.X;
        yval[k] = vector.Location.Y;
        k++;
      }
      if (xval.Length == 1)
        yield return
          new Point2d[]
          {
            new Point2d(graphics.Frame.X.Min - 1.0, yval[0]), 
            new Point2d(graphics.Frame.X.Max + 1.0, yval[0])
          };

      Array.Sort(xval, yval);
      var points = new Point2d[xval.Length];
      for (int i = 0; i < xval.Length; i++)
      {
        if (i == 0)
        {
          double x = graphics.Frame.X.Min - 10.0;
          double y = func.Y(x);
          points[i] = new Point2d(x, y);
          continue;
        }
        if (i == xval.Length - 1)
        {
          double x = graphics.Frame.X.Max + 10.0;
          double y = func.Y(x);
          points[i] = new Point2d(x, y);
          continue;
        }

        points[i] = new Point2d(xval[i], yval[i]);
      }

      yield return points;
    }
  }
}
