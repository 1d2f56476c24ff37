using DataComponents.List;
using DataComponents.Order;

namespace DataComponentsTests
{
  public class DataComponentsTests
  {
    [Fact]
    public void ListLengthCountsTheDefaultList()
    {
      var c = new ListLength();
      Assert.Equal(new[] { 3 }, Solve.Run(c).Out<int>(0));
    }

    [Fact]
    public void ReverseListReversesItems()
    {
      var c = new ReverseList();
      Assert.Equal(new[] { "Lime", "Banana", "Apricot" }, Solve.Run(c).Out<string>(0));
    }
  }
}
