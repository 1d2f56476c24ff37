using System;
using System.Linq;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// All differences found between two node trees by <see cref="Node.FindDifferences"/>.
  /// </summary>
  public sealed class Differences
  {
    private readonly Difference[] _differences;

    internal Differences(Difference[] differences)
    {
      _differences = differences;
    }

    public int Count => _differences.Length;

    /// <summary>
    /// One line per difference, with the two trees called nameA and nameB.
    /// </summary>
    public string Format(string nameA, string nameB)
    {
      return string.Join(Environment.NewLine, _differences.Select(d => d.Format(nameA, nameB)));
    }
  }
}
