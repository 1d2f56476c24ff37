/*
 * Turns lines of mapping notation into an ordered array of PathMap rules and applies them to
 * single path/item pairs or to whole trees. Rules run in order, and once one has matched, only
 * rules flagged Cascade still run, each one fed the previous rule's output. The tree overload runs
 * this on every leaf and groups the results by output path, placing each at its output item index.
 * It records the leaves no rule matched and rebuilds a tree with its paths sorted.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper2.Parsing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Data
{
  /// <summary>
  /// Represents a list of path mapping rules that can be used to transform
  /// tree paths and items.
  /// </summary>
  public sealed class PathMappings
  {
    private readonly PathMap[] _maps;

    /// <summary>
    /// Parses multiple lines of path mapping notation into a set of PathMappings.
    /// </summary>
    /// <param name="lines">Multiple lines of path mapping notation.</param>
    /// <returns>A set of path mappings or parsing errors.</returns>
    public static Result<PathMappings> TryParse(params string[] lines)
    {
      // Null or empty input succeeds with zero maps and an empty notation string.
      if (lines.IsNullOrEmpty())
        return Result<PathMappings>.Succeed(new PathMappings(Array.Empty<PathMap>()), string.Empty);

      List<PathMap> maps = new List<PathMap>(lines.Length);

      foreach (string raw in lines)
      {
        if (string.IsNullOrWhiteSpace(raw))
          continue;

        string line = raw.Trim();
        // After trimming, lines starting with '#' are comments; like blank lines, they add no map.
        if (line.StartsWith("#"))
          continue;

        Result<PathMap> entry = PathMap.TryParse(line);
        // The first line that fails to parse ends parsing, and no mappings are returned.
        if (!entry.Success)
          return entry.WithValue<PathMappings>(null);

        maps.Add(entry.Value);
      }

      // The stored notation joins all the original lines, skipped comment and blank lines
      // included.
      string? notation = string.Join(Environment.NewLine, lines);
      return Result<PathMappings>.Succeed(new PathMappings(maps.ToArray()), notation);
    }

    public PathMappings(params PathMap[] maps)
    {
      // A null array becomes empty, so Apply then returns false and leaves its input unchanged.
      _maps = maps ?? Array.Empty<PathMap>();
    }
    public int Count => _maps.Length;
    public PathMap this[int index] => _maps[index];

    public bool Apply(Path path, int item, out Path pathOut, out int itemOut)
    {
      pathOut = path;
      itemOut = item;
      bool mapped = false;

      for (int i = 0; i < _maps.Length; i++)
      {
        // With maps A, B (cascade) and C, a match on A sends A's output into B, and C is skipped.
        if (mapped && !_maps[i].Cascade)
          continue;

        if (_maps[i].Apply(path, item, out pathOut, out itemOut, out string? message))
        {
          path = pathOut;
          item = itemOut;
          mapped = true;
        }
      }

      // A failed PathMap.Apply still writes pathOut and sets itemOut to -1, so the last successful
      // result, or the original input, is restored here.
      pathOut = path;
      itemOut = item;
      return mapped;
    }

    public ITree Apply(ITree tree, bool omitUnaffected, out Path[] untouchedPaths, out Site[] untouchedSites)
    {
      HashSet<Path>? pathFails = null;
      HashSet<Site>? siteFails = null;
      Dictionary<Path, List<IPear>> dic = new Dictionary<Path, List<IPear>>();

      void FailPath(Path p)
      {
        if (pathFails is null)
          pathFails = new HashSet<Path>();

        pathFails.Add(p);
      }
      void FailSite(Site s)
      {
        if (siteFails is null)
          siteFails = new HashSet<Site>();

        siteFails.Add(s);
      }

      void SetPearAtPath(Path path, IPear pear, int index)
      {
        if (dic.TryGetValue(path, out var pears))
          SetPearInList(pears, pear, index);
        else
        {
          pears = new List<IPear>();
          SetPearInList(pears, pear, index);
          dic.Add(path, pears);
        }
      }
      void SetPearInList(List<IPear> list, IPear pear, int index)
      {
        // A negative index appends. This covers unaffected leaves and maps that have no output
        // item, since those return -1.
        if (index < 0)
        {
          list.Add(pear);
          return;
        }

        // Gaps are padded with null: index 3 in an empty list gives [null, null, null, pear]. A
        // repeated index overwrites the earlier pear.
        while (index >= list.Count)
          list.Add(null!);

        list[index] = pear;
      }

      for (int p = 0; p < tree.PathCount; p++)
      {
        var path = tree.Paths[p];
        var twig = tree.Twigs[p];

        for (int i = 0; i < twig.LeafCount; i++)
        {
          bool success = false;

          // Start with the base path.
          if (Apply(path, i, out Path rPathB, out int rIndexB))
          {
            success = true;
            SetPearAtPath(rPathB, twig[i], rIndexB);
          }

          if (!success)
          {
            FailPath(path);
            FailSite(new Site(path, i));
            // A leaf that no rule matched is either dropped or appended under its original path.
            if (!omitUnaffected)
              SetPearAtPath(path, twig[i], -1);
          }
        }
      }

      untouchedPaths = pathFails?.ToArray() ?? Array.Empty<Path>();
      untouchedSites = siteFails?.ToArray() ?? Array.Empty<Site>();

      var twigs = new ITwig[dic.Count];
      int twigIndex = 0;
      foreach (var list in dic.Values)
        twigs[twigIndex++] = Garden.ITwigFromPears(list);
      var paths = dic.Keys.ToArray();
      // Sorting the keys together with the twigs keeps each path paired with its twig.
      Array.Sort(paths, twigs);

      return Garden.ITreeFromITwigs(new Paths(paths), twigs);
    }
  }
}
