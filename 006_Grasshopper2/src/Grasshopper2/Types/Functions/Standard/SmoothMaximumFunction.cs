using Eto.Drawing;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Types.Functions.Standard
{
  /// <summary>Represents a smooth maximum between two wildly different functions.</summary>
  [IoId("00000000-e8ed-436c-b960-abdd74a92562")]
  public sealed class SmoothMaximumFunction : FunctionFGH<Function, Function, Function>
  {
    #region Construction
    static readonly UI.Nomen _nomen = new UI.Nomen("Smooth Maximum", "The smooth maximum of two functions.",
      "Operators", "Limits", 2);

    /// <summary>Create a default smooth maximum function.</summary>
    public SmoothMaximumFunction() : this(Maths.SmoothLimit.Polynomial, new CosineFunction(), new ScalarFunction(0.0), new ScalarFunction(1.0)) { }

    /// <summary>
    /// Create a new smooth maximum between two functions.
    /// </summary>
    public SmoothMaximumFunction(Maths.SmoothLimit kind, Function f, Function g, Function h) : base(_nomen, f, g, h)
    {
      Kind = kind;
    }

    /// <summary>Create a new function from an IO reader.</summary>
    public SmoothMaximumFunction(IReader reader) : base(reader)
    {
      // Data written without a Kind entry falls back to the polynomial kind.
      Kind = reader.HasItem(nameof(Kind))
        ? (Maths.SmoothLimit)reader.Integer32(nameof(Kind))
        : Maths.SmoothLimit.Polynomial;
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      // Kind is stored as its integer value, which the reader casts back to the enum.
      writer.Integer32(nameof(Kind), (int)Kind);
    }

    /// <summary>Gets the kind of smooth maximum.</summary>
    public Maths.SmoothLimit Kind { get; }
    #endregion

    #region Visuals
    /// <inheritdoc />
    public override FunctionUi Ui => new SmoothMaximumFunctionUi(this);

    /// <inheritdoc />
    public override double Y(double x)
    {
      double fx = F.Y(x);
      double gx = G.Y(x);
      double hx = H.Y(x);

      // The third function is evaluated at x and passed on with the kind, so the blend can vary
      // along x.
      return Maths.SmoothMax(fx, gx, Kind, hx);
    }
    #endregion
  }
}
