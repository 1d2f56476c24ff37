/*
 * Reverses a surface's normal, either every time or only when it disagrees with an optional guide
 * surface. The input is first flipped through its type assistant. With a guide, up to 100 vertices
 * of an analysis mesh of the input are sampled and the input and guide normals are compared at the
 * closest points to each. The flip is discarded when most samples already agree, and the second
 * output reports whether the flipped version was emitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI.Canvas;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace SurfaceComponents.Freeform
{
    /// <summary>
    /// Reverses the normal direction of a surface.
    /// </summary>
    [IoId("00000000-cfea-4611-9f1c-9710eff45220")]
    [Author("JaneDoe")]
    public sealed class FlipSurface : Component
	{
		public FlipSurface() : base(new Nomen("Flip Surface", "Flip the normal direction of a surface.", "Surface", "Modifier", 1, rank: Rank.Normal))
		{
		}
		public FlipSurface(IReader reader) : base(reader)
		{
		}

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSurface("Surface", "Sf", "Surface to rebuild.",
                Access.Item, Requirement.MustExist);
            inputs.AddSurface("Guide", "Gd", "Optional guide. The surface will only be flipped if it's orientation is counter to the guide.",
                Access.Item, Requirement.MayBeMissing);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Surface with flipped normal.");
            outputs.AddBoolean("Flipped", "Fl", "Boolean indicating whether the surface was flipped.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItemWithSurfaceAssistant(0, out var shape, out var assist);
            var flip = assist.FlipDirection(shape);

            // Early out in case the flip op failed or if the surface is planar.
            if (flip == null || flip == shape)
            {
                // A null flip, or one that returns the very same object, counts as not flipped, so
                // the input passes through with false.
                access.SetItem(0, shape);
                access.SetItem(1, false);
                return;
            }

            // Evaluate guide
            if (access.GetItem(1, out object guide))
            {
                var guideAssistant = TypeAssistantServer.FindSurfaceAssistant(guide);
                // An unknown guide type is reported and the guide is ignored, so the surface is
                // flipped as if no guide were given.
                if(guideAssistant is null)
                    access.AddError("Invalid Guide", "Guide is not a known type of surface.");
                else
                {
                    // Get mesh for guide analysis.
                    var guideMesh = assist.ConvertToBrep(shape).ToMeshSafe(MeshingParameters.DefaultAnalysisMesh);

                    // Get point sample.
                    List<Point3d> allPoints = new List<Point3d>();
                    // Sample points come from the input surface's own mesh, and each point is then
                    // projected onto both the input and the guide.
                    foreach(var m in guideMesh)
                        allPoints.AddRange(m.Vertices.ToPoint3dArray());

                    // Sort sample.
                    allPoints.Sort( (a,b) =>
                    {
                        // Ordering by a weighted sum of coordinate hashes gives a fixed,
                        // repeatable shuffle, so the first 100 samples are not simply the first
                        // vertices in mesh order.
                        int A = (1153 * a.X.GetHashCode()) + (1949 * a.Y.GetHashCode()) + (5039 * a.Z.GetHashCode());
                        int B = (1153 * b.X.GetHashCode()) + (1949 * b.Y.GetHashCode()) + (5039 * b.Z.GetHashCode());
                        return A.CompareTo(B);
                    });

                    // Count failures and useful samples.
                    int good = 0;
                    int bad = 0;
                    for (int i = 0; i < Math.Min(100, allPoints.Count); i++)
                    {
                        var p1 = assist.FindClosestParameter(shape, allPoints[i]);
                        var p2 = guideAssistant.FindClosestParameter(guide, allPoints[i]);
                        var n1 = assist.EvaluateNormal(shape, p1);
                        var n2 = guideAssistant.EvaluateNormal(guide, p2);
                        // With a tolerance of 90 degrees, the test returns 1 for normals within a
                        // right angle of each other, so any sample whose two normals point roughly
                        // the same way counts as agreeing.
                        if (n1.IsParallelTo(n2, Math.PI / 2) == 1)
                            good++;
                        else
                            bad++;
                    }

                    // Majority test.
                    if (good > bad)
                    {
                        // Only a strict majority keeps the input; a tie such as 50 to 50 falls
                        // through and outputs the flipped surface.
                        access.SetItem(0, shape);
                        access.SetItem(1, false);
                        return;
                    }
                }
                
            }

            // Reached when no guide is given, when the guide type is unknown, or when the samples
            // mostly disagree.
            access.SetItem(0, flip);
            access.SetItem(1, true);

        }
    }
}
