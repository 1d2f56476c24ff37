/*
 * Wraps an array of strings so that matching entries across several sequences can be padded to
 * line up on a radix character, then joined with a separator.
 */
using System.Linq;

namespace Grasshopper2.UI
{
  public class StringSequence
  {
    private readonly string[] _array;

    public StringSequence(params string[] elements)
    {
      _array = elements;
    }

    /// <summary>
    /// Works column by column. For each index it finds the longest part left of the radix and the
    /// longest part right of it across all sequences, then pads every entry on both sides to those
    /// widths in place. With '.' as the radix, "1.5" beside "12.25" becomes " 1.5 ".
    /// </summary>
    public static void Align(char radix, char padding, params StringSequence[] sequences)
    {
      for (int i = 0; i < sequences[0]._array.Length; i++)
      {
        int[] lefts = new int[sequences.Length];
        int[] rights = new int[sequences.Length];

        for (int j = 0; j < sequences.Length; j++)
        {
          string element = sequences[j]._array[i];
          int radixIndex = element.IndexOf(radix);

          if (radixIndex < 0)
          {
            // Without a radix the whole element counts as the left part, so it lines up as if the
            // radix came just after it.
            lefts[j] = element.Length;
            // A value of -1 makes the right padding one longer, filling the slot the radix would
            // occupy: "3" beside "1.5" becomes "3  ".
            rights[j] = -1;
          }

          else
          {
            lefts[j] = radixIndex;
            rights[j] = element.Length - radixIndex - 1;
          }
        }

        int left = lefts.Max();
        int right = rights.Max();

        for (int j = 0; j < sequences.Length; j++)
        {
          var sequence = sequences[j];
          string element = sequence._array[i];

          string leftPadding = new string(padding, left - lefts[j]);
          string rightPadding = new string(padding, right - rights[j]);

          sequence._array[i] = leftPadding + element + rightPadding;
        }
      }
    }

    public override string ToString()
    {
      return ToString(", ");
    }

    public string ToString(string separator)
    {
      return string.Join(separator, _array);
    }

    public int Count => _array.Length;

    public string this[int index] => _array[index];
  }
}
