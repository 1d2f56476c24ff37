using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using VectorComponents.Distribution;

namespace VectorComponents
{
    /// <summary>Shared emitter for the two grouping components. Sets a point tree (metadata-preserving
    /// clones of each grouped point, tagged with an OpenColor Display.Colour meta-item so each group
    /// is shaded with its own colour) and a parallel index tree (recording each point's
    /// original position in <paramref name="cloud"/>, preserved as per-item metadata).</summary>
    internal static class PointGroupOutput
    {
        /// <summary>Default output layout: point tree at output 0, index tree at output 1.</summary>
        public static void Emit(IDataAccess access, Twig<Point3d> cloud, List<List<int>> groups, int pointOutputIndex = 0, int indexOutputIndex = 1)
        {
            // One point twig and one index twig per group, so the two output trees always have the
            // same branch count and order.
            var pointTwigs = new List<Twig<Point3d>>(groups.Count);
            var indexTwigs = new List<Twig<int>>(groups.Count);

            // Palette alternates Open Colour hues so neighbouring ranks differ strongly; gray comes last.
            OpenColor.Family[] families = { OpenColor.Family.Lime, OpenColor.Family.Teal, OpenColor.Family.Blue, OpenColor.Family.Violet, OpenColor.Family.Pink, OpenColor.Family.Orange, OpenColor.Family.Green, OpenColor.Family.Cyan, OpenColor.Family.Indigo, OpenColor.Family.Grape, OpenColor.Family.Red, OpenColor.Family.Yellow, OpenColor.Family.Gray };
            // Shade steps used once every hue has been taken; after 13 × 6 = 78 ranks the palette
            // repeats.
            int[] shadesByColourOrder = { 8, 4, 6, 3, 7, 5 };

            // Colour branches large-to-small: sort group indices by count descending, breaking ties by
            // original index so the hue assignment is deterministic across recomputes.
            var rankKeys = new int[groups.Count];
            var sortKeys = new double[groups.Count];
            for (int g = 0; g < groups.Count; g++)
            {
                // rankKeys starts as the identity so that after the paired sort it lists group
                // indices in colour-rank order.
                rankKeys[g] = g;
                // Negative count gives descending order under the ascending comparer. A small tie-breaker
                // (g epsilon) prevents unstable-sort swaps when two groups share a size.
                sortKeys[g] = -(groups[g].Count + g * 1e-6);
            }
            // Sorts rankKeys along with sortKeys. Sizes 3, 5, 3 give keys -3, -5, -3.000002, so
            // the rank order is group 1, then 2, then 0.
            Array.Sort(sortKeys, rankKeys);

            for (int gx = 0; gx < groups.Count; gx++)
            {
                var members = groups[gx];

                // Hue changes with every rank; the shade advances once all hues have been used.
                int rank = rankKeys.FirstIndexOf(gx);
                OpenColor.Family family = families[rank % families.Length];
                // Rank 14 with 13 families gives Teal at palette shade index 1, which is shade 4.
                int shade = shadesByColourOrder[(rank / families.Length) % shadesByColourOrder.Length];
                Color colour = OpenColor.Create(family, shade);
                // The colour tag is merged into each point's own metadata, so any other meta on
                // the point is kept.
                var tag = MetaData.Empty
                    + (StandardNames.Display.Colour, (MetaValue)colour);

                var pearPoints = new Pear<Point3d>[members.Count];
                var pearIndices = new Pear<int>[members.Count];
                for (int m = 0; m < members.Count; m++)
                {
                    int cloudIndex = members[m];
                    pearPoints[m] = cloud[cloudIndex].MergeMetaData(tag, MergeBehaviour.Overwrite);
                    // Pass the source point's meta through the index pear.
                    pearIndices[m] = Garden.Pear(cloudIndex, cloud.MetaAt(cloudIndex));
                }
                pointTwigs.Add(Garden.TwigFromPears(pearPoints));
                indexTwigs.Add(Garden.TwigFromPears(pearIndices));
            }

            // Branches come out in the order of the groups list, not in colour-rank order.
            access.SetTree(pointOutputIndex, Garden.TreeFromTwigs(pointTwigs));
            access.SetTree(indexOutputIndex, Garden.TreeFromTwigs(indexTwigs));
        }

        /// <summary>Emits the given indices and their points as flat twigs, without palette colouring.
        /// Each index keeps the metadata of its source point.</summary>
        public static void EmitFlat(IDataAccess access, Twig<Point3d> cloud, IReadOnlyList<int> indices, int pointOutputIndex, int indexOutputIndex)
        {
            var pearPoints = new Pear<Point3d>[indices.Count];
            var pearIndices = new Pear<int>[indices.Count];
            for (int i = 0; i < indices.Count; i++)
            {
                int cloudIndex = indices[i];
                // Points here keep their own metadata only; no palette colour is added.
                pearPoints[i] = cloud[cloudIndex];
                pearIndices[i] = Garden.Pear(cloudIndex, cloud.MetaAt(cloudIndex));
            }
            access.SetTwig(pointOutputIndex, Garden.TwigFromPears(pearPoints));
            access.SetTwig(indexOutputIndex, Garden.TwigFromPears(pearIndices));
        }
    }

    /// <summary>A point paired with its index in the source cloud.</summary>
    internal readonly struct TaggedPoint
    {
        public readonly Point3d P;
        public readonly int I;

        public TaggedPoint(Point3d p, int i)
        {
            P = p;
            I = i;
        }

        /// <summary>Extracts the coordinates of a tagged point.</summary>
        public static void Map(TaggedPoint p, out double x, out double y, out double z)
        {
            x = p.P.X;
            y = p.P.Y;
            z = p.P.Z;
        }
    }
}
