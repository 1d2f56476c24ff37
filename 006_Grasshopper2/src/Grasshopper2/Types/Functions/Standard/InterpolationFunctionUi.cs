/*
 * Edits an interpolation function on a graph: each sample point becomes a draggable vector grip,
 * and CreateFromArguments reads the grips back, in argument order, into a new
 * InterpolationFunction with the chosen algorithm. The algorithm is the only state kept beside the
 * grips; it is persisted through Store and the reader constructor, and the context menu replaces
 * it through SetAlgorithmHandler. Drawing also branches on it: nearest-neighbour and linear graphs
 * are built here as explicit polylines, log-linear and cubic monotone add extra marks to the
 * grips, and the other algorithms use the base drawing.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using MathNet.Numerics;
using MathNet.Numerics.Interpolation;

using Rhino.Geometry;
using Eto.Forms;

using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

using Grasshopper2.Eto.Forms;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-37c6-42f4-8c8f-40e4b35f851e")]
    class InterpolationFunctionUi : FunctionUi<InterpolationFunction>
    {
        /// <summary>
        /// Current algorithm; it goes into every function built by CreateFromArguments and selects
        /// how the graph and grips are drawn.
        /// </summary>
        private InterpolationAlgorithm _algorithm;

        public InterpolationFunctionUi(InterpolationFunction function)
          : base(function, AbstractIcon.FromName("InterpolationFunction"))
        {
            _algorithm = function.Algorithm;

            // Grips are numbered 0, 1, 2, ... in the order the function lists its samples.
            int index = 0;
            foreach (Point2d pt in function.Samples)
                Arguments.AddVector(index++, null, pt);
        }

        public InterpolationFunctionUi(IReader reader)
          : base(reader)
        {
            // The grips themselves are restored by the base constructor; only the algorithm is
            // read here, under the same key Store writes.
            _algorithm = (InterpolationAlgorithm)reader.Integer32("InterpolationAlgorithm");
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Integer32("InterpolationAlgorithm", (int)_algorithm);
        }

        /// <summary>
        /// Samples are collected in argument order, without sorting and without removing repeated x
        /// values.
        /// </summary>
        protected override InterpolationFunction CreateFromArguments()
        {
            List<Point2d> samples = new List<Point2d>();
            foreach (var vector in Arguments.AllVectors)
                samples.Add(vector.Location);

            return new InterpolationFunction(_algorithm, samples);
        }

        protected override bool VariableArguments => true;

        /// <summary>
        /// Grips may be added and removed, but removal is refused once only two remain, so deleting
        /// grips never takes the count below two.
        /// </summary>
        protected override bool CanRemoveVector(VectorArgument v)
        {
            return Arguments.VectorCount > 2;
        }

        /// <summary>
        /// One check item per algorithm, ticked for the current one; each carries its algorithm as
        /// the command parameter that SetAlgorithmHandler reads back.
        /// </summary>
        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            var block = Cmd.CreateCheck("Block", "Block interpolation.", _algorithm == InterpolationAlgorithm.NearestNeighbour, SetAlgorithmHandler, InterpolationAlgorithm.NearestNeighbour);
            var linear = Cmd.CreateCheck("Linear", "Linear interpolation.", _algorithm == InterpolationAlgorithm.Linear, SetAlgorithmHandler, InterpolationAlgorithm.Linear);
            var log_linear = Cmd.CreateCheck("Log-Linear", "Logarithmic interpolation (positive values only).", _algorithm == InterpolationAlgorithm.LogLinear, SetAlgorithmHandler, InterpolationAlgorithm.LogLinear);
        var cubic = Cmd.CreateCheck("Cubic", "Cubic interpolation.", _algorithm == InterpolationAlgorithm.Cubic, SetAlgorithmHandler, InterpolationAlgorithm.Cubic);
        var monotone = Cmd.CreateCheck("Cubic Monotone", "Monotonic interpolation.", _algorithm == InterpolationAlgorithm.CubicMonotone, SetAlgorithmHandler, InterpolationAlgorithm.CubicMonotone);
            var akima = Cmd.CreateCheck("Akima", "Akima spline interpolation.", _algorithm == InterpolationAlgorithm.Akima, SetAlgorithmHandler, InterpolationAlgorithm.Akima);

            var equi_poly = Cmd.CreateCheck("Equidistant Polynomial", "Polynomial interpolation designed for equi-spaced samples.", _algorithm == InterpolationAlgorithm.EquidistantPolynomial, SetAlgorithmHandler, InterpolationAlgorithm.EquidistantPolynomial);
            var neville = Cmd.CreateCheck("Neville Polynomial", "Neville polynomial interpolation.", _algorithm == InterpolationAlgorithm.NevillePolynomial, SetAlgorithmHandler, InterpolationAlgorithm.NevillePolynomial);
            var floater = Cmd.CreateCheck("Floater-Hormann", "Floater-Hormann rational interpolation.", _algorithm == InterpolationAlgorithm.FloaterHormann, SetAlgorithmHandler, InterpolationAlgorithm.FloaterHormann);
            var bs = Cmd.CreateCheck("Bulirsch-Stoer", "Bulirsch-Stoer rational interpolation.", _algorithm == InterpolationAlgorithm.BulirschStoer, SetAlgorithmHandler, InterpolationAlgorithm.BulirschStoer);

            menu.Items.Add(block);
            menu.Items.Add(linear);
            menu.Items.Add(log_linear);
            menu.Items.Add(cubic);
            menu.Items.Add(monotone);
            menu.Items.Add(akima);
        // The separator splits the piecewise methods above from the polynomial and rational ones
        // below.
        menu.Items.AddSeparator();
            menu.Items.Add(equi_poly);
            menu.Items.Add(neville);
            menu.Items.Add(floater);
            menu.Items.Add(bs);
        }

        void SetAlgorithmHandler(object sender, EventArgs e)
        {
        // Senders that are not commands carrying an InterpolationAlgorithm are ignored; otherwise
        // the choice is stored and OnFunctionChanged is called to report it.
        if (sender is Command command && command.CommandParameter is InterpolationAlgorithm algorithm)
        {
            _algorithm = algorithm;
            OnFunctionChanged();
        }
        }

    public override void DrawGripShapes(FunctionGraphics graphics)
    {
        // Both helpers finish by drawing the base grips themselves, hence the early returns
        // instead of falling through to the base call.
        switch (_algorithm)
        {
            case InterpolationAlgorithm.LogLinear:
          DrawLogLinearGrips(graphics);
          return;
            case InterpolationAlgorithm.CubicMonotone:
          DrawMonotoneGrips(graphics);
          return;
    }
        base.DrawGripShapes(graphics);
    }

    private void DrawMonotoneGrips(FunctionGraphics graphics)
    {
        double[] x = new double[Arguments.Count] ;
        double[] y = new double[Arguments.Count];

        int i = 0;
        foreach (var v in Arguments.AllVectors)
            {
                x[i] = v.Location.X;
                y[i] = v.Location.Y;
                i++;
            }

        // Array.Sort reorders y along with x, so each y stays paired with its x and the loop's
        // neighbours are neighbours along the x axis.
        Array.Sort(x, y);
        for (int j = 1; j < x.Length - 1; j++)
        {
            double p_l = y[j-1];
            double p_i = y[j];
            double p_r = y[j+1];

            // A sample is marked only when it is strictly above both neighbours or strictly below
            // both; a tie with either neighbour does not count. With y values 1, 4, 2 the middle
            // sample is marked.
            bool sharp = (p_i > p_l && p_i > p_r || p_i < p_l && p_i < p_r);
            if (sharp)
            {
                // The bar reaches 60 screen pixels to each side at the sample's height, converted
                // into graph units so it keeps its screen size at any zoom.
                double pixels = 60 * graphics.UnitsPerPixel;
                var a = new Point2d(x[j] - pixels, p_i);
                var b = new Point2d(x[j] + pixels, p_i);

                graphics.DrawLine(a, b, _inner);
                graphics.DrawSolidArrow(8f, a, new Vector2d(-1, 0), _inner);
                graphics.DrawSolidArrow(8f, b, new Vector2d(+1, 0), _inner);
            }
        }

        base.DrawGripShapes(graphics);
    }


    private void DrawLogLinearGrips(FunctionGraphics graphics)
    {
        foreach (var vector in Arguments.AllVectors)
        {
            Point2d pt = vector.Location;
            // Samples at or above zero are left alone; each negative one gets an upward arrow 8
            // pixels below the x axis, joined to the sample by a line, pointing toward the
            // positive values log-linear needs.
            if (pt.Y >= 0)
                continue;

            pt.Y = -8 * graphics.UnitsPerPixel;
            graphics.DrawSolidArrow(8f, pt, new Vector2d(0, +1), _inner);
            graphics.DrawLine(vector.Location, pt, _inner);
            }

        base.DrawGripShapes(graphics);
    }

/// <summary>
/// Builds the block graph as one polyline with two points per sample: a horizontal run at the
/// sample's y from the midpoint with the previous sample to the midpoint with the next, so
/// neighbouring runs share an x and are joined by vertical risers. For x = 0, 2, 6 with y = 1, 3, 5
/// the runs are (left edge - 1 to 1) at 1, (1 to 4) at 3 and (4 to right edge + 1) at 5.
/// </summary>
private IEnumerable<Point2d[]> GraphPointsNearestNeighbour(FunctionGraphics graphics)
{
    double[] x = new double[Arguments.VectorCount];
    double[] y = new double[x.Length];

    int index = 0;
    foreach (var vector in Arguments.AllVectors)
    {
        x[index] = vector.Location.X;
        y[index] = vector.Location.Y;

        index++;
    }

    // A single sample is a constant line across the whole frame, one unit past each edge.
    if (x.Length == 1)
    {
        yield return new Point2d[] { new Point2d(graphics.Frame.X.Min - 1, y[0]), new Point2d(graphics.Frame.X.Max + 1, y[0]) };
        yield break;
    }

    Array.Sort(x,y);

    var working_graph = new Point2d[2 * Arguments.VectorCount];
    for (int i = 0; i < x.Length; i++)
    {
        index = i * 2;

        if (i == 0)
        {
            working_graph[index] = new Point2d(graphics.Frame.X.Min - 1, y[i]);
            working_graph[index + 1] = new Point2d(0.5 * x[i] + 0.5 * x[i+1], y[i]);
        }

        else if (i == x.Length - 1)
        {
            working_graph[index] = new Point2d(0.5 * x[i] + 0.5 * x[i - 1], y[i]);
            working_graph[index + 1] = new Point2d(graphics.Frame.X.Max + 1, y[i]);
        }

        else 
        {
            working_graph[index] = new Point2d(0.5 * x[i] + 0.5 * x[i - 1], y[i]);
            working_graph[index + 1] = new Point2d(0.5 * x[i] + 0.5 * x[i + 1], y[i]);
        }
    }

    yield return working_graph;
}

/// <summary>
/// Builds the linear graph as one polyline in x order: interior samples are used as they are, while
/// the first and last points are Func evaluated 10 units beyond the left and right frame edges, so
/// the ends of the line run off screen along the function's own values there.
/// </summary>
private IEnumerable<Point2d[]> GraphPointsLinear(FunctionGraphics graphics)
{
    double[] x = new double[Arguments.VectorCount];
    double[] y = new double[x.Length];

    int index = 0;
    foreach (var vector in Arguments.AllVectors)
    {
        x[index] = vector.Location.X;
        y[index] = vector.Location.Y;

        index++;
    }

    if (x.Length == 1)
        yield return new Point2d[] { new Point2d(graphics.Frame.X.Min - 1, y[0]), new Point2d(graphics.Frame.X.Max + 1, y[0]) };

    Array.Sort(x,y);

    var working_graph = new Point2d[x.Length];
    for (int i = 0; i < x.Length; i++)
    {
        if (i == 0)
        {
            var temp_x = graphics.Frame.X.Min - 10;
            var temp_y = Func.Y(temp_x);
            working_graph[i] = new Point2d(temp_x, temp_y);
        }

        else if (i == x.Length - 1)
        {
            var temp_x = graphics.Frame.X.Max + 10;
            var temp_y = Func.Y(temp_x);
            working_graph[i] = new Point2d(temp_x, temp_y);
        }

        else
            working_graph[i] = new Point2d(x[i], y[i]);
    }

    yield return working_graph;
}

/// <summary>
/// Only nearest-neighbour and linear get hand-built polylines; every other algorithm is graphed by
/// the base class.
/// </summary>
protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
{
switch (_algorithm)
{
    case InterpolationAlgorithm.NearestNeighbour:
        return GraphPointsNearestNeighbour(graphics);
            case InterpolationAlgorithm.Linear:
            return GraphPointsLinear(graphics);
}

return base.GraphSegments(graphics);
}
    }
}
