/*
 * Rounds chosen sharp edges of a surface, polysurface or SubD with a constant-radius fillet.
 * Process reads the inputs and hands the shape and index list to ProcessEdges. ProcessEdges
 * converts the shape to a Brep, translates the user's indices into Brep edge indices and drops
 * edges that cannot be filleted. The remaining indices go to Brep.CreateFilletEdges, and if that
 * yields several pieces, only the one with the largest area is output. When the radius is about
 * zero, no edge survives, or the fillet returns nothing, the unchanged input is passed through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Documentation;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Parameters;
using System.Runtime.CompilerServices;
using Rhino.Geometry;
using System.Diagnostics;
using Grasshopper2.UI.Canvas;

namespace SurfaceComponents.Freeform
{
    /// <summary>
    /// Fillets all or a subset of sharp edges in a surface or polysurface.
    /// </summary>
    [IoId("00000000-2BA4-4B7B-9B57-AC8D42C425C5")]
    [Author("JaneDoe")]
    public sealed class FilletEdges : Component, IPinCushion
	{
		public FilletEdges() : base(new Nomen("Fillet Edges", "Fillet sharp edges in a surface.", "Surface", "Modifier", 20, rank: (Rank)173))
		{
		}
		public FilletEdges(IReader reader) : base(reader)
		{
		}

        protected override void AddInputs(InputAdder inputs)
        {
            // By default an 8 by 4 by 2 box has its edge 0 filleted at radius 1.
            var cube = new Box(Plane.WorldXY, new Interval(-4,4), new Interval(-2,2), new Interval(0,2));
            inputs.AddSurface("Surface", "Sf", "Surface whose edges to fillet.",
                            Access.Item, Requirement.MustExist)
                            .Set(cube);
            inputs.AddInteger("Edges", "Ed", "Edge indices to fillet.",
                            Access.Twig, Requirement.MustExist)
                            .Set(new int[] { 0 });
            inputs.AddNumber("Radius", "Rd", "Fillet radius.",
                            Access.Item, Requirement.MustExist)
                            .Set(1);
            inputs.AddEnum<FilletType>("Type", "Ty", "Fillet type.", FilletType.RollingBall,
                            Access.Item, Requirement.MustExist);
            inputs.AddBoolean("Setback", "Sb", "Set back fillet corners.",
                            Access.Item, Requirement.MustExist)
                            .Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Surface with filleted edges.", Access.Item);
        }
        IEnumerable<Guid> IPinCushion.SupportedPins => new[]
        {
            AbsoluteTolerancePin.Id,
            AngularTolerancePin.Id,
        };
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object shape);
            access.GetTwig(1, out Twig<int> edges);
            access.GetItem(2, out double radius);
            access.GetItem(3, out RailType fType);
            access.GetItem(4, out bool setback);
            access.RectifyDomain(ref radius, (0, Double.PositiveInfinity), "radius");

            access.GetTolerance(out double tol);
            Angle ang = default;
            // The angular tolerance is passed to the fillet in radians, next to the absolute
            // tolerance read just above.
            access.GetTolerance(out ang);
            
            // A radius of at most 1e-6 returns the input unchanged before any conversion, and so
            // does any value the domain check above brings to zero.
            if (radius <= 1e-6)
            {
                access.SetItem(0, shape);
                return;
            }

            // Cast input surface.
            ProcessEdges(shape, edges, access, out Brep brp, out int[] filtered);
            // ProcessEdges leaves the index array null when conversion fails, so this test catches
            // both a failed conversion and an index set that filtering emptied.
            if (filtered.IsNullOrEmpty())
            {
                access.SetItem(0, shape);
                return;
            }

            // Fillet edges.
            var radii = ArrayEx.Create(radius, filtered.Length);
            // The same radius array serves as start and end radius, giving a constant fillet along
            // each edge.
            var results = Brep.CreateFilletEdges(brp, filtered, radii, radii, BlendType.Fillet, fType, setback, tol, ang.Radians);
            if (results.IsNullOrEmpty())
            {
                access.AddError("Failed Fillet", "The fillet operation did not yield a result.");
                access.SetItem(0, shape);
                return;
            }
            if (results.Length > 1)
            {
                access.AddError("Partial Fillet", "The fillet operation yielded several surface fragments, indicating a partially failed result. Only the largest of these will be outputted.");
                // The loop keeps the largest piece by overwriting slot 0 whenever a larger area is
                // found; with fragment areas 5, 12 and 7, slot 0 ends up holding the fragment with
                // area 12.
                double maxArea = 0;
                for(int i = 0; i < results.Length; i++)
                {
                    var amp =  AreaMassProperties.Compute(results[i]);
                    var area = amp.Area;
                    if (area > maxArea)
                    {
                        maxArea = area;
                        results[0] = results[i];
                    }
                }
            }
            access.SetItem(0, results[0]);
        }
        /// <summary>
        /// Returns true once a Brep is obtained, even if no edges survive, and false with both
        /// outputs left null when the shape cannot be converted. Indices are read differently per
        /// shape type: side numbers for a plain surface, edge indices for a Brep, and edge ids for
        /// a SubD, which are mapped through a proxy Brep.
        /// </summary>
        public static bool ProcessEdges(object shape, Twig<int> edges, IDataAccess access, out Brep target, out int[] edgeIndices)
        {
            target = null;
            edgeIndices = null;

            // Cast shape parameter and create score tree.
            var indexList = new List<int>();
            var t = SurfaceBroker.CastOrConvert(shape, out Surface srf, out Brep brp, out SubD sbd);
            switch (t)
            {
                case SurfaceLikeType.Surf:
                    target = srf.ToBrep();
                    foreach (int e in edges.NonNullItems)
                    {
                        // For a plain surface, indices 0 to 3 name its sides: adding 3 maps them
                        // onto IsoStatus West, South, East and North. Each side is matched to the
                        // Brep edge whose midpoint lies within 0.0001 of that iso-curve's
                        // midpoint, and all other indices are ignored.
                        if (e >= 0 && e <= 3)
                        {
                            var p = srf.IsoCurve((IsoStatus)(e + 3)).PointAtNormalizedLength(0.5);
                            for (int i = 0; i < target.Edges.Count; i++)
                            {
                                if (target.Edges[i].PointAtNormalizedLength(0.5).DistanceTo(p) < 0.0001)
                                {
                                    if (indexList.Contains(i))
                                        break;
                                    indexList.Add(i);
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case SurfaceLikeType.Brep:
                    target = brp;
                    foreach (int e in edges.NonNullItems)
                    {
                        // Out-of-range and repeated Brep indices are dropped without a message.
                        if (e >= 0 && e < brp.Edges.Count && !indexList.Contains(e))
                            indexList.Add(e);
                    }
                    break;
                case SurfaceLikeType.SubD:
                    // The proxy builds a Brep from the SubD and maps each SubD edge id to the Brep
                    // edges it became; an id that exists on the SubD but maps to no Brep edge is
                    // reported as smooth.
                    var proxy = new SubDEdgeProxy(sbd, edges.NonNullItems, false);
                    target = proxy.Brep;

                    // Successful conversion.
                    if (target != null)
                    {
                        foreach (int sbdIndex in edges.NonNullItems)
                        {
                            var elements = proxy.BrepEdgeIndices(sbdIndex);
                            if(elements.Length == 0 && sbdIndex >= 0 && sbd.Edges.Find((uint)sbdIndex) != null)
                                access.AddWarning("Smooth Edge", "Smooth edges cannot be processed and will be omitted automatically.");
                            foreach(int element in elements)
                            {
                                if (!indexList.Contains(element))
                                    indexList.Add(element);
                            }
                        } 
                    }
                    break;
            }

            // Pre-test for validity
            if (target is null)
            {
                access.AddError("Invalid Surface", "Surface could not be converted into Rhino compliant geometry.");
                return false;
            }

            // Filter user input.
            for (int i = indexList.Count - 1; i >= 0; i--)
            {
                // Walking backwards lets RemoveAt drop an entry without shifting the entries not
                // yet visited. Only edges with exactly two faces that meet at a kink of more than
                // one degree survive.
                var edge = target.Edges[indexList[i]];
                if (edge.AdjacentFaces().Length < 2)
                {
                    access.AddWarning("Naked Edge", "Naked edges cannot be processed and will be omitted automatically.");
                    indexList.RemoveAt(i);
                }
                else if (edge.AdjacentFaces().Length > 2)
                {
                    access.AddWarning("Non-manifold Edge", "Non-manifold edges cannot be processed and will be omitted automatically.");
                    indexList.RemoveAt(i);
                }
                else if (edge.IsSmoothManifoldEdge(RhinoMath.ToRadians(1.0)))
                {
                    access.AddWarning("Smooth Edge", "Smooth edges cannot be processed and will be omitted automatically.");
                    indexList.RemoveAt(i);
                }
            }
            edgeIndices = indexList.ToArray();
            return true;
        }
    }
}
