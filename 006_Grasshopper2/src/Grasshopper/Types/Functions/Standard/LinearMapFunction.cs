/*
 * Draws a base function F in a different coordinate frame, defined by moving its source origin and
 * unit points onto target ones. Y converts x back into source space, evaluates F there and carries
 * the result forward into target space.
 */
using Grasshopper.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("3254C156-B795-4793-A7F2-68566D8FEB22")]
  public sealed class LinearMapFunction : FunctionF<Function>
  {
    private static readonly Nomen _nomen = new Nomen("Linear Map", "A linear mapping from one coordinate system into another.", "Operators", "Maps", 0, Rank.Obscure);

    public LinearMapFunction()
      : this(new Point2d(0.0, 0.0), new Point2d(1.0, 1.0), new Point2d(2.0, 2.0), new Point2d(3.0, 3.0), new CosineFunction())
    {
    }

    /// <summary>
    /// The two factors run in opposite directions. XFactor takes a target-space distance back to
    /// source space, while YFactor takes a source-space value forward to target space. Equal target
    /// x values or equal source y values make a zero denominator, giving an infinite or NaN factor.
    /// </summary>
    public LinearMapFunction(Point2d s0, Point2d s1, Point2d t0, Point2d t1, Function f)
      : base(_nomen, f)
    {
      Source0 = s0;
      Source1 = s1;
      Target0 = t0;
      Target1 = t1;

      XSource = s0.X;
      XTarget = t0.X;
      XFactor = (s1.X - s0.X) / (t1.X - t0.X);

      YSource = s0.Y;
      YTarget = t0.Y;
      YFactor = (t1.Y - t0.Y) / (s1.Y - s0.Y);
    }

    public LinearMapFunction(IReader reader)
      : base(reader)
    {
    }

    public override FunctionUi Ui
    {
      get { return new LinearMapFunctionUi(this); }
    }

    public Point2d Source0
    {
      get;
      private set;
    }
    public Point2d Source1
    {
      get;
      private set;
    }
    public Point2d Target0
    {
      get;
      private set;
    }
    public Point2d Target1
    {
      get;
      private set;
    }

    private double XSource
    {
      get;
      set;
    }
    private double XTarget
    {
      get;
      set;
    }
    private double XFactor
    {
      get;
      set;
    }

    private double YSource
    {
      get;
      set;
    }
    private double YTarget
    {
      get;
      set;
    }
    private double YFactor
    {
      get;
      set;
    }

    /// <summary>
    /// With the default points (0,0), (1,1) mapped to (2,2), (3,3), both factors are 1, so Y(5)
    /// evaluates F at 3 and returns F(3) + 2.
    /// </summary>
    public override double Y(double x)
    {
      double xv = XSource + (x - XTarget) * XFactor;
      double val = F.Y(xv);
      return YTarget + (val - YSource) * YFactor;
    }
  }
}
