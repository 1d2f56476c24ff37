/*
 * Compares two node trees, either as a yes-or-no answer or as a list of differences, at a chosen
 * equality level. AreIndentical stops at the first mismatch and pairs child nodes by position.
 * FindDifferences pairs items by name and pairs child nodes through optional matchers, recording
 * every mismatch with its path. Both Extract helpers remove each matched element from a working
 * copy of b's contents, so whatever is left afterwards exists only in b.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    public override bool Equals(object obj)
    {
      return obj is Node node && Equals(node);
    }
    public bool Equals(Node other)
    {
      // Compares item values and recurses into every child.
      return AreIndentical(this, other, EqualityLevel.ItemData, true);
    }

    #region static
    public static bool AreIndentical(Node a, Node b, EqualityLevel level, bool recursive)
    {
      if (ReferenceEquals(a, b)) return true;
      if (a is null || b is null) return false;

      if (a.Name != b.Name) return false;
      if (a.NodeCount != b.NodeCount) return false;

      // At the NodeNames level only names and child counts matter. Otherwise item counts must
      // match, each item of a is looked up in b by name, and values are compared only at the
      // ItemData level.
      if (level != EqualityLevel.NodeNames)
      {
        if (a.ItemCount != b.ItemCount) return false;

        if (level >= EqualityLevel.ItemNames)
        {
          if (a.ItemCount != b.ItemCount) return false;
          if (a.ItemCount > 0)
          {
            for (int i = 0; i < a.ItemCount; i++)
            {
              var ai = a.SafeItems[i];
              var bi = b.FindItem(ai.Name);
              if (bi is null) return false;
              
              if (level == EqualityLevel.ItemData)
                if (!Value.AreIndentical(ai.Value, bi)) return false;
            }
          }
        }
      }
      // Children are paired by index, not by name, so the same children in a different order count
      // as different.
      if (a.NodeCount > 0)
      {
        for (int i = 0; i < a.NodeCount; i++)
        {
          var ai = a.SafeNodes[i];
          var bi = b.SafeNodes[i];

          if (recursive)
          {
            if (!AreIndentical(ai, bi, level, true))
              return false;
          }
          else
          {
            if (ai.Name != bi.Name)
              return false;
          }
        }
      }

      return true;
    }
    public static Differences FindDifferences(Node a, Node b, EqualityLevel level, params NodeMatcher[] matchers)
    {
      List<Difference> differences = new List<Difference>();
      FindDifferences(new Path(), a, b, level, differences, matchers);

      return new Differences(differences.ToArray());
    }
    static void FindDifferences(Path root, Node a, Node b, EqualityLevel level, List<Difference> differences, NodeMatcher[] matchers)
    {
      if (level >= EqualityLevel.ItemNames)
      {
        // Copying b's items lets Extract remove each name that a matches; items still in the list
        // at the end exist only in b.
        var bitems = new List<Item>();
        if (b.ItemCount > 0)
          bitems.AddRange(b.Items);

        if (a.ItemCount > 0)
        {
          foreach (var ai in a.Items)
          {
            var bi = Extract(ai.Name, bitems);
            if (bi is null)
              differences.Add(Difference.CreateMissingItemInB(root + ai.Name, a, b, ai));
            else if (level >= EqualityLevel.ItemData)
            {
              if (!Item.AreIndentical(ai, bi))
                differences.Add(Difference.CreateDifferentItem(root + ai.Name, a, b, ai, bi));
            }
          }
        }

        foreach (var bi in bitems)
          differences.Add(Difference.CreateMissingItemInA(root + bi.Name, a, b, bi));
      }

      if (level >= EqualityLevel.NodeNames)
      {
        var bnodes = new List<Node>();
        if (b.NodeCount > 0)
          bnodes.AddRange(b.Nodes);

        if (a.NodeCount > 0)
        {
          foreach (var ai in a.Nodes)
          {
            // Custom matchers are tried before the default pairing. An unmatched child is reported
            // as missing in b, and a matched pair is compared recursively under the extended path.
            var bi = Extract(ai, bnodes, matchers);
            if (bi is null)
              differences.Add(Difference.CreateMissingNodeInB(root + ai.Name, ai));
            else FindDifferences(root + ai.Name, ai, bi, level, differences, matchers);
          }
        }

        foreach (var bi in bnodes)
          differences.Add(Difference.CreateMissingNodeInA(root + bi.Name, bi));
      }
    }
    static Item Extract(Name name, List<Item> items)
    {
      // Searching from the end takes the last match first. With a holding [x, x] and b holding
      // [x1, x2], the first x of a is paired with x2 and the second with x1.
      for (var i = items.Count - 1; i >= 0; i--)
      {
        if (items[i].Name == name)
        {
          var rc = items[i];
          items.RemoveAt(i);
          return rc;
        }
      }

      return null;
    }
    static Node Extract(Node node, List<Node> nodes, NodeMatcher[] matchers)
    {
      var s = -1;
      var usedMatcher = false;

      if (matchers != null)
      {
        foreach (var nm in matchers)
        {
          // The first matcher that reports success decides the index, even a negative one; the
          // default search runs only when none succeeds.
          if (nm.Find(node, nodes, out s))
          {
            usedMatcher = true;
            break;
          }
        }
      }
      if (!usedMatcher)
        NodeMatcher.FindDefault(node, nodes, out s);

      // No match located.
      if (s < 0 || s >= nodes.Count)
        return null;

      var rc = nodes[s];
      nodes.RemoveAt(s);
      return rc;
    }
    #endregion
  }
}
