/*
 * Samples a field at a point as a scalar and a vector. Each output is computed only when it is
 * visible. The fuzzy variant averages the same quantities over points on a sphere around the
 * location. That sphere's radius is itself read from a second field at the location. The vector
 * output carries the sampling point as anchor metadata.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Data;
using static Grasshopper2.Data.Garden;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Vectors
{
    [IoId("00000000-25c7-414a-b6d4-ddd9789a33af")]
    [Author("ObleDor")]
    public sealed class EvaluateField : ModularComponent
    {
        public EvaluateField() : base(new Nomen("Evaluate Field", "Measure the scalar and vector values of a field at a given location.", "Vector", "Field", 10, Rank.Normal)) { }
        public EvaluateField(IReader reader) : base(reader) { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            inputs.RegularAdder.AddField("Field", "Fl", "Field to measure.").Set(new SimplexVectorField());
            inputs.RegularAdder.AddPoint("Point", "Pt", "Sampling location.").Set(Point3d.Origin);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            var scalar = outputs.AddNumber("Scalar", "Sc", "Field scalar magnitude at sampling location.", "Metrics", Grasshopper2.Eto.Drawing.OpenColor.Teal3);
            var vector = outputs.AddVector("Vector", "Vc", "Field vector at sampling location.", "Metrics", Grasshopper2.Eto.Drawing.OpenColor.Yellow5);
            scalar.CustomValues.Set("__Icon", "ParameterNumber");
            vector.CustomValues.Set("__Icon", "ParameterVector");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            access.GetItem(1, out Point3d pt);

            // Hidden outputs are not evaluated, so their field calls are skipped.
            if (ModularOutputs.IsVisible(0))
            {
                double scalar = field.ScalarAt(pt);
                access.SetItem(0, scalar);
            }
            if (ModularOutputs.IsVisible(1))
            {
                Vector3d vector = field.VectorAt(pt);
                // The anchor metadata ties the vector to the sampling point for display.
                MetaData meta = MetaData.Empty.Add(StandardNames.Display.Anchor, pt);
                access.SetPear(1, Pear(vector, meta));
            }
        }
    }

    [IoId("00000000-4251-4ee7-900c-6e7104242f71")]
    [Author("ObleDor")]
    public sealed class EvaluateFieldFuzzy : ModularComponent
    {
        public EvaluateFieldFuzzy() : base(new Nomen("Evaluate Field Fuzzy", "Measure the value of a field around a given location in a fuzzy manner.", "Vector", "Field", 10, Rank.Normal)) { }
        public EvaluateFieldFuzzy(IReader reader) : base(reader) { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            inputs.RegularAdder.AddField("Field", "Fl", "Field to measure.").Set(new SimplexVectorField());
            inputs.RegularAdder.AddPoint("Point", "Pt", "Sampling location.").Set(Point3d.Origin);
            // The radius is itself a field, so it can vary with location. It is read once at the
            // sampling point.
            inputs.RegularAdder.AddField("Radius", "Rd", "Radius of fuzzy sampling sphere.", new Grasshopper2.UI.UiNumber(2, 1, 0.1M, 100));
            inputs.RegularAdder.AddInteger("Samples", "Sm", "Number of samples on the sphere surrounding the sampling location.").Set(20);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            var scalar = outputs.AddNumber("Scalar", "Sc", "Field scalar magnitude at sampling location.", "Metrics", Grasshopper2.Eto.Drawing.OpenColor.Teal3);
            var vector = outputs.AddVector("Vector", "Vc", "Field vector at sampling location.", "Metrics", Grasshopper2.Eto.Drawing.OpenColor.Yellow5);
            scalar.CustomValues.Set("__Icon", "ParameterNumber");
            vector.CustomValues.Set("__Icon", "ParameterVector");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            access.GetItem(1, out Point3d pt);
            access.GetItem(2, out Field ps);
            access.GetItem(3, out int n);
            access.RectifyDomain(ref n, (1, 1000), "samples");

            // A negative radius still works: scaling the unit directions by r mirrors them onto
            // the same sphere of radius |r|.
            double r = ps.ScalarAt(pt);

            // Get initial set of sample vectors.
            Vector3d[] sampleVectors;
            // A single sample or a near-zero radius collapses to one zero offset, giving the same
            // values as plain evaluation at the point.
            if (n == 1 || Math.Abs(r) < 1e-12)
                sampleVectors = new Vector3d[] { Vector3d.Zero };
            else
            {
                // Returns n direction components, which are scaled by r into offsets from the
                // sampling point.
                Grasshopper2.Maths.PseudoRandom.FibonacciUnitSphere(n, out double[] rx, out double[] ry, out double[] rz);
                sampleVectors = new Vector3d[n];
                for (int i = 0; i < sampleVectors.Length; i++)
                    sampleVectors[i] = new Vector3d(r * rx[i], r * ry[i], r * rz[i]);
            }
            // Equal weights make the sums means. For example, 20 samples weigh 0.05 each.
            double invN = 1.0 / sampleVectors.Length;

            // Computer field on points and perform averaging.
            if (ModularOutputs.IsVisible(0))
            {
                double scalar = 0.0;
                for (int i = 0; i < sampleVectors.Length; i++)
                {
                    Point3d pti = pt + sampleVectors[i];
                    // Only points on the sphere are sampled. The centre is not included unless the
                    // set collapsed to one zero offset.
                    scalar += invN * field.ScalarAt(pti);
                }
                access.SetItem(0, scalar);
            }
            if (ModularOutputs.IsVisible(1))
            {
                Vector3d vector = Vector3d.Zero;
                for (int i = 0; i < sampleVectors.Length; i++)
                {
                    Point3d pti = pt + sampleVectors[i];
                    vector += invN * field.VectorAt(pti);
                }
                // The averaged vector is anchored at the centre, not at any sample point.
                MetaData meta = MetaData.Empty.Add(StandardNames.Display.Anchor, pt);
                access.SetPear(1, Pear(vector, meta));
            }
        }
    }
}
