/*
 * Parses an OSM way element into an immutable record: an id, an ordered list of node ids that
 * refer to nodes by their Id, and optional tags. It derives from these whether the way is closed,
 * whether it is an area and which entity it represents, and caches the entity. RemoveTags and
 * Merge build new instances through the private constructor instead of changing this one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Xml;
using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.FileTypes.OpenStreetMap
{
  public class OsmWay
  {
    /// <summary>
    /// Node ids are kept in path order. Parsing guarantees at least two, and Merge produces at
    /// least three, so the indexers in IsClosed, FirstNode and LastNode always have elements to
    /// read.
    /// </summary>
    readonly long[] _nodes;
    /// <summary>
    /// This is null when parsing finds no tags; TagCount and Tags treat null the same as empty.
    /// </summary>
    readonly OsmTag[] _tags;

    private OsmWay(long id, IEnumerable<long> nodes, IEnumerable<OsmTag> tags)
    {
      Id = id;
      _nodes = nodes.ToArray();

      if (tags != null)
        _tags = tags.ToArray();
    }

    public static OsmWay ParseXmlNode(XmlNode node, ValidateTagName validateTag)
    {
      if (!node.Name.Equals("way", StringComparison.OrdinalIgnoreCase))
        throw (new System.Xml.XmlException("Xml node is not named 'way'."));
      if (node.Attributes == null)
        throw (new XmlException("Xml node does not have any attributes"));

      long id = long.MinValue;

      // Only the first id attribute is used; a non-numeric value makes long.Parse throw.
      foreach (XmlAttribute att in node.Attributes)
      {
        if (att.Name.Equals("id", StringComparison.OrdinalIgnoreCase))
        {
          id = long.Parse(att.Value);
          break;
        }
      }

      // long.MinValue serves as the "not found" marker, so a literal id of that value is also
      // rejected.
      if (id == long.MinValue)
        throw (new XmlException("Xml node does not contain an id."));

      List<long> nodes = new List<long>();
      // Only nd children contribute, and an nd element without a ref attribute is skipped
      // silently.
      foreach (XmlNode nd in node.ChildNodes)
      {
        if (!nd.Name.Equals("nd", StringComparison.OrdinalIgnoreCase))
        {
          // Ignore non-nd, meta elements
        }
        else
        {
          if (nd.Attributes == null)
            continue;

          foreach (XmlAttribute att in nd.Attributes)
          {
            if (att.Name.Equals("ref", StringComparison.OrdinalIgnoreCase))
            {
              nodes.Add(long.Parse(att.Value));
              break;
            }
          }
        }
      }

      if (nodes.Count < 2)
        throw (new XmlException("Xml way entry contains fewer than 2 nodes."));

      OsmWay way = new OsmWay(id, nodes, OsmTag.ParseNode(node, validateTag));
      return (way);
    }

    /// <summary>
    /// Gets this way's unique Id.
    /// </summary>
    public long Id { get; }

    /// <summary>
    /// Public property to get whether the entry forms a closed way.
    /// </summary>
    public bool IsClosed
    {
      // A way is closed when its first and last node ids are equal, so a two-node way that repeats
      // one id counts as closed.
      get { return (_nodes[0] == _nodes[_nodes.Length - 1]); }
    }

    public bool IsArea
    {
      get
      {
        // A way is an area when any tag matches area=yes or leisure=park; a way with no tags is
        // never an area.
        OsmTag matchArea = new OsmTag("area", "yes");
        if (matchArea.Matches(Tags))
          return (true);

        OsmTag matchLeisurePark = new OsmTag("leisure", "park");
        if (matchLeisurePark.Matches(Tags))
          return (true);

        return (false);
      }
    }

    /// <summary>
    /// Gets the number of nodes attached to this way.
    /// </summary>
    public int NodeCount
    {
      get { return (_nodes.Length); }
    }

    /// <summary>
    /// Gets a collection of all the node identifiers attached to this way.
    /// </summary>
    public IEnumerable<long> Nodes
    {
      get
      {
        foreach (long id in _nodes)
          yield return (id);
      }
    }

    /// <summary>
    /// Gets the first node identifier.
    /// </summary>
    public long FirstNode
    {
      get { return (_nodes[0]); }
    }

    /// <summary>
    /// Gets the last node identifier.
    /// </summary>
    public long LastNode
    {
      get { return (_nodes[_nodes.Length - 1]); }
    }

    /// <summary>
    /// Gets the amount of tags attached to this instance.
    /// </summary>
    public int TagCount
    {
      get { return (_tags == null ? 0 : _tags.Length); }
    }

    /// <summary>
    /// Gets the collection of tags attached to this instance.
    /// </summary>
    public IEnumerable<OsmTag> Tags
    {
      get
      {
        if (_tags == null || _tags.Length == 0)
          yield break;

        foreach (OsmTag tag in _tags)
          yield return (tag);
      }
    }

    /// <summary>
    /// None marks "not yet computed". Results other than None are cached, but a natural=water way
    /// whose water tag fits none of the listed values stays None and is re-evaluated on each
    /// access.
    /// </summary>
    OsmEntity _entity;
    public OsmEntity Entity
    {
      get
      {
        if (_entity != OsmEntity.None)
          return (_entity);

        if (TagCount == 0)
          return (OsmEntity.None);

        // The first rule that matches wins, so the order sets precedence. For example, a way
        // tagged with both railway and highway becomes Rail.
        if (_tags.HasTagName("railway"))
          _entity = OsmEntity.Rail;
        else if (_tags.HasTagName("highway"))
          _entity = OsmEntity.Road;
        else if (_tags.HasTagName("barrier"))
          _entity = OsmEntity.Barrier;
        else if (_tags.HasTagName("building"))
          _entity = OsmEntity.Building;
        else if (_tags.HasTagName("boundary"))
          _entity = OsmEntity.Boundary;
        else if (_tags.HasTagName("waterway", "river"))
          _entity = OsmEntity.River;
        else if (_tags.HasTagName("waterway", "stream"))
          _entity = OsmEntity.River;
        else if (_tags.HasTagName("waterway", "canal"))
          _entity = OsmEntity.River;
        else if (_tags.HasTagName("natural", "water"))
        {
          if (_tags.HasTagName("water", "lake"))
            _entity = OsmEntity.Lake;
          else if (_tags.HasTagName("water", "pond"))
            _entity = OsmEntity.Lake;
          else if (_tags.HasTagName("water", "lagoon"))
            _entity = OsmEntity.Lake;
          else if (_tags.HasTagName("water", "reservoir"))
            _entity = OsmEntity.Lake;
          else if (_tags.HasTagName("water", "oxbow"))
            _entity = OsmEntity.Lake;
          else if (_tags.HasTagName("water", "reflecting_pool"))
            _entity = OsmEntity.Lake;
          else if (_tags.HasTagName("water", "moat"))
            _entity = OsmEntity.Lake;
          else if (_tags.HasTagName("water", "cove"))
            _entity = OsmEntity.Sea;
        }
        else if (_tags.HasTagName("place", "sea"))
          _entity = OsmEntity.Sea;
        else if (_tags.HasTagName("place", "ocean"))
          _entity = OsmEntity.Sea;
        else
          _entity = OsmEntity.Unknown;

        return (_entity);
      }
    }

    ///<summary>Returns the string representation of this node.</summary>
    public override string ToString()
    {
      return (string.Format("Way[{0}] NodeCount={1} Tags=({2})", Id, NodeCount, Tags.Format()));
    }

    /// <summary>
    /// Removes a collection of tags from this way.
    /// </summary>
    /// <param name="tags">Tags to remove.</param>
    /// <returns>A <see cref="OsmWay"/> with the new tag collection,
    /// or <b>this</b> OsmWay if no modifications were necessary.</returns>
    public OsmWay RemoveTags(IEnumerable<OsmTag> tags)
    {
      if (TagCount == 0)
        return (this);
      if (tags == null)
        return (this);

      // A tag is dropped if any of the given patterns matches it.
      List<OsmTag> keep = new List<OsmTag>(TagCount);
      foreach (OsmTag tag in _tags)
      {
        bool is_kept = true;

        foreach (OsmTag remove_tag in tags)
        {
          if (remove_tag.Matches(tag))
          {
            is_kept = false;
            break;
          }
        }

        if (is_kept)
          keep.Add(tag);
      }

      // Returning this unchanged lets callers use reference equality to tell that nothing was
      // removed.
      if (keep.Count == TagCount)
        return (this);

      return (new OsmWay(Id, _nodes, keep));
    }

    public static OsmWay Merge(OsmWay wayA, OsmWay wayB, bool includeATags, bool includeBTags)
    {
      long[] nodesA = wayA._nodes.Duplicate();
      long[] nodesB = wayB._nodes.Duplicate();

      // The branches orient both arrays so that A ends at the node where B starts. The ways must
      // share an endpoint, because the joint node is stored only once. For example, A = [1,2,3]
      // and B = [5,4,3] share a last node, so B is reversed to [3,4,5]. When A's first node equals
      // B's last, swapping the arrays puts B first.
      if (wayA.LastNode == wayB.LastNode)
        Array.Reverse(nodesB);
      else if (wayA.FirstNode == wayB.FirstNode)
        Array.Reverse(nodesA);
      else if (wayA.FirstNode == wayB.LastNode)
      {
        var nodes = nodesA;
        nodesA = nodesB;
        nodesB = nodes;
      }

      // The shared node is counted once: 3 + 3 - 1 = 5 slots for the example, giving [1,2,3,4,5].
      long[] joined = new long[nodesA.Length + nodesB.Length - 1];
      Array.Copy(nodesA, joined, nodesA.Length);
      // B is copied from A's last position, writing its first node over the equal final node of A.
      Array.Copy(nodesB, 0, joined, nodesA.Length - 1, nodesB.Length);

      // A's tags are added as they are. A tag from B is skipped when the list already holds one
      // with the same name, so A wins on name conflicts. With both flags false, the merged way has
      // no tags.
      List<OsmTag> tags = new List<OsmTag>();
      if (includeATags)
        tags.AddRange(wayA.Tags);
      if (includeBTags)
      {
        foreach (var tag in wayB.Tags)
        {
          if (!tags.HasTagName(tag.Name))
            tags.Add(tag);
        }
      }

      // The merged way always takes wayA's Id, even when the swap placed B's nodes first.
      OsmWay joinedWay = new OsmWay(wayA.Id, joined, tags);
      return (joinedWay);
    }
  }
}
