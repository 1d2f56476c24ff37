/*
 * Scales a shape evenly about a chosen origin until its measured volume falls inside a range set
 * by two fields, and outputs both the scaled shape and the scaling transform. Process reads the
 * shape together with a type assistant that measures it. It samples both bound fields at the
 * origin, then does one of three things: scales up to the lower bound, scales down to the upper
 * bound, or passes the shape through with an identity transform. Every failure path goes through
 * the local Fail helper, so both outputs still receive a value.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Affine
{
    [IoId("00000000-50d1-41ac-affb-02ddf35bb98a")]
    [Author("ObleDor")]
    public sealed class ScaleToVolume : Component
    {
        public ScaleToVolume() : base(new Nomen("Scale To Volume", "Resize a shape equally in all directions until its volume falls within an allowed range. This component assumes the volume of a shape changes with the cube of the scaling factor.",
          "Transform", "Affine", 1, Rank.Normal, null))
        {
        }

        public ScaleToVolume(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
          inputs.AddGeneric("Shape", "Sh", "Shape to resize.", Access.Item)
            .Set(new Box(Plane.WorldXY, new Interval(1, 2), new Interval(1, 2), new Interval(0, 0.5)));

          inputs.AddPoint("Point", "Pt", "Scaling origin.", Access.Item)
            .Set(Point3d.Origin);

          inputs.AddField("Minimum", "V-", "Smallest allowed volume.", new UiNumber(2, 2, 0, 100));
          inputs.AddField("Maximum", "V+", "Largest allowed volume.", new UiNumber(2, 100, 0.1m, 1000));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shape", "Sh", "Resized shape.");
            outputs.AddTransform("Transformation", "Tr", "Scaling transformation.");
        }

        protected override void Process(IDataAccess access)
        {
            IPear shape;
            // Reports the error and still writes the unchanged shape and an identity transform, so
            // downstream components get a value; a {0} in details is filled with the shape input's
            // name.
            void Fail(string text, string details)
            {
                access.AddError(text, string.Format(details, access.NameIn(0)));
                access.SetPear(0, shape);
                access.SetItem(1, Transform.Identity);
            }

            bool isPear = access.GetIPearWithTypeAssistant(0, out shape, out var typeAssistant);
            access.GetItem(1, out Point3d point);
            access.GetItem(2, out Field minimum);
            access.GetItem(3, out Field maximum);
            // Both bounds are fields evaluated at the scaling origin, so the allowed range can
            // change with where the origin sits.
            double minValue = minimum.ScalarAt(point);
            double maxValue = maximum.ScalarAt(point);
            Maths.Sort(ref minValue, ref maxValue);

            if (!typeAssistant.ZupportsVolume)
            { Fail("Unsupported data type.", "The '{0}' input contains a value which is not associated with a known volume metric."); return; }

            if (!typeAssistant.Volume(shape.Item, out double volume) || double.IsNaN(volume))
            { Fail("Unmeasurable data type.", "The '{0}' input contains a value whose volume could not be measured."); return; }

            if (volume < minValue)
            {
                // A zero volume would put zero in the divisor below and make the factor infinite,
                // so it is rejected here.
                if (volume.Equals(0))
                { Fail("Zero volume shape.", "Values with volume zero cannot be resized."); return; }

                // Volume grows with the cube of the factor, so the factor is the cube root of the
                // volume ratio. With the default 1 by 1 by 0.5 box (volume 0.5) and a minimum of
                // 2, factor = cbrt(2)/cbrt(0.5) = cbrt(4) ≈ 1.587, and 0.5 × 4 = 2.
                double factor = Math.Pow(minValue, 1.0 / 3.0) / Math.Pow(volume, 1.0 / 3.0);
                Transform xform = Transform.Scale(point, factor);
                access.SetItem(1, xform);
                // When the shape was not read as a pear, only the transform output is written
                // here.
                if (isPear) access.SetPear(0, access.TryTransform(shape, xform));
            }
            else if (volume > maxValue)
            {
                if (volume.Equals(0))
                { Fail("Zero volume shape.", "Values with volume zero cannot be resized."); return; }

                // Same cube-root ratio, now below 1: a volume of 500 with a maximum of 100 gives
                // cbrt(0.2) ≈ 0.585.
                double factor = Math.Pow(maxValue, 1.0 / 3.0) / Math.Pow(volume, 1.0 / 3.0);
                Transform xform = Transform.Scale(point, factor);
                access.SetItem(1, xform);
                if (isPear) access.SetPear(0, access.TryTransform(shape, xform));
            }
            else
            {
                // A volume equal to either bound also lands here, so the range is inclusive at
                // both ends.
                access.SetPear(0, shape);
                access.SetItem(1, Transform.Identity);
            }   
        }
    }
}
