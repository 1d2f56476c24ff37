/*
 * Groups points that fall into the same cube of a regular grid laid out in a plane's local frame,
 * without moving the points. Process reads the point twig, the cell size and an optional plane,
 * then converts each non-null point to plane coordinates. Each coordinate is divided by the cell
 * size and floored into an integer triple, and the point's leaf index is collected under that
 * triple. The resulting index lists go to PointGroupOutput.Emit, which builds the coloured point
 * tree and the parallel index tree.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using VectorComponents.Distribution;

namespace VectorComponents
{
    /// <summary>Bins points into cubical cells of edge length <c>Cell Size</c> without moving them — the
    /// grid only decides who shares a group. Each group is palette-tagged so the groups can be told apart.</summary>
    [IoId("00000000-c7a4-4f51-8d2b-9e3a6c1f0b48")]
    [Author("PaulK")]
    public sealed class PointGroupByGrid : Component
    {
        /// <summary>Constructs the component with its <see cref="Nomen"/> fields.</summary>
        public PointGroupByGrid()
            : base(new Nomen("Group By Grid", "Cluster points that fall into the same grid cell.", "Vector", "Point", 40, Rank.Normal))
        {
        }

        /// <summary>Serialization constructor.</summary>
        public PointGroupByGrid(IReader reader)
            : base(reader)
        {
        }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            var pointsIn = inputs.AddPoint("Points", "Pt", "Points to group.", Grasshopper2.Parameters.Access.Twig);
            // The default input is 200 points from PopulateRectangle.WhiteNoise over [-5, 5] in
            // both x and y.
            pointsIn.Set(PopulateRectangle.WhiteNoise(200, new Interval(-5, 5), new Interval(-5, 5)));
            var cellSizeIn = inputs.AddNumber("Cell Size", "Cs", "Side length of each grid cell. Points sharing a cell form a group.");
            cellSizeIn.Set(1.0);
            inputs.AddPlane("Plane", "Pl", "Optional plane the grid is aligned to. When omitted, the best-fit plane through the points is used.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Points in each group, one branch per group.", Grasshopper2.Parameters.Access.Tree);
            outputs.AddInteger("Indices", "Ix", "Indices of points in each group (relative to the input cloud), one branch per group.", Grasshopper2.Parameters.Access.Tree);
        }

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> pointsIn);
            access.GetItem(1, out double cellSize);
            access.RectifyNonNegative(ref cellSize, "cell size");

            if (pointsIn.ItemCount == 0)
            {
                return;
            }

            // A size of zero would make every division in the cell key infinite or NaN, so it is
            // refused with an error instead.
            if (cellSize <= 0)
            {
                access.AddError("Invalid Grid", "Grid cell size must be strictly positive.");
                return;
            }

            // Because of short-circuiting, a supplied plane is used as is. A plane is fitted to
            // the non-null points only when the input is missing, and the world XY plane is used
            // if that fit fails.
            if (!access.GetItem(2, out Plane plane) && Plane.FitPlaneToPoints(pointsIn.NonNullItems, out plane) != PlaneFitResult.Success)
            {
                plane = Plane.WorldXY;
            }

            // Bin points into cells in the grid plane's local frame.
            var cells = new Dictionary<(int, int, int), List<int>>();
            for (int i = 0; i < pointsIn.LeafCount; i++)
            {
                if (pointsIn.NullAt(i))
                {
                    continue;
                }

                var ptL = pointsIn.ItemAt(i);
                // A point that can't be remapped into plane space is left out of every group.
                if (!plane.RemapToPlaneSpace(ptL, out Point3d localPt))
                {
                    continue;
                }

                // Floor is used rather than truncation so that negative coordinates get their own
                // cells. With size 1, local (2.3, -0.4, 0.7) lands in (2, -1, 0), whereas
                // truncation would merge -0.4 and 0.4 into cell 0.
                var key = ((int)Math.Floor(localPt.X / cellSize), (int)Math.Floor(localPt.Y / cellSize), (int)Math.Floor(localPt.Z / cellSize));
                if (!cells.TryGetValue(key, out var list))
                {
                    list = new List<int>();
                    cells.Add(key, list);
                }

                // The list stores the leaf position i rather than the point, so Emit can look up
                // the point and its metadata again in the input twig.
                list.Add(i);
            }

            var groups = new List<List<int>>(cells.Values);
            PointGroupOutput.Emit(access, pointsIn, groups);
        }
    }
}
