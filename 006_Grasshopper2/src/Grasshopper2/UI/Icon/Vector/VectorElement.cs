using System.Xml;
using Grasshopper2.Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon.Vector {
  /// <summary>Represents an icon element, that is a shape with a line and fill style.</summary>
  [IoId("00000000-d038-4e8d-bfa6-f51a5de6a1f7")]
  public sealed class VectorElement : IStateDependent, IStorable {
    /// <summary>Creates a new element with no category.</summary>
    /// <param name="shape">Shape to draw.</param>
    /// <param name="style">Shape fill and edge style.</param>
    public VectorElement(IShape shape, VectorStyle style)
      : this(shape, style, VectorIcon.NullRank) { }

    /// <summary>Creates a new element with an associated category.</summary>
    /// <param name="shape">Shape to draw.</param>
    /// <param name="style">Shape fill and edge style.</param>
    /// <param name="category">Category index, used by <see cref="VectorIcon"/>.Show, .ShowOnly, and .Hide.</param>
    public VectorElement(IShape shape, VectorStyle style, int category) {
      // Both are required here. The reader constructor does not check them.
      Shape = shape ?? throw new System.ArgumentNullException(nameof(shape));
      Style = style ?? throw new System.ArgumentNullException(nameof(style));
      Rank = category;
    }

    /// <summary>Creates a new element from serialized data input.</summary>
    public VectorElement(IReader reader) {
      Shape = reader.Storable<IShape>("Shape");
      Style = reader.Storable<VectorStyle>("Style");
      Rank = reader.Integer32("Rank");
    }

    /// <summary>Serializes this element's data.</summary>
    public void Store(IWriter writer) {
      // These keys must match the ones read in the IReader constructor.
      writer.Storable("Shape", Shape);
      writer.Storable("Style", Style);
      writer.Integer32("Rank", Rank);
    }

    /// <summary>Build svg node representing this element.</summary>
    public XmlNode SvgNode(XmlDocument document, XmlElement defs) {
      // A shape with no path code yields a null node, and the caller decides what to write in its
      // place.
      var shape = Shape.SvgPathCode;
      if (string.IsNullOrWhiteSpace(shape))
        return null;
      var node = document.CreateElement("path");
      node.SetAttribute("d", shape);
      Style.AppendToSvgElement(node, defs);
      return node;
    }

    /// <summary>Gets the geometric shape of this icon, or null.</summary>
    public IShape Shape { get; }

    /// <summary>Gets the shape drawing style of this icon.</summary>
    public VectorStyle Style { get; }

    /// <summary>Gets the shape category index.</summary>
    public int Rank { get; }

    #region IStateDependent members

    /// <summary>
    /// Style is updated first. Shape must implement IStateDependent, or the cast throws
    /// InvalidCastException.
    /// </summary>
    public void Update(string name, double value) {
      Style.Update(name, value);
      ((IStateDependent)Shape).Update(name, value);
    }
    #endregion
  }
}
