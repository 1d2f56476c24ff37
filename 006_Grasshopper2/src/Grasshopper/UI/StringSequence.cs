/*
 * Wraps an array of strings, joins it for display, and can pad several sequences in place so that
 * entries at the same index line up on a chosen character.
 */
using System;
using System.Linq;

namespace Grasshopper.UI
{
  public class StringSequence
  {
    private readonly string[] _array;

    #region constructors

    public StringSequence(params string[] elements)
    {
      // Keeps the array reference. A caller that passes an array explicitly shares it, and Align
      // changes it.
      _array = elements;
    }

    #endregion

    #region methods

    /// <summary>
    /// For each index of the first sequence, pads left up to the longest text before the radix and
    /// right up to the longest text after it. With '.' and ' ', "3.5" and "12.25" become " 3.5 "
    /// and "12.25". Text without the radix counts -1 on the right, so its padding also fills the
    /// radix's place.
    /// </summary>
    public static void Align(char radix, char padding, params StringSequence[] sequences)
    {
      for (int c = 0; c < sequences[0]._array.Length; c++)
      {
        var l = new int[sequences.Length];
        var r = new int[sequences.Length];

        for (int s = 0; s < sequences.Length; s++)
        {
          var text = sequences[s]._array[c];
          var rdx = text.IndexOf(radix);

          if (rdx < 0)
          {
            l[s] = text.Length;
            r[s] = -1;
          }
          else
          {
            l[s] = rdx;
            r[s] = text.Length - rdx - 1;
          }
        }

        var lmax = l.Max();
        var rmax = r.Max();

        for (int s = 0; s < sequences.Length; s++)
        {
          var seq = sequences[s];
          var text = seq._array[c];

          var ldiff = new string(padding, lmax - l[s]);
          var rdiff = new string(padding, rmax - r[s]);

          seq._array[c] = ldiff + text + rdiff;
        }
      }
    }

    #endregion

    #region properties

    public int Count => _array.Length;
    public string this[int index] => _array[index];

    #endregion

    #region overrides

    public override string ToString()
    {
      return ToString(", ");
    }
    public string ToString(string separator)
    {
      return string.Join(separator, _array);
    }

    #endregion
  }
}
