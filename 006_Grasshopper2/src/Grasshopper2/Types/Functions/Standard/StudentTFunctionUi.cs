/*
 * Shows a Student-T function as three editable arguments: a peak point at index 0, a scale scalar
 * at index 1 and a freedom scalar at index 2. CreateFromArguments reads these back by the same
 * indices and rebuilds the function through FromPoints, so the two must keep the same index
 * layout.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;
using static Grasshopper2.UI.Icon.AbstractIcon;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-cf97-49fb-b380-2f6c55879bd1")]
internal class StudentTFunctionUi : FunctionUi<StudentTFunction>
{
  public StudentTFunctionUi(StudentTFunction function)
    : base(function, FromName("StudentTFunction"))
  {
    // Y already includes Factor, so the grip sits on the top of the drawn curve rather than on the
    // unscaled density.
    double peak = function.Y(function.Mean);
    Arguments.AddVector(index: 0, new Nomen("P", "Peak probability"), new Point2d(function.Mean, peak));

    Arguments.AddScalar(index: 1, parentIndex: 0, new Nomen("δ", "Student-T scale argument."), new UiNumber(
      decimals: 2,
      value: (decimal)function.Scale,
      lower: 0.1m,
      upper: 30.0m
    )).CanBeReferenced = false;

    Arguments.AddScalar(index: 2, parentIndex: 1, new Nomen("ν", "Student-T degrees of freedom argument."), new UiNumber(
      decimals: 2,
      value: (decimal)function.Freedom,
      lower: 0.1m,
      upper: 100.0m
    )).CanBeReferenced = false;
  }

  public StudentTFunctionUi(IReader reader) : base(reader) { }

  protected override StudentTFunction CreateFromArguments()
  {
    Arguments[0].AsVector(out VectorArgument pArg);
    Arguments[1].AsScalar(out ScalarArgument dArg);
    Arguments[2].AsScalar(out ScalarArgument nArg);

    double Δ = (double)dArg.Number.Value; // scale
    double ν = (double)nArg.Number.Value; // freedom
    // FromPoints divides the point's Y by the unscaled peak density. For example, Y 0.5 over a
    // density of 0.25 gives a factor of 2.
    return StudentTFunction.FromPoints(pArg.Location, Δ, ν);
  }
}
