using System;
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Interop;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Holds a Grasshopper data stack of Circles in memory.
    /// </summary>
    [IoId("00000000-2AFF-4E42-A622-B86D1D4D2CD9")]
    public class CircleParameter : BakeAwareParameter<Circle>, IDragAware
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CircleParameter"/> class.
        /// </summary>
        public CircleParameter()
            : base(new Nomen("Circle", "Circle. An oriented circle in three-dimensional space.",
                  "Params", "Geometric", 3), Access.Tree)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleParameter"/> class.
        /// </summary>
        public CircleParameter(Nomen nomen, Access access = Access.Tree)
          : base(nomen, access)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleParameter"/> class.
        /// </summary>
        public CircleParameter(string name, string userName, string info, Access access = Access.Tree)
          : base(name, userName, info, access)
        {
        }

        /// <summary>
        /// Serialization constructor.
        /// This overload calls the base class's version.
        /// </summary>
        public CircleParameter(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Gets the icon for this document object.
        /// </summary>
        protected override IIcon IconInternal => StandardIcons.Parameters.Circle();

        /// <summary>
        /// Prompts the user for 1 circle and returns it.
        /// </summary>
        protected override IPear PickOneItem()
        {
            if (StandardPickers.GetCircle(out var circle) == Rhino.Commands.Result.Success)
                return Garden.Pear(circle, null);

            return null;
        }

        /// <summary>
        /// Prompts the user for many circles and returns them.
        /// </summary>
        protected override ITree PickManyItems()
        {
            if (StandardPickers.GetCircles(out var circles) == Rhino.Commands.Result.Success)
                return Garden.TreeFromList(circles, null, null);
            
            return null;
        }

        /// <summary>
        /// Prompts user to pick related circles (a collection of circles that are associated in some way).
        /// Allows this process to be intercepted and modified.
        /// </summary>
        protected override ITree PickRelatedItems()
        {
            // The Nomen below describes this pick as replacing all persistent data rather than
            // appending to it.
            if (StandardPickers.GetRelatedCircles(out var circles) == Rhino.Commands.Result.Success)
                return Garden.TreeFromList(circles, null, null);

            return null;
        }

        /// <summary>
        /// Allows parameters to provide an alternative menu item name for picking items.
        /// For example, circles picked as a collection of related circles will operate in
        /// Grasshopper 1.0 compatibility mode and will replace all data as opposed to
        /// appending the picked data since all circles are related.
        /// </summary>
        protected override Nomen PickRelatedItemsNomen
        {
            get
            {
                return new Nomen("Set Related", "Replace all persistent data with a collection of related circles.");
            }
        }

        #region Preview methods

        /// <summary>
        /// Override for CreatePreview, must return true if previews are supported.
        /// </summary>
        public override bool PreviewCapable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Override,  Preview the data in Rhino viewports.
        /// </summary>
        protected override void CreatePreviewFromTree(Tree<Circle> tree, PreviewBag bag, CancellationToken token)
        {
            bag.AddCurves(tree.AllPears);
        }

        #endregion

        #region IDragAware

        /// <summary>
        /// Test data in the parameter tree to see if any should be modified during mouse dragging.
        /// </summary>
        bool IDragAware.HitShape(DragRay ray, out DragHit hit)
        {
            // hit must be null on every path that returns false.
            hit = null;
            var tree = PersistentData;
            // An empty or missing tree has nothing to hit.
            if (tree is null || (tree.ItemCount == 0))
                return false;

            foreach (var leaf in tree.EnumerateLeaves())
            {
                if (leaf.Pear.IsEmpty) continue;
                var circle = leaf.Pear.Item;

                // Finds where the ray meets the circle's plane. A ray parallel to the plane gives
                // no point, so that circle is skipped.
                if (!Intersection.LinePlane(ray.Ray, circle.Plane, out var t0)) continue;

                var p0 = ray.Ray.PointAt(t0);
                var ci = circle.ClosestParameter(p0, out var t1);
                if (!ci) continue;

                var p1 = circle.PointAt(t1);
                // A circle counts as hit when its closest point lies within CurveRadius pixels of
                // where the ray meets its plane.
                var dp = ray.PixelDistance(p0, p1);
                if (dp >= ray.CurveRadius)
                    continue;

                // Hits behind the ray start, or at or past MaximumParameter, are ignored. Each
                // accepted hit lowers the maximum through UpdateMaximum, so the last hit kept
                // should be the nearest.
                var current = ray.CreateHitAt(this, p1, leaf.Site);
                if (current.ParameterOnRay < 0.0)
                    continue;

                if (current.ParameterOnRay >= ray.MaximumParameter)
                    continue;

                hit = current;
                ray.UpdateMaximum(current.ParameterOnRay);
            }

            if (hit is null) return false;

            // OneObject shows the hit circle and AllObjects shows every non-null circle. SubObject
            // shows the centre, a radius line and the circle for a radius drag. Other modes add no
            // shapes but still report a hit.
            var mode = ray.PickMode;
            switch (mode)
            {
                case DragPickingMode.OneObject:
                {
                    hit.AddShapes(new ArcCurve(tree.Items[hit.Site]));
                    break;
                }
                case DragPickingMode.AllObjects:
                {
                    var sorted = tree.NonNullItems;
                    foreach (var circle in sorted)
                        hit.AddShapes(new ArcCurve(circle));

                    break;
                }
                case DragPickingMode.SubObject:
                {
                    // Tag 1 tells DragShape to change the radius instead of moving the circle.
                    hit.Tag = 1;
                    var circle = tree.Items[hit.Site];
                    hit.AddShapes(circle.Center);
                    hit.AddShapes(new Line(circle.Center, hit.PointOnShape));
                    hit.AddShapes(new ArcCurve(circle));
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Move the selected shape.
        /// </summary>
        bool IDragAware.DragShape(Vector3d motion, DragHit hit)
        {
            // The cast assumes the site holds a Pear<Circle>.
            var leaf = (Pear<Circle>) hit.Tree.Pears[hit.Site];
            var circle = leaf.Item;

            if (hit.Tag is int i && i == 1)
            {
                // The new radius is the distance from the centre to the moved grab point,
                // projected onto the circle plane. For example, a grab point at radius 5 moved 2
                // outward in the plane gives radius 7. Motion normal to the plane is dropped.
                var pp = hit.PointOnShape + motion;
                pp = circle.Plane.ClosestPoint(pp);

                circle.Radius = circle.Center.DistanceTo(pp);
            }
            else
            {
                // Without Tag 1 the whole circle is translated and its radius is unchanged.
                circle.Transform(Transform.Translation(motion));
            }

            // circle is a local copy. The edit only takes effect once it is stored back through
            // the leaf and the tree.
            leaf = leaf.WithItem(circle);
            PersistentData = PersistentData.WithSite(hit.Site, leaf);
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Class used to upgrade GH v1 CircleParameter into a v2 object.
    /// </summary>
    public sealed class CircleParameterUpgrader : IUpgradeGh1Parameter
    {
        /// <summary>
        /// Must match the Grasshopper 1 circle parameter id, or old files no longer map to this
        /// class.
        /// </summary>
        Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("d1028c72-ff86-4057-9eb0-36c687a4d98c");

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            return new CircleParameter();
        }
    }
}
