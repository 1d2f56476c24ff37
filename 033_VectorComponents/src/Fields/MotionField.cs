/*
 * Builds a drag field from anchor points, drag vectors and a distance falloff function. Anchors
 * and motions are paired leaf by leaf, and the shorter twig sets how many pairs are read. A pair
 * where both sides are null is skipped silently, and a pair with only one null side is skipped
 * with a warning. The collected pairs and the function go to the library DragField type. The
 * output is always set, even when no pair survives.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Fields.Standard;
using System.Linq;

namespace VectorComponents.Fields
{
    [IoId("00000000-5ffa-4f6e-8746-8c9db82f9d61")]
    [Author("ObleDor")]
    sealed public class MotionField : Component
    {
        public MotionField()
          : base(
            nomen: new Nomen(
              name: "Drag Field",
              info: "Create a field based on decaying linear motions.",
              chapter: "Vector",
              section: "Field",
              slot: 3,
              rank: Rank.Normal
            )
          )
        {
        }

        public MotionField(IReader reader)
          : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs
              .AddPoint("Anchor Points", "Pt", "Anchor points for drag motions.", Access.Twig)
              .Set(Point3d.Origin);
            inputs
              .AddVector("Drag Motions", "Vc", "Drag vectors at anchors.", Access.Twig)
              .Set(Vector3d.ZAxis);
            inputs
              .AddFunction("Falloff Function", "Ff", "Drag strength falloff as a function of distance from anchor.")
              .Set(new ReciprocalFunction(-1.0, 0.0, 2));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Motion Field", "Fl", "Field representing linear motion.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> anchors);
            access.GetTwig(1, out Twig<Vector3d> motions);
            access.GetItem(2, out Function function);

            // Taking the smaller count keeps the loop inside both twigs. For example, 5 anchors
            // with 3 motions give 3 pairs, and the 2 extra anchors are dropped without any
            // warning.
            int count = Math.Min(anchors.LeafCount, motions.LeafCount);

            // Capacity comes from the anchor item count, which may exceed the number of pairs
            // actually added.
            var l_locus = new List<(Point3d Anchor, Vector3d Motion)>(anchors.ItemCount);
            for (int i = 0; i < count; ++i)
            {
                bool anchorNull = anchors.NullAt(i);
                bool motionNull = motions.NullAt(i);

                if (anchorNull && motionNull)
                    continue;
                if (anchorNull || motionNull)
                {
                    access.AddWarning("Input mismatch.", "Anchor points and motion vector pairs are only possible if neither is null.");
                    continue;
                }

                l_locus.Add(
                  (
                    Anchor: anchors.ItemAt(i),
                    Motion: motions.ItemAt(i)
                  )
                );
            }

            // The array may be empty when every pair was null or unmatched; the DragField is still
            // created and output.
            access.SetItem(0, new DragField(function, l_locus.ToArray()));
        }
    }
}
