using System;

using GrasshopperIO;

using Eto.Drawing;

namespace Grasshopper2.UI.Icon.Vector
{
  /// <summary>
  /// A container of surface style components.
  /// This structure contains a combination of <see cref="Fill"/>/<see cref="EdgeStyle"/> and colour/rendering <see cref="FillEdgeOrder"/>.
  /// </summary>
  [IoId("00000000-e283-44d5-8989-24507ac33d90")]
  public sealed class VectorStyle : IStateDependent, IStorable
  {
    /// <summary>
    /// Initialize a new instance.
    /// </summary>
    /// <param name="fill">Surface fill style. This value can be null.</param>
    /// <param name="edge">Edge colour and width. This value can be null.</param>
    /// <param name="order">Fill and edge drawing order.</param>
    public VectorStyle(Fill fill, Edge edge, FillEdgeOrder order)
    {
      Fill = fill;
      Edge = edge;
      Order = order;
    }

    #region Io

    /// <summary>
    /// Fill and Edge may be missing in storage because Store writes them only when non-null.
    /// </summary>
    public VectorStyle(IReader reader)
    {
      Fill = reader.Storable<Fill>(nameof(Fill));
      Edge = reader.Storable<Edge>(nameof(Edge));
      // Order is stored as its integer value, so reordering FillEdgeOrder members changes what
      // stored files mean.
      Order = (FillEdgeOrder)(reader.Integer32(nameof(Order)));
    }

    public void Store(IWriter writer)
    {
      if (Fill != null) { writer.Storable(nameof(Fill), Fill); }
      if (Edge != null) { writer.Storable(nameof(Edge), Edge); }
      writer.Integer32(nameof(Order), (int)(Order));
    }

    #endregion Io 

    public void AppendToSvgElement
    (
      System.Xml.XmlElement node,
      System.Xml.XmlElement defs
    )
    {
      // A null or unrecognised fill leaves the node's fill attribute untouched.
      switch (this.Fill)
      {
        case FlatFill img:
        {
          node.SetColour(img.Colour, "fill");
          break;
        }
        case LinearFill img:
        {
          // Each export gets a fresh id so gradients in one document never collide.
          var id = UniqueName("linear");
          node.SetRef("fill", id);
          var gradient = node.OwnerDocument.CreateElement("linearGradient");
          gradient.SetAttribute("id", id);
          // userSpaceOnUse puts the gradient points in icon coordinates rather than shape-relative
          // fractions.
          gradient.SetAttribute("gradientUnits", "userSpaceOnUse");
          gradient.SetPoint(img.P0, "x1", "y1");
          gradient.SetPoint(img.P1, "x2", "y2");
          var stop0 = node.OwnerDocument.CreateElement("stop"); // for colour 0
          stop0.SetAttribute("offset", "0%");
          stop0.SetAttribute("style", img.C0.ToCssValues("stop-color", "stop-opacity"));
          var stop1 = node.OwnerDocument.CreateElement("stop"); // for colour 1
          stop1.SetAttribute("offset", "100%");
          stop1.SetAttribute("style", img.C1.ToCssValues("stop-color", "stop-opacity"));
          gradient.AppendChild(stop0);
          gradient.AppendChild(stop1);
          defs.AppendChild(gradient);
          break;
        }
        case RadialFill img:
        {
          var id = UniqueName("radial");
          node.SetRef("fill", id);
          var gradient = node.OwnerDocument.CreateElement("radialGradient");
          gradient.SetAttribute("id", id);
          gradient.SetAttribute("gradientUnits", "userSpaceOnUse");
          gradient.SetPoint(img.P, "cx", "cy");
          gradient.SetNumber(img.R, "r");
          var stop0 = node.OwnerDocument.CreateElement("stop"); // for colour 0
          stop0.SetAttribute("offset", "0%");
          stop0.SetAttribute("style", img.C0.ToCssValues("stop-color", "stop-opacity"));
          var stop1 = node.OwnerDocument.CreateElement("stop"); // for colour 1
          stop1.SetAttribute("offset", "100%");
          stop1.SetAttribute("style", img.C1.ToCssValues("stop-color", "stop-opacity"));
          gradient.AppendChild(stop0);
          gradient.AppendChild(stop1);
          defs.AppendChild(gradient);
          break;
        }
      }

      // Only FlatEdge is emitted; other edge kinds write no stroke attributes.
      switch (this.Edge)
      {
        case FlatEdge edge:
        {
          node.SetColour(edge.C, "stroke");
          node.SetNumber(edge.W, "stroke-width");
          node.SetFlag(edge.Lc, "stroke-linecap");
          node.SetFlag(edge.Lj, "stroke-linejoin");
          break;
        }
      }

      // paint-order is only needed when both fill and edge exist and the stroke must go under the
      // fill.
      if (this.Fill != null && this.Edge != null && this.Order == FillEdgeOrder.EdgeFirst)
      {
        node.SetAttribute("paint-order", "stroke fill");
      }
    }

    private static string UniqueName(string prefix)
    {
      // 12 hex digits of a random GUID, e.g. "linear3f2a9c0b1d4e".
      var guid = Guid.NewGuid().ToString().Replace("-", string.Empty);
      return prefix + guid.Substring(0, 12);
    }

    /// <summary>
    /// Component of the vector icon that describes the display of the enclosed region.
    /// </summary>
    public Fill Fill { get; }

    /// <summary>
    /// Component of the vector icon that describes the colour and thickness of the region edges.
    /// </summary>
    public Edge Edge { get; }

    /// <summary>
    /// Drawing ordering for fill and edges.
    /// </summary>
    public FillEdgeOrder Order { get; }

    /// <summary>
    /// Update baked vector icon styles.
    /// </summary>
    public void Update(string name, double value)
    {
      // Forwards the update to whichever components are present.
      Fill?.Update(name, value);
      Edge?.Update(name, value);
    }
  }
}
