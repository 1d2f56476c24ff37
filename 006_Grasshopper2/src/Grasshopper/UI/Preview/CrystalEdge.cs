/*
 * Holds one edge of a preview as two endpoints plus a surface normal at each end, and sorts the
 * edge into front, back or silhouette from the Z sign of those normals. Transform builds a new
 * edge from moved points and re-unitized normals, so the new edge works out its visibility again
 * in the constructor. Render draws only the X and Y of the endpoints as a flat round-capped line.
 * Store writes the four vectors, and the reader constructor reads them back and chains into the
 * main constructor.
 */
using System.Linq;
using Rhino.Geometry;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Geometry.SpatialTree;
using Grasshopper.Preview;
using GrasshopperIO;
using Pen = Eto.Drawing.Pen;

namespace Grasshopper.UI.Preview
{
    public class CrystalEdge : IStorable
    {
        #region Factories

        /// <summary>
        /// An end counts as facing the viewer when its normal Z is zero or more. Ends that disagree
        /// make a silhouette: Normal0.Z = 0.2 and Normal1.Z = -0.1 give Silhouette, while two ends
        /// with Z = 0 give Front.
        /// </summary>
        public CrystalEdge(Locus point0, Locus point1, Locus normal0, Locus normal1)
        {
            Point0 = point0;
            Point1 = point1;

            Normal0 = normal0;
            Normal1 = normal1;

            var visible0 = Normal0.Z >= 0.0;
            var visible1 = Normal1.Z >= 0.0;
            if (visible0 != visible1)
                Visibility = CrystalVisibility.Silhouette;
            else if (visible0)
                Visibility = CrystalVisibility.Front;
            else
                Visibility = CrystalVisibility.Back;
        }

        #endregion Factories

        #region Properties

        public Locus Point0 { get; }
        public Locus Point1 { get; }
        public Locus Normal0 { get; }
        public Locus Normal1 { get; }

        public CrystalVisibility Visibility { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The result is a new edge, and this one is left unchanged.
        /// </summary>
        public CrystalEdge Transform(Transform transform)
        {
            var point0 = (Point3d)Point0;
            var point1 = (Point3d)Point1;

            point0.Transform(transform);
            point1.Transform(transform);

            var normal0 = (Vector3d)Normal0;
            var normal1 = (Vector3d)Normal1;

            // The reference point is the midpoint of the endpoints before they were transformed,
            // not after.
            var point = (Point3d)(  0.5 * Point0
                                  + 0.5 * Point1  );
            normal0 = normal0.TransformDirection(transform, point);
            normal1 = normal1.TransformDirection(transform, point);
            // Unitize after transforming, since a scaling transform would otherwise change the
            // normal lengths.
            normal0.Unitize();
            normal1.Unitize();

            return new CrystalEdge(point0, point1, normal0, normal1);
        }

        /// <summary>
        /// Z is dropped, so the points must already be in screen space, for example after Transform
        /// with a camera or angle transform.
        /// </summary>
        public void Render(Graphics graphics, CurveSemblance semblance)
        {
            var from = new PointF((float)Point0.X, (float)Point0.Y);
            var into = new PointF((float)Point1.X, (float)Point1.Y);

            using (var pen = new Pen(semblance.Colour, semblance.Stroke))
            {
                pen.LineCap = PenLineCap.Round;
                graphics.DrawLine(pen, from, into);
            }
        }

        #endregion Methods

        #region IStorable Members

        #region Private Constants

        /// <summary>
        /// These keys must match between Store and the reader constructor, or loading reads the
        /// wrong values.
        /// </summary>
        private const string IoPoint0Key = "Point0";
        private const string IoPoint1Key = "Point1";
        private const string IoNormal0Key = "Normal0";
        private const string IoNormal1Key = "Normal1";

        #endregion Private Constants

        #region Methods

        public void Store(IWriter writer)
        {
            writer.SpatialVector(IoPoint0Key, Point0);
            writer.SpatialVector(IoPoint1Key, Point1);
            writer.SpatialVector(IoNormal0Key, Normal0);
            writer.SpatialVector(IoNormal1Key, Normal1);
        }

        /// <summary>
        /// Visibility is not stored; the main constructor works it out again from the loaded normals.
        /// </summary>
        public CrystalEdge(IReader reader)
            : this(reader.SpatialVector(IoPoint0Key), reader.SpatialVector(IoPoint1Key),
                   reader.SpatialVector(IoNormal0Key), reader.SpatialVector(IoNormal1Key))
        { }

        #endregion Methods

        #endregion IStorable Members
    }
}
