/*
 * Evaluates Maths.Multiple pointwise on the values of F and G, using a rounding mode chosen from
 * Maths.MultipleMethod. The function and its editor each keep their own Method and serialize it as
 * an Int32 under "Method" before the base data. In the editor, context-menu check items change the
 * editor's Method and call OnFunctionChanged. CreateFromArguments then builds a new function from
 * the two referent arguments plus that Method. The derivative is the constant 0 for every method.
 */
using Grasshopper2.Eto.Forms;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using Eto.Forms;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-97cb-4a07-84ef-c3d288ccf400")]
public sealed class MultipleFunction : FunctionFG<Function, Function>
{
  private static readonly Nomen _nomen = new("Multiple", "Determine how many times one function fits into another.", "Operators", "Arithmetic", 3, Rank.Obscure);

  /// <summary>
  /// The default applies the RoundFloor method to y = x with G = 0.5.
  /// </summary>
  public MultipleFunction() : this(new LinearFunction(1.0, 0.0), new ScalarFunction(0.5), Maths.MultipleMethod.RoundFloor) { }
  public MultipleFunction(Function f, Function g, Maths.MultipleMethod method) : base(_nomen, f, g)
  {
    Method = method;
  }
  public MultipleFunction(IReader reader) : base(reader)
  {
    // The stored integer is cast straight to the enum, so it has to follow the same numbering that
    // Store wrote.
    Method = (Maths.MultipleMethod)reader.Integer32("Method");
  }

  public override void Store(IWriter writer)
  {
    writer.Integer32("Method", (int)Method);
    base.Store(writer);
  }

  public override FunctionUi Ui => new MultipleFunctionUi(this);
  public override string Notation => $"Multiple({F.Notation}, {G.Notation}, {Method})";
  public Maths.MultipleMethod Method { get; }
  public override double Y(double x)
  {
    // F's value is passed first and G's value second, which is the reverse of the order in which
    // they are read here.
    var a = G.Y(x);
    var b = F.Y(x);
    return Maths.Multiple(b, a, Method);
  }
  /// <summary>
  /// Returns the constant 0 through the explicit double-to-Function conversion, whatever Method is
  /// set to.
  /// </summary>
  protected override Function EmitDerivative() => (Function)0.0;
}

[IoId("00000000-103d-4e63-8b7b-5f20c5181240")]
internal sealed class MultipleFunctionUi : FunctionUi<MultipleFunction>
{
  public MultipleFunctionUi(MultipleFunction function) :
    base(function, UI.Icon.AbstractIcon.FromName(nameof(MultipleFunction)))
  {
    Arguments.AddReferent(
      0, int.MinValue, new Nomen("F", "Base function"),
      UiNumber.Standard(-10.0m, 10.0m), function.F);
    Arguments.AddReferent(
      1, 0, new Nomen("G", "Partial function"),
      UiNumber.Standard(0.01m, 10.0m, 1.0m, 3), function.G);

    // The editor copies Method so the menu can change it without touching the existing function.
    Method = function.Method;
  }
  public MultipleFunctionUi(IReader reader) : base(reader)
  {
    Method = (Maths.MultipleMethod)reader.Integer32("Method");
  }
  public override void Store(IWriter writer)
  {
    writer.Integer32("Method", (int)Method);
    base.Store(writer);
  }

  Maths.MultipleMethod Method { get; set; }
  /// <summary>
  /// Each of the four items is checked only when it matches the current Method. Clicking one stores
  /// its mode and raises OnFunctionChanged.
  /// </summary>
  public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument? parameter)
  {
    var cmdFloor = Cmd.CreateCheck(
      "Floor", "Round the multiples down to the nearest smaller integer.",
      Method == Maths.MultipleMethod.RoundFloor,
      (_, _) => { Method = Maths.MultipleMethod.RoundFloor; OnFunctionChanged(); });
    var cmdCeiling = Cmd.CreateCheck(
      "Ceiling", "Round the multiples up to the nearest bigger integer.",
      Method == Maths.MultipleMethod.RoundCeiling,
      (_, _) => { Method = Maths.MultipleMethod.RoundCeiling; OnFunctionChanged(); });
    var cmdRound = Cmd.CreateCheck(
      "Round", "Round the multiples up to the nearest integer.",
      Method == Maths.MultipleMethod.RoundNearest,
      (_, _) => { Method = Maths.MultipleMethod.RoundNearest; OnFunctionChanged(); });
    var cmdRemainder = Cmd.CreateCheck(
      "Remainder", "Determine the remainder after subtracting all integer multiples.",
      Method == Maths.MultipleMethod.Remainder,
      (_, _) => { Method = Maths.MultipleMethod.Remainder; OnFunctionChanged(); });
    menu.Items.Add(new CheckMenuItem(cmdFloor));
    menu.Items.Add(new CheckMenuItem(cmdCeiling));
    menu.Items.Add(new CheckMenuItem(cmdRound));
    menu.Items.Add(new CheckMenuItem(cmdRemainder));
  }

  /// <summary>
  /// This uses the editor's Method rather than the original function's, so a choice made in the
  /// menu carries into the new instance.
  /// </summary>
  protected override MultipleFunction? CreateFromArguments() =>
    new(Arguments[0].ToFunction(), Arguments[1].ToFunction(), Method);
}
