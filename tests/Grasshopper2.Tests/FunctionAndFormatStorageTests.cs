/*
 * Saves Bernstein derivatives, integrals and a number format into a database node and reads them
 * back, comparing their results with the originals. It also checks that an expression function's
 * editor still evaluates its named parameter once its arguments are refreshed.
 */
using Grasshopper2.Expressions;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper2Tests
{
  /// <summary>Functions and number formats saved and read back, or opened in their editor, keep their settings.</summary>
  public class FunctionAndFormatStorageTests
  {
    public FunctionAndFormatStorageTests() => Core.Start();

    /// <summary>
    /// Stores the value under one key of a fresh node and reads it back as T, a round trip with no
    /// file involved.
    /// </summary>
    static T Loaded<T>(T value) where T : IStorable
    {
      var node = Node.Create();
      node.Storable("Value", value);
      return node.Storable<T>("Value");
    }

    [Fact]
    public void LoadedBernsteinDerivativeAndIntegralKeepTheirBasis()
    {
      var basis = new BernsteinBasisFunction(3, 1);
      Assert.Equal(basis.Derivative.Y(0.3), Loaded(basis.Derivative).Y(0.3), 9);
      Assert.Equal(basis.Integral.Y(0.3), Loaded(basis.Integral).Y(0.3), 9);
    }

    [Fact]
    public void ExpressionEditorKeepsTheReferentsOfItsParameters()
    {
      var function = new ExpressionFunction(Expression.TryCreate("x + a"), ("a", new LinearFunction(2, 0)));
      var ui = function.Ui;
      ui.Arguments.OnArgumentsChanged();
      // The expected 3 is x = 1 plus 2 from the linear function bound to a.
      Assert.Equal(3, ui.Function.Y(1), 9);
    }

    [Fact]
    public void LoadedNumberFormatKeepsItsRounding()
    {
      Assert.Equal(NumberFormat.Minimal.Format(0.1234567), Loaded(NumberFormat.Minimal).Format(0.1234567));
    }
  }
}
