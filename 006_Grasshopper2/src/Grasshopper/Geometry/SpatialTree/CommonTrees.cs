/*
 * Builds a spatial tree of palette colours, choosing the coordinate method it hands to the tree by
 * channel mapping, then filling the tree with every palette colour.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper.Geometry.SpatialTree
{
  public static class CommonTrees
  {
    public static SpatialTree<Color> ColourTree(ChannelMapping mapping, IEnumerable<Color> palette)
    {
      if (palette == null) throw new ArgumentNullException(nameof(palette));

      SpatialTree<Color> tree;
      // Each supported mapping picks one ColourExtensionMethods member for the tree's constructor.
      // Any other enum value throws, so a new mapping needs its own case here.
      switch (mapping)
      {
        case ChannelMapping.Rgb:
          tree = new SpatialTree<Color>(ColourExtensionMethods.Rgb_CubeStandard);
          break;
        case ChannelMapping.RgbGamma24:
          tree = new SpatialTree<Color>(ColourExtensionMethods.Rgb_CubeGamma);
          break;
        case ChannelMapping.RgbNonLinear:
          tree = new SpatialTree<Color>(ColourExtensionMethods.Rgb_CubeSquare);
          break;
        case ChannelMapping.HslCylindrical:
          tree = new SpatialTree<Color>(ColourExtensionMethods.Rgb_CylinderHsl);
          break;
        case ChannelMapping.HslSinusoidal:
          tree = new SpatialTree<Color>(ColourExtensionMethods.Rgb_Sinusoidal);
          break;
        default:
          throw new ArgumentOutOfRangeException($"Unrecognised dither space: {mapping}");
      }

      // Colours are added only once the tree and its mapping method exist.
      tree.AddRange(palette);

      return tree;
    }
  }
}
