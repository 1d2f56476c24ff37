/*
 * Builds the transform that maps one triangle onto another, corner A to A, B to B and C to C, and
 * applies it to an optional shape. Process takes edge vectors from A on both triangles and adds a
 * unit normal as a third axis. It then chains four steps into one matrix: move source corner A to
 * the origin, two basis changes, and a move to target corner A.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Affine
{
    [IoId("00000000-5e7b-4fe0-b4b2-32740b4b5d2d")]
    [Author("ObleDor")]
    public sealed class TriangleMapping : Component
    {
        public TriangleMapping() : base(new Nomen("Triangle Mapping", "Transform a shape using source and target reference triangles. The specifics of the transformation are encoded by the differences between the triangles.",
          "Transform", "Affine", 5, Rank.Normal, null))
        {
        }

        public TriangleMapping(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to transform.", Access.Item, Requirement.MayBeMissing);
            inputs.AddTriangle("Source", "St", "Triangle representing the initial state.", Access.Item);
            inputs.AddTriangle("Target", "Tt", "Triangle representing the final state.", Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shape", "Sh", "Transformed shape.");
            outputs.AddTransform("Transformation", "Tr", "Transformation consisting of the translation, dilation, rotation and shearing required to go from the source to the target triangle.");
        }

        protected override void Process(IDataAccess access)
        {
            bool isPear = access.GetIPear(0, out IPear shape);
            access.GetItem(1, out Triangle fromTriangle);
            access.GetItem(2, out Triangle toTriangle);

            // An invalid triangle on either side ends the solve without writing either output.
            if (!fromTriangle.IsValid) return;
            if (!toTriangle.IsValid) return;

            var to1 = fromTriangle.B - fromTriangle.A;
            var to2 = fromTriangle.C - fromTriangle.A;
            var to3 = Vector3d.CrossProduct(to1, to2);
            var tv1 = toTriangle.B - toTriangle.A;
            var tv2 = toTriangle.C - toTriangle.A;
            var tv3 = Vector3d.CrossProduct(tv1, tv2);

            // The cross product's length grows with triangle size; unitizing keeps that size out
            // of the third axis, so the direction off each triangle's plane is matched as a unit
            // axis.
            to3.Unitize();
            tv3.Unitize();

            Transform source, origin, target;

            // Compute transformation into origin-rooted source.
            source = Transform.ChangeBasis(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, to1, to2, to3);

            // Compute transformation into target.
            target = Transform.ChangeBasis(tv1, tv2, tv3, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);

            // Compute translations from/to origin.
            origin = Transform.Translation(Point3d.Origin - fromTriangle.A);
            // The rightmost factor applies first: translate source A to the origin, change basis
            // out of the source edges and into the target edges, then translate to target A.
            target = Transform.Translation(toTriangle.A - Point3d.Origin) * target * source * origin;

            access.SetItem(1, target);
            if (isPear)
                access.SetPear(0, access.TryTransform(shape, target));
        }
    }
}
