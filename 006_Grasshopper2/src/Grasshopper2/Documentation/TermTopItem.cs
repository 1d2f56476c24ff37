using System;
using System.Collections.Generic;
using System.Linq;
using DocumentationPlatform;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// Groups terms together for the T.O.C.
  /// </summary>
  internal sealed class TermTopItem : TocItem
  {
    /// <summary>
    /// Upper limit used to split each letter's terms into sub-groups.
    /// </summary>
    const int MaximumGroupSize = 40;
    bool _regroup = false;
    readonly List<TermItem> _terms = new List<TermItem>();

    /// <summary>
    /// Stored as its own array because this code is GC-sensitive
    /// during TOC drawing, and we don't want to be constantly
    /// rebuilding arrays that we can avoid rebuilding.
    /// </summary>
    TermGroupItem[] _nodes = Array.Empty<TermGroupItem>();

    /// <summary>
    /// Expanded by default so the letter groups are visible straight away.
    /// </summary>
    public TermTopItem() : base(0, 28, "Glossary", OpenColor.Yellow9, null)
    {
      Expanded = true;
    }

    /// <summary>
    /// The first Latin letter, or '#' otherwise.
    /// </summary>
    static char Initial(string word)
    {
      var char0 = word.Trim().FirstOrDefault();
      return char.IsLetter(char0) ? char.ToUpperInvariant(char0) : '#';
    }

    /// <summary>
    /// Returns up to two characters, first uppercased and second lowercased, e.g. "  alpha" gives
    /// "Al"; a non-alphanumeric second character yields only the first.
    /// </summary>
    public static string Prefix(string word)
    {
      word = word.Trim();
      if(word.Length == 0)
      {
        return string.Empty;
      }
      else if (word.Length == 1)
      {
        return char.ToUpperInvariant(word[0]).ToString();
      }

      var first = char.ToUpperInvariant(word[0]);
      var second = char.ToLowerInvariant(word[1]);

      // Don't have an equal number of initial characters.
      if (!char.IsLetterOrDigit(second))
      {
        return first.ToString();
      }

      return new string(new char[] { first, second });
    }

    /// <summary>
    /// Given consecutive runs (grouped); calculates the partition that 
    /// minimizes the maximum sum.
    /// 
    /// The returned array specifies now many runs are associated with 
    /// each partitioned group.
    /// </summary>
    public static int[] Partition(int[] runs, int limit)
    {
      if(runs.Length == 0)
      {
        return Array.Empty<int>();
      }

      // Compute the ideal number of items.
      var fida = Fill(runs, limit);
      int idealCount = fida.Length;

      // A capacity below the largest run is never tried, so every run fits in a single group.
      int low = runs.Max();
      int high = Math.Max(low, runs.Sum());
      while(low < high)
      {
        int mid = (low + high) / 2;

        var fill = Fill(runs, mid);
        if(fill.Length <= idealCount)
        {
          high = mid;
        }
        else
        {
          low = mid + 1;
        }
      }
      return Fill(runs, high);
    }

    /// <summary>
    /// Greedily packs consecutive runs into groups not exceeding limit, returning runs per group;
    /// an oversized run still forms its own group.
    /// </summary>
    static int[] Fill(int[] runs, int limit)
    {
      var sums = new List<int>();
      int sum = 0;
      int sumN = 0;
      foreach(var n in runs)
      {
        // sumN > 0 ensures a group always takes at least one run, even if it alone exceeds limit.
        if(sumN > 0 && (sum + n > limit))
        {
          sums.Add(sumN);
          sum = 0;
          sumN = 0;
        }

        sum += n;
        sumN++;
      }
      // Last run.
      sums.Add(sumN);
      return sums.ToArray();
    }

    void Regroup()
    {
      _regroup = false;
      _terms.Sort((a, b) => Sort(a, b));

      // Expansion state is carried over by term membership, since group objects are rebuilt each
      // time.
      var expanded = new HashSet<TermItem>(_nodes.Where(n => n.Expanded).SelectMany(n => n.Terms));

      var groups = new List<TermGroupItem>();
      foreach (var letterGroup in _terms.GroupBy(t => Initial(t.Text)))
      {
        // Terms sharing a prefix are never split across groups.
        var runs = letterGroup.GroupBy(t => Prefix(t.Text), StringComparer.InvariantCultureIgnoreCase).Select(r => r.ToArray()).ToArray();
        int offset = 0;
        foreach(int n in Partition(runs.Select(r => r.Length).ToArray(), MaximumGroupSize))
        {
          var cluster = runs.Skip(offset).Take(n).SelectMany(r => r).ToArray();
          offset += n;

          var node = new TermGroupItem(cluster);
          if(cluster.Any(expanded.Contains))
          {
            node.Expanded = true;
          }
          groups.Add(node);
        }
      }

      _nodes = groups.ToArray();
    }

    protected override IEnumerable<TocItem> ChildItems
    {
      get
      {
        // Regrouping is deferred until children are next read, so many Adds or Removes cost one
        // regroup.
        if (_regroup)
        {
          Regroup();
        }
        return _nodes;
      }
    }

    public override TocItem? Add(Content content)
    {
      if(content is Term term)
      {
        foreach (var item in _terms)
        {
          // A term with an existing word replaces that item's content instead of adding a
          // duplicate entry.
          var tocItem = item.Add(content);
          if (tocItem is not null)
          {
            return tocItem;
          }
        }
        var newItem = new TermItem(term);
        _terms.Add(newItem);
        _regroup = true;
        return newItem;
      }
      return null;
    }

    public override TocItem? Remove(ContentId id)
    {
      for(int i = 0; i < _terms.Count; i++)
      {
        if(id.Matches(_terms[i].Content))
        {
          var item = _terms[i];
          _terms.RemoveAt(i);
          _regroup = true;
          return item;
        }
      }
      return null;
    }
  }

}
