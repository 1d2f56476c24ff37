/*
 * A horizontal line y = C. Its integral over a range and its derivative are exact, and it reports
 * itself as a polynomial with one coefficient.
 */
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-B965-4EEC-BBC5-B4E9575ED168")]
  public class ConstantFunction : Function, IPolynomial
  {
    public ConstantFunction() : this(0) { }

    public ConstantFunction(double constant)
    {
      Constant = constant;
    }
    public override void Store(IWriter writer)
    {
      // Only the constant is persisted, under key "C", which the reader constructor reads back.
      writer.Number64("C", Constant);
    }
    public ConstantFunction(IReader reader)
    {
      Constant = reader.Number64("C");
    }


    static readonly Nomen _nomen = new Nomen("Constant", "A constant value.", "Functions", "Polynomial", 0);

    public override FunctionUi Ui => new ConstantFunctionUi(this);
    public override Nomen Nomen => _nomen;

    public override string Notation => Num(Constant);

    public double Constant { get; }
    public override double Y(double x) => Constant;

    /// <summary>
    /// Exact area: for example, C = 2 over 1..4 gives 2·3 = 6. It is negative when x1 &lt; x0.
    /// </summary>
    public override double Integrate(double x0, double x1) => Constant * (x1 - x0);

    /// <summary>
    /// One shared zero instance serves as the derivative of every constant.
    /// </summary>
    static readonly ConstantFunction _zero = new ConstantFunction(0.0);
    public override Function Derivative => _zero;

    public override Function Integral
    {
      get
      {
        // A zero constant integrates to the shared zero function, not to a linear function.
        if (Constant.Equals(0.0)) return _zero;
        // For any nonzero constant, the integral is a linear function built from C and 0.
        return new LinearFunction(Constant, 0.0);
      }
    }

    /// <summary>
    /// One coefficient, so the polynomial has degree zero.
    /// </summary>
    double[] IPolynomial.Coefficients => new[] { Constant };
  }
}
