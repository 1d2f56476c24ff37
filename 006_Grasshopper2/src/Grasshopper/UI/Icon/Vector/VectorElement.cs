/*
 * Pairs one shape with its style and a rank, stores and restores them, passes state updates to
 * both, and turns them into an SVG path element.
 */
using Grasshopper.Extensions;
using Grasshopper.UI;
using GrasshopperIO;
using System;
using System.Xml;

namespace Grasshopper.UI.Icon.Vector;

/// <summary>
/// Represents a container for a 'VectorShape' object and its 'VectorStyle'.
/// </summary>
[IoId("00000000-d038-4e8d-bfa6-f51a5de6a1f7")]
public sealed class VectorElement : IStateDependent
{
  /// <summary>
  /// Without an explicit category, the rank is int.MinValue.
  /// </summary>
  public VectorElement(IShape shape, VectorStyle style)
    : this(shape, style, int.MinValue)
  { }
  public VectorElement(IShape shape, VectorStyle style, int category)
  {
    Shape = shape ?? throw new ArgumentNullException(nameof(shape));
    Style = style ?? throw new ArgumentNullException(nameof(style));

    Rank = category;
  }

  public VectorElement(IReader reader)
  {
    Shape = reader.Storable<IShape>("Shape");
    Style = reader.Storable<VectorStyle>("Style");

    Rank  = reader.Integer32("Rank");
  }
  public void Store(IWriter writer)
  {
    writer.Storable("Shape", Shape);
    writer.Storable("Style", Style);

    writer.Integer32("Rank", Rank);
  }

  /// <summary>
  /// Returns null when the shape has no path code, so callers can skip empty shapes; otherwise the
  /// style writes its attributes onto the path and is given the defs element as well.
  /// </summary>
  public XmlNode SvgNode(XmlDocument document, XmlElement defs)
  {
    var code = Shape.SvgPathCode;
    if (string.IsNullOrWhiteSpace(code))
      return null;

    var node = document.CreateElement("path");
    node.SetAttribute("d", code);

    Style.AppendToSvgElement(node, defs);

    return node;
  }
  public IShape Shape { get; }
  public VectorStyle Style { get; }
  public int Rank { get; }

  /// <summary>
  /// Updates the style before the shape; the cast requires the shape to implement IStateDependent.
  /// </summary>
  public void Update(string name, double value)
  {
    Style.Update(name, value);
    ((IStateDependent) Shape).Update(name, value);
  }
}
