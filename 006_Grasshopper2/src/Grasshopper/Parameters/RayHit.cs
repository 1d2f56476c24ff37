using System;
using Grasshopper.Data;
using Rhino.Geometry;

namespace Grasshopper.Parameters
{
    /// <summary>
    /// Stores information about a ray-hit.
    /// </summary>
    public sealed class RayHit
    {
        public RayHit(Point3d spot, Site site, object item)
        {
            Spot = spot;
            // A hit always has a site, but the item itself may be null.
            Site = site ?? throw new ArgumentNullException(nameof(site));
            Item = item;
        }

        #region Fields
        /// <summary>
        /// The <see cref="Site"/> pointing to the target.
        /// </summary>
        public Site Site { get; }

        /// <summary>
        /// The item that was targeted.
        /// </summary>
        public object Item { get; }

        /// <summary>
        /// The exact point that was hit.
        /// </summary>
        public Point3d Spot { get; }
        #endregion

        /// <summary>
        /// Determines which object in the given tree is being hit by a <paramref name="ray"/>.
        /// </summary>
        /// <param name="ray">The ray origin and direction</param>
        /// <param name="beam">The thickness of the ray</param>
        /// <param name="tree">The data tree that contains possible targets</param>
        /// <param name="proximal">Function that returns the closest point on an item relative to a specific location</param>
        public static RayHit DetermineRayHit<T>(Line ray, double beam, Tree<T> tree, Func<Line, T, Point3d> proximal)
        {
            Point3d spot = Point3d.Unset;
            object item = null;
            Site site = null;

            // The beam width is the starting threshold, so only items closer to the ray than the
            // beam can win; a beam of zero or less never finds a hit.
            double distance = beam;

            for (int i = 0; i < tree.PathCount; ++i)
            {
                var p = tree.Paths[i];
                var b = tree.Twigs[i];

                for (int j = 0; j < b.LeafCount; ++j)
                {
                    if (b.NullAt(j)) continue;

                    var target = b.ItemAt(j);
                    var hit = proximal(ray, target);
                    // Items whose closest point is unset or otherwise invalid are skipped rather
                    // than measured.
                    if (!hit.IsValid) continue;

                    // False leaves the ray unbounded, so items behind the origin or past the end
                    // still measure their perpendicular distance.
                    var rayPt = ray.ClosestPoint(hit, false);
                    var rayDist = rayPt.DistanceTo(hit);
                    // Strict comparison keeps the first item found on ties, in path then leaf
                    // order.
                    if (rayDist >= distance) continue;

                    item = target;
                    distance = rayDist;
                    spot = hit;
                    site = new Site(p, j);
                }
            }

            // Null means no item came within the beam.
            if (item is null) return null;

            return new RayHit(spot, site, item);
        }
    }
}
