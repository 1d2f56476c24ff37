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
  }
}
