/*
 * Regroups contour curves as a migration aide. Each contour branch needs a layer branch at the
 * same path, of equal and non-empty length; its curves are then sorted into one new branch per
 * layer value, from the lowest to the highest. Process reads both trees and hands them to Arrange,
 * which builds each result path from the branch's position among all contour branches.
 */
namespace IntersectComponents.Physical;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters;
using GrasshopperIO;
using System;
using System.Collections.Generic;

/// <summary>
///     Arranges contour curves into one branch per section, grouping the curves of every contoured shape by their layer.
///     Shapes without matching layers are skipped.
/// </summary>
[IoId("00000000-9ab2-4381-94c0-94be398eb12c")]
[Author("ObleDor")]
public sealed class ContourSectionsMigration : MigrationAideComponent
{
    internal const string Id = "00000000-9ab2-4381-94c0-94be398eb12c";

    public ContourSectionsMigration()
        : base("Contour Sections", "Arrange contours into one branch per section.", "Intersect", "Intersection") { }

    public ContourSectionsMigration(IReader reader)
        : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddCurve("Contours", "Ct", "Contour curves, one twig per contoured shape.", Access.Tree, Requirement.MayBeMissing);
        inputs.AddInteger("Layers", "Ly", "Layer of every contour curve.", Access.Tree, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddCurve("Contours", "Ct", "Contour curves, one branch per section.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
        // If either tree is missing, nothing is set for the output.
        if (!access.GetTree<object>(0, out var contours) || !access.GetTree<int>(1, out var layers))
        {
            return;
        }

        access.SetTree(0, Arrange(contours, layers));
    }

    internal static Tree<object> Arrange(Tree<object> contours, Tree<int> layers)
    {
        // Holds the layer paths as a set, so contour branches without a layer branch at the same
        // path are skipped.
        var sections = new HashSet<Path>(layers.Paths.Forwards);
        var paths = new List<Path>();
        var twigs = new List<Twig<object>>();
        var index = 0;
        foreach (var path in contours.Paths.Forwards)
        {
            // The index advances before any skip, so section numbers count every contour branch,
            // skipped ones included.
            var section = ToGrasshopper1Path(path, index++);
            if (!sections.Contains(path))
            {
                continue;
            }

            var pears = contours.Twigs[path].ToPearArray(ToArrayMethod.Always);
            var layer = layers.Twigs[path].ToItemArray(ToArrayMethod.Always);
            // Skips empty branches and branches whose layer count differs from their curve count,
            // which also guarantees that the loop below sets min and max.
            if (pears.Length == 0 || pears.Length != layer.Length)
            {
                continue;
            }

            var min = int.MaxValue;
            var max = int.MinValue;
            foreach (var value in layer)
            {
                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }

            // Makes one bucket per integer from min to max. For layers 3, 5, 3, min is 3 and max
            // is 5, giving three buckets: curves 0 and 2 go to bucket 0, and curve 1 goes to
            // bucket 2.
            var buckets = new List<Pear<object>>[max - min + 1];
            for (var i = 0; i < buckets.Length; i++)
            {
                buckets[i] = [];
            }

            for (var i = 0; i < pears.Length; i++)
            {
                buckets[layer[i] - min].Add(pears[i]);
            }

            // Every bucket gets a branch, empty ones too, so the last path element is the layer
            // minus min. In the example above, layer 4 yields an empty branch at element 1.
            for (var i = 0; i < buckets.Length; i++)
            {
                paths.Add(section.AppendElement(i));
                twigs.Add(Garden.TwigFromPears(buckets[i]));
            }
        }

        return Garden.TreeFromTwigs(new Paths(paths), twigs);
    }

    /// <summary>
    ///     Replaces the last element of the path with the iteration and drops its first element, falling back to a path
    ///     holding only the iteration.
    /// </summary>
    private static Path ToGrasshopper1Path(Path path, int iteration) =>
        path.ReplaceLastElement(iteration).RemoveFirstElement() ?? new Path(iteration);
}
