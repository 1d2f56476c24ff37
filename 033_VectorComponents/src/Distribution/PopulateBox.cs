/*
 * Fills a box's volume with a requested number of points using one of several sampling patterns:
 * random noise, relaxed noise, a Van der Corput sequence, or hexagonal and body-centred cubic
 * lattices. Process checks the box and count, rebases the box at a corner, reads its three domains
 * as increasing intervals and hands them to the chosen generator. The generators work in those
 * plain axis-aligned intervals. The sequence generator oversamples and the lattices shrink their
 * spacing until they hold enough points, then a dilation helper reduces the set to the count.
 * Process then maps each point onto the box plane with one transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace VectorComponents.Distribution
{
    /// <summary>
    /// Component that takes a box, a point count and a NoiseType3D choice, and outputs one twig of
    /// points. The distribution methods are static and internal, so other code in the assembly can
    /// call them without a component instance.
    /// </summary>
    [GrasshopperIO.IoId("00000000-4fa8-4a85-8841-062d5c1f4a0d")]
    [Grasshopper2.Author("EvvaLia")]
    public sealed class PopulateBox : Component
    {
        public PopulateBox() : base
        (
            new Nomen("Populate Box",
            "Generate a three-dimensional distribution of points within the volume of a box using different sampling algorithms.", "Vector", "Spread")
        )
        { }

        public PopulateBox(GrasshopperIO.IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs
              .AddBox("Box", "Bx", "Distribution boundary.", Access.Item, Requirement.MustExist)
              .Set(new Box(Plane.WorldXY, new Interval(-10, 10), new Interval(-10, 10), new Interval(-10, 10)));
            // Makes the box input draw in the viewport, so the volume being filled is visible.
            inputs[0].Display = Grasshopper2.Doc.ObjectDisplay.Visible;

            // The UiInteger only configures the slider; a wired count still passes through the
            // rectification and checks in Process.
            inputs.AddInteger
            (
              "Count", "Ct", "The number of points to generate.",
              new UiInteger(500, 1, 1000), Access.Item, Requirement.MustExist
            );

            inputs.AddEnum(
                "Algorithm", "Al", "Algorithm used to determine point set distribution",
                NoiseType3D.BodyCenteredCubic, Access.Item, Requirement.MustExist
            );
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Point distribution within the box.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // Collect inputs.
            access.GetItem(DataId.P0, out Box box);
            access.GetItem(DataId.P1, out int count);
            access.GetItem(DataId.P2, out NoiseType3D algorithm);

            // The count is passed by reference so it can be corrected in place; the <= 0 test
            // below still catches anything left non-positive.
            access.RectifyNonNegative(ref count, "count");

            if (!box.IsValid)
            {
                access.AddError("Invalid region.", "The region must be a valid box.");
                return;
            }

            // A zero count gives an empty twig instead of an error, so the output still carries a
            // branch.
            if (count <= 0)
            {
                access.SetTwig(DataId.P0, Garden.TwigEmpty<Point3d>());
                return;
            }

            // Calculations assume a world-aligned box, with one corner at the origin.
            box.RepositionBasePlane(box.PointAt(0, 0, 0));

            // Transform the World XY plane to our local box coordinates.
            Plane anchor = box.Plane;
            // Generators build points in plain world coordinates from the intervals read below,
            // and the loop after the switch applies this same xform to carry them onto the box
            // plane, whose origin now sits at the box corner.
            Transform xform = Transform.PlaneToPlane(Plane.WorldXY, anchor);

            // Calculations assume a world-aligned box.
            box.Transform(xform);

            // Retrieve the X, Y, Z domains of our aligned box.
            Interval xDomain = box.X;
            // Generators treat T0 as the lower bound and T1 as the upper, in their T0 + offset
            // placements and T1 cut-offs. A decreasing interval would give reversed ranges or an
            // empty lattice.
            xDomain.MakeIncreasing();

            Interval yDomain = box.Y;
            yDomain.MakeIncreasing();

            Interval zDomain = box.Z;
            zDomain.MakeIncreasing();

            Point3d[] points;
            // The two blue variants differ only in relaxation passes (2 versus 20), and the three
            // hexagonal variants differ only in layer stacking (1, 2 or 3).
            switch (algorithm)
            {
                case NoiseType3D.WhiteNoise:
                    points = WhiteNoise(count, xDomain, yDomain, zDomain);
                    break;
                case NoiseType3D.CalamineBlue:
                    points = LightBlueNoise(count, xDomain, yDomain, zDomain, 2);
                    break;
                case NoiseType3D.MazarineBlue:
                    points = LightBlueNoise(count, xDomain, yDomain, zDomain, 20);
                    break;
                case NoiseType3D.VanDerCorput:
                    points = VanDerCorputNoise(count, xDomain, yDomain, zDomain);
                    break;
                case NoiseType3D.Hexagonal1:
                    points = HexagonalHarmony(count, xDomain, yDomain, zDomain, 1);
                    break;
                case NoiseType3D.Hexagonal2:
                    points = HexagonalHarmony(count, xDomain, yDomain, zDomain, 2);
                    break;
                case NoiseType3D.Hexagonal3:
                    points = HexagonalHarmony(count, xDomain, yDomain, zDomain, 3);
                    break;
                case NoiseType3D.BodyCenteredCubic:
                    points = BCCHarmony(count, xDomain, yDomain, zDomain);
                    break;
                // An enum value outside the listed cases reports an error and leaves the output
                // unset.
                default:
                    access.AddError("Invalid Algorithm", $"There is no noise algorthm associated with {algorithm}.");
                    return;
            }

            // Transform points back to the box's base plane.
            for (int i = 0; i < points.Length; i++)
                points[i].Transform(xform);

            access.SetTwig(DataId.P0, points);
        }

        #region distributions

        /// <summary>
        /// Uniform random points, drawing each coordinate independently over its interval. x comes
        /// from the default engine, and y then z come from one second engine built with the default
        /// algorithm and the argument 7, so z continues the stream that filled y. Point i takes the
        /// i-th value of each array.
        /// </summary>
        internal static Point3d[] WhiteNoise(int count, Interval xDomain, Interval yDomain, Interval zDomain)
        {
            Random xRandom = Grasshopper2.Types.Random.RandomEngine.Default.CreateInstance();
            Random yzRandom = new Grasshopper2.Types.Random.RandomEngine(Grasshopper2.Types.Random.RandomEngine.Default.Algorithm, 7).CreateInstance();

            double[] xPositions = xRandom.CreateDoubleArray(count, xDomain.T0, xDomain.T1);
            double[] yPositions = yzRandom.CreateDoubleArray(count, yDomain.T0, yDomain.T1);
            double[] zPositions = yzRandom.CreateDoubleArray(count, zDomain.T0, zDomain.T1);

            Point3d[] points = new Point3d[count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i].X = xPositions[i];
                points[i].Y = yPositions[i];
                points[i].Z = zPositions[i];
            }

            return points;
        }

        /// <summary>
        /// Builds white noise the same way as WhiteNoise, then runs RelaxPoints the given number of
        /// times with a limit factor of 0.5. More passes push the points toward more even spacing
        /// while keeping them inside the domains.
        /// </summary>
        internal static Point3d[] LightBlueNoise(int count, Interval xDomain, Interval yDomain, Interval zDomain, int iterations)
        {
            Random xRandom = Grasshopper2.Types.Random.RandomEngine.Default.CreateInstance();
            Random yzRandom = new Grasshopper2.Types.Random.RandomEngine(Grasshopper2.Types.Random.RandomEngine.Default.Algorithm, 7).CreateInstance();

            double[] xPositions = xRandom.CreateDoubleArray(count, xDomain.T0, xDomain.T1);
            double[] yPositions = yzRandom.CreateDoubleArray(count, yDomain.T0, yDomain.T1);
            double[] zPositions = yzRandom.CreateDoubleArray(count, zDomain.T0, zDomain.T1);

            Point3d[] points = new Point3d[count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i].X = xPositions[i];
                points[i].Y = yPositions[i];
                points[i].Z = zPositions[i];
            }

            for (int iteration = 0; iteration < iterations; iteration++)
                RelaxPoints(points, xDomain, yDomain, zDomain, 0.5);

            return points;
        }

        /// <summary>
        /// Oversamples a noise distribution over the box and reduces it to count. The request
        /// starts at count × 1.25 + 25 (500 gives 650). While fewer than count points come back, it
        /// grows by the larger of 25% or 25 points and is generated again.
        /// </summary>
        internal static Point3d[] BlueNoise(int count, Interval xDomain, Interval yDomain, Interval zDomain, bool useOrderedThreshold)
        {
            int adjusted = (int)(count * 1.25) + 25;
            Point3d[] spherePoints;

            while (true)
            {
                spherePoints = Point3d.CreateNoiseDistribution3D(adjusted, useOrderedThreshold, xDomain.T0, yDomain.T0, zDomain.T0, xDomain.T1, yDomain.T1, zDomain.T1);

                if (spherePoints.Length >= count)
                    break;

                adjusted = (int)Math.Max(adjusted * 1.25, adjusted + 25);
            }

            // Reduces the set to count with the rectangle helper, which receives only the x and y
            // domains and a base point at the x/y minimum.
            PseudoRandom.DilatePointsWithinRectangle
            (
              ref spherePoints, count, xDomain, yDomain,
              new Point3d(xDomain.T0, yDomain.T0, 0)
            );

            return spherePoints;
        }

        /// <summary>
        /// Fills a cube whose side is the box's longest edge with a 3D Van der Corput sequence,
        /// then lets DilatePointsWithinBox reduce it to count. Because the cube is larger than the
        /// box, the request is scaled by cube volume over box volume. A 20 × 10 × 10 box has
        /// maxLength 20 and cubeFactor 8000 / 2000 = 4, so count 500 asks for 2002 samples.
        /// </summary>
        internal static Point3d[] VanDerCorputNoise(int count, Interval xDomain, Interval yDomain, Interval zDomain)
        {
            double maxLength = Math.Max(Math.Max(xDomain.Length, yDomain.Length), zDomain.Length);
            var boxVolume = xDomain.Length * yDomain.Length * zDomain.Length;

            double cubeFactor = Math.Pow(maxLength, 3) / boxVolume;
            int adjusted = (int)(count * cubeFactor) + 2;

            PseudoRandom.VanDerCorputUnitCube(adjusted, out double[] x, out double[] y, out double[] z);

            Point3d[] points = new Point3d[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                // Unit-cube samples are scaled by maxLength and offset from the minimum corner.
                // The cube therefore shares that corner with the box and extends past it along the
                // shorter edges.
                points[i] = new Point3d
                (
                    xDomain.T0 + (maxLength * x[i]),
                    yDomain.T0 + (maxLength * y[i]),
                    zDomain.T0 + (maxLength * z[i])
                );
            }

            PseudoRandom.DilatePointsWithinBox
            (
              ref points, count, xDomain, yDomain, zDomain,
              new Point3d(xDomain.T0, yDomain.T0, zDomain.T0)
            );

            return points;
        }

        /// <summary>
        /// Builds a layered hexagonal lattice in the box, shrinking its spacing until it holds at
        /// least count points, then reduces it to count. stacking sets how successive layers are
        /// offset: 1 stacks them directly, 2 alternates two positions and 3 cycles through three;
        /// any other value behaves like 1.
        /// </summary>
        internal static Point3d[] HexagonalHarmony(int count, Interval xDomain, Interval yDomain, Interval zDomain, int stacking = 2)
        {
            int adjusted = (int)(count * 1.25) + 25;
            // Each lattice cell spans 1.5·step × √3·step × √2·step = 1.5·√6·step³, so this step
            // makes the box hold about adjusted cells. For a 20-unit cube and count 500, adjusted
            // is 650 and step is about 1.50.
            double step = Math.Pow(xDomain.Length * yDomain.Length * zDomain.Length / (adjusted * 1.5 * Math.Sqrt(6)), 0.33333333333333333);

            Point3d[] points;
            while (true)
            {
                double dx = 1.5 * step;
                double dy = Math.Sqrt(3) * step;
                double dz = Math.Sqrt(2) * step;

                // The loop bounds include two extra steps, so rows shifted by an offset or ending
                // in a partial cell are still reached. The array is sized to the full bound, and
                // the T1 checks end each loop once it leaves the box.
                int nx = (int)(xDomain.Length / dx) + 2;
                int ny = (int)(yDomain.Length / dy) + 2;
                int nz = (int)(zDomain.Length / dz) + 2;

                points = new Point3d[nx * ny * nz];

                int count2 = 0;
                for (int k = 0; k < nz; k++)
                {
                    double z = zDomain.T0 + (k * dz);
                    // Coordinates only grow with the index, so the first one past T1 ends the
                    // loop.
                    if (z > zDomain.T1)
                        break;

                    double kx;
                    double ky;
                    switch (stacking)
                    {
                        case 2:
                            // Odd layers shift by a third of dx and half of dy, giving two
                            // alternating layer positions.
                            kx = k % 2 != 0 ? dx / 3 : 0;
                            ky = k % 2 != 0 ? dy * 0.5 : 0;
                            break;

                        case 3:
                            // Layer k shifts by (k mod 3) thirds of a cell: layers 0, 1 and 2 move
                            // by 0, 1/3 and 2/3 of dx and dy, and then the pattern repeats.
                            int kr = k % 3;
                            kx = kr * dx / 3;
                            ky = kr * dy / 3;
                            break;

                        case 1:
                        default:
                            kx = 0;
                            ky = 0;
                            break;
                    }

                    for (int i = 0; i < nx; i++)
                    {
                        double x = xDomain.T0 + (i * dx) + kx;
                        if (x > xDomain.T1)
                            break;

                        // Odd columns shift half a row in y, forming the hexagonal pattern within
                        // a layer.
                        double iy = i % 2 != 0 ? dy * 0.5 : 0;

                        for (int j = 0; j < ny; j++)
                        {
                            double y = yDomain.T0 + (j * dy) + iy + ky;
                            if (y > yDomain.T1)
                                break;

                            // count2 never exceeds nx × ny × nz, because each loop is bounded by
                            // its own n.
                            points[count2++] = new Point3d(x, y, z);
                        }
                    }
                }

                // Trims the unused tail of the upper-bound array to the points actually placed.
                Array.Resize(ref points, count2);

                if (points.Length >= count)
                    break;

                // With too few points, the spacing tightens by 10% and the whole lattice is
                // rebuilt. Each pass raises the density by roughly 1/0.9³ ≈ 1.37.
                step *= 0.9;
            }

            PseudoRandom.DilatePointsWithinBox(ref points, count, xDomain, yDomain, zDomain, new Point3d(xDomain.T0, yDomain.T0, zDomain.T0));

            return points;
        }

        /// <summary>
        /// Body-centred cubic lattice. z layers sit half a step apart, and every odd layer shifts
        /// by half a step in both x and y, so each cube of side step holds one corner point and one
        /// centre point. As in HexagonalHarmony, step shrinks by 10% until at least count points
        /// fit, and the set is then reduced to count.
        /// </summary>
        internal static Point3d[] BCCHarmony(int count, Interval xDomain, Interval yDomain, Interval zDomain)
        {
            // With two points per step³ cube, step = cbrt(2V / adjusted) yields about adjusted
            // points. A 20-unit cube with count 500 gives adjusted 650 and step ≈ 2.91.
            int adjusted = (int)(count * 1.25) + 25;
            double volume = xDomain.Length * yDomain.Length * zDomain.Length;

            // For 25% increased density: volume = 2*volume*(count*pattern/adjusted); pattern = 0.5
            double step = Math.Pow(2 * volume / adjusted, 0.33333333333333333);

            Point3d[] points;
            while (true)
            {
                double half = step * 0.5;

                int nx = (int)(xDomain.Length / step) + 2;
                int ny = (int)(yDomain.Length / step) + 2;
                // z advances by half a step, so its bound divides by half instead of step.
                int nz = (int)(zDomain.Length / half) + 2;

                points = new Point3d[nx * ny * nz];

                int count2 = 0;
                for (int k = 0; k < nz; k++)
                {
                    double z = zDomain.T0 + (k * half);
                    if (z > zDomain.T1)
                        break;

                    // The same half-step offset is applied to both x and y, placing odd-layer
                    // points at the cube centres.
                    double dx = k % 2 != 0 ? step * 0.5 : 0;

                    for (int i = 0; i < nx; i++)
                    {
                        double x = xDomain.T0 + (i * step) + dx;
                        if (x > xDomain.T1)
                            break;

                        for (int j = 0; j < ny; j++)
                        {
                            double y = yDomain.T0 + (j * step) + dx;
                            if (y > yDomain.T1)
                                break;

                            points[count2++] = new Point3d(x, y, z);
                        }
                    }
                }

                Array.Resize(ref points, count2);

                if (points.Length >= count)
                    break;

                step *= 0.9;
            }

            PseudoRandom.DilatePointsWithinBox(ref points, count, xDomain, yDomain, zDomain, new Point3d(xDomain.T0, yDomain.T0, zDomain.T0));

            return points;
        }

        /// <summary>
        /// One relaxation pass, which pushes every point away from its nearby points. All
        /// displacements are computed from the unchanged positions first and applied afterwards, so
        /// the result does not depend on point order. Moves are capped at relaxLimit and the
        /// results are clipped to the domains.
        /// </summary>
        internal static void RelaxPoints(Point3d[] points, Interval xDomain, Interval yDomain, Interval zDomain, double limitFactor)
        {
            // 1.5 times the radius of a sphere whose volume equals the box volume per point. For a
            // 20-unit cube and 500 points that radius is about 1.56, giving about 2.34; with
            // limitFactor 0.5 the cap is about 1.17.
            double maximumRelaxation = Math.Pow(xDomain.Length * yDomain.Length * zDomain.Length / (points.Length * (4 / 3.0) * Math.PI), 0.3333333333333333) * 1.5;
            double relaxLimit = limitFactor * maximumRelaxation;

            var tree = CommonTrees.Point3Tree(points);

            Vector3d[] adjusts = new Vector3d[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                Vector3d adjust = Vector3d.Zero;

                Point3d point0 = points[i];
                // Neighbours come from the tree built before any move, queried with 12 as the item
                // count and maximumRelaxation as the search distance.
                IEnumerable<int> nearby = tree.NearestItems(new Locus(point0), 12, 0.00000001, maximumRelaxation);

                foreach (int index in nearby)
                {
                    // The vector points from the neighbour to this point, so adding it pushes the
                    // two apart.
                    Vector3d toLocal = point0 - points[index];
                    double localLength = toLocal.Length;

                    // Linear falloff: the weight is 1 at zero distance and 0 at maximumRelaxation,
                    // so a neighbour at 1.17 of 2.34 weighs 0.5.
                    float localWeight = (float)((maximumRelaxation - localLength) / maximumRelaxation);

                    toLocal.Unitize();
                    adjust += localWeight * toLocal;
                }

                double length = adjust.Length;
                // An oversized push is rescaled to exactly relaxLimit and keeps its direction.
                if (length > relaxLimit)
                    adjust = relaxLimit * adjust / length;

                adjusts[i] = adjust;
            }

            for (int i = 0; i < points.Length; i++)
            {
                Point3d adjusted = points[i] + adjusts[i];

                // Clipping each coordinate keeps relaxed points within the box domains.
                adjusted.X = adjusted.X.Clip(xDomain.T0, xDomain.T1);
                adjusted.Y = adjusted.Y.Clip(yDomain.T0, yDomain.T1);
                adjusted.Z = adjusted.Z.Clip(zDomain.T0, zDomain.T1);

                points[i] = adjusted;
            }
        }

        #endregion
    }
}
