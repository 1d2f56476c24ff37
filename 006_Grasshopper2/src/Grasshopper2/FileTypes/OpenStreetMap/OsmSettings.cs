using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;

namespace Grasshopper2.FileTypes.OpenStreetMap
{
  /// <summary>
  /// Represents a set of rules by which both nodes and ways are imported
  /// from an OSM file.
  /// </summary>
  public class OsmSettings
  {
    // ReSharper disable UnusedMember.Local
    /// <summary>
    /// Private constructor used by the Default and Maximal static properties.
    /// </summary>
    private OsmSettings()
    { }

    /// <summary>
    /// Gets a 'normal' set of import settings.
    /// Nodes are only included if there are tags attached to them.
    /// </summary>
    public static OsmSettings Default
    {
      get
      {
        return (
          new OsmSettings
          {
            IncludeWays = true,
            IncludeWayNodes = false,
            IncludeLooseNodes = true,
            IncludeWaysWithoutTags = false,
            IncludeNodesWithoutTags = false,
            IncludeEntities = OsmEntity.All,
            TagAttachment = OsmTagAttachment.AsName
          });
      }
    }

    /// <summary>
    /// Gets a 'maximal' set of import settings, they tries to import as much
    /// as possible. Untagged nodes, untagged ways and way nodes are all included.
    /// </summary>
    public static OsmSettings Maximal
    {
      get
      {
        return (
          new OsmSettings
          {
            IncludeWays = true,
            IncludeWayNodes = true,
            IncludeLooseNodes = true,
            IncludeWaysWithoutTags = true,
            IncludeNodesWithoutTags = true,
            IncludeEntities = OsmEntity.All,
            TagAttachment = OsmTagAttachment.AsName
          });
      }
    }

    /// <summary>
    /// When false, ValidateNode rejects every node before tags or filters are checked.
    /// </summary>
    public bool IncludeLooseNodes { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether nodes that are part of ways
    /// should also be imported. This is normally <b>false</b>.
    /// </summary>
    public bool IncludeWayNodes { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether ways should be imported, this is by default <b>true</b>.
    /// </summary>
    public bool IncludeWays { get; set; }

    /// <summary>
    /// Gets or sets entity-enumerations that can be imported.
    /// </summary>
    public OsmEntity IncludeEntities { get; set; }

    /// <summary>
    /// Gets or sets a boolean value that dictates whether to include
    /// ways with no tags attached.
    /// </summary>
    public bool IncludeWaysWithoutTags { get; set; }

    /// <summary>
    /// Gets or sets a boolean value that dictates whether to include
    /// nodes with no tags attached.
    /// </summary>
    public bool IncludeNodesWithoutTags { get; set; }

    /// <summary>
    /// How tags end up on imported objects. Default uses AsName.
    /// </summary>
    public OsmTagAttachment TagAttachment { get; set; }

    /// <summary>
    /// Adds a predicate for node exclusion.
    /// </summary>
    /// <param name="predicate">An exclusion predicate.</param>
    public void AddNodeFilter(Predicate<OsmNode> predicate)
    {
      if (predicate == null)
        throw (new ArgumentNullException("predicate"));
      // Predicates are compared by delegate equality. Method-group delegates over different
      // WildCardTagMatch instances count as distinct, so every string filter is kept.
      if (!_nodePredicates.Contains(predicate))
        _nodePredicates.Add(predicate);
    }

    /// <summary>
    /// Adds a predicate for way exclusion.
    /// </summary>
    /// <param name="predicate">An exclusion predicate.</param>
    public void AddWayFilter(Predicate<OsmWay> predicate)
    {
      if (predicate == null)
        throw (new ArgumentNullException("predicate"));
      if (!_wayPredicates.Contains(predicate))
        _wayPredicates.Add(predicate);
    }

    /// <summary>
    /// Adds a filter for nodes on an assembled wildcard pattern.
    /// <para>Example: imposing a filter for the restaurant classification can be done
    /// by calling: <c>AddNodeFilter("amenity", "re*");</c></para>
    /// </summary>
    /// <param name="nameFilter">A wildcard filter that should match tag names.</param>
    /// <param name="valueFilter">A wildcard filter that should match tag values.</param>
    public void AddNodeFilter(string nameFilter, string valueFilter)
    {
      // The filter is built as an OsmTag, so a blank nameFilter throws ArgumentNullException and a
      // null valueFilter becomes empty.
      WildCardTagMatch tag = new WildCardTagMatch(new OsmTag(nameFilter, valueFilter));
      AddNodeFilter(tag.MatchNode);
    }

    /// <summary>
    /// Adds a filter for ways on an assembled wildcard pattern.
    /// <para>Example: imposing a filter for the highway classification can be done
    /// by calling: <c>AddWayFilter("highway", "*");</c></para>
    /// </summary>
    /// <param name="nameFilter">A wildcard filter that should match tag names.</param>
    /// <param name="valueFilter">A wildcard filter that should match tag values.</param>
    public void AddWayFilter(string nameFilter, string valueFilter)
    {
      WildCardTagMatch tag = new WildCardTagMatch(new OsmTag(nameFilter, valueFilter));
      AddWayFilter(tag.MatchWay);
    }

    /// <summary>
    /// Returns whether a node can be included.
    /// </summary>
    /// <returns>True if this node can be included, otherwise false.</returns>
    public bool ValidateNode(OsmNode node)
    {
      if (node == null)
        throw (new ArgumentNullException("node"));

      // Checks run cheapest first: the global switch, then the tag count, then the user
      // predicates.
      if (!IncludeLooseNodes)
        return (false);

      if (!IncludeNodesWithoutTags && node.TagCount == 0)
        return (false);

      foreach (Predicate<OsmNode> predicate in _nodePredicates)
      {
        // Predicates exclude, they do not select. The first one that returns true rejects the
        // node.
        if (predicate(node))
          return (false);
      }
      return (true);
    }

    /// <summary>
    /// Returns whether a way can be included.
    /// </summary>
    /// <returns>True if this way can be included, otherwise false.</returns>
    public bool ValidateWay(OsmWay way)
    {
      if (way == null)
        throw (new ArgumentNullException("way"));

      if (!IncludeWays)
        return (false);

      if (!IncludeWaysWithoutTags && way.TagCount == 0)
        return (false);

      foreach (Predicate<OsmWay> predicate in _wayPredicates)
      {
        // As with nodes, a true predicate excludes the way.
        if (predicate(way))
          return (false);
      }
      return (true);
    }

    /// <summary>
    /// Pairs a stored pattern tag with the Predicate shape. It returns true when any tag of the
    /// entity matches, and that result means excluded.
    /// </summary>
    class WildCardTagMatch
    {
      readonly OsmTag _filter;

      public WildCardTagMatch(OsmTag filter)
      {
        _filter = filter;
      }

      public bool MatchNode(OsmNode node)
      {
        foreach (OsmTag tag in node.Tags)
        {
          if (_filter.Matches(tag))
            return (true);
        }
        return (false);
      }

      public bool MatchWay(OsmWay way)
      {
        foreach (OsmTag tag in way.Tags)
        {
          if (_filter.Matches(tag))
            return (true);
        }
        return (false);
      }
    }
    // ReSharper restore UnusedMember.Local

    #region (private members)
    readonly List<Predicate<OsmNode>> _nodePredicates = new List<Predicate<OsmNode>>();
    readonly List<Predicate<OsmWay>> _wayPredicates = new List<Predicate<OsmWay>>();
    #endregion
  }
}
