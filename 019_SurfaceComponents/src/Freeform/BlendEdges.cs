/*
 * Rounds chosen edges of a surface with a blend of constant size, using RhinoCommon's edge fillet
 * routine. Process reads the surface, the edge indices, the size, the rail type and the setback
 * flag. It hands the surface and indices to FilletEdges.ProcessEdges, which gives back a Brep and
 * an edge index array. Every listed edge is then blended with the same size. A near-zero size or
 * an empty edge list passes the input through unchanged, while a failed or fragmented result
 * raises an error.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-9303-470c-853c-161316cccebe")]
    [Author("ObleDor")]
    public sealed class BlendEdges : Component, IPinCushion
    {
        public BlendEdges()
            : base(new Nomen("Blend Edges", "Blend sharp edges in a surface.", "Surface", "Modifier", 20, (Rank)10))
        {
        }

        public BlendEdges(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default input is a box 8 long in x, 4 in y and 2 tall, standing on the world XY
            // plane, so the default edge index 0 points at a real edge.
            Box box = new Box(Plane.WorldXY, new Interval(-4, 4), new Interval(-2, 2), new Interval(0, 2));

            inputs.AddSurface("Surface", "Sf", "Surface whose edges to blend.").Set(box);
            // Twig access gives Process all indices of the branch at once, so every listed edge
            // goes into a single fillet call.
            inputs.AddInteger("Edges", "Ed", "Edge indices to blend.", Access.Twig).Set(0);
            inputs.AddNumber("Size", "Sz", "Blend size.").Set(1.0);
            inputs.AddEnum<FilletType>("Type", "Ty", "Blend type.", FilletType.RollingBall);
            inputs.AddBoolean("Setback", "Sb", "Set back blend corners.").Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Surface with blended edges.");
        }

        /// <summary>
        /// Exposes the absolute and angular tolerance pins, whose values Process reads through
        /// GetTolerance and passes to the fillet call.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
                yield return AngularTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object sf);
            access.GetTwig(1, out Twig<int> edges);

            access.GetItem(2, out double size);
            access.GetItem(3, out RailType type);
            access.GetItem(4, out bool setback);

            // Size is brought into the non-negative range before the near-zero test below.
            access.RectifyDomain(ref size, (0, double.PositiveInfinity), "radius");
            access.GetTolerance(out double tol);
            Angle ang = default(Angle);
            access.GetTolerance(out ang);

            // A size at or below 1e-6 counts as no blend: the input surface is returned as is and
            // the fillet call is skipped.
            if (size <= 1e-6)
            {
                access.SetItem(0, sf);
                return;
            }

            FilletEdges.ProcessEdges(sf, edges, access, out Brep brep, out int[] eds);

            // With no usable edges there is nothing to blend, so the input goes out untouched and
            // no error is raised.
            if (eds.IsNullOrEmpty())
            {
                access.SetItem(0, sf);
                return;
            }

            // Holds one equal entry per edge. Passing this array as both the start and the end
            // radii keeps the blend size constant along each edge.
            double[] sizes = ArrayEx.Create(size, eds.Length);

            // BlendType.Blend selects a blend. The setback flag and the absolute tolerance come
            // from the inputs, and the angular tolerance is converted to radians.
            Brep[] breps = Brep.CreateFilletEdges(brep, eds, sizes, sizes, BlendType.Blend, type, setback, tol, ang.Radians);

            if (breps.IsNullOrEmpty())
            {
                access.AddError("Failed Blend", "The blend operation did not yield a result.");
                access.SetItem(0, sf);
                return;
            }

            // Keeps only the fragment with the largest area. Slot 0 is compared first, so
            // overwriting it later loses nothing: areas 3, 7, 5 leave maxarea at 7 and breps[0]
            // holding the second fragment.
            if (breps.Length > 1)
            {
                access.AddError("Partial Fillet", "The blend operation yielded several surface fragments, indicating a partially failed result. Only the largest of these will be outputted.");
                double maxarea = 0.0;

                for (int i = 0; i < breps.Length; i++)
                {
                    double area = AreaMassProperties.Compute(breps[i]).Area;

                    if (area <= maxarea)
                        continue;

                    maxarea = area;
                    breps[0] = breps[i];
                }
            }

            // This is either the single result or the largest fragment chosen above.
            access.SetItem(0, breps[0]);
        }
    }
}
