/*
 * Splits a point cloud into up to Count clusters by k-means and emits each cluster as one branch
 * of a point tree and an index tree, together with the cluster centres. Process first copies the
 * non-null points into a dense array. It then takes starting centres from the Seeds input and
 * fills any remaining slots by k-means++ sampling. Lloyd iterations follow, alternately assigning
 * each point to its nearest centre and moving each centre to the mean of its members. Finally it
 * maps dense positions back to leaf indices, drops empty clusters and passes the groups to
 * PointGroupOutput.Emit.
 */
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using VectorComponents.Distribution;

namespace VectorComponents
{
    /// <summary>Partitions an input point cloud into at most <c>Count</c> clusters using k-means, then emits
    /// each cluster as a DataTree branch with a distinct palette colour (same palette as
    /// <see cref="PointGroupByGrid"/>). The final centroids are also emitted as a hidden list output.</summary>
    [IoId("00000000-d3b1-4e62-8a7c-5f9d2e0b4c83")]
    [Author("PaulK")]
    public sealed class PointGroupByKMeans : ModularComponent
    {
        /// <summary>Constructs the component with its <see cref="Nomen"/> fields.</summary>
        public PointGroupByKMeans()
            : base(new Nomen("Group By K Means", "Partition points into a chosen number of clusters by grouping each point with its nearest cluster centre.", "Vector", "Point", 40, Rank.Normal))
        {
        }

        /// <summary>Serialization constructor.</summary>
        public PointGroupByKMeans(IReader reader)
            : base(reader)
        {
        }

        /// <inheritdoc />
        protected override void AddInputs(ModularInputAdder inputs)
        {
            var pointsIn = inputs.RegularAdder.AddPoint("Points", "Pt", "Points to group.", Grasshopper2.Parameters.Access.Twig);
            pointsIn.Set(PopulateRectangle.WhiteNoise(200, new Interval(-5, 5), new Interval(-5, 5)));
            var countIn = inputs.RegularAdder.AddInteger("Count", "Ct", "Number of clusters to form.");
            countIn.Set(5);
            inputs.RegularAdder.AddPoint("Seeds", "Sd", "Optional starting centroid positions. When provided, used in place of k-means++ initial picks. If fewer seeds than Count are supplied, the remaining slots are filled via k-means++; extra seeds beyond Count are ignored.", Grasshopper2.Parameters.Access.Twig, Grasshopper2.Parameters.Requirement.MayBeMissing);
            // The random engine added here is read as input 3, after the Seeds twig at input 2.
            inputs.RegularAdder.AddRandom();
        }

        /// <inheritdoc />
        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.RegularAdder.AddPoint("Points", "Pt", "Points in each group, one branch per group.", Grasshopper2.Parameters.Access.Tree);
            outputs.RegularAdder.AddInteger("Indices", "Ix", "Indices of points in each group (relative to the input cloud), one branch per group.", Grasshopper2.Parameters.Access.Tree);
            // Centroids is output 2, because Emit writes outputs 0 and 1 with its default indices.
            outputs.AddHiddenPoint("Centroids", "Ce", "Final cluster centres — the mean position of each group's members.", "Centroids", OpenColor.Indigo5, Grasshopper2.Parameters.Access.Twig);
        }

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> pointsIn);
            access.GetItem(1, out int requestedCount);
            access.GetItem(3, out RandomEngine randomEngine);
            access.RectifyNonNegative(ref requestedCount, "cluster count");

            if (pointsIn.ItemCount == 0)
            {
                return;
            }

            // A count of zero or less leaves all outputs unset.
            if (requestedCount <= 0)
            {
                return;
            }

            // Work over the non-null subset so Twig indexing survives null union members in the input.
            int[] nonNullIndices = pointsIn.NonNullIndices();
            int n = nonNullIndices.Length;
            if (n == 0)
            {
                return;
            }

            // k can't exceed the number of usable points, so no more clusters are formed than
            // there are points. For example, 5 requested with 3 non-null points gives k = 3.
            int k = requestedCount > n ? n : requestedCount;

            // points[i] is the dense copy, and nonNullIndices[i] remembers which leaf it came
            // from.
            var points = new Point3d[n];
            for (int i = 0; i < n; i++)
            {
                points[i] = pointsIn.ItemAt(nonNullIndices[i]);
            }

            // A generator is created from the engine input here, and it drives both the first
            // random pick and the k-means++ sampling.
            var rng = randomEngine.CreateInstance();

            // Centroid seeds: honour the optional Seeds input if any are provided, otherwise run k-means++.
            // Seeds pass through NonNullIndices so null union members don't mint phantom centroids.
            var centroids = new Point3d[k];
            int seeded = 0;
            if (access.GetTwig(2, out Twig<Point3d> seedsTwig) && seedsTwig.ItemCount > 0)
            {
                int[] seedIndices = seedsTwig.NonNullIndices();
                // Only the first k non-null seeds are used. With 7 seeds and k = 5, seeds 5 and 6
                // are ignored; with 2 seeds, the remaining 3 slots come from k-means++.
                seeded = seedIndices.Length < k ? seedIndices.Length : k;
                for (int s = 0; s < seeded; s++)
                {
                    centroids[s] = seedsTwig.ItemAt(seedIndices[s]);
                }
            }
            // Without seeds, the first centre is a randomly chosen point, which gives k-means++
            // something to measure distances from.
            if (seeded == 0)
            {
                centroids[0] = points[rng.Next(n)];
                seeded = 1;
            }

            // minDist holds each point's squared distance to the nearest centre chosen so far, and
            // it is kept current after each new pick rather than recomputed.
            var minDist = new double[n];
            for (int i = 0; i < n; i++)
            {
                double best = double.PositiveInfinity;
                for (int c = 0; c < seeded; c++)
                {
                    double d = points[i].DistanceToSquared(centroids[c]);
                    if (d < best)
                    {
                        best = d;
                    }
                }
                minDist[i] = best;
            }

            for (int c = seeded; c < k; c++)
            {
                double total = 0;
                for (int i = 0; i < n; i++)
                {
                    total += minDist[i];
                }

                // A point is picked with probability proportional to its squared distance. With
                // minDist {0, 1, 4}, the total is 5; a target of 2.5 makes the running sum go 0,
                // 1, 5, so index 2 is chosen. A point at distance 0 is picked only when the target
                // is exactly 0, for example when every point already sits on a centre.
                double target = rng.NextDouble() * total;
                double running = 0;
                // This is the fallback for floating-point round-off leaving the running sum just
                // short of the target, in which case the last point is taken.
                int picked = n - 1;
                for (int i = 0; i < n; i++)
                {
                    running += minDist[i];
                    if (running >= target)
                    {
                        picked = i;
                        break;
                    }
                }

                centroids[c] = points[picked];
                // The new centre is folded into minDist so that the next pick's weights reflect
                // every centre chosen so far.
                for (int i = 0; i < n; i++)
                {
                    double d = points[i].DistanceToSquared(centroids[c]);
                    if (d < minDist[i])
                    {
                        minDist[i] = d;
                    }
                }
            }

            // Standard Lloyd's iterations, capped at 100 and exiting early once no point changes cluster.
            var assignment = new int[n];
            for (int i = 0; i < n; i++)
            {
                // Starting at -1 guarantees that the first pass counts as a change, so the centres
                // are recomputed as means at least once.
                assignment[i] = -1;
            }

            const int iterationCap = 100;
            for (int iter = 0; iter < iterationCap; iter++)
            {
                bool changed = false;
                for (int i = 0; i < n; i++)
                {
                    double best = double.PositiveInfinity;
                    int bestIdx = 0;
                    for (int c = 0; c < k; c++)
                    {
                        // Because the comparison is strict, a point equidistant from two centres
                        // goes to the lower cluster index.
                        double d = points[i].DistanceToSquared(centroids[c]);
                        if (d < best)
                        {
                            best = d;
                            bestIdx = c;
                        }
                    }

                    if (assignment[i] != bestIdx)
                    {
                        assignment[i] = bestIdx;
                        changed = true;
                    }
                }

                // The loop stops once an assignment pass moves no point. Otherwise at most 100
                // passes run, and the last pass is followed by a centre update.
                if (!changed)
                {
                    break;
                }

                var sumX = new double[k];
                var sumY = new double[k];
                var sumZ = new double[k];
                var counts = new int[k];
                for (int i = 0; i < n; i++)
                {
                    // Coordinate sums are accumulated per cluster so that each centre becomes its
                    // members' mean; for example, members (0,0,0) and (2,4,0) give (1,2,0).
                    int c = assignment[i];
                    sumX[c] += points[i].X;
                    sumY[c] += points[i].Y;
                    sumZ[c] += points[i].Z;
                    counts[c]++;
                }

                for (int c = 0; c < k; c++)
                {
                    if (counts[c] > 0)
                    {
                        centroids[c] = new Point3d(sumX[c] / counts[c], sumY[c] / counts[c], sumZ[c] / counts[c]);
                    }
                    else
                    {
                        // Empty cluster: reseed at the point whose nearest-other-centroid distance is largest.
                        double bestGap = -1;
                        // A cluster with no members has its centre moved onto the point lying
                        // farthest from its nearest other centre, and bestGap starts at -1 so the
                        // first point always qualifies. When these distances are measured, centres
                        // with a lower index already hold this pass's means.
                        int bestIdx = 0;
                        for (int i = 0; i < n; i++)
                        {
                            double nearestOtherSq = double.PositiveInfinity;
                            for (int c2 = 0; c2 < k; c2++)
                            {
                                if (c2 == c)
                                {
                                    continue;
                                }

                                double d = points[i].DistanceToSquared(centroids[c2]);
                                if (d < nearestOtherSq)
                                {
                                    nearestOtherSq = d;
                                }
                            }

                            if (nearestOtherSq > bestGap)
                            {
                                bestGap = nearestOtherSq;
                                bestIdx = i;
                            }
                        }

                        // The reseeded centre takes part in the next assignment pass, and if that
                        // cluster is still empty at the end, it is dropped below.
                        centroids[c] = points[bestIdx];
                    }
                }
            }

            // Group non-null-leaf indices (mapped back through nonNullIndices) by final cluster, dropping any
            // that ended up empty.
            var clustered = new List<List<int>>(k);
            for (int c = 0; c < k; c++)
            {
                clustered.Add(new List<int>());
            }

            for (int i = 0; i < n; i++)
            {
                // Each dense position is mapped back to its leaf index in the input twig, which
                // Emit and the Indices output use.
                clustered[assignment[i]].Add(nonNullIndices[i]);
            }

            var groups = new List<List<int>>(k);
            var liveCentroids = new List<Point3d>(k);
            for (int c = 0; c < k; c++)
            {
                // Empty clusters are skipped both here and in the centre list, so branch j of
                // Points and Indices matches centre j of Centroids.
                if (clustered[c].Count > 0)
                {
                    groups.Add(clustered[c]);
                    liveCentroids.Add(centroids[c]);
                }
            }

            PointGroupOutput.Emit(access, pointsIn, groups);

            // Centroids output: one centre per live cluster, in the same order as the grouped Points branches.
            access.SetTwig(2, Garden.TwigFromValues(liveCentroids.ToArray()));
        }
    }
}
