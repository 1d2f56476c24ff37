/*
 * Produces a row of translations along a motion vector, one for each step value from
 * StepAlongInterval, and moves copies of an optional shape by each of them. StepAlongInterval is
 * public and is reused by the rectangular and box arrays to step along each axis.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Rigid
{
    [IoId("00000000-3d7d-4cb8-ba8e-8d65d571da37")]
    [Author("ObleDor")]
    public sealed class Array1D : Component
    {
        public Array1D() : base(new Nomen("Array Linear", "Create a linear array of translations. If an input shape is provided, it will be transformed accordingly.",
          "Transform", "Rigid", 10, Rank.Normal, "Array AA"))
        {
        }

        public Array1D(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to array.", Access.Item, Requirement.MayBeMissing);
            inputs.AddVector("Motion", "Vc", "Motion vector describing the spacing between adjacent array elements.", Access.Item)
              .Set(Vector3d.XAxis);

            inputs.AddInterval("Range", "Rn", "Number of array elements.", Access.Item)
              .Set(new Interval(0, 10));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shapes", "Sh", "Arrayed shapes.", Access.Twig);
            outputs.AddTransform("Transformations", "Tr", "List of translations applied to each element in the array.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            bool isPear = access.GetIPear(0, out IPear shape);
            access.GetItem(1, out Vector3d motion);
            access.GetItem(2, out Interval range);

            // Each step value multiplies the motion vector, so range 0 to 10 with motion X gives
            // offsets 0, 1, …, 10 along X.
            var ts = StepAlongInterval(range);

            var xforms = new Transform[ts.Length];
            for (int i = 0; i < ts.Length; ++i)
                xforms[i] = Transform.Translation(ts[i] * motion);

            access.SetTwig(1, Garden.TwigFromList(xforms));

            if (isPear)
            {
                var pears = new IPear[ts.Length];
                for (int i = 0; i < ts.Length; ++i)
                    pears[i] = access.TryTransform(shape, xforms[i]);

                // Shapes are emitted in the same order as the transforms, so index i in both
                // outputs refers to the same array element.
                access.SetTwig(0, Garden.ITwigFromPears(pears));
            }
        }

        /// <summary>
        /// Returns the interval ends plus every whole number strictly between them, in the
        /// interval's direction. For example, 0 to 10 gives eleven values 0 to 10; 0.5 to 3.2 gives
        /// 0.5, 1, 2, 3, 3.2; 2 to 2 gives just 2; and 10 to 0 gives 10 down to 0.
        /// </summary>
        public static double[] StepAlongInterval(Interval range)
        {
            double t0 = range.Min;
            double t1 = range.Max;

            // Ends within 1e-8 of a whole number snap to it. Otherwise 0.9999999999 would floor to
            // 0 and be followed at once by 1, a near duplicate.
            double r0 = Math.Round(t0);
            double r1 = Math.Round(t1);
            if (Math.Abs(t0 - r0) < 1e-8) t0 = r0;
            if (Math.Abs(t1 - r1) < 1e-8) t1 = r1;

            int i0 = (int)Math.Floor(t0);
            int i1 = (int)Math.Ceiling(t1);

            var ts = new List<double> { t0 };
            for (int i = i0 + 1; i <= i1 - 1; ++i)
                ts.Add(i);

            // A zero-length interval keeps only t0.
            if (t1 > t0 + 1e-8)
                ts.Add(t1);

            if (range.IsDecreasing)
                ts.Reverse();

            return ts.ToArray();
        }
    }
}
