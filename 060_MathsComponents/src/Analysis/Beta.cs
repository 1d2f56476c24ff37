/*
 * Reads two real arguments and writes Maths.Beta and Maths.BetaLn of the same pair to two outputs.
 * If either argument is missing, the iteration ends with both outputs unset.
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

[IoId("00000000-22CD-442F-ADDF-BAEA3D635BF2")]
[Author("ObleDor")]
public sealed class Beta: Component
{
    /// <inheritdoc />
    public Beta()
        : base(
            new Nomen(
                "Beta(z,w)",
                "Compute the real component of a beta function.",
                "Maths",
                "Special",
                10,
                (Rank)10))
    {
    }

    /// <inheritdoc />
    public Beta(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Z Argument", "z", "First Beta argument.");
        inputs.AddNumber("W Argument", "w", "Second Beta argument.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Beta", "Rb", "Beta result.");
        outputs.AddNumber("Ln(Beta)", "Lb", "Natural logarithm of the beta result.");
    }

    protected override void Process(IDataAccess access)
    {
        // Both reads must succeed before anything is computed, so a missing z or w never yields a
        // half-filled result.
        if (!access.GetItem(0, out double arg1))
            return;

        if (!access.GetItem(1, out double arg2))
            return;

        double result = Maths.Beta(arg1, arg2);
        // The logarithm output comes from its own BetaLn call, not from taking the log of result,
        // so the two outputs are computed independently.
        double log = Maths.BetaLn(arg1, arg2);

        access.SetItem(0, result);
        access.SetItem(1, log);
    }
}
