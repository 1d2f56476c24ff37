using System;
using System.Xml;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Represents styling information for a vector shape. Styling elements, if they're not null, are responsive to
  /// <see cref="IconState"/> value changes.
  /// </summary>
  [IoId("00000000-e283-44d5-8989-24507ac33d90")]
  public sealed class VectorStyle : IStateDependent, IStorable
  {
    /// <summary>
    /// Construct a new style definition out of its three components.
    /// </summary>
    /// <param name="fill">Type of filling to draw</param>
    /// <param name="edge">Type of edge lines to draw.</param>
    /// <param name="order">When both a fill and an edge are specified, the order in which they are to be drawn.</param>
    public VectorStyle(Fill fill, Edge edge, FillEdgeOrder order)
    {
      Fill = fill;
      Edge = edge;
      Order = order;
    }

    public VectorStyle(IReader reader)
    {
      Fill = reader.Storable<Fill>(nameof(Fill));
      Edge = reader.Storable<Edge>(nameof(Edge));
      Order = (FillEdgeOrder)reader.Integer32(nameof(Order));
    }

    public void Store(IWriter writer)
    {
      // Null parts are not written, so a stored style can be read back with either part missing.
      if (Fill != null)
        writer.Storable(nameof(Fill), Fill);

      if (Edge != null)
        writer.Storable(nameof(Edge), Edge);

      writer.Integer32(nameof(Order), (int)Order);
    }

    public void AppendToSvgElement(XmlElement node, XmlElement defs)
    {
      if (Fill is FlatFill flatFill)
        node.SetColour(flatFill.Colour, "fill");
      else if (Fill is LinearFill linearFill)
      {
        var fillName = UniqueName("linear");
        node.SetRef("fill", fillName);
        var fill = node.OwnerDocument.CreateElement("linearGradient");
        fill.SetAttribute("id", fillName);
        fill.SetAttribute("gradientUnits", "userSpaceOnUse");
        fill.SetPoint(linearFill.P0, "x1", "y1");
        fill.SetPoint(linearFill.P1, "x2", "y2");
        var stop0 = node.OwnerDocument.CreateElement("stop");
        stop0.SetAttribute("offset", "0%");
        stop0.SetAttribute("style", linearFill.C0.ToCssValues("stop-color", "stop-opacity"));
        var stop1 = node.OwnerDocument.CreateElement("stop");
        stop1.SetAttribute("offset", "100%");
        stop1.SetAttribute("style", linearFill.C1.ToCssValues("stop-color", "stop-opacity"));
        fill.AppendChild(stop0);
        fill.AppendChild(stop1);
        defs.AppendChild(fill);
      }
      else if (Fill is RadialFill radialFill)
      {
        var fillName = UniqueName("radial");
        node.SetRef("fill", fillName);
        var fill = node.OwnerDocument.CreateElement("radialGradient");
        fill.SetAttribute("id", fillName);
        fill.SetAttribute("gradientUnits", "userSpaceOnUse");
        fill.SetPoint(radialFill.P, "cx", "cy");
        fill.SetNumber(radialFill.R, "r");
        var stop0 = node.OwnerDocument.CreateElement("stop");
        stop0.SetAttribute("offset", "0%");
        stop0.SetAttribute("style", radialFill.C0.ToCssValues("stop-color", "stop-opacity"));
        var stop1 = node.OwnerDocument.CreateElement("stop");
        stop1.SetAttribute("offset", "100%");
        stop1.SetAttribute("style", radialFill.C1.ToCssValues("stop-color", "stop-opacity"));
        fill.AppendChild(stop0);
        fill.AppendChild(stop1);
        defs.AppendChild(fill);
      }

      if (Edge is FlatEdge flatEdge)
      {
        node.SetColour(flatEdge.C, "stroke");
        node.SetNumber(flatEdge.W, "stroke-width");
        node.SetFlag(flatEdge.Lc, "stroke-linecap");
        node.SetFlag(flatEdge.Lj, "stroke-linejoin");
      }

      // SVG paints the fill first by default; paint-order is only needed when the edge must go
      // underneath.
      if (Fill != null && Edge != null && Order == FillEdgeOrder.EdgeFirst)
        node.SetAttribute("paint-order", "stroke fill");
    }

    private static string UniqueName(string prefix)
    {
      // We need a unique string for SVG references.
      var unique = Guid.NewGuid().ToString().Replace("-", string.Empty);
      return prefix + unique.Substring(0, 12);
    }

    #region Inputs and Outputs

    /// <summary>
    /// Gets the type of filling to draw.
    /// </summary>
    public Fill Fill { get; }

    /// <summary>
    /// Gets the type of edge lines to draw.
    /// </summary>
    public Edge Edge { get; }

    /// <summary>
    /// Gets the order in which fill and edge are drawn.
    /// </summary>
    public FillEdgeOrder Order { get; }

    #endregion

    #region IStateDependent Implementation

    public void Update(string name, double value)
    {
      // Either part may be null, which means that part is not drawn.
      Fill?.Update(name, value);
      Edge?.Update(name, value);
    }

    #endregion

    internal string[] UsingStatements(string builderName)
    {
      var count = 0;
      // At most three statements, one each for fill, edge and order; the array is trimmed to the
      // number actually used.
      var strings = new string[3];

      if (Fill != null)
        strings[count++] = $"using ({builderName}.{"WithFill"}({Fill.Constructor}))";

      if (Edge != null)
        strings[count++] = $"using ({builderName}.{"WithEdge"}({Edge.Constructor}))";

      // Matches the SVG rule: the order is only written when it changes the default and both parts
      // are present.
      if (Fill != null && Edge != null && Order == FillEdgeOrder.EdgeFirst)
        strings[count++] = $"using ({builderName}.{"WithOrder"}({nameof(FillEdgeOrder)}.{Order}))";

      Array.Resize(ref strings, count);

      return strings;
    }
  }
}
