using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Globalization;
using System.Xml;
using System;
using Rhino.Geometry;

namespace Grasshopper2.FileTypes.OpenStreetMap
{
  /// <summary>
  /// An immutable map node: moving it or removing tags returns a new instance that shares the same
  /// id.
  /// </summary>
  public class OsmNode
  {
    readonly OsmTag[] _tags;

    private OsmNode(long id, Point3d point, IEnumerable<OsmTag> tags)
    {
      Id = id;
      Point = point;

      // A null tag set stays null, which TagCount and Tags treat as zero tags. OsmTag.ParseNode
      // returns null when no tag is kept.
      if (tags != null)
        _tags = tags.ToArray();
    }

    public static OsmNode ParseXmlNode(XmlNode node, ValidateTagName validateTag)
    {

      if (!node.Name.Equals("node", StringComparison.OrdinalIgnoreCase))
        throw (new System.Xml.XmlException("Xml node is not named 'node'."));

      if (node.Attributes == null)
        throw (new XmlException("Xml node does not have any attributes"));

      // long.MinValue and NaN act as "not seen" markers, so a missing id, lon or lat can be told
      // apart from a parsed value of zero.
      long id = long.MinValue;
      double lon = Double.NaN;
      double lat = Double.NaN;
      // Elevation is optional and defaults to zero. ToString then leaves out the metres part.
      double ele = 0;

      foreach (XmlAttribute att in node.Attributes)
      {
        if (att.Name.Equals("id", StringComparison.OrdinalIgnoreCase))
          id = long.Parse(att.Value);
        else if (att.Name.Equals("lon", StringComparison.OrdinalIgnoreCase))
          lon = Double.Parse(att.Value, NumberFormatInfo.InvariantInfo);
        else if (att.Name.Equals("lat", StringComparison.OrdinalIgnoreCase))
          lat = Double.Parse(att.Value, NumberFormatInfo.InvariantInfo);
        else if (att.Name.Equals("ele", StringComparison.OrdinalIgnoreCase))
          ele = Double.Parse(att.Value, NumberFormatInfo.InvariantInfo);
      }

      if (id == long.MinValue)
        throw (new XmlException("Xml node does not contain an id."));
      if (Double.IsNaN(lon) || Double.IsNaN(lat))
        throw (new XmlException("Xml node does not contain latitude and longitude values."));

      // Longitude goes to X and latitude to Y, with no projection, so the units are degrees.
      Point3d pt = new Point3d(lon, lat, ele);
      return (new OsmNode(id, pt, OsmTag.ParseNode(node, validateTag)));
    }

    /// <summary>
    /// Gets the node's location.
    /// </summary>
    public Point3d Point { get; }

    /// <summary>
    /// Gets the node's Id. Must be unique in a map.
    /// </summary>
    public long Id { get; }

    ///<summary>Returns the string representation of this node.</summary>
    public override string ToString()
    {
      string pt;
      // Seven decimals of a degree is roughly centimetre precision. For example 4.8951234,
      // 52.3702157.
      if (Point.Z == 0)
        pt = string.Format("{0:0.0000000}, {1:0.0000000}", Point.X, Point.Y);
      else
        pt = string.Format("{0:0.0000000}, {1:0.0000000} ({2:0}m)", Point.X, Point.Y, Point.Z);

      if (TagCount == 0)
      {
        return string.Format(
          "Node[{0}] Point={1}",
          Id, pt);
      }

      return string.Format(
        "Node[{0}] Point={1} Tags=({2})",
        Id, pt,
        Tags.Format());
    }

    /// <summary>
    /// The hash uses only Id, while Equals is not overridden, so two nodes with the same id hash
    /// the same but are still unequal.
    /// </summary>
    public override int GetHashCode()
    {
      return Id.GetHashCode();
    }

    ///<summary>
    /// Moves a node an amount along a vector, leaving the original node intact.
    /// </summary>
    public OsmNode Move(Vector3d motion)
    {
      // The tag array is shared, not copied. This is fine because neither instance ever changes
      // it.
      return new OsmNode(Id, Point + motion, _tags);
    }

    ///<summary>
    /// Moves a node to a new location, leaving the original node intact.
    /// </summary>
    public OsmNode Move(Point3d position)
    {
      return new OsmNode(Id, position, _tags);
    }

    /// <summary>
    /// Removes a collection of tags from this node.
    /// </summary>
    /// <param name="tags">Tags to remove.</param>
    /// <returns>A <see cref="OsmNode"/> with the new tag collection,
    /// or <b>this</b> OsmNode if no modifications were necessary.</returns>
    public OsmNode RemoveTags(IEnumerable<OsmTag> tags)
    {
      if (TagCount == 0)
        return (this);
      if (tags == null)
        return (this);

      List<OsmTag> keep = new List<OsmTag>(TagCount);
      foreach(OsmTag tag in _tags)
      {
        bool is_kept = true;

        foreach(OsmTag remove_tag in tags)
        {
          // Each filter tag is tested as a wildcard pattern against this node's tag, so one entry
          // such as "name=*" can remove several tags.
          if(remove_tag.Matches(tag))
          {
            is_kept = false;
            break;
          }
        }

        if (is_kept)
          keep.Add(tag);
      }

      // Nothing matched, so the existing instance is returned and callers can compare references
      // to detect a change.
      if (keep.Count == TagCount)
        return (this);

      return (new OsmNode(Id, Point, keep));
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
  }
}
