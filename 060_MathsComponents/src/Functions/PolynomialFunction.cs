using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;


namespace MathsComponents.Functions;


/// <summary>
/// Create a polynomial with Grasshopper2. 🦗
/// </summary>
[IoId("00000000-2f4d-4fc8-a613-83e0d4d29ea9")]
[Author("ObleDor")]
public sealed class PolynomialFunction : Component
{
  /// <summary>
  /// Default constructor for a polynomial component.
  /// </summary>
  public PolynomialFunction() : base(new Nomen("Polynomial Function", "Create a polynomial in the form $f(x) = ax⁵ + bx⁴ + … + c$.", "Maths", "Function", 1, Rank.Normal)) { }
  /// <summary>
  /// Constructor necessary for deserialization works the same as the above.
  /// Things added to the reader might increase performance.
  /// </summary>
  /// <param name="reader"></param>
  public PolynomialFunction(IReader reader) : base(reader) { }
  /// <summary>
  /// Coefficients are listed lowest degree first, so the default list gives 0 + x + 0.25x² + 0.15x³
  /// - 0.05x⁴. Reordering the list changes which power each value multiplies.
  /// </summary>
  protected override void AddInputs(InputAdder inputs) => inputs.AddNumber("Polynomial Coefficients", "Pc", "List of polynomial coefficients, ordered from lowest to highest degree.", Access.Twig).Set(new double[] { 0, 1, 0.25, 0.15, -0.05 });
  protected override void AddOutputs(OutputAdder outputs) => outputs.AddFunction("Result", "Fn", "Nth degree polynomial in the form $f(x) = ax⁵ + bx⁴ + … + c$.", Access.Item);

  protected override IIcon IconInternal => AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.PolynomialFunction));

  protected override void Process(IDataAccess access)
  {
    // The whole list arrives as one twig because the input has list access; one polynomial is
    // built per list, not one per number.
    access.GetTwig(0, out Twig<double> coeffs);
    // The item array is passed as is, so an empty list reaches the polynomial constructor with no
    // coefficients.
    access.SetItem(0, new Grasshopper2.Types.Functions.Standard.PolynomialFunction(coeffs.ToItemArray(ToArrayMethod.Always)));
  }
}
