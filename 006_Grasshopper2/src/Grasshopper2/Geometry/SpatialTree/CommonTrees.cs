using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Geometry.SpatialTree
{
    /// <summary>
    /// Factory helpers that build spatial trees with a fixed coordinate mapping, so callers never
    /// pass a mapping delegate themselves.
    /// </summary>
    public static class CommonTrees
    {
        /// <summary>
        /// Creates a new spatial tree of colours with a standard RGB mapping.
        /// </summary>
        /// <param name="mapping">Mapping to use for this particular Colour tree.</param>
        /// <param name="palette">Palette of colours to start with.</param>
        /// <returns>A Colour spatial tree.</returns>
        public static SpatialTree<Color> ColourTree(ChannelMapping mapping, IEnumerable<Color> palette)
        {
            // A null palette is rejected rather than treated as empty, unlike Point3Tree which
            // accepts null.
            if (palette == null) throw new ArgumentNullException(nameof(palette));

            SpatialTree<Color> tree;
            // The mapping decides how a colour becomes a 3D coordinate, so the same palette gives
            // different nearest matches under each case.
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
                    // Any enum value without a case ends here, so a new ChannelMapping member
                    // needs a matching case added.
                    throw new ArgumentOutOfRangeException(string.Format("Unrecognised dither space: {0}", mapping));
            }

            // The mapping is fixed before any item is added, because coordinates are computed on
            // insertion.
            tree.AddRange(palette);
            return tree;
        }

        /// <summary>
        /// Creates a new spatial tree of points with a standard X3d, Y3d, Z3d mapping.
        /// </summary>
        /// <param name="initial">Points to add into the tree immediately, can be null.</param>
        /// <returns>A Point spatial tree.</returns>
        public static SpatialTree<Point3d> Point3Tree(IEnumerable<Point3d> initial = null)
        {
            SpatialTree<Point3d> tree = new SpatialTree<Point3d>(Xyz);
            // Null means start empty; the tree can be filled later.
            if (initial != null) tree.AddRange(initial);
            return tree;
        }
        /// <summary>
        /// Coordinate delegate for point trees: world X, Y and Z map straight to the tree axes.
        /// </summary>
        internal static void Xyz(Point3d point, out double x, out double y, out double z)
        {
            x = point.X;
            y = point.Y;
            z = point.Z;
        }
    }
}
