/*
 * Trims a surface-like input to optional U and V parameter intervals and outputs the resulting
 * pieces as a twig. Process reads the input and both optional intervals, and passes the input
 * straight through when neither interval is supplied. Untrimmed surfaces, and single faces whose
 * surface is untrimmed, go to TrimSurface, which fills in any missing interval from the surface's
 * own domain. A trimmed single face is split by isocurves at the interval ends, and only pieces
 * whose parameter midpoints fall inside both intervals are kept. Multi-face breps and SubDs are
 * rejected with an error.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Analysis
{
    /// <summary>
    /// Trim a surface using subsets of the U and V domains.
    /// </summary>
    [IoId("00000000-73ad-4534-b2ee-ff7edbfbe6a7")]
    [Author("ComponentAuthor")]
    public sealed class SurfaceDomainTrim : Component
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="SurfaceDomainTrim"/> class.
        /// </summary>
        public SurfaceDomainTrim() : base(new Nomen("UV Trim",
            "Trim a surface using subsets of the U and V domains.", chapter: "Surface", section: "Modifier",
            slot: 2, rank: Rank.Vital))
        {
        }

        /// <summary>
        /// Serialisation constructor, do not use.
        /// </summary>
        /// <param name="reader">The IO reader.</param>
        public SurfaceDomainTrim(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Allows the component to add its inputs in a strongly-typed way.
        /// </summary>
        /// <param name="inputs">The input adder.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSurface("Surface", "Sf", "Surface for $(u,v)$ trimmed domain extraction.").Set(
                new PlaneSurface(Plane.WorldXY, new Interval(-3, 3), new Interval(-3, 3)));
            // MayBeMissing lets either interval be absent, which the code reads as keeping the
            // full domain in that direction.
            inputs.AddInterval("U Domain", "Du", "Optional trimming domain for the surface U direction.",
                requirement: Requirement.MayBeMissing);
            inputs.AddInterval("V Domain", "Dv", "Optional trimming domain for the surface V direction.",
                requirement: Requirement.MayBeMissing);
        }

        /// <summary>
        /// Allows the component to add its outputs in a strongly-typed way.
        /// </summary>
        /// <param name="outputs">The output adder.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Strip", "St", "Trimmed surfaces.", Access.Twig);
        }

        /// <summary>
        /// Logic which is invoked when run.
        /// </summary>
        /// <param name="access">A wrapper for input- and output data access.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object surface);
            // The return values record whether each interval was supplied, so the out values are
            // not trusted on their own.
            bool gotU = access.GetItem(1, out Interval u);
            bool gotV = access.GetItem(2, out Interval v);

            if (gotU == false && gotV == false)
            {
                // The raw input object is forwarded without conversion, so even a SubD or
                // multi-face brep passes through without an error here.
                access.SetTwig(0, Garden.ITwigFromOneValue(surface));
                return;
            }

            switch (SurfaceBroker.CastOrConvert(surface, out Surface ns, out Brep brep, out SubD _))
            {
                case SurfaceLikeType.Surf:
                    TrimSurface(access, ns, gotU, u, gotV, v);
                    break;

                case SurfaceLikeType.Brep:
                {
                    if (brep.Faces.Count > 1)
                    {
                        access.AddError("Invalid Input",
                            "Only single face surfaces can be trimmed based on their domain.");
                        return;
                    }

                    BrepFace face = brep.Faces[0];
                    if (face.IsSurface)
                    {
                        // An untrimmed face can be trimmed directly as a surface, skipping the
                        // split path below.
                        TrimSurface(access, face, gotU, u, gotV, v);
                        return;
                    }

                    // Trim curves live in the face's 2D parameter space, so this box's X and Y
                    // ranges are the U and V bounds of the trimmed region, not of the whole
                    // underlying surface.
                    var bx = BoundingBox.Empty;
                    foreach (int ae in face.AdjacentEdges())
                    {
                        foreach (int ti in brep.Edges[ae].TrimIndices())
                        {
                            Curve c = brep.Trims[ti].TrimCurve;
                            bx.Union(c.GetBoundingBox(true));
                        }
                    }

                    double uMin = bx.Min.X;
                    double uMax = bx.Max.X;
                    double vMin = bx.Min.Y;
                    double vMax = bx.Max.Y;

                    if (gotU)
                    {
                        // A zero-length interval, or one lying entirely outside the trimmed
                        // region, ends processing with no output and no error.
                        if (Math.Abs(u.Length) < 1e-16)
                            return;
                        if (u.Max <= uMin || u.Min >= uMax)
                            return;
                    }
                    else
                        u = face.Domain(0);

                    if (gotV)
                    {
                        if (Math.Abs(v.Length) < 1e-16)
                            return;
                        if (v.Max <= vMin || v.Min >= vMax)
                            return;
                    }
                    else
                        v = face.Domain(1);

                    var cutters = new List<Curve>();
                    // A cut is added only where an interval end lies strictly inside the trimmed
                    // region. For example, with region U 0..10 and u = 2..20, only one cutter is
                    // made, at U = 2.
                    if (gotU)
                    {
                        if (u.Min > uMin)
                            cutters.Add(face.IsoCurve(1, u.Min));
                        if (u.Max < uMax)
                            cutters.Add(face.IsoCurve(1, u.Max));
                    }

                    if (gotV)
                    {
                        if (v.Min > vMin)
                            cutters.Add(face.IsoCurve(0, v.Min));
                        if (v.Max < vMax)
                            cutters.Add(face.IsoCurve(0, v.Max));
                    }

                    // With no cutters, the intervals cover the whole trimmed region, so the brep
                    // is output unchanged.
                    if (cutters.Count == 0)
                    {
                        access.SetTwig(0, Garden.TwigFromOneValue(brep));
                        return;
                    }

                    Brep[] split = brep.Split(cutters, 1e-6);
                    if (split.IsNullOrEmpty())
                    {
                        access.AddError("Invalid Split", "Splitting the surface with the isocurves yielded an empty result.");
                        return;
                    }

                    // Iterating backwards keeps RemoveAt from shifting entries that have not yet
                    // been visited.
                    for (int i = split.Length - 1; i >= 0; i--)
                    {
                        Brep res = split[i];
                        // If the split hands back the input brep itself, it is copied first so
                        // that shrinking does not alter the input.
                        if (res == brep)
                            res = res.DuplicateBrep();

                        // Shrinking makes the face domain match this piece's own extent, so the
                        // domain midpoint below lies inside the piece.
                        res.Faces[0].ShrinkSurfaceToEdge();

                        Interval resU = res.Faces[0].Domain(0);
                        Interval resV = res.Faces[0].Domain(1);

                        // A piece is kept only if it lies inside both intervals. For example, a
                        // piece spanning U 2..10 has a midpoint of 6, which is inside u = 2..20,
                        // so it stays.
                        if (!u.IncludesParameter(resU.Mid) || !v.IncludesParameter(resV.Mid))
                            split = split.RemoveAt(i);
                    }

                    access.SetTwig(0, split);
                }
                    break;

                case SurfaceLikeType.SubD:
                    access.AddError("Invalid Input", "SubDs do not have U and V domains and can therefore not be used as an input.");
                    break;
            }
        }

        /// <summary>
        /// Trim an untrimmed surface to the given domains and output the result.
        /// </summary>
        /// <param name="access">A wrapper for input- and output data access.</param>
        /// <param name="surface">The surface to trim.</param>
        /// <param name="gotU">Whether a U domain was supplied.</param>
        /// <param name="u">The U domain.</param>
        /// <param name="gotV">Whether a V domain was supplied.</param>
        /// <param name="v">The V domain.</param>
        private static void TrimSurface(IDataAccess access, Surface surface, bool gotU, Interval u, bool gotV, Interval v)
        {
            // Any direction without a supplied interval keeps its full surface domain, so Trim
            // only narrows the directions that were given.
            if (gotU == false)
                u = surface.Domain(0);

            if (gotV == false)
                v = surface.Domain(1);

            Surface trim = surface.Trim(u, v);
            // When Trim returns null, an empty twig is output with no error message.
            if (trim == null)
            {
                access.SetTwig(0, Garden.ITwigEmpty());
                return;
            }

            access.SetTwig(0, Garden.ITwigFromOneValue(trim));
        }
    }
}
