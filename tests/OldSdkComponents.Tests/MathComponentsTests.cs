/*
 * Checks three math components by solving each in a new document through Solve.Run and reading the
 * flattened output lists. Sorting carries the second list along with the sorted numbers, dividing
 * an interval gives equal pieces, and an expression is evaluated with its wired inputs.
 */
using System.Linq;
using Grasshopper.Kernel.Types;
using MathComponents.ArrayComponents;
using MathComponents.DomainComponents;
using MathComponents.ExpressionComponents;
using Rhino.Geometry;

namespace OldSdkComponents.Tests
{
  public class MathComponentsTests
  {
    [Fact]
    public void SortListSortsTheValuesWithTheirKeys()
    {
      // Input 0 gets the numbers to sort and input 1 the strings that follow them. Sorting 25, 1,
      // 10 ascending moves XS (paired with 1) to the front and L (paired with 25) to the end.
      var component = Solve.Run(new Component_SortList(), (0, new[] { 25.0, 1.0, 10.0 }), (1, new[] { "L", "XS", "M" }));

      Assert.Equal(new[] { 1.0, 10.0, 25.0 }, component.Output(0).Cast<GH_Number>().Select(x => x.Value));
      Assert.Equal(new[] { "XS", "M", "L" }, component.Output(1).Select(x => x.ToString()));
    }

    [Fact]
    public void DivideDomainGivesEqualSegments()
    {
      // Domain 0 to 10 in 4 pieces gives steps of 10 / 4 = 2.5, so piece index 1 spans 2.5 to 5.
      var component = Solve.Run(new Component_DivideInterval(), (0, new Interval(0, 10)), (1, 4));

      var segments = component.Output(0).Cast<GH_Interval>().Select(x => x.Value).ToList();
      Assert.Equal(4, segments.Count);
      Assert.Equal(new Interval(2.5, 5.0), segments[1]);
    }

    [Fact]
    public void ExpressionEvaluatesWithItsInputs()
    {
      // The expression is set before solving so the first solution already uses it; x = 3 and y =
      // 4 give 3 * 4 + 1 = 13.
      var component = new Component_Expression { Expression = "x * y + 1" };
      Solve.Run(component, (0, 3.0), (1, 4.0));

      Assert.Equal(13.0, ((GH_Number)component.Output(0).Single()).Value);
    }
  }
}
