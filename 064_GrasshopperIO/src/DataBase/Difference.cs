/*
 * Holds one difference between two node trees: its kind, the path to it and the values on side A
 * and side B. Factory methods fill in only the sides each kind has, and Format turns the result
 * into one line.
 */
namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// One difference found by <see cref="Node.FindDifferences"/>.
  /// </summary>
  internal sealed class Difference
  {
    private readonly Path _path;
    private readonly Value _a;
    private readonly Value _b;

    /// <summary>
    /// Private, so each difference comes from a factory method that pairs its kind with the right
    /// sides.
    /// </summary>
    private Difference(DifferenceType type, Path path, Value a, Value b)
    {
      Type = type;
      _path = path;
      _a = a;
      _b = b;
    }

    public DifferenceType Type { get; }

    internal static Difference CreateMissingItemInA(Path path, Node a, Node b, Item itemB)
    {
      // A stays null here, and Format prints only B for this kind.
      return new Difference(DifferenceType.ItemMissingInA, path, null, itemB.Value);
    }
    internal static Difference CreateMissingItemInB(Path path, Node a, Node b, Item itemA)
    {
      return new Difference(DifferenceType.ItemMissingInB, path, itemA.Value, null);
    }
    internal static Difference CreateDifferentItem(Path path, Node a, Node b, Item itemA, Item itemB)
    {
      return new Difference(DifferenceType.ItemDifferent, path, itemA.Value, itemB.Value);
    }
    /// <summary>
    /// Node differences keep no values, so Format names only the path and the side holding the
    /// node.
    /// </summary>
    internal static Difference CreateMissingNodeInA(Path path, Node nodeB)
    {
      return new Difference(DifferenceType.NodeMissingInA, path, null, null);
    }
    internal static Difference CreateMissingNodeInB(Path path, Node nodeA)
    {
      return new Difference(DifferenceType.NodeMissingInB, path, null, null);
    }

    /// <summary>
    /// One line naming the place and the side(s) it concerns, e.g. "x→y: A = 1, B = 2".
    /// </summary>
    public string Format(string nameA, string nameB)
    {
      switch (Type)
      {
        case DifferenceType.NodeMissingInA:
          return $"{_path}: node only in {nameB}";
        case DifferenceType.NodeMissingInB:
          return $"{_path}: node only in {nameA}";
        case DifferenceType.ItemMissingInA:
          return $"{_path}: item only in {nameB} = {_b}";
        case DifferenceType.ItemMissingInB:
          return $"{_path}: item only in {nameA} = {_a}";
        // ItemDifferent prints both sides, so with names "old" and "new", path a→b and values 1
        // and 2 the line reads "a→b: old = 1, new = 2".
        default:
          return $"{_path}: {nameA} = {_a}, {nameB} = {_b}";
      }
    }
  }
}
