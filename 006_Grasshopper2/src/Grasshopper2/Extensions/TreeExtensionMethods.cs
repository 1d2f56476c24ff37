using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections;
using Grasshopper2.Data;
using Grasshopper2.Types;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Adds utility methods to <see cref="Grasshopper2.Data.ITree" />,
  /// <see cref="Grasshopper2.Data.ITwig" />.
  /// </summary>
#pragma warning disable CA1708
  public static class TreeExtensionMethods
#pragma warning restore CA1708
  {
    /// <summary>
    /// Transform a twig of floating point numbers into array of floating point numbers
    /// with an additional repairing step that will restore NaN values.
    /// </summary>
    /// <returns>
    /// A fully constructed array that is ready for public distribution.
    /// </returns>
    public static double[] ToNullAwareArray(this Twig<double> twig)
    {
      // Empty and all-null twigs are handled without extracting items.
      if (twig.LeafCount == 0) { return new double[0]; }
      // When every leaf is null the whole result is NaN, with the same length as the twig.
      if (twig.NullCount == twig.LeafCount) { return ArrayEx.Create(double.NaN, twig.LeafCount); }
       
      var x = twig.ToItemArray(ToArrayMethod.Always);
      // With no nulls the extracted array is returned as-is; otherwise the positions of nulls are
      // overwritten with NaN.
      if (twig.NullCount == 0) { return x; }
      for (int i = 0; i < twig.LeafCount; i++)
        if (twig.NullAt(i))
          x[i] = double.NaN;
      return x;
    }
    
    /// <summary>
    /// Gets an enumerator that will visit all <see cref="Site"/> leaves in the Tree,
    /// including the null ones.
    /// </summary>
    public static IEnumerable<Leaf> EnumerateLeaves(this ITree tree)
    {
      for (int p = 0; p < tree.PathCount; p++)
      {
        var path = tree.Paths[p];
        var twig = tree.Twigs[p];

        for (int i = 0; i < twig.LeafCount; i++)
          yield return new Leaf(twig[i], new Site(path, i));
      }
    }
    
    /// <summary>
    /// Gets an enumerator that will visit all <see cref="Site"/> leaves in the strongly typed Tree,
    /// including the null ones.
    /// </summary>
    public static IEnumerable<Leaf<T>> EnumerateLeaves<T>(this Tree<T> tree)
    {
      for (int p = 0; p < tree.PathCount; p++)
      {
        var path = tree.Paths[p];
        var twig = tree.Twigs[p];

        for (int i = 0; i < twig.LeafCount; i++)
          yield return new Leaf<T>(twig[i], new Site(path, i));
      }
    }


    #region expansion
    /// <summary>
    /// Copies the tree and expands each <see cref="Pear.Item" /> that is a collection.
    /// This means that for example in the case of an expander that
    /// responds to <see cref="Matrix" /> - any item of type <see cref="Matrix" /> will
    /// be transformed so that it becomes a <see cref="Twig{T}" /> at that leaf location.
    /// </summary>
    /// <param name="customExpanders">
    /// Extension method classes that will be considered by this method.
    /// If any of these classes implies that it can expand a given item,
    /// then that class will be used to expand the item.
    /// These classes are in addition to the standard expansion classes
    /// in the Grasshopper core (common to all plugins).
    /// </param>
    /// <returns>
    /// New tree where the non-list instances of any <see cref="Pear" />
    /// have been automatically expanded.
    /// </returns>
    public static ITree ExpandEmbeddedCollections(this ITree tree, params ExpansionLogic[] customExpanders)
    {
      return tree.ExpandEmbeddedCollections(ExpansionOptions.Default, customExpanders);
    }

    /// <summary>
    /// Augmented copy of a tree, where pears that contain lists of objects can have their
    /// contained objects extracted by one branch level each.
    /// </summary>
    /// <param name="tree">
    /// The parent tree.
    /// </param>
    /// <param name="options">
    /// Expansion options.
    /// </param>
    /// <param name="customExpanders">
    /// Expansion extension classes.
    /// </param>
    /// <returns></returns>
    public static ITree ExpandEmbeddedCollections(this ITree tree, ExpansionOptions options, params ExpansionLogic[] customExpanders)
    {
      if (options.HasFlag(ExpansionOptions.ExpandTwigs) && !options.HasFlag(ExpansionOptions.StandardTypes) && customExpanders.IsNullOrEmpty())
      {
        // Custom twig expansion only unwraps one level when no standard or custom list types are
        // in play, so recursion is turned off, since another pass could find nothing further to
        // do.
        options &= ~ExpansionOptions.Recurse;
      }

      // Approximate branch count
      var outPaths = new List<Path>(tree.PathCount);
      var outTwigs = new List<ITwig>(tree.PathCount);

      // Stays false unless some leaf was actually expanded; this decides between a new tree and
      // the null or repaired result.
      bool expanded = false;
      for (int i = 0; i < tree.PathCount; i++)
      {
        var twig = tree.Twigs[i];

        ExpandAndAppend(twig, tree.Paths[i], options, customExpanders, outPaths, outTwigs, ref expanded);       
      }

      if (!expanded)
      {
        if (options.HasFlag(ExpansionOptions.RepairPears))
        {
          return tree.RepairPears();
        }
        else
        {
          // A null return means "nothing changed" and is what stops the recursion loop below.
          return null;
        }
      }

      if (options.HasFlag(ExpansionOptions.Simplify))
      {
        // Simplify removes path prefixes that are zero in every path, never the last index.
        StripLeadingZeroes(outPaths);
      }

      tree = Garden.ITreeFromITwigs(new Paths(outPaths), outTwigs);

      if (options.HasFlag(ExpansionOptions.Recurse))
      {
        // Call yourself only if something was expanded.
        while (true)
        {
          // Each pass expands one more nesting level; the loop ends when a pass reports no change
          // by returning null.
          var again = tree.ExpandEmbeddedCollections(options, customExpanders);
          if (again is null) break;
          else tree = again;
        }
      }

      // Always repair, even if you didn't expand.
      if (options.HasFlag(ExpansionOptions.RepairPears))
      {
        // RepairPears returns null when nothing needed repair, so the current tree is kept.
        tree = tree.RepairPears() ?? tree;
      }

      return tree;
    }

    /// <summary>
    /// Augmented copy of a twig of pears, where pears that contain lists of objects can have their
    /// contained objects extracted by one branch level each.
    /// </summary>
    /// <param name="twig">
    /// The orginal twig.
    /// </param>
    /// <param name="customExpanders">
    /// Expansion extension classes.
    /// </param>
    /// <returns></returns>
    public static ITwig[] ExpandEmbeddedCollections(this ITwig twig, params ExpansionLogic[] customExpanders)
    {
      return twig.ExpandEmbeddedCollections(ExpansionOptions.Default, customExpanders);
    }

    /// <summary>
    /// Augmented copy of a twig of pears, where pears that contain lists of objects can have their
    /// contained objects extracted by one branch level each.
    /// </summary>
    /// <param name="twig">
    /// The orginal twig.
    /// </param>
    /// <param name="options">
    /// Expansion options.
    /// </param>
    /// <param name="customExpanders">
    /// Expansion extension classes.
    /// </param>
    /// <returns></returns>
    public static ITwig[] ExpandEmbeddedCollections(this ITwig twig, ExpansionOptions options, params ExpansionLogic[] customExpanders)
    {
      if (options.HasFlag(ExpansionOptions.ExpandTwigs) && !options.HasFlag(ExpansionOptions.StandardTypes) && customExpanders.IsNullOrEmpty())
      {
        options &= ~ExpansionOptions.Recurse;
      }

      var outPaths = new List<Path>();
      var outTwigs = new List<ITwig>();

      bool expanded = false;
      ExpandAndAppend(twig, Path.Zero, options, customExpanders, outPaths, outTwigs, ref expanded);

      // Null tells the caller the twig was left as it was.
      return expanded ? outTwigs.ToArray() : null;
    }

    /// <param name="twig">
    /// Source twig to expand.
    /// </param>
    /// <param name="customExpanders">
    /// Array of extension classes that are considered as possible expanders.
    /// </param>
    /// <param name="expandedPaths">
    /// Output collection of paths re-threaded by the expanded paths.
    /// </param>
    /// <param name="expanded">
    /// If at any time a twig has been expanded <see cref="ExpansionLogic.IsImplicated" /> ...
    /// ... then assign true to this variable.
    /// </param>
    /// <param name="expandedTwigs">
    /// Output collection of twigs passed through the expander logic routines.
    /// </param>
    static void ExpandAndAppend(
      ITwig twig,
      Path basePath,
      ExpansionOptions options,
      ExpansionLogic[] customExpanders,
      List<Path> expandedPaths,
      List<ITwig> expandedTwigs,
      ref bool expanded)
    {
      // Pears that are not expanded gather into chunks between expanded items, and each chunk or
      // expansion gets the next depth index under basePath.
      int start = 0; // Start of a consecutive chunk of pears
      int depth = 0; // Depth used for this chunk
      IPear[] pears = null; // Only extracted once a chunk has to be added.

      void ExpandPearsUpTo(int l)
      {
        if (start >= l) { return; }

        // The pear array is built lazily, so twigs with no expansions never copy their contents.
        if (pears is null) { pears = twig.ToPearArray(ToArrayMethod.Always); }

        // With GraftMixed every leftover pear gets its own branch; otherwise the whole run shares
        // one branch.
        if (options.HasFlag(ExpansionOptions.GraftMixed))
        {
          // Allow each premise to remain independent.
          for (int j = start; j < l; j++)
          {
            expandedPaths.Add(basePath + depth);
            expandedTwigs.Add(Garden.ITwigFromOneValue(pears[j]));
            depth++;
          }
        }
        else
        {
          expandedPaths.Add(basePath + depth);
          expandedTwigs.Add(Garden.ITwigFromPears(pears.Slice(start, l)));
          depth++;
        }
      }

      for (int i = 0; i < twig.LeafCount; i++)
      {
        // Null leaves are never expanded and are dropped from any chunk that is later rebuilt.
        if (twig.NullAt(i)) continue;
        var pear = twig[i];

        if (options.HasFlag(ExpansionOptions.ExpandTrees) && pear.Item is ITree tree)
        {
          expanded = true;

          // Pending pears must be emitted first so their branch index comes before the expanded
          // item's.
          ExpandPearsUpTo(i); // Consume previous pears only -- not including this one

          for (int p = 0; p < tree.PathCount; p++)
          {
            // Iterate branches in the embedded tree.
            //
            var subPath = tree.Paths[p];
            var subTwig = tree.Twigs[p];

            // Embedded trees recurse, so nested trees and arrays are flattened into deeper paths
            // in one pass.
            ExpandAndAppend(subTwig, basePath + depth + subPath, options, customExpanders, expandedPaths, expandedTwigs, ref expanded);
          }

          start = i + 1; // Next one starts AFTER this guy.
          depth++;

          continue;
        }

        // Only multi-dimensional arrays are handled here; rank-1 arrays go through the list
        // checks.
        if (options.HasFlag(ExpansionOptions.ExpandTrees) && pear.Item is Array array && array.Rank > 1)
        {
          expanded = true;
          ExpandPearsUpTo(i); // Consume previous pears only -- not including this one.
          foreach (var (subPath, subTwig) in ExpandMultiDimensionalArray(array))
          {
            ExpandAndAppend(subTwig, basePath + depth + subPath, options, customExpanders, expandedPaths, expandedTwigs, ref expanded);
          }

          depth++;
          start = i + 1; // Next one starts AFTER this guy.
          continue;
        }

        if (options.HasFlag(ExpansionOptions.ExpandTwigs) && pear.Item is ITwig innerTwig)
        {
          expanded = true;
          ExpandPearsUpTo(i); // Consume previous pears only -- not including this one.
          expandedPaths.Add(basePath + depth);
          expandedTwigs.Add(innerTwig);
          start = i + 1; // Next one starts AFTER this guy.
          
          depth++;
          continue;
        }
      
        if (options.HasFlag(ExpansionOptions.ExpandTwigs) && IsAKindOfList(pear.Type, options, customExpanders, out var logic))
        {
          expanded = true;
          ExpandPearsUpTo(i); // Consume previous pears only -- not including this one.
          if (logic is not null)
          {
            expandedPaths.Add(basePath + depth);
            // A custom expander returning null still takes its branch slot, as an empty twig, so
            // later depths do not shift.
            expandedTwigs.Add(logic.Logic(pear) ?? Garden.ITwigEmpty());
          }
          else
          {
            expandedPaths.Add(basePath + depth);
            expandedTwigs.Add(ExpandPearToList(pear));
          }
          start = i + 1; // Next one starts AFTER this guy.

          depth++;
        }
      }

      // Start stays 0 only when nothing was expanded, so the original twig is passed through
      // unchanged.
      if (start == 0)
      {
        // Perf : Do not generate throwaway data-structures
        // when we know that nothing changed.
        expandedPaths.Add(basePath);
        expandedTwigs.Add(twig);
        return;
      }

      // Consume remaining pears that have not yet had
      // a chance to be added to any expanded list.
      ExpandPearsUpTo(twig.LeafCount);
    }

    static ITwig ExpandPearToList(IPear pear)
    {
      var list = new List<IPear>();
      // Each element inherits the parent pear's metadata; a non-enumerable item gives an empty
      // twig.
      if (pear.Item is IEnumerable l)
      {
        foreach (var item in l)
        {
          list.Add(Garden.IPear(item, pear.Meta));
        }
      }

      return Garden.ITwigFromPears(list);
    }

    /// <param name="array">
    /// Array with Rank > 1
    /// </param>
    static IEnumerable<(Path, ITwig)> ExpandMultiDimensionalArray(Array array)
    {
      var r = array.Rank;
      // Rank-1 input is rejected because the last dimension becomes the twig and the rest become
      // the path.
      if (r == 1) { throw new ArgumentException("Only multi-dimensional arrays are allowed in this method."); }

      // Example: a 2x3x4 array gives 6 twigs of 4 items each, at paths {0;0} through {1;2}.
      var n = array.GetLength(r - 1); // The final rank becomes the length of each twig.
      var count = 1;
      for (int i = 0; i < r - 1; i++) { count *= array.GetLength(i); }

      var path = new int[r - 1];
      for (int t = 0; t < count; t++)
      {
        var pathWithoutFinalRank = new Path(path);

        var final = new IPear[n];
        for (int i = 0; i < n; i++)
        {
          // The last index is appended to the current path to form the full array index.
          var obj = array.GetValue(path.Append(i));
          // Null elements remain null leaves; items already wrapped in pears are not wrapped
          // again.
          if (obj is null) { final[i] = null; }
          else if (obj is IPear pear) { final[i] = pear; }
          else { final[i] = Garden.IPear(obj); }
        }

        yield return (pathWithoutFinalRank, Garden.ITwigFromPears(final));

        // Increment IDs.
        for (int x = r - 2; x >= 0; x--)
        {
          // Odometer increment: the last path index moves fastest, so paths come out in row-major
          // order.
          path[x]++;
          if (path[x] < array.GetLength(x)) break;
          path[x] = 0;
        }
      }
    }

    /// <summary>
    /// Determines if a type implies a plural flavour of some kind.
    /// That is, does this type represent a list (and therefore suggest that the contents be multiplied out).
    /// </summary>
    /// <param name="relevantLogic">
    /// If a custom expansion applies to this type, this will be set to that logic.
    /// Otherwise, this will be set to null.
    /// </param>
    static bool IsAKindOfList(Type type, ExpansionOptions options, ExpansionLogic[] customExpanders, out ExpansionLogic relevantLogic)
    {
      relevantLogic = null;

      // Only exact known types count, so subclasses of List<T> and other collections are not
      // expanded by the standard rules.
      if (options.HasFlag(ExpansionOptions.StandardTypes) && typeof(IEnumerable).IsAssignableFrom(type))
      {
        // Perf: Typeof/typecode/switch is much faster than consecutive IsAssignableFrom() calls.
        if (type.IsArray && type.GetArrayRank() == 1) return true;

        #region Lists
        if (typeof(ArrayList) == type) return true;
        if (typeof(SortedList) == type) return true;

        if (type.IsGenericType)
        {
          var genType = type.GetGenericTypeDefinition();
          if (genType == typeof(List<>)) return true;
          if (genType == typeof(ImmutableList<>)) return true;
          if (genType == typeof(ImmutableArray<>)) return true;
          if (genType == typeof(ConcurrentBag<>)) return true;
        }
        #endregion
      }

      // Check for custom expansion classes.
      if (customExpanders is not null)
      {
        // The first custom expander that claims the type wins, so the order of the array matters.
        for (int i = 0; i < customExpanders.Length; i++)
          if (customExpanders[i].IsImplicated(type))
          {
            relevantLogic = customExpanders[i];
            return true;
          }
      }

      return false;
    }

    // Changes output to be more useful.
    static int StripLeadingZeroes(List<Path> paths)
    {
      // Amount becomes the shortest path length minus one, reduced to the first nonzero index
      // found in any path.
      int amount = int.MaxValue;
      foreach (var path in paths)
      {
        // Example: paths {0;0;3} and {0;1} give amount 1, so both lose their leading 0.
        amount = Math.Min(amount, path.Length - 1); // Don't ever strip the last index.

        for (int i = 0; i < amount; i++)
          if (path[i] != 0)
          {
            // Alter the amount to strip.
            amount = i;
            // Once any path starts with a nonzero index nothing can be stripped, so the method
            // returns early.
            if (amount <= 0) return 0;
          }
      }

      for (int i = 0; i < paths.Count; i++)
        paths[i] = paths[i].RemoveFirstElement(amount);

      return amount;
    }

    #endregion

    #region repair

    /// <summary>
    /// Unwraps pears that are nested inside other pears, merging their metadata.
    /// Returns null if no twig needed repairing.
    /// </summary>
    public static ITree RepairPears(this ITree tree)
    {
      bool repaired = false;
      var twigs = new ITwig[tree.PathCount];
      for (int i = 0; i < tree.PathCount; i++)
      {
        var twig = RepairPears(tree.Twigs[i]);
        // Twigs that need no repair are reused as they are, not copied.
        if (twig is null) { twigs[i] = tree.Twigs[i]; continue; }
        repaired = true;
        twigs[i] = twig;
      }

      if (repaired) { return Garden.ITreeFromITwigs(tree.Paths, twigs); }
      return null;
    }

    /// <summary>
    /// Unwraps pears that are nested inside other pears, merging their metadata.
    /// Returns null if the twig needed no repairs.
    /// </summary>
    public static ITwig RepairPears(this ITwig twig)
    {
      // Twigs with no items skip repair; null means no change.
      if (twig.ItemCount == 0) { return null; } // No repairs needed.

      bool repaired = false;
      var constraint = twig.Constraint;
      // Only twigs that can hold pears as items are inspected; typed twigs cannot contain nested
      // pears.
      if (constraint == typeof(object) || typeof(IPear).IsAssignableFrom(constraint))
      {
        var pears = twig.ToPearArray(ToArrayMethod.Always);
        for (int i = 0; i < pears.Length; i++)
        {
          if (pears[i] is not null && pears[i].Item is IPear pear)
          {
            repaired = true;
            // The inner pear is unwrapped and the outer metadata is merged in using Keep
            // behaviour.
            pears[i] = Pear.MergeMetaData(pear, pears[i].Meta, Data.Meta.MergeBehaviour.Keep);
          }
        }
        if (repaired) { return Garden.ITwigFromPears(pears); }
      }

      return null;
    }
    #endregion
  }
}
