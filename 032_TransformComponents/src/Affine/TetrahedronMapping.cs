/*
 * Builds the affine transform that carries four source points onto four target points, vertex by
 * vertex in input order, and applies it to an optional shape. Process checks that each point list
 * holds exactly four items and passes them to TryGetTetrahedronMap. That method solves the 3 by 3
 * linear part from edge vectors, then sets the translation so the first source point lands on the
 * first target point. A flat or collapsed source tetrahedron gives an error, and no output is
 * written.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Affine
{
    [IoId("00000000-F775-4473-983A-4125CBAB0420")]
    [Author("AldaNix")]
    public sealed class TetrahedronMapping : Component
    {
        public TetrahedronMapping() : base(new Nomen("Tetrahedron Mapping", "Transform a shape using source and target reference tetrahedra. The specifics of the transformation are encoded by the differences between the tetrahedra.",
          "Transform", "Affine", 5, Rank.Normal, null))
        {
        }

        public TetrahedronMapping(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to transform.", Access.Item, Requirement.MayBeMissing);
            inputs.AddPoint("Source", "St", "The four vertices of the tetrahedron representing the initial state.", Access.Twig);
            inputs.AddPoint("Target", "Tt", "The four vertices of the tetrahedron representing the final state.", Access.Twig);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shape", "Sh", "Transformed shape.");
            outputs.AddTransform("Transformation", "Tr", "Transformation consisting of the translation, dilation, rotation and shearing required to go from the source to the target tetrahedron.");
        }

        protected override void Process(IDataAccess access)
        {
            // The shape is optional; when it is absent, only the transform output is produced.
            bool isPear = access.GetIPear(0, out IPear shape);
            access.GetTwig(1, out Twig<Point3d> fromTwig);
            access.GetTwig(2, out Twig<Point3d> toTwig);

            if (fromTwig.ItemCount != 4)
            { access.AddError("Incorrect Point Count", "Source point list must each have exactly four points."); return; }
            if (toTwig.ItemCount != 4)
            { access.AddError("Incorrect Point Count", "Target point list must each have exactly four points."); return; }

            if (!TryGetTetrahedronMap(fromTwig.NonNullItems.ToArray(), toTwig.NonNullItems.ToArray(), out var xform))
            { access.AddError("Failed Computation", "Could not compute tetrahedron mapping."); return; }

            access.SetItem(1, xform);
            if (isPear) access.SetPear(0, access.TryTransform(shape, xform));
        }

        /// <summary>
        /// Returns false and leaves xform unset when the source points span no volume. Otherwise
        /// xform maps from[i] to to[i] for each i from 0 to 3.
        /// </summary>
        static bool TryGetTetrahedronMap(Point3d[] from, Point3d[] to, out Transform xform)
        {
            xform = Transform.Unset;

            // Edge vectors from the first vertex; the linear part must send each fromVector_k to
            // the matching toVector_k.
            var fromVector_1 = from[1] - from[0];
            var fromVector_2 = from[2] - from[0];
            var fromVector_3 = from[3] - from[0];

            var toVector_1 = to[1] - to[0];
            var toVector_2 = to[2] - to[0];
            var toVector_3 = to[3] - to[0];

            // Scalar triple product: six times the signed volume of the source tetrahedron, and
            // the determinant of the matrix whose columns are the three source edges.
            var determinant = fromVector_1 * Vector3d.CrossProduct(fromVector_2, fromVector_3);
            var maxLength = Math.Max(fromVector_1.Length, Math.Max(fromVector_2.Length, fromVector_3.Length));

            // The tolerance grows with the cube of the longest edge, so the flatness test does not
            // depend on model units. Four coincident points give maxLength 0, which also fails.
            if (maxLength == 0 || Math.Abs(determinant) < 1e-12 * maxLength * maxLength * maxLength)
                return false;

            // These vectors are the rows of the inverse of the source edge matrix: each is
            // perpendicular to two edges and has a dot product of 1 with the third.
            var tempVector_1 = Vector3d.CrossProduct(fromVector_2, fromVector_3) / determinant;
            var tempVector_2 = Vector3d.CrossProduct(fromVector_3, fromVector_1) / determinant;
            var tempVector_3 = Vector3d.CrossProduct(fromVector_1, fromVector_2) / determinant;

            // Entry [r, c] is row r of the target edges times column c of the inverse, so the
            // linear part equals the target edge matrix times the inverse source edge matrix. For
            // the source (0,0,0),(1,0,0),(0,1,0),(0,0,1), the temp vectors are the world axes and
            // the columns become the target edges.
            Transform matrix = Transform.Identity;
            matrix[0, 0] = toVector_1.X * tempVector_1.X + toVector_2.X * tempVector_2.X + toVector_3.X * tempVector_3.X;
            matrix[0, 1] = toVector_1.X * tempVector_1.Y + toVector_2.X * tempVector_2.Y + toVector_3.X * tempVector_3.Y;
            matrix[0, 2] = toVector_1.X * tempVector_1.Z + toVector_2.X * tempVector_2.Z + toVector_3.X * tempVector_3.Z;
            matrix[1, 0] = toVector_1.Y * tempVector_1.X + toVector_2.Y * tempVector_2.X + toVector_3.Y * tempVector_3.X;
            matrix[1, 1] = toVector_1.Y * tempVector_1.Y + toVector_2.Y * tempVector_2.Y + toVector_3.Y * tempVector_3.Y;
            matrix[1, 2] = toVector_1.Y * tempVector_1.Z + toVector_2.Y * tempVector_2.Z + toVector_3.Y * tempVector_3.Z;
            matrix[2, 0] = toVector_1.Z * tempVector_1.X + toVector_2.Z * tempVector_2.X + toVector_3.Z * tempVector_3.X;
            matrix[2, 1] = toVector_1.Z * tempVector_1.Y + toVector_2.Z * tempVector_2.Y + toVector_3.Z * tempVector_3.Y;
            matrix[2, 2] = toVector_1.Z * tempVector_1.Z + toVector_2.Z * tempVector_2.Z + toVector_3.Z * tempVector_3.Z;

            // The translation column is still zero here, so this applies only the linear part. The
            // offset left over to reach to[0] becomes the translation.
            var temporary = matrix * from[0];
            matrix[0, 3] = to[0].X - temporary.X;
            matrix[1, 3] = to[0].Y - temporary.Y;
            matrix[2, 3] = to[0].Z - temporary.Z;

            xform = matrix;
            return true;
        }
    }
}
