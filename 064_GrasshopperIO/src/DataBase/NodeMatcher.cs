using System.Collections.Generic;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Describes the algorithms for NodeDictionary to match nodes.
  /// </summary>
  public abstract class NodeMatcher
  {
    /// <summary>
    /// Search for matching nodes among all potential matches.
    /// The matching index is an index into the list of potential matches.
    /// If no match is found, matching index is -1.
    /// </summary>
    public virtual bool Find(Node baseNode, IReadOnlyList<Node> potentialMatches, out int matchingIndex)
    {
      return FindDefault(baseNode, potentialMatches, out matchingIndex);
    }

    /// <summary>
    /// The default node matching rule that NodeDictionary uses.
    /// </summary>
    internal static bool FindDefault(Node baseNode, IReadOnlyList<Node> potentialMatches, out int matchingIndex)
    {

      // Candidates are tested in list order, so when several share the base node's name the lowest
      // index wins. Names are compared with ordinal string equality.
      for (int i = 0; i < potentialMatches.Count; i++)
      {
        if (baseNode.Name == potentialMatches[i].Name)
        {
          matchingIndex = i;
          return true;
        }
      }

      // Even without a match the method reports true; callers must check for an index of -1 rather
      // than rely on the return value.
      matchingIndex = -1;
      return true;
    }
  }
}
