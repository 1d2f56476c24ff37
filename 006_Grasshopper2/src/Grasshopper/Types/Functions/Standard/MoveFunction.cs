/*
 * Scales a wrapped function uniformly about an origin point and moves it there. The scale is the
 * distance from Origin to Handle. Y maps x into the wrapped function's unit space, evaluates it,
 * and maps the result back using the same factor on both axes. Origin and Handle are stored, while
 * Factor is always recomputed from them in each constructor.
 */
using GrasshopperIO;
using Grasshopper.Extensions;
using Rhino.Geometry;
using Grasshopper.UI.Graphing;
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    /// <summary>
    /// MoveFunction maps a function uniformly from one coordinate system into another.
    /// </summary>
    [IoId("00000000-a971-4e38-9b65-bab481e626cc")]
    public sealed class MoveFunction : FunctionF<Function>
    {
        private static readonly Nomen _nomen = new Nomen("Move", "A uniform linear mapping from one coordinate system into another.", "Operators", "Maps", 0, Rank.Important);
        /// <summary>
        /// The default puts the origin at (0, 0) and the handle at (1, 0), giving a factor of 1, so
        /// cos is left unchanged.
        /// </summary>
        public MoveFunction() : this(new Point2d(0, 0), new Point2d(1, 0), new CosineFunction())
        { }

        public MoveFunction(Point2d origin, Point2d handle, Function f) : base(_nomen, f)
        {
            Origin = origin;
            Handle = handle;
            // Only the distance matters: the direction from origin to handle is ignored. A handle
            // at (0, 2) scales exactly like one at (2, 0).
            Factor = origin.DistanceTo(handle);
        }

        public MoveFunction(IReader reader) : base(reader)
        {
            // A missing key leaves that point at (0, 0). If both are missing, Factor is 0 and Y
            // returns NaN everywhere.
            if (reader.HasItem("Origin")) Origin = reader.Point2d("Origin");
            if (reader.HasItem("Handle")) Handle = reader.Point2d("Handle");
            Factor = Origin.DistanceTo(Handle);
        }

        public override void Store(IWriter writer)
        {
            writer.Point2d("Origin", Origin);
            writer.Point2d("Handle", Handle);
            base.Store(writer);
        }

        public override FunctionUi Ui => new MoveFunctionUi(this);

        public Point2d Origin
        {
            get;
        }
        public Point2d Handle
        {
            get;
        }
        /// <summary>
        /// Derived and never stored, so it cannot disagree with Origin and Handle.
        /// </summary>
        private double Factor
        {
            get;
        }

        public override double Y(double x)
        {
            if (Factor > 0.0)
            {
                // Example with Origin (2, 1), Handle (4, 1) and F(x) = x: Factor = 2, so x = 6
                // gives xt = 2, yt = 2 and a result of 1 + 2·2 = 5.
                var xt = (x - Origin.X) / Factor;
                var yt = F.Y(xt);
                return Origin.Y + (yt * Factor);
            }

            // A handle on top of the origin, giving zero scale, yields NaN instead of dividing by
            // zero.
            return double.NaN;
        }
    }
}
