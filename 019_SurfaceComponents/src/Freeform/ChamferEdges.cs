/*
 * Cuts chosen edges of a surface with a flat chamfer of constant size. It reads the surface, edge
 * indices, size and rail type, and turns the surface and indices into a Brep and an edge array
 * through FilletEdges.ProcessEdges. It then calls RhinoCommon's fillet routine in chamfer mode
 * with setback turned off. A tiny size or an empty edge list returns the input unchanged. An empty
 * result is an error, and a fragmented result keeps only its largest piece.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-82f9-4f55-8cbf-448a82e0e787")]
    [Author("ObleDor")]
    public sealed class ChamferEdges : Component, IPinCushion
    {
        public ChamferEdges()
            : base(new Nomen("Chamfer Edges", "Chamfer sharp edges in a surface.", "Surface", "Modifier", 20, (Rank)21))
        {
        }

        public ChamferEdges(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default surface is an 8 by 4 by 2 box on the world XY plane, so the default edge
            // 0 exists.
            Box box = new Box(Plane.WorldXY, new Interval(-4, 4), new Interval(-2, 2), new Interval(0, 2));

            inputs.AddSurface("Surface", "Sf", "Surface whose edges to chamfer.").Set(box);
            inputs.AddInteger("Edges", "Ed", "Edge indices to chamfer.", Access.Twig).Set(0);
            inputs.AddNumber("Chamfer", "Ch", "Chamfer size.").Set(1.0);
            inputs.AddEnum<FilletType>("Type", "Ty", "Fillet type.", FilletType.RollingBall);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Surface with chamfered edges.");
        }

        /// <summary>
        /// Declares the absolute and angular tolerance pins that Process reads through
        /// GetTolerance.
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

            // Negative sizes are brought into range first, so the 1e-6 test below only sees
            // non-negative values.
            access.RectifyDomain(ref size, (0, double.PositiveInfinity), "radius");
            access.GetTolerance(out double tol);
            Angle ang = default(Angle);
            access.GetTolerance(out ang);

            // A chamfer of near-zero size would change nothing, so the surface passes straight
            // through.
            if (size <= 1e-6)
            {
                access.SetItem(0, sf);
                return;
            }

            FilletEdges.ProcessEdges(sf, edges, access, out Brep brep, out int[] eds);

            // An empty or null index array means no edges qualified, so the input is returned
            // without an error.
            if (eds.IsNullOrEmpty())
            {
                access.SetItem(0, sf);
                return;
            }

            // The same size is repeated once per edge and used for both ends, which gives an even
            // chamfer along the whole edge.
            double[] sizes = ArrayEx.Create(size, eds.Length);

            // BlendType.Chamfer makes flat cuts, and setback is fixed to false here rather than
            // read from an input.
            Brep[] breps = Brep.CreateFilletEdges(brep, eds, sizes, sizes, BlendType.Chamfer, type, false, tol, ang.Radians);

            if (breps.IsNullOrEmpty())
            {
                access.AddError("Failed Chamfer", "The chamfer operation did not yield a result.");
                access.SetItem(0, sf);
                return;
            }

            // Only the piece with the largest area survives. Slot 0 is overwritten with each new
            // maximum, so with areas 2, 9, 4 the output is the piece of area 9.
            if (breps.Length > 1)
            {
                access.AddError("Partial Fillet", "The chamfer operation yielded several surface fragments, indicating a partially failed result. Only the largest of these will be outputted.");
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

            // Outputs the single result, or the largest fragment picked by the loop.
            access.SetItem(0, breps[0]);
        }
    }
}
