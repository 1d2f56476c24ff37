using Grasshopper.Parameters;

namespace Grasshopper.Data
{
  /// <summary>
  /// Represents the part of a tree coverage covered by a single value access event.
  /// Use Twig access when opposed to Item access, and Tree access when opposed to Twig access.
  /// When you assign more values to a data accumulator, the indices of the old values will not change.
  /// New coverage for new values can be created safely using the <see cref="IncrementTwig"/> and
  /// <see cref="IncrementItem"/> methods.
  /// 
  /// Coverages are immutable
  /// </summary>
  public struct Coverage
  {
    private Coverage(int twigIndex, int itemIndex, int graftIndex, int stencilIndex, Access access)
    {
      if (stencilIndex < 0)
        throw new System.ArgumentException("The stencil index may not be negative.");

      this.Access = access;
      this.TwigIndex = twigIndex;
      this.ItemIndex = itemIndex;
      this.GraftIndex = graftIndex;
      this.StencilIndex = stencilIndex;
    }

    public static Coverage CreateTreeCoverage()
    {
      // Tree coverage covers no single twig or item, so all indices are -1 and the stencil is 0.
      return new Coverage(-1, -1, -1, 0, Access.Tree);
    }

    public static Coverage CreateTwigCoverage(int twigIndex)
    {
      if (twigIndex < 0)
        throw new System.ArgumentException("twigIndex must be larger than or equal to zero.");

      // Before any grafting the stencil index equals the twig index.
      var stencilIndex = twigIndex;

      return new Coverage(twigIndex, -1, -1, stencilIndex, Access.Twig);
    }

    public static Coverage CreateItemCoverage(int twigIndex, int itemIndex)
    {
      if (twigIndex < 0)
        throw new System.ArgumentException("twigIndex must be larger than or equal to zero.");
      
      if (itemIndex < 0)
        throw new System.ArgumentException("itemIndex must be larger than or equal to zero.");

      var stencilIndex = twigIndex;

      return new Coverage(twigIndex, itemIndex, -1, stencilIndex, Access.Item);
    }

    public static Coverage CreateFromAccess(Access access)
    {
      switch (access)
      {
        case Access.Item: return CreateItemCoverage(0, 0);
        case Access.Twig: return CreateTwigCoverage(0);
        case Access.Tree: return CreateTreeCoverage();
        default:
          throw new System.ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Index of the twig that this coverage covers.
    /// Is only valid if <see cref="Access"/> is <see cref="Access.Item"/> or <see cref="Access.Twig"/>.
    /// Otherwise, -1 will be returned.
    /// </summary>
    public int TwigIndex { get; }

    /// <summary>
    /// Index of the item which this coverage covers.
    /// Is only valid if <see cref="Access"/> is <see cref="Access.Item"/>.
    /// </summary>
    public int ItemIndex { get; }

    /// <summary>Type of data access.</summary>
    public Access Access { get; }

    /// <summary>Each tree grafting operation occurs a unique index. In some cases the operation
    /// will not make changes to the data tree. In these cases, it will return the current coverage.</summary>
    internal int GraftIndex { get; }

    internal int StencilIndex { get; }

    /// <summary>
    /// Returns a simple textual representation of the coverage.
    /// </summary>
    public override string ToString()
    {
      var grafting = (GraftIndex < 0) ? string.Empty : $"+{GraftIndex}";
      switch (Access)
      {
        case Access.Item: return $"item[{ItemIndex}] @ twig[{TwigIndex}]" + grafting;
        case Access.Twig: return $"twig[{TwigIndex}]" + grafting;
        case Access.Tree: return "tree" + grafting;
        default:
          throw new System.ArgumentOutOfRangeException();
      }
    }

    internal Coverage Graft()
    {
      if (Access == Access.Item)
        throw new System.InvalidOperationException("Coverages with item access cannot be grafted.");

      // The first graft sets index 0 and keeps the stencil unchanged; each graft after that raises
      // both by one.
      return GraftIndex < 0
        ? new Coverage(TwigIndex, ItemIndex, 0, StencilIndex, Access)
        : new Coverage(TwigIndex, ItemIndex, GraftIndex + 1, StencilIndex + 1, Access);
    }

    internal Coverage Graft(int graftIndex)
    {
      if (Access == Access.Item)
        throw new System.InvalidOperationException("Coverages with item access cannot be grafted.");

      return new Coverage(TwigIndex, ItemIndex, graftIndex, StencilIndex + 1, Access);
    }

    /// <summary>
    /// Increments item coverage to the next one.
    /// </summary>
    /// <returns>An incremented coverage object.</returns>
    public Coverage IncrementItem()
    {
      if (Access != Access.Item)
        throw new System.InvalidOperationException("Coverage.IncrementItem can only be called when the Access is Item.");

      return new Coverage(TwigIndex, ItemIndex + 1, GraftIndex, StencilIndex, Access);
    }

    /// <summary>
    /// Increments twig coverage to the next one.
    /// </summary>
    /// <returns>An incremented coverage object.</returns>
    public Coverage IncrementTwig()
    {
      if (Access != Access.Item && Access != Access.Twig)
        throw new System.InvalidOperationException("Coverage.IncrementTwig can only be called when the Access is Item or Twig.");

      // Moving to the next twig restarts the item at 0, and a grafted coverage restarts its graft
      // count at 0.
      return GraftIndex < 0
        ? new Coverage(TwigIndex + 1, 0, -1, StencilIndex + 1, Access)
        : new Coverage(TwigIndex + 1, 0, 0, StencilIndex + 1, Access);
    }
  }
}
