/*
 * Removes trims from a surface's faces, either for every edge or only for chosen edge indices.
 * Primitive shapes, plain surfaces, SubDs and breps whose faces are all untrimmed are passed
 * through unchanged. Each requested index then gets a warning that it cannot be untrimmed. For
 * other breps, Process calls Untrimming.FullUntrim when no indices are given, and otherwise checks
 * the indices and calls Untrimming.PartialUntrim. Each failure path adds a message and outputs the
 * original input, so downstream components still get geometry. The local warning helpers capture
 * access and edgeIndices from Process.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Geometry.Surface;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Types;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SurfaceComponents.Breps;

[IoId("00000000-7890-6690-7b38-e1d28dd3f635")]
[Author("ZalriTix")]
public sealed class Untrim : Component, IPinCushion
{
    public Untrim()
        : base(new Nomen("Untrim Edges", "Untrim some or all edges of a surface.", "Surface",
            "Modifier", 2))
    {
    }

    public Untrim(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        var disc = new ArcCurve(new Circle(Plane.WorldXY, 4.0));
        var hole = new ArcCurve(new Circle(Plane.WorldXY, 2.0));
        var trim = Brep.CreatePlanarBreps(new[]{disc, hole},1e-6)[0];
        inputs.AddSurface("Surface", "Sf", "Surface to untrim.").Set(trim);
        // The indices can be missing entirely. In that case every edge is handled.
        inputs.AddIndex("Edge indices", "Ix", "Optional edge indices to trim. " +
            "If omitted, all edges will be trimmed.", Access.Twig, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs) =>
        outputs.AddSurface("Surface", "Us", "Surface with untrimmed faces.");

    /// <summary>
    /// Lists the absolute tolerance pin as the only pin this component supports.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
        get
        {
            yield return AbsoluteTolerancePin.Id;
        }
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out object surface);
        var edgeIndices = new List<int>();

        // The indices are only read when the input delivered a list. Null entries are dropped.
        if(access.GetTwig(1, out Twig<int> inputIndices))
            edgeIndices.AddRange(inputIndices.NonNullItems);

        access.GetTolerance(out double tol);

        // These shape types and plain Rhino surfaces are caught before any conversion and returned
        // as they are. When no indices were given, there is nothing to warn about.
        switch (surface)
        {
            //First we need to check the surfaces which can really not be untrimmed.
            case Box:
            case Tube:
            case Sphere:
            case Torus:
            case Rhino.Geometry.Surface:
                WarnAboutAllNaturalEdges();
                access.SetItem(0, surface);
                return;
        }

        //Then we can check the surfaces which can be untrimmed.
        SurfaceLikeType surfaceType = SurfaceBroker.CastOrConvert(surface, out _, out var brep, out _);

        switch (surfaceType)
        {
            case SurfaceLikeType.Brep:
                // A brep whose faces are all plain surfaces has no trims to remove. A brep with no
                // faces also takes this path, because All returns true for an empty sequence.
                if (brep.Faces.All(f => f.IsSurface))
                {
                    WarnAboutAllNaturalEdges();
                    access.SetItem(0, surface);
                    return;
                }
                if (edgeIndices.Count == 0)
                {
                    // A full untrim that returns null adds an error, and the original input is
                    // output instead.
                    Brep result = Untrimming.FullUntrim(brep, tol);
                    if (result is null)
                        access.AddError("Untrim Failed", "Could not extract underlying surfaces.");
                    access.SetItem(0,result ?? surface);
                    return;
                }

                int edgeCount = brep.Edges.Count;
                var indexSet = new HashSet<int>();

                // Out-of-range indices warn and are dropped, and duplicates collapse in the set.
                // For example, [2, 2, 9] on a brep with 5 edges warns about 9 and keeps {2}. The
                // loop runs backwards, so the warnings appear from last index to first.
                for (int i = edgeIndices.Count - 1; i >= 0; i--)
                {
                    if (edgeIndices[i] < 0 || edgeIndices[i] >= edgeCount)
                    {
                        WarnAboutInvalidEdge(edgeIndices[i]);
                    }
                    else
                    {
                        indexSet.Add(edgeIndices[i]);
                    }
                }

                // If none of the indices were usable, the input is returned untouched. The
                // warnings have already been issued.
                if (indexSet.Count == 0)
                {
                    access.SetItem(0, surface);
                    return;
                }

                (string, string)[] warnings = default;
                (string, string) error = default;
                var untrimmed = 
                    Untrimming.PartialUntrim(brep, indexSet, tol, out warnings, out error);

                // Warnings from the partial untrim are forwarded before the error check, so they
                // appear even when the operation fails.
                if (!warnings.IsNullOrEmpty())
                {
                    foreach (var warning in warnings)
                    {
                        var title = warning.Item1;
                        var message = warning.Item2;
                        access.AddWarning(title, message);
                    }
                }

                // A non-empty error title marks failure and takes precedence over the null check.
                // The error text is reported and the original surface is output.
                if(!string.IsNullOrEmpty(error.Item1))
                {
                    access.AddError(error.Item1, error.Item2);
                    access.SetItem(0, surface);
                    return;
                }
                if(untrimmed is null)
                {
                    access.AddError("Untrim Failed", "The untrim operation failed to return a result.");
                    access.SetItem(0, surface);
                    return;
                }
                // An invalid result gets one repair pass at the working tolerance. If it is still
                // invalid, it is output anyway with a warning rather than being discarded.
                if(!untrimmed.IsValid)
                {
                    untrimmed.Repair(tol);
                    if (!untrimmed.IsValid)
                    {
                        access.AddWarning("Imperfect Result", "The untrim operation failed to return a valid result.");
                    }
                }
                access.SetItem(0, untrimmed);

                return;
            // Converted plain surfaces and SubDs are treated like the pass-through shapes above,
            // with one warning per requested index.
            case SurfaceLikeType.Surf:
            case SurfaceLikeType.SubD:
                WarnAboutAllNaturalEdges();
                access.SetItem(0, surface);
                return;
            // Any other conversion result, including None, adds an error and outputs the original
            // input.
            default:
                access.AddError("Invalid Input", "Unrecognised surface type.");
                access.SetItem(0, surface);

                return;
        }

        // Warns once for each requested index. It does nothing when no indices were supplied.
        void WarnAboutAllNaturalEdges()
        {
            foreach(int index in edgeIndices)
            {
                WarnAboutNaturalEdge(index);
            }
        }
        void WarnAboutNaturalEdge(int index)
        {
            access.AddWarning("Incompatible Edge",
                $"The edge with index {index} cannot be untrimmed.");
        }
        void WarnAboutInvalidEdge(int index)
        {
            access.AddWarning("Invalid Edge",
                $"There is no edge with index {index} in this surface.");
        }
    }
}
