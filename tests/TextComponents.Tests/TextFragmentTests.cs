/*
 * Solves a TextFragment for a text, a start and a length. It checks that a negative length gives
 * empty text without errors.
 */
using System.Linq;
using TextComponents.Create;

namespace TextComponentsTests
{
  public class TextFragmentTests
  {
    static TextFragment Fragment(string text, int start, int length)
    {
      var fragment = new TextFragment();
      fragment.In(0, text);
      fragment.In(1, start);
      fragment.In(2, length);
      return Solve.Run(fragment);
    }

    [Fact]
    public void LengthEndingBeforeTheStartGivesEmptyText()
    {
      var fragment = Fragment("Bananas", 3, -2);
      Assert.Empty(fragment.Errors());
      Assert.Equal("", fragment.Out<string>(0).Single());
      // The start counts from zero: in "Bananas", index 3 and 4 are "a" and "n".
      Assert.Equal("an", Fragment("Bananas", 3, 2).Out<string>(0).Single());
    }
  }
}
