using System;
using Grasshopper2.Parameters;

namespace Grasshopper2.Data {
  /// <summary>
  /// Represents what part of a tree a parameter or recipe references.
  /// </summary>
  public readonly struct Coverage {
    /// <summary>
    /// Indices of -1 mark components that do not apply, such as the twig and item for Tree access,
    /// or the graft when none is set. Only StencilIndex is required to be non-negative.
    /// </summary>
    private Coverage(int twigIndex, int itemIndex, int graftIndex, int stencilIndex, Access access) {
      if (stencilIndex < 0) {
        throw new ArgumentException("The stencil index may not be negative.");
      }

      this.Access = access;
      this.TwigIndex = twigIndex;
      this.ItemIndex = itemIndex;
      this.GraftIndex = graftIndex;
      this.StencilIndex = stencilIndex;
    }

    /// <summary>
    /// Create a (tight) tree coverage.
    /// </summary>
    /// <returns>A tree coverage.</returns>
    public static Coverage CreateTreeCoverage() =>
        new(-1, -1, -1, 0, Access.Tree);

    /// <summary>
    /// Create a (loose) twig coverage that points to a specific twig. If the corresponding
    /// parameter/port or recipe does not yet exist, the index offsets the structure of other twigs.
    /// That is to say that if a user enlarges the tree at the parameter/port or recipe
    /// corresponding to this coverage, the indicated twig will not change. Other twigs to the left
    /// of the indicated twig will be pushed to the right to accommodate its existence.
    /// </summary>
    /// <returns>A twig coverage.</returns>
    public static Coverage CreateTwigCoverage(int twigIndex) {
      _ = twigIndex >= 0 ? 0 : throw new ArgumentException("twigIndex must be larger than or equal to zero.");
      // StencilIndex starts equal to the twig index, so StencilIndex stays at or above TwigIndex.
      return new Coverage(twigIndex, -1, -1, twigIndex, Access.Twig);
    }

    /// <summary>
    /// Create a twig-acting item coverage that points to a specific item in a specific twig.
    /// </summary>
    /// <returns>A Coverage indicating the item path.</returns>
    public static Coverage CreateItemCoverage(int twigIndex, int itemIndex) {
      _ = twigIndex >= 0 ? 0 : throw new ArgumentException("twigIndex must be larger than or equal to zero.");
      _ = itemIndex >= 0 ? 0 : throw new ArgumentException("itemIndex must be larger than or equal to zero.");
      return new Coverage(twigIndex, itemIndex, -1, twigIndex, Access.Item);
    }

    public static Coverage CreateFromAccess(Access access) {
      switch (access) {
        case Access.Item:
          // The default coverage for each access kind starts at the first twig and the first item.
          return CreateItemCoverage(0, 0);
        case Access.Twig:
          return CreateTwigCoverage(0);
        case Access.Tree:
          return CreateTreeCoverage();
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// The index of the twig covered by this coverage.
    /// </summary>
    public int TwigIndex { get; }

    /// <summary>
    /// The index of the item covered by thin coverage.
    /// </summary>
    public int ItemIndex { get; }

    /// <summary>
    /// Describes how this coverage is used.
    /// </summary>
    public Access Access { get; }

    internal int GraftIndex { get; }

    /// <summary>
    /// The index of this coverage is defined in its data recipe or input ordered list of ports/parameters.
    /// </summary>
    internal int StencilIndex { get; }

    /// <summary>
    /// Returns a string in the form "twig[index]" or "item[index]@twig[index]"
    /// </summary>
    public override string ToString() {
      // A negative GraftIndex means the coverage is ungrafted, and no "+n" suffix is shown.
      string graftPart = this.GraftIndex < 0 ? string.Empty : string.Format("+{0}", this.GraftIndex);

      switch (this.Access) {
        case Access.Item:
          return string.Format("item[{0}] @ twig[{1}]", this.ItemIndex, this.TwigIndex) + graftPart;
        case Access.Twig:
          return string.Format("twig[{0}]", this.TwigIndex) + graftPart;
        case Access.Tree:
          return "tree" + graftPart;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Increments the GraftIndex by one. This is only valid for coverages designed for Twig or Tree
    /// access, and is intended for JSON deserialization only.
    /// </summary>
    /// <returns>A twig or tree coverage with an incremented GraftIndex.</returns>
    internal Coverage Graft() {
      if (this.Access == Access.Item) {
        throw new InvalidOperationException("Coverages with item access cannot be grafted.");
      }

      // The first graft sets GraftIndex from -1 to 0 and leaves StencilIndex unchanged. Each later
      // graft raises both by one. For example, grafting twice gives GraftIndex 1 and a
      // StencilIndex one higher than before.
      if (this.GraftIndex < 0) {
        return new Coverage(this.TwigIndex, this.ItemIndex, 0, this.StencilIndex, this.Access);
      } else {
        return new Coverage(this.TwigIndex, this.ItemIndex, this.GraftIndex + 1, this.StencilIndex + 1, this.Access);
      }
    }

    /// <summary>
    /// Sets the GraftIndex to an override value. This is only valid for coverages designed for Twig
    /// or Tree access, and is intended for JSON deserialization only.
    /// </summary>
    /// <returns>A twig or tree coverage with its GraftIndex replaced with the argument.</returns>
    internal Coverage Graft(int graftIndex) {
      if (this.Access == Access.Item) {
        throw new InvalidOperationException("Coverages with item access cannot be grafted.");
      }

      // StencilIndex always rises by one here, even when this coverage was never grafted. This
      // differs from the parameterless Graft.
      return new Coverage(this.TwigIndex, this.ItemIndex, graftIndex, this.StencilIndex + 1, this.Access);
    }

    /// <summary>
    /// Increments the ItemIndex by one. This is only valid for coverages designed
    /// for ItemAccess.
    /// </summary>
    /// <returns>A coverage that covers the next item. No guarantee is made that the new item exists.</returns>
    public Coverage IncrementItem() {
      if (this.Access != Access.Item) {
        throw new InvalidOperationException("Coverage.IncrementItem can only be called when the Access is Item.");
      }

      return new Coverage(this.TwigIndex, this.ItemIndex + 1, this.GraftIndex, this.StencilIndex, this.Access);
    }

    /// <returns>Whether increment was successful.</returns>
    public bool TryIncrementItem(ITree tree, out Coverage incremented) {
      incremented = this;
      if (this.Access != Access.Item) {
        return false;
      }

      if (this.TwigIndex >= tree.PathCount) {
        return false;
      }

      // An increment succeeds only when the next item exists. With 3 leaves, ItemIndex 1 becomes
      // 2, and ItemIndex 2 stops here. This does not check for a negative TwigIndex, and it does
      // not roll over into the next twig.
      if (this.ItemIndex >= tree.Twigs[this.TwigIndex].LeafCount - 1) {
        return false;
      }

      incremented = this.IncrementItem();
      return true;
    }

    /// <summary>
    /// Increments the TwigIndex by one. This is only valid for coverages designed
    /// for ItemAccess or TwigAccess. If the coverage was already grafted, the
    /// new twig will also be grafted.
    /// </summary>
    /// <returns>A coverage that covers the next twig. No guarantee is made that the new twig exists.</returns>
    public Coverage IncrementTwig() {
      switch (this.Access) {
        case Access.Item:
        case Access.Twig:
          // Moving to a new twig resets ItemIndex to 0 and advances StencilIndex by one. A
          // coverage that was grafted gets its GraftIndex reset to 0, not carried forward. An
          // ungrafted coverage stays at -1.
          if (this.GraftIndex < 0) {
            // Unspecified
            return new Coverage(this.TwigIndex + 1, 0, -1, this.StencilIndex + 1, this.Access);
          } else {
            // Graft
            return new Coverage(this.TwigIndex + 1, 0, 0, this.StencilIndex + 1, this.Access);
          }
        case Access.Tree:
        default:
          throw new InvalidOperationException("Coverage.IncrementTwig can only be called when the " +
              "Access is Item or Twig.");
      }
    }

    /// <summary>
    /// Coverages with Tree access always fail and are left unchanged. Any other value, including an
    /// undefined enum value, falls through to the twig check. The check refuses to step past the
    /// last path, so an empty tree (PathCount 0) never increments.
    /// </summary>
    public bool TryIncrementTwig(ITree tree, out Coverage incremented) {
      incremented = this;

      switch (this.Access) {
        case Access.Item:
        case Access.Twig:
        default:
          if (this.TwigIndex >= tree.PathCount - 1) {
            return false;
          }

          incremented = this.IncrementTwig();
          return true;
        case Access.Tree:
          return false;
      }
    }

    /// <summary>
    /// Out-of-range indices produce an empty tree instead of throwing. Negative indices are not
    /// checked here, so callers should validate first with IsValidCoverage.
    /// </summary>
    public ITree Slice(ITree tree, bool graftItem) {
      switch (this.Access) {
        case Access.Item: {
          if (this.TwigIndex < tree.PathCount) {
            var twig = tree.Twigs[this.TwigIndex];
            if (this.ItemIndex < twig.LeafCount) {
              twig = Garden.ITwigFromOneValue(twig[this.ItemIndex]);
              var path = tree.Paths[this.TwigIndex];
              // When graftItem is set, the item index is appended to the path, so each item sliced
              // from the same twig gets a distinct path.
              if (graftItem) {
                path = path.AppendElement(this.ItemIndex);
              }

              return Garden.ITreeFromITwigs(new Paths(path), new[] { twig });
            }
          }

          return Garden.ITreeEmpty();
        }
        case Access.Twig: {
          if (this.TwigIndex < tree.PathCount) {
            var twig = tree.Twigs[this.TwigIndex];
            return Garden.ITreeFromITwigs(new Paths(tree.Paths[this.TwigIndex]), new[] { twig });
          }

          return Garden.ITreeEmpty();
        }
        case Access.Tree:
          // Tree access returns the input tree itself, not a copy. A null tree becomes an empty
          // one.
          return tree ?? Garden.ITreeEmpty();
        default:
          return Garden.ITreeEmpty();
      }
    }

    /// <summary>
    /// Each coverage is paired with the tree at the same index, so trees must be at least as long
    /// as coverages. The modified array, when given, only has entries set to true and never
    /// cleared. The method returns true if at least one coverage advanced.
    /// </summary>
    public static bool TryIncrementItems(Coverage[] coverages, ITree[] trees, bool[] modified = null) {
      var checker = false;
      for (var i = 0; i < coverages.Length; i++) {
        if (coverages[i].TryIncrementItem(trees[i], out var increment)) {
          checker = true;
          coverages[i] = increment;
          if (modified != null) {
            modified[i] = true;
          }
        }
      }

      return checker;
    }

    /// <summary>
    /// This follows the same pairing and return rules as TryIncrementItems, but advances twigs.
    /// </summary>
    public static bool TryIncrementTwigs(Coverage[] coverages, ITree[] trees, bool[] modified = null) {
      var checker = false;
      for (var i = 0; i < coverages.Length; i++) {
        if (coverages[i].TryIncrementTwig(trees[i], out var increment)) {
          checker = true;
          coverages[i] = increment;
          if (modified != null) {
            modified[i] = true;
          }
        }
      }

      return checker;
    }

    public static bool IsValidCoverage(Coverage coverage, ITree tree) {
      if (tree == null) {
        return false;
      }

      // Tree access is valid for any non-null tree, including an empty one.
      if (coverage.Access == Access.Tree) {
        return true;
      }

      if (coverage.TwigIndex < 0 || coverage.TwigIndex >= tree.PathCount) {
        return false;
      }

      if (coverage.Access == Access.Item) {
        var count = tree.Twigs[coverage.TwigIndex].LeafCount;
        if (coverage.ItemIndex < 0 || coverage.ItemIndex >= count) {
          return false;
        }
      }

      return true;
    }

    public static bool IsValidCoverage(Coverage[] coverages, ITree[] trees) {
      if (coverages == null || trees == null) {
        return false;
      }

      // Arrays of different lengths are rejected before any pair is checked. Two empty arrays
      // count as valid.
      if (coverages.Length != trees.Length) {
        return false;
      }

      for (var i = 0; i < coverages.Length; i++) {
        if (!IsValidCoverage(coverages[i], trees[i])) {
          return false;
        }
      }

      return true;
    }
  }
}
