using System;
using System.Collections.Generic;
using System.Xml;
using Grasshopper2.Extensions;

namespace Grasshopper2.FileTypes.OpenStreetMap
{
  /// <summary>
  /// A name/value pair. Equality and ordering are ordinal and case-sensitive, while Matches treats
  /// this tag as a wildcard pattern.
  /// </summary>
  public class OsmTag
    : IComparable<OsmTag>, IEquatable<OsmTag>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="OsmTag"/> class.
    /// </summary>
    /// <param name="name">The tag's name, may be named 'K' in OSM documents.</param>
    /// <param name="value">The tag's value, may be named 'V' in OSM documents.</param>
    public OsmTag(string name, string value)
    {
      // Whitespace-only names are rejected as well. A null value becomes empty, so Value is never
      // null.
      if (string.IsNullOrWhiteSpace(name))
        throw (new ArgumentNullException("name"));
      if (value == null)
        value = string.Empty;

      Name = name;
      Value = value;
    }

    /// <summary>
    /// Parses an XmlNode into a list of OsmTags
    /// </summary>
    public static IEnumerable<OsmTag> ParseNode(XmlNode node, ValidateTagName validate)
    {
      if (node == null)
        return (null);

      List<OsmTag> list = null;
      XmlNodeList xmlList = node.SelectNodes("tag");
      if (xmlList != null)
      {
        list = new List<OsmTag>();
        foreach (XmlNode tag in xmlList)
        {
          if (tag.Attributes == null)
            continue;

          XmlNode name = tag.Attributes.GetNamedItem("k");
          XmlNode value = tag.Attributes.GetNamedItem("v");
          // A tag missing k or v, or whose name fails the validator, is skipped without error.
          if (name != null && value != null && validate(name.Value))
            list.Add(new OsmTag(name.Value, value.Value));
        }
      }

      // An empty result becomes null so owners can keep a null tag array and skip allocating one.
      if (list != null && list.Count == 0)
        return (null); // Return null so we can use (OsmTags == null) checks

      return (list);
    }

    public static implicit operator OsmTag(string description)
    {
      if (string.IsNullOrWhiteSpace(description))
        throw (new ArgumentNullException("description"));

      // "a=b=c" splits into three parts and is rejected, so values that contain '=' cannot be
      // given this way.
      var split = description.Split('=');
      if (split.Length != 2)
        throw (new ArgumentException("description does not match the tag format of 'A=B'."));

      return (new OsmTag(split[0].Trim(), split[1].Trim()));
    }


    /// <summary>
    /// Gets the name of this tag.
    /// In regular OSM documents, the name is normally named 'K'.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the value of this tag. Values are almost always strings.
    /// In regular OSM exports, the value is normally named 'V'.
    /// </summary>
    public string Value { get; }

    ///<summary>Returns the string representation of this tag.</summary>
    public override string ToString()
    {
      return (string.Format("{0}={1}", Name, Value));
    }

    public override int GetHashCode()
    {
      // The hash comes from "Name=Value", which agrees with the ordinal Equals below.
      return ToString().GetHashCode();
    }

    public override bool Equals(object obj)
    {
      OsmTag other = obj as OsmTag;
      if (other == null)
        return (false);// Not a tag, they cannot be equal
      return (Equals(other));
    }

    public bool Equals(OsmTag other)
    {
      // Avoid Null Exception
      if (other == null)
        return (false);

      // Names must match exactly
      if (!Name.Equals(other.Name, StringComparison.Ordinal))
        return (false);

      if (!Value.Equals(other.Value, StringComparison.Ordinal))
        return (false);

      return (true);
    }

    public int CompareTo(OsmTag other)
    {
      // Avoid Null Exception
      if (other == null)
        return (1);// This is always greater
      int cmp;

      // Sorts by name first, then by value. For example "amenity=cafe" comes before
      // "building=yes".
      cmp = string.CompareOrdinal(Name, other.Name);
      if (cmp != 0)
        return (cmp);

      cmp = string.CompareOrdinal(Value, other.Value);

      return (cmp);
    }

    public bool Matches(OsmTag other)
    {
      if (other == null)
        throw (new ArgumentNullException(nameof(other)));

      // This tag supplies the patterns and the other tag supplies the text, so the argument order
      // matters.
      if (!other.Name.WildcardMatch(Name))
        return (false);
      if (!other.Value.WildcardMatch(Value))
        return (false);

      return (true);
    }

    public bool Matches(IEnumerable<OsmTag> others)
    {
      if (others == null)
        throw (new ArgumentNullException(nameof(others)));

      foreach (OsmTag tag in others)
      {
        if (Matches(tag))
          return (true);
      }
      return (false);
    }
  }
}
