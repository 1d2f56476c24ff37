/*
 * Reads a logistic-map parameter and a merge threshold and passes each through RectifyDomain with
 * a fixed range. It then writes the intervals returned by Maths.Bifurcation as a single list. If
 * either input is missing, the iteration stops before any rectifying or computing.
 */
using Grasshopper2;
using Grasshopper2.Components;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Analysis;

[IoId("00000000-f5f0-4043-af31-e3c523a089d7")]
[Author("ObleDor")]
public sealed class BifurcationSlice : Component
{
    /// <inheritdoc />
    public BifurcationSlice()
        : base(
            new Nomen(
                "Bifurcation Slice",
                "Compute a slice of the Logistic Bifurcation Diagram.",
                "Maths",
                "Special",
                10,
                (Rank)10))
    {
    }

    /// <inheritdoc />
    public BifurcationSlice(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Argument", "x", "Bifurcation parameter.", new UiNumber(2, 3.55m, decimal.Zero, 5m));
        inputs.AddNumber("Epsilon", "ε", "Threshold below which adjacent samples are merged into a single interval.", new UiNumber(4, 0.01m, decimal.Zero, 0.1m));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        // Access.Twig makes the output take the whole collection of intervals from one call as one
        // list, rather than a single item.
        outputs.AddInterval("Intervals", "In", "Bifurcation intervals containing the iterated values of the logistic map.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
        if (!access.GetItem(0, out double x))
            return;

        if (!access.GetItem(1, out double epsilon))
            return;

        // RectifyDomain receives each value by ref, together with its allowed range and a label
        // for messages. The allowed ranges are 0 to 100 for the parameter and 0.000001 to 0.5 for
        // epsilon. Maths.Bifurcation gets whatever values these calls leave behind.
        access.RectifyDomain(ref x, (0.0, 100.0), "parameter");
        access.RectifyDomain(ref epsilon, (0.000001, 0.5), "epsilon");

        access.SetTwig(0, Maths.Bifurcation(x, epsilon));
    }
}
