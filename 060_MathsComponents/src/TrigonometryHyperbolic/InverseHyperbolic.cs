using System;
using System.Numerics;
using Eto.Drawing;
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

namespace MathsComponents.TrigonometryHyperbolic;

/// <summary>
/// Abstract class defining all the components that perform the inverse hyperbolic trigonometric functions.
/// </summary>
/// <seealso href="https://en.wikipedia.org/wiki/Trigonometric_functions#Hyperbolic_functions"> 
///   Hyperbolic Functions, Wikipedia.
/// </seealso>
public abstract class HyperbolicInverseTrigComponent : Component, ICustomTooltipPainter
{
  /// <summary>
  /// The name of the method being computed by this component when it runs, used for self-inspection.
  /// </summary>
  protected abstract string FunctionName { get; }

  /// <summary>
  ///   Produce a component that may be blended with the other inverse hyperbolic components.
  /// </summary>
  /// <param name="name">User facing preset name for this component</param>
  /// <param name="info">User facing description under the name</param>
  protected HyperbolicInverseTrigComponent(string name, string info)
    : base(new Nomen(name, info, "Maths", "Trig", 11, Rank.Obscure))
  { }

  /// <summary>
  ///   Create the component called for by the deserialiser.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  protected HyperbolicInverseTrigComponent(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The filter limits the accepted inputs to reals, but Process below still handles integer,
    // angle and complex values.
    inputs.AddNumeric("Argument", "x", $"Hyperbolic ratio input for the {this.FunctionName} function.",
      Access.Item).ExoticFilter = NumericFilter.None;
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddNumeric("Result", "α", $"Hyperbolic angle result of {this.FunctionName}(x).",
      Access.Item).ExoticFilter = NumericFilter.None;
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Extract a number-like first and use the cast function to convert it to something known.
    if (!access.GetItem(0, out object xO))
    { // Abort if the input data is empty.
      // Empty input yields no output and raises no message.
      return;
    }

    int cInt = default;
    double cDouble = default;
    Angle cAngle = default;
    Complex cComplex = default;
    BigInteger cBigInteger = default;
    // Cast fills only the ref variable that matches the returned type. The other variables keep
    // their defaults and must not be read.
    NumberLikeType type = NumberLikeData.Cast(xO,
      out cInt, out cDouble, out cAngle,
      out cComplex, out cBigInteger);
    switch (type)
    {
      case NumberLikeType.Integer:
        // The int converts implicitly to double, so this calls the real overload.
        access.SetItem(0, Function(cInt));
        break;
      case NumberLikeType.Decimal:
        access.SetItem(0, Function(cDouble));
        break;
      case NumberLikeType.Angle:
        // Angles are passed in radians, so a 180° angle is evaluated at π.
        access.SetItem(0, Function(cAngle.Radians));
        break;
      case NumberLikeType.Complex:
        // Complex input uses the complex overload, and the result is set as a Complex.
        access.SetItem(0, Function(cComplex));
        break;
      default:
        // Any type Cast cannot classify reaches here. The error names the runtime type of the
        // original input.
        access.AddError("Invalid data",
          $"The {this.FunctionName} function doesn't handle data of type {Naming.Format(xO.GetType())}.");
        break;
    }
  }

  /// <summary>
  /// Evaluate the behaviour of the function that this component represents, given a real-valued input.
  /// </summary>
  /// <param name="x">Independent variable of real type.</param>
  /// <returns>Corresponding floating point result.</returns>
  protected abstract double Function(double x);

  /// <summary>
  /// Evaluate the behaviour of the function that this component represents, given a complex-valued input.
  /// </summary>
  /// <param name="x">Independent variable of complex type.</param>
  /// <returns>Corresponding complex result.</returns>
  protected abstract Complex Function(Complex x);

  /// <summary>
  /// The tooltip graph is looked up by FunctionName, so each subclass's FunctionName must be a name
  /// FxBundle recognises.
  /// </summary>
  Action<Context, Rectangle> ICustomTooltipPainter.TooltipPainter =>
    FxBundle.CreateStandardFunction(this.FunctionName).Draw;
}

/// <inheritdoc />
[IoId("00000000-5569-4EEB-B935-4F5BBA90A4F3")]
[Author("JordanP")]
public sealed class HyperbolicArcsineFunction : HyperbolicInverseTrigComponent
{
  /// <summary>
  /// Produce an instance of the inverse hyperbolic sine function component.
  /// </summary>
  public HyperbolicArcsineFunction() : base("Hyperbolic Arcsine",
    "Compute the hyperbolic angle implied by a sine ratio.")
  { }

  /// <summary>
  ///   Create the component called for by the deserialiser.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public HyperbolicArcsineFunction(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override string FunctionName => "asinh";

  /// <inheritdoc />
  protected override IIcon IconInternal => AbstractIcon.FromResource("ArcSinh", this.GetType());

  /// <inheritdoc />
  protected override double Function(double x) => Maths.Asinh(x);

  /// <inheritdoc />
  protected override Complex Function(Complex x) => Maths.Asinh(x);
}


/// <inheritdoc />
[IoId("00000000-3E7A-442C-86FC-AFF5DEAF65CC")]
[Author("JordanP")]
public sealed class HyperbolicArccosineFunction : HyperbolicInverseTrigComponent
{
  /// <summary>
  /// Produce an instance of the inverse hyperbolic cosine function component.
  /// </summary>
  public HyperbolicArccosineFunction() : base("Hyperbolic Arccosine",
    "Compute the hyperbolic angle implied by a cosine ratio.")
  { }

  /// <summary>
  ///   Create the component called for by the deserialiser.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public HyperbolicArccosineFunction(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override string FunctionName => "acosh";

  /// <inheritdoc />
  protected override IIcon IconInternal => AbstractIcon.FromResource("ArcCosh", this.GetType());

  /// <inheritdoc />
  protected override double Function(double x) => Maths.Acosh(x);

  /// <inheritdoc />
  protected override Complex Function(Complex x) => Maths.Acosh(x);
}


/// <inheritdoc />
[IoId("00000000-DC23-4C71-BC25-25C12A820B55")]
[Author("JordanP")]
public sealed class HyperbolicArctangentFunction : HyperbolicInverseTrigComponent
{
  /// <summary>
  /// Produce an instance of the inverse hyperbolic tangent function component.
  /// </summary>
  public HyperbolicArctangentFunction() : base("Hyperbolic Arctangent",
    "Compute the hyperbolic angle implied by a tangent ratio.")
  { }

  /// <summary>
  ///   Create the component called for by the deserialiser.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public HyperbolicArctangentFunction(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override string FunctionName => "atanh";

  /// <inheritdoc />
  protected override IIcon IconInternal => AbstractIcon.FromResource("ArcTanh", this.GetType());

  /// <inheritdoc />
  protected override double Function(double x) => Maths.Atanh(x);

  /// <inheritdoc />
  protected override Complex Function(Complex x) => Maths.Atanh(x);
}

/// <inheritdoc />
[IoId("00000000-D0AA-489C-AD3C-D2A51531FC68")]
[Author("JordanP")]
public sealed class HyperbolicArccotangentFunction : HyperbolicInverseTrigComponent
{
  /// <summary>
  /// Produce an instance of the inverse hyperbolic cotangent function component.
  /// </summary>
  public HyperbolicArccotangentFunction() : base("Hyperbolic Arccotangent",
    "Compute the hyperbolic angle implied by a cotangent ratio.")
  { }

  /// <summary>
  ///   Create the component called for by the deserialiser.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public HyperbolicArccotangentFunction(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override string FunctionName => "acoth";

  /// <inheritdoc />
  protected override IIcon IconInternal => AbstractIcon.FromResource("ArcCoth", this.GetType());

  /// <inheritdoc />
  protected override double Function(double x) => Maths.Acoth(x);

  /// <inheritdoc />
  protected override Complex Function(Complex x) => Maths.Acoth(x);
}

/// <inheritdoc />
[IoId("00000000-83D0-4463-8F11-A0E2219A2806")]
[Author("JordanP")]
public sealed class HyperbolicArcsecantFunction : HyperbolicInverseTrigComponent
{
  /// <summary>
  /// Produce an instance of the inverse hyperbolic secant function component.
  /// </summary>
  public HyperbolicArcsecantFunction() : base("Hyperbolic Arcsecant",
    "Compute the hyperbolic angle implied by a secant ratio.")
  { }

  /// <summary>
  ///   Create the component called for by the deserialiser.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public HyperbolicArcsecantFunction(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override string FunctionName => "asech";

  /// <inheritdoc />
  protected override IIcon IconInternal => AbstractIcon.FromResource("ArcSech", this.GetType());

  /// <inheritdoc />
  protected override double Function(double x) => Maths.Asech(x);

  /// <inheritdoc />
  protected override Complex Function(Complex x) => Maths.Asech(x);
}

/// <inheritdoc />
[IoId("00000000-BF6B-4EB2-B2B0-EC8C6BCDF9E8")]
[Author("JordanP")]
public sealed class HyperbolicArccosecantFunction : HyperbolicInverseTrigComponent
{
  /// <summary>
  /// Produce an instance of the inverse hyperbolic cosecant function component.
  /// </summary>
  public HyperbolicArccosecantFunction() : base("Hyperbolic Arccosecant",
    "Compute the hyperbolic angle implied by a cosecant ratio.")
  { }

  /// <summary>
  ///   Create the component called for by the deserialiser.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public HyperbolicArccosecantFunction(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override string FunctionName => "acsch";

  /// <inheritdoc />
  protected override IIcon IconInternal => AbstractIcon.FromResource("ArcCsch", this.GetType());

  /// <inheritdoc />
  protected override double Function(double x) => Maths.Acsch(x);

  /// <inheritdoc />
  protected override Complex Function(Complex x) => Maths.Acsch(x);
}
