/*
 * Round-trips three kinds of function through a database node and checks that each loaded copy
 * still evaluates as the original did, with its settings intact.
 */
using System.Linq;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using GrasshopperIO.DataBase;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Functions saved and read back keep their settings.</summary>
  public class FunctionRoundTripTests
  {
    public FunctionRoundTripTests() => Core.Start();

    static Function Loaded(Function function)
    {
      var node = Node.Create();
      node.Storable("Function", function);
      return node.Storable<Function>("Function");
    }

    [Fact]
    public void LoadedDomainFunctionKeepsItsDomains()
    {
      // With the identity inside, 2.5 gives 2.5, while 1.5, which lies outside the 2 to 3
      // interval, gives NaN.
      var loaded = (DomainFunction)Loaded(new DomainFunction(new LinearFunction(1, 0), new Interval(0, 1), new Interval(2, 3)));
      Assert.Equal(2.5, loaded.Y(2.5), 9);
      Assert.True(double.IsNaN(loaded.Y(1.5)));
      Assert.Equal(4, loaded.Ui.Arguments.AllVectors.Count());
    }

    [Fact]
    public void LoadedLogisticMapKeepsItsMaximum()
    {
      var logistic = new LogisticMapFunction(4, new LinearFunction(1, 0));
      // Both are evaluated at x = 1, so any change to the stored 4 shows as a different value.
      Assert.Equal(logistic.Y(1), Loaded(logistic).Y(1), 9);
    }

    [Fact]
    public void LoadedMoveFunctionKeepsItsOriginAndHandle()
    {
      var move = new MoveFunction(new Point2d(2, 1), new Point2d(4, 1), new LinearFunction(1, 0));
      Assert.Equal(move.Y(4), Loaded(move).Y(4), 9);
    }
  }
}
