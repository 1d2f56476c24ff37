#region Headers

using System;
using System.Numerics;

using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;

using GrasshopperIO;

#endregion

namespace MathsComponents.Trigonometry;

/// <summary>
///   <para>Base class for components that take Euclidean space to angles.</para>
/// </summary>
public abstract class EuclideanInverseTrigComponent : Component, ICustomTooltipPainter
{
  /// <summary>
  ///   Name of the trigonometric function the component targets.
  /// </summary>
  protected abstract string FunctionName { get; }

  /// <summary>
  ///   Computes the result of evaluating the arc-trigonometric function for a given real argument.
  /// </summary>
  /// <param name="x">Input parameter, within the function's accepted domain.</param>
  /// <returns>An angle in the appropriate units system.</returns>
  protected abstract Angle Function(double x);

  /// <summary>
  ///   Computes the result of evaluating the arc-trigonometric function for a given complex argument.
  /// </summary>
  /// <param name="x">Input parameter, within the function's accepted domain.</param>
  /// <returns>The complex result of the function.</returns>
  protected abstract Complex Function(Complex x);

  /// <inheritdoc />
  protected EuclideanInverseTrigComponent(string name, string info)
    : base(new Nomen(name, info, "Maths", "Trig", 20))
  {
  }

  /// <inheritdoc />
  protected EuclideanInverseTrigComponent(IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumeric("Ratio", "r", $"Argument for the {FunctionName} function.").ExoticFilter = NumericFilter.All;
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddNumeric("Angle", "φ", $"Result of {FunctionName}(x).").ExoticFilter = NumericFilter.Angle;
  }

  /// <summary>
  ///   Limits the input afforded to the congregate function's inner trig method.
  /// </summary>
  protected virtual double Limit(double x, IDataAccess access)
  {
    return x;
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out object a))
      return;

    int i = 0;
    double x = 0.0;
    Angle angle = default;
    Complex c = default;
    BigInteger big = default;
    // Cast fills only the slot that matches the incoming data's type and reports that type; the
    // other slots keep their defaults.
    NumberLikeType t = NumberLikeData.Cast(a, out i, out x, out angle, out c, out big);
    switch (t)
    {
      case NumberLikeType.Decimal:
      // Angles are handled on the real path through the x value that Cast sets, so they share the
      // same limiting and function.
      case NumberLikeType.Angle:
        // Limiting happens only on the real path; complex arguments reach the function unclipped,
        // as they may lie outside the real domain.
        x = Limit(x, access);
        access.SetItem(0, Function(x));
        break;
      case NumberLikeType.Complex:
        access.SetItem(0, Function(c));
        break;
      // Integer, big integer and all other types fall through to this error.
      default:
        access.AddError("Invalid data",
          $"The {FunctionName} function doesn't handle data of type {Naming.Format(a.GetType())}.");
        break;
    }
  }

  /// <summary>
  /// The tooltip draws a standard plot of the named function.
  /// </summary>
  Action<Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter => FxBundle.CreateStandardFunction(FunctionName).Draw;
}
