using Grasshopper2.Collections;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Grasshopper2.FileTypes.OpenStreetMap
{
  /// <summary>
  /// Encapsulates an Open Street Map xml file.
  /// </summary>
  public class OsmFile
  {
    #region Constructors
    /// <summary>
    /// Initialize an instance of <see cref="OsmFile"/>.
    /// <para>Does NOT trim nodes preemptively.</para>
    /// </summary>
    /// <param name="box"></param>
    /// <param name="nodes"></param>
    /// <param name="ways"></param>
    private OsmFile(BoundingBox box, IEnumerable<OsmNode> nodes, IEnumerable<OsmWay> ways)
    {
      // Dictionary.Add throws on a repeated id, so a file with duplicate node or way ids fails
      // here.
      this.BoundingBox = box;

      foreach (var node in nodes)
        _nodes.Add(node.Id, node);

      foreach (var way in ways)
        _ways.Add(way.Id, way);
    }

    /// <summary>
    /// Limited clone of an osm file.
    /// </summary>
    private OsmFile(BoundingBox box, IDictionary<long, OsmNode> nodes, IDictionary<long, OsmWay> ways)
    {
      this.BoundingBox = box;
      // Only the dictionaries are copied. The node and way objects stay shared with the source
      // file.
      _nodes = new Dictionary<long, OsmNode>(nodes);
      _ways = new Dictionary<long, OsmWay>(ways);
    }
    #endregion

    #region Methods
    public OsmFile Duplicate()
    {
      // Later additions or removals on the copy do not affect this instance.
      return new OsmFile(BoundingBox, _nodes, _ways);
    }

    /// <summary>
    /// Parses the provided file.
    /// </summary>
    /// <param name="file">Osm mapping file to parse. Cannot be null.</param>
    /// <param name="filter">Optional filter</param>
    /// <param name="messages">List of messages. Cannot be null.</param>
    /// <returns>An OsmFile instance if it succeeds, otherwise null.</returns>
    public static OsmFile ParseFile(string file, OsmSettings filter, out List<Message> messages)
    {
      XmlDocument doc = new XmlDocument();
      // The whole file is read into memory before it is parsed.
      doc.LoadXml(File.ReadAllText(file));
      return ParseFile(doc, filter, out messages);
    }

    /// <summary>
    /// Parses the provided Xml document.
    /// </summary>
    /// <param name="doc"><see cref="XmlDocument"/> instance to parse. Cannot be null.</param>
    /// <param name="filter">Optional filter</param>
    /// <param name="messages">List of messages. Cannot be null.</param>
    /// <returns>An OsmFile instance if it succeeds, otherwise null.</returns>
    public static OsmFile ParseFile(XmlDocument doc, OsmSettings filter, out List<Message> messages)
    {
      messages = new List<Message>();

      var osm = doc.SelectSingleNode("osm");
      if (osm == null)
      {
        messages.Add(Message.Error("Invalid Xml file", "Xml does not contain an [osm] node."));
        return null;
      }

      // A missing bounds node is reported, but parsing continues. The bounds are never read, and
      // BoundingBox is always Empty.
      if (osm.SelectSingleNode("bounds") == null)
        messages.Add(Message.Error("Invalid Xml file", "Xml does not contain a [bounds] node."));

      List<OsmNode> nodes = new List<OsmNode>();
      List<OsmWay> ways = new List<OsmWay>();

      foreach (XmlNode node in osm.ChildNodes)
      {
        if (node.Name.Equals("node", StringComparison.OrdinalIgnoreCase))
        {
          try
          {
            // Nodes are never filtered at parse time. Settings only affect which nodes are kept
            // later.
            OsmNode n = OsmNode.ParseXmlNode(node, name => true);
            nodes.Add(n);
          }
          catch (Exception ex)
          {
            // One malformed element is recorded as a message and does not stop the rest of the
            // file from loading.
            messages.Add(Message.Error("Node parse exception", ex.Message));
          }
        }
        else if (node.Name.Equals("way", StringComparison.OrdinalIgnoreCase))
        {
          try
          {
            var way = OsmWay.ParseXmlNode(node, name => true);
            // This continue also runs inside the try block, so a rejected way is skipped without a
            // message.
            if (filter != null && !filter.ValidateWay(way)) continue;

            ways.Add(way);
          }
          catch (Exception ex)
          {
            messages.Add(Message.Error("Way parse exception", ex.Message));
          }
        }
        else if (node.Name.Equals("bounds", StringComparison.OrdinalIgnoreCase))
        {
        }
        else if (node.Name.Equals("relation", StringComparison.OrdinalIgnoreCase))
        {
        }
        else
          messages.Add(Message.Warning("File contents", "Unrecognized Xml node encountered: " + node.Name));
      }

      // Remove unreferenced nodes
      OsmFile file = new OsmFile(BoundingBox.Empty, nodes, ways);
      // With retainNodesWithTags set, loose nodes that carry tags survive even when loose nodes
      // are excluded.
      if (filter != null && !filter.IncludeLooseNodes)
        file.RemoveUnusedNodes(true);
      return file;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the scene boundary of the file.
    /// </summary>
    public BoundingBox BoundingBox { get; }

    /// <summary>
    /// Gets the number of nodes in the file.
    /// </summary>
    public int NodeCount { get { return _nodes.Count; } }

    /// <summary>
    /// Gets the number of ways in the file.
    /// </summary>
    public int WayCount { get { return _ways.Count; } }

    /// <summary>
    /// Gets the sequence of nodes.
    /// </summary>
    public IEnumerable<OsmNode> Nodes { get { return _nodes.Values; } }

    /// <summary>
    /// Gets the sequence of ways.
    /// </summary>
    public IEnumerable<OsmWay> Ways { get { return _ways.Values; } }

    /// <summary>
    /// Gets the sequence of node ids.
    /// </summary>
    public IEnumerable<long> NodeIds { get { return _nodes.Keys; } }

    /// <summary>
    /// Gets the sequence of way ids.
    /// </summary>
    public IEnumerable<long> WayIds { get { return _ways.Keys; } }

    /// <summary>
    /// Gets the sequence of node ids belonging to ways.
    /// </summary>
    public HashSet<long> ReferencedNodes
    {
      get
      {
        // The set is rebuilt on every access, so the cost grows with the total node count of all
        // ways. Cache it in loops.
        HashSet<long> set = new HashSet<long>();
        foreach (OsmWay way in _ways.Values)
          set.UnionWith(way.Nodes);
        return set;
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Finds an OSM node by its id.
    /// </summary>
    /// <param name="id">Node id.</param>
    /// <returns>Node, if found, otherwise null.</returns>
    public OsmNode FindNode(long id)
    {
      _nodes.TryGetValue(id, out var node);
      return node;
    }

    /// <summary>
    /// Finds an OSM way by its id.
    /// </summary>
    /// <param name="id">Way id.</param>
    /// <returns>Way, if found, otherwise null.</returns>
    public OsmWay FindWay(long id)
    {
      _ways.TryGetValue(id, out var way);
      return way;
    }

    /// <summary>
    /// Finds all nodes whose tags match the specified tag.
    /// </summary>
    /// <param name="filter">Tag to match.</param>
    /// <returns>Sequence of nodes.</returns>
    public IEnumerable<OsmNode> FindNodesByTag(OsmTag filter)
    {
      // Input validation
      if (filter == null) throw new ArgumentNullException(nameof(filter));

      // Iterator method: the null check only runs when enumeration starts. A node is yielded once
      // for each matching tag, so it can appear more than once.
      foreach (OsmNode node in _nodes.Values)
      {
        foreach (OsmTag tag in node.Tags)
        {
          if (filter.Matches(tag))
          {
            yield return node;
          }
        }
      }
    }

    /// <summary>
    /// Finds all ways whose tags match the specified tag.
    /// </summary>
    /// <param name="filter">Tag to match.</param>
    /// <returns>Sequence of ways.</returns>
    public IEnumerable<OsmWay> FindWaysByTag(OsmTag filter)
    {
      // Input validation
      if (filter == null) throw new ArgumentNullException(nameof(filter));

      // A way is yielded once for each matching tag, so it can appear more than once. The null
      // check is deferred until enumeration.
      foreach (OsmWay way in _ways.Values)
      {
        foreach (OsmTag tag in way.Tags)
        {
          if (filter.Matches(tag))
          {
            yield return way;
          }
        }
      }
    }

    /// <summary>
    /// Gets the corresponding Polyline geometry of a given way. No attempt is made
    /// to ensure that the way is closed.
    /// </summary>
    /// <param name="way"></param>
    /// <returns></returns>
    public Polyline GetWayGeometry(OsmWay way)
    {
      // The null mapping sends longitude to X and latitude to Y unchanged. Elevation is kept at
      // factor 1.
      OsmMapping mapping = OsmMapping.CreateNullMapping(1.0);
      return GetWayGeometry(way, mapping);
    }

    /// <summary>
    /// Gets the corresponding Polyline geometry of a given way. No attempt is made
    /// to ensure that the way is closed.
    /// </summary>
    /// <param name="way"></param>
    /// <returns></returns>
    public Polyline GetWayGeometry(OsmWay way, OsmMapping mapping)
    {
      // Input validation
      if (way == null) throw new ArgumentNullException(nameof(way));
      if (mapping == null) throw new ArgumentNullException(nameof(mapping));

      Polyline geometry = new Polyline(way.NodeCount);
      foreach (long nodeId in way.Nodes)
      {
        OsmNode node = FindNode(nodeId);
        // Node ids with no loaded node are skipped, so the polyline can have fewer vertices than
        // the way has ids.
        if (node != null)
        {
          Point3d point = node.Point;
          // Node points hold longitude in X and latitude in Y, matching the order of the Map
          // parameters.
          point = mapping.Map(point.X, point.Y, point.Z);
          geometry.Add(point);
        }
      }

      return geometry;
    }

    /// <summary>
    /// Gets the length of an OSM way.
    /// </summary>
    /// <param name="way">The OSM way.</param>
    /// <returns>Length measured in node coordinates.</returns>
    public double GetWayLength(OsmWay way)
    {
      // Input validation
      if (way == null) throw new ArgumentNullException(nameof(way));

      // Creates an array of OSM nodes, in same order as they appear in the way.
      long[] nodeIds = way.Nodes.ToArray();
      OsmNode[] nodes = new OsmNode[nodeIds.Length];
      for (int i = 0; i < nodeIds.Length; i++)
        nodes[i] = FindNode(nodeIds[i]);
      nodes = Array.FindAll(nodes, n => n != null);

      double d = 0;
      // The length is in degrees, not meters. A way with fewer than two nodes has length 0.
      for (int i = 0; i < nodes.Length - 1; i++)
      {
        Point3d a = nodes[i].Point;
        Point3d b = nodes[i + 1].Point;

        d += a.DistanceTo(b);
      }

      return d;
    }

    /// <summary>
    /// Gets the full description of this <see cref="OsmFile"/>.
    /// </summary>
    /// <returns>Full description of this instance.</returns>
    public override string ToString()
    {
      return string.Format("OSM, ways={0}, nodes={1}", WayCount, NodeCount);
    }

    /// <summary>
    /// Gets the full description of this <see cref="OsmFile"/>.
    /// </summary>
    /// <param name="elaborateNodes"></param>
    /// <param name="elaborateWays"></param>
    /// <returns>Full description of this instance.</returns>
    public string ToStringFull(bool elaborateNodes, bool elaborateWays)
    {
      StringBuilder sb = new StringBuilder();

      sb.AppendLine("OpenStreetMap database");
      sb.AppendLine();

      sb.AppendLine(string.Format("Nodes = {0}", NodeCount));
      if (elaborateNodes)
      {
        foreach (OsmNode node in _nodes.Values)
          sb.AppendLine(node.ToString());
        sb.AppendLine();
      }

      sb.AppendLine(string.Format("Ways = {0}", WayCount));
      if (elaborateWays)
      {
        foreach (OsmWay way in _ways.Values)
          sb.AppendLine(way.ToString());
      }

      return sb.ToString();
    }

    /// <summary>
    /// Merges ways whose first or last nodes touch.
    /// </summary>
    public int MergeWays(bool retainDirection, OsmWayMergeParent mergeParent, bool combineAllTags, HashSet<long> exemptIds)
    {
      // Create a table of ways endpoints.
      MultiDictionary<long, OsmWay> table = new MultiDictionary<long, OsmWay>();
      foreach (OsmWay way in _ways.Values)
      {
        if (exemptIds != null && exemptIds.Contains(way.Id)) continue;
        if (way.IsClosed || way.IsArea) continue;

        // Each open way is indexed under both endpoint ids, so a shared endpoint lists both ways.
        // Closed ways and areas are never merged.
        table.Add(way.FirstNode, way);
        table.Add(way.LastNode, way);
      }

      // Now remove all lists in the dictionary that have less than 2 ways
      table.RemoveListsByLength(2, int.MaxValue);

      // Repetedly look for ways to merge.
      int count = 0;
      // Each pass handles one pair and then restarts. The count returned is the number of merges
      // done.
      while (true)
      {
        bool anyMerge = false;

        // For 2 ways to be merged, they will have the same node id.
        foreach (long key in table.Keys.ToArray())
        {
          OsmWay[] values = table.TryGetAll(key);
          if (values.Length == 2) // A node shared by exactly 2 ways.
          {
            // Remove the two ways. We are going to reinsert them later if we need to.
            var wayA = values[0];
            var wayB = values[1];

            // Both ways are removed from the table and from _ways first, so the merged way can be
            // added without clashing.
            table.Remove(wayA.FirstNode, wayA);
            table.Remove(wayB.FirstNode, wayB);
            table.Remove(wayA.LastNode, wayA);
            table.Remove(wayB.LastNode, wayB);
            _ways.Remove(wayA.Id);
            _ways.Remove(wayB.Id);

            // Verify that the two ways can be merged
            int test = CanMerge(wayA, wayB, retainDirection, mergeParent);

            // test == -1 means the ways cannot be merged.
            if (test < 0)
            {
              // The originals are restored, and the search moves on to the next shared node.
              _ways.Add(wayA.Id, wayA);
              _ways.Add(wayB.Id, wayB);
              table.Add(wayA.FirstNode, wayA);
              table.Add(wayA.LastNode, wayA);
              table.Add(wayB.FirstNode, wayB);
              table.Add(wayB.LastNode, wayB);
              continue;
            }

            // test ==  0 means leave wayA alone, remove wayB
            // test ==  1 means leave wayB alone, remove wayA
            OsmWay merged = null;
            if (test == 0) merged = OsmWay.Merge(wayA, wayB, true, combineAllTags);
            else if (test == 1) merged = OsmWay.Merge(wayB, wayA, true, combineAllTags);

            // Reinsert merged way into list
            if (merged != null)
            {
              table.Add(merged.FirstNode, merged);
              table.Add(merged.LastNode, merged);
              _ways.Add(merged.Id, merged);
              count++;
            }

            // Exit to re-enumerate dictionary, since the dictionary has been changed by this point.
            anyMerge = true;
            // Changing the table while enumerating its keys would throw, so enumeration restarts
            // after every merge.
            break;
          }
        }

        if (!anyMerge) break;
      }

      return count;
    }

    /// <summary>
    /// Returns -1 if the ways cannot be merged, 0 if wayA is the parent, or 1 if wayB is the
    /// parent.
    /// </summary>
    private int CanMerge(OsmWay wayA, OsmWay wayB, bool retainDirection, OsmWayMergeParent mergeParent)
    {
      // Merge two ways only if they belong to same Entity.
      if (wayA.Entity != wayB.Entity)
        return -1;

      if (retainDirection)
      {
        // Check that last id of one is first id of other.
        if (wayA.FirstNode != wayB.LastNode && wayB.FirstNode != wayA.LastNode)
          return -1;
      }
      else
      {
        // Without direction retention, any shared endpoint is enough, including a head-to-head or
        // tail-to-tail join.
        bool[] comparisons =
        {
          wayA.FirstNode == wayB.LastNode, wayB.FirstNode == wayA.LastNode,
          wayA.FirstNode == wayB.FirstNode, wayA.LastNode == wayB.LastNode
        };

        int pos = -1;
        for (int i = 0; i < comparisons.Length; ++i)
        {
          if (!comparisons[i]) continue;

          pos = i;
        }

        if (pos == -1) // No way matched.
          return -1;
      }

      switch (mergeParent)
      {
        case OsmWayMergeParent.Longest:
          double a = GetWayLength(wayA);
          double b = GetWayLength(wayB);
          // On a tie wayA is the parent. For example, lengths 2.0 and 2.0 give 0.
          return a < b ? 1 : 0;
        case OsmWayMergeParent.MostDetailed:
          int c = wayA.NodeCount;
          int d = wayB.NodeCount;
          // Same tie rule: equal node counts keep wayA as the parent.
          return c < d ? 1 : 0;
        default:
          return -1;
      }
    }

    /// <summary>
    /// Adds this OSM file to a Rhino document.
    /// </summary>
    /// <param name="document"></param>
    /// <param name="mapping"></param>
    /// <param name="settings"></param>
    /// <returns></returns>
    public Guid[] AddToRhinoDocument(RhinoDoc document, OsmMapping mapping, OsmSettings settings)
    {
      // Input validation
      if (mapping == null) throw new ArgumentNullException(nameof(mapping));
      if (document == null) throw new ArgumentNullException(nameof(document));
      if (settings == null) throw new ArgumentNullException(nameof(settings));

      List<Guid> ids = new List<Guid>();

      // Find ways
      HashSet<long> idsOfNodesIncludedInWays = new HashSet<long>();
      // Built from every way, not just those that pass ValidateWay. A node of a rejected way
      // therefore still counts as a way node.
      foreach (OsmWay way in _ways.Values)
      {
        idsOfNodesIncludedInWays.UnionWith(way.Nodes);
      }

      // Add ways
      if (settings.IncludeWays)
      {
        foreach (OsmWay way in _ways.Values)
        {
          // Ways are filtered again here even though the file may already have been filtered at
          // parse time.
          if (!settings.ValidateWay(way)) continue;

          Polyline geometry = GetWayGeometry(way, mapping);
          if (geometry == null) continue;

          PolylineCurve item = new PolylineCurve(geometry);
          ModifyGeometry(item, settings, way.Tags);

          ObjectAttributes attributes = CreateAttributes(document, settings, way.Tags);

          ids.Add(document.Objects.Add(item, attributes));
        }
      }

      // Add nodes
      if (settings.IncludeLooseNodes || settings.IncludeWayNodes)
      {
        foreach (OsmNode node in _nodes.Values)
        {
          // Determine if node is used in a way or not
          bool isFree = !idsOfNodesIncludedInWays.Contains(node.Id);

          // Determine if we should add this node or not
          if (!isFree && !settings.IncludeWayNodes) continue;
          if (isFree && !settings.IncludeLooseNodes) continue;
          if (!settings.ValidateNode(node)) continue;

          // Create the geometry
          Point point = new Point(mapping.Map(node.Point.X, node.Point.Y, node.Point.Z));
          ModifyGeometry(point, settings, node.Tags);

          ObjectAttributes attributes = CreateAttributes(document, settings, node.Tags);
          
          ids.Add(document.Objects.Add(point, attributes));
        }
      }

      // Way ids come first, then node ids, each group in dictionary enumeration order.
      return ids.ToArray();
    }

    private static ObjectAttributes CreateAttributes(RhinoDoc document, OsmSettings settings, IEnumerable<OsmTag> tags)
    {
      ObjectAttributes attributes = document.CreateDefaultAttributes();

      // HasFlag allows name and user-data attachment to be combined.
      if (settings.TagAttachment.HasFlag(OsmTagAttachment.AsName))
        attributes.Name = tags.Format();

      return attributes;
    }

    private static void ModifyGeometry(GeometryBase geometry, OsmSettings settings, IEnumerable<OsmTag> tags)
    {
      if (settings.TagAttachment.HasFlag(OsmTagAttachment.AsUserData))
      {
        // A repeated tag name overwrites the earlier user string, so the last value wins.
        foreach (var tag in tags)
          geometry.SetUserString(tag.Name, tag.Value);
      }
    }

    /// <summary>
    /// Remove meta tags from the entire file.
    /// </summary>
    /// <returns>Number of tags removed.</returns>
    public int RemoveMetaTags()
    {
      return RemoveTags(OsmTags.MetaTagNames);
    }

    /// <summary>
    /// Remove exotic tags from the entire file.
    /// </summary>
    /// <returns>Number of tags removed.</returns>
    public int RemoveExoticTags()
    {
      return RemoveTags(OsmTags.ExoticTagNames);
    }

    /// <summary>
    /// Remove tags from the entire file.
    /// </summary>
    /// <param name="tagNames">Optional sequence of tags to remove. Values can be wildcards.</param>
    /// <returns>Number of tags removed.</returns>
    public int RemoveTags(IEnumerable<string> tagNames)
    {
      // Input validation
      if (tagNames == null) return 0;

      var tags = new List<OsmTag>();
      foreach (string name in tagNames)
        tags.Add(new OsmTag(name, "*"));
      return RemoveTags(tags);
    }

    /// <summary>
    /// Remove tags from the entire file.
    /// </summary>
    /// <param name="tags">Optional sequence of pairs (tag,value) to remove.</param>
    /// <returns>Number of tags removed.</returns>
    public int RemoveTags(IEnumerable<OsmTag> tags)
    {
      int count = 0;

      // Find ways having the first tag.
      var replacedWays = new List<OsmWay>();
      var replacedNodes = new List<OsmNode>();

      foreach (OsmWay way in _ways.Values)
      {
        var newWay = way.RemoveTags(tags);

        // Way.RemoveTags returns the same instance when nothing matched. Any other instance means
        // tags were removed.
        if (newWay != way) // Reference equality
        {
          count += way.TagCount - newWay.TagCount;
          replacedWays.Add(newWay);
        }
      }

      foreach (OsmNode node in _nodes.Values)
      {
        OsmNode newNode = node.RemoveTags(tags);
        if (newNode != node) // Reference equality
        {
          count += node.TagCount - newNode.TagCount;
          replacedNodes.Add(newNode);
        }
      }

      // Replacements are written only after enumeration, because assigning into a dictionary while
      // enumerating it throws.
      foreach (OsmWay way in replacedWays)
        _ways[way.Id] = way;
      foreach (OsmNode node in replacedNodes)
        _nodes[node.Id] = node;

      return count;
    }

    /// <summary>
    /// Removes nodes not included in any way.
    /// </summary>
    /// <param name="retainNodesWithTags">If true, nodes with tags will be retained
    /// even if they are not part of any way. If false, nodes with tags will be removed
    /// as well.</param>
    /// <returns></returns>
    public int RemoveUnusedNodes(bool retainNodesWithTags)
    {
      HashSet<long> idsOfNodesIncludedInWays = ReferencedNodes;

      // Determine all nodes that are not included in ways and do not have tags
      List<long> unwantedNodes = new List<long>();
      foreach (OsmNode node in _nodes.Values)
      {
        if (!idsOfNodesIncludedInWays.Contains(node.Id))
        {
          // A loose node is kept only when retention is requested and it has at least one tag.
          if (retainNodesWithTags && node.TagCount > 0)
            continue;

          unwantedNodes.Add(node.Id);
        }
      }

      // Remove totally unused nodes
      foreach (long id in unwantedNodes)
        _nodes.Remove(id);

      // The count of removed nodes, including zero when every node is referenced.
      return unwantedNodes.Count;
    }

    /// <summary>
    /// Removes ways matching one or more tags, and optionally
    /// removes nodes that are not used by other ways.
    /// </summary>
    /// <param name="removeOrphanedNodes">If true, nodes that are not
    /// used by any ways will be removed.</param>
    /// <param name="tags">One or more tags to match.
    /// The tags can include wildcards as they are not matched exactly.</param>
    /// <returns></returns>
    public int RemoveTaggedWays(bool removeOrphanedNodes, params OsmTag[] tags)
    {
      // Input validation
      if (tags == null || tags.Length == 0) throw new ArgumentNullException(nameof(tags));

      // Find ways matching one tag
      List<long> wayIdsToRemove = new List<long>();
      foreach (OsmWay way in _ways.Values)
      {
        foreach (OsmTag filter in tags)
        {
          // Perfoming this check here allows removal of ways with some tags but not others
          if (filter.Matches(way.Tags))
          {
            wayIdsToRemove.Add(way.Id);
            break;
          }
        }
      }

      RemoveWays(wayIdsToRemove, removeOrphanedNodes);
      return wayIdsToRemove.Count;
    }

    /// <summary>
    /// Retains ways matching any of the specified tags, and
    /// optionally removes nodes that are not used by other ways.
    /// </summary>
    /// <param name="removeOrphanedNodes">If true, nodes not used by any ways
    /// will be removed.</param>
    /// <param name="tags">One or more tags to match.
    /// The tags can include wildcards as they are not matched exactly.</param>
    /// <returns></returns>
    public int RetainTaggedWays(bool removeOrphanedNodes, params OsmTag[] tags)
    {
      // Input validation
      if (tags == null || tags.Length == 0) throw new ArgumentNullException(nameof(tags));

      // Find ways matching one tag
      List<long> idsOfWaysToRemove = new List<long>();
      foreach (OsmWay way in _ways.Values)
      {
        bool keep = false;

        foreach (OsmTag filter in tags)
        {
          // Perfoming this check here allows removal of ways with some tags but not others
          if (filter.Matches(way.Tags))
          {
            // A way survives if any filter matches. A way with no matching tag is removed.
            keep = true;
            break;
          }
        }

        if (!keep)
          idsOfWaysToRemove.Add(way.Id);
      }

      RemoveWays(idsOfWaysToRemove, removeOrphanedNodes);
      return idsOfWaysToRemove.Count;
    }

    /// <summary>
    /// Removes ways and optionally removes nodes for which ways are not used anymore.
    /// </summary>
    /// <param name="wayIds">Ways to remove.</param>
    /// <param name="removeOrphanedNodes">If true, nodes that are not used by any ways anymore
    /// will be removed as well.</param>
    public void RemoveWays(IEnumerable<long> wayIds, bool removeOrphanedNodes)
    {
      // Find nodes belonging to these ways
      HashSet<long> codeList = new HashSet<long>();

      // Node ids must be collected before the ways are removed, since afterwards the ways cannot
      // be looked up.
      if (removeOrphanedNodes)
      {
        foreach (long id in wayIds)
        {
          // Unknown way ids are ignored, both here and in the removal below.
          if (_ways.TryGetValue(id, out OsmWay way))
            codeList.UnionWith(way.Nodes);
        }
      }

      // Remove ways
      foreach (long id in wayIds)
        _ways.Remove(id);

      // Remove orphan nodes
      if (removeOrphanedNodes)
      {
        // This works because topologies have been updated
        codeList.ExceptWith(ReferencedNodes);

        // Only nodes of the removed ways are candidates. Nodes still used by a remaining way are
        // excluded above, and loose nodes are never touched here.
        foreach (var id in codeList)
          _nodes.Remove(id);
      }
    }
    #endregion

    #region Fields
    private readonly Dictionary<long, OsmNode> _nodes = new Dictionary<long, OsmNode>();
    private readonly Dictionary<long, OsmWay> _ways = new Dictionary<long, OsmWay>();
    #endregion
  }
}
