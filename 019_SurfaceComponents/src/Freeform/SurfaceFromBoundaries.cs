/*
 * Makes planar surfaces from a twig of boundary curves, optionally projecting them onto a given
 * plane first. Curves are collected with their metadata in parallel lists, then passed to
 * Brep.CreatePlanarBrepsWithIndexMap, which also reports which curves each result used. That map
 * lets each output surface carry the metadata common to its own boundary curves.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using GrasshopperIO;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-1257-487f-b0ad-348766cd923a"), Author("ObleDor")]
    public sealed class SurfaceFromBoundaries : Component, IPinCushion
    {
        public SurfaceFromBoundaries() : base(
            new Nomen(
                name: "Surface From Boundaries",
                info: "Create a surface from coplanar boundary curves.",
                chapter: "Surface", section: "Freeform",
                slot: 1, rank: Rank.Obscure))
        { }

        public SurfaceFromBoundaries(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            const Access scope = Access.Twig;

            inputs.AddCurve(
                "Boundaries", "Bn",
                "One or more boundary curves.",
                scope,
                Requirement.MustExist)
            .Set(
                new Rectangle3d(Plane.WorldXY, 5.0, 3.0),
                new Circle(new Point3d(1.5, 1.5, 0.0), 0.5),
                new Circle(new Point3d(3.5, 1.5, 0.0), 0.5));

            inputs.AddPlane(
                "Plane Override", "Pl",
                "Optional plane override.",
                Access.Item,
                Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Surface from corner and bulge points.", Access.Twig);
        }

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            // The tolerance comes from the absolute tolerance pin, as declared in SupportedPins.
            access.GetITwig(0, out ITwig twig);
            access.GetTolerance(out double tol);

            var curves = new List<Curve>();
            var metas = new List<MetaData>();

            // Null items and items that do not convert to a Rhino curve are skipped. The curves
            // and metas lists stay index-aligned, which the mapping loop below relies on.
            foreach (var z in twig.NonNullPears)
            {
                if (CurveBroker.ToRhinoCurve(z.Item) is Curve crv)
                {
                    curves.Add(crv);
                    metas.Add(z.Meta);
                }
            }

            // The plane is optional. When given, every curve is flattened onto it, so non-coplanar
            // curves can still form one region.
            if (access.GetItem(1, out Plane plane))
            {
                var xform = Transform.PlanarProjection(plane);

                for (int i = 0; i < curves.Count; i++)
                {
                    // Each curve is duplicated before the transform, so the input data is not
                    // changed.
                    var oCrv = curves[i].DuplicateCurve();
                    oCrv.Transform(xform);
                    curves[i] = oCrv;
                }
            }

                // surfBndryMapping[i] lists the positions in curves, not in the twig, of the
                // boundaries used for brep i.
                var breps = Brep.CreatePlanarBrepsWithIndexMap(
                    curves, tol, out int[][] surfBndryMapping);

            // A null or empty result is a warning, not an error, and nothing is written to the
            // output.
            if (breps.IsNullOrEmpty())
            {
                access.AddWarning("Empty Result",
                    "No surface could be constructed from these boundary curves. " +
                    "This may or may not be an error.");
                return;
            }

            MetaData[] meta = null;
            // Metadata is built only if the input carried any. Otherwise the twig is written with
            // a null meta array.
            if (twig.MetaCount > 0)
            {
                meta = new MetaData[breps.Length];

                for (int i = 0; i < meta.Length; i++)
                {
                    // A brep with no listed boundaries keeps a null entry in meta.
                    if (!surfBndryMapping[i].IsNullOrEmpty())
                    {
                        var mMetas = new MetaData[surfBndryMapping[i].Length];
                        
                        for (int j = 0; j < surfBndryMapping[i].Length; j++)
                        {
                            mMetas[j] = metas[surfBndryMapping[i][j]];
                        }

                        // For example, a rectangle with two hole circles gives one brep whose
                        // mapping lists all three curves, so it keeps only the metadata all three
                        // share.
                        meta[i] = MetaData.FindCommonData(mMetas);
                    }
                }
            }

            access.SetTwig(0, breps, meta);
        }
    }
}
