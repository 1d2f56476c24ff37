namespace DisplayComponents.Colours;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters;
using GrasshopperIO;
using System;
using static System.Math;

/// <summary>
///     Splits a Grasshopper 1 text justification number from 1, top left, to 9, bottom right, into a horizontal and a
///     vertical alignment.
/// </summary>
[IoId("00000000-4763-4b1a-8bf3-3fe633ad5271")]
[Author("ObleDor")]
public sealed class JustificationSplitMigration : MigrationAideComponent
{
    public JustificationSplitMigration()
        : base("Justification Split", "Split a Grasshopper 1 text justification number, 1 to 9 across three rows, into horizontal and vertical alignments.",
            "Display", "Visuals") { }

    public JustificationSplitMigration(GrasshopperIO.IReader reader)
        : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        ((Parameter<int>)inputs.AddInteger("Justification", "Ju", "Justification from 1, top left, to 9, bottom right.", Access.Item, Requirement.MustExist)).Set([7]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddEnum<AlignH>("Horizontal", "Ha", "Horizontal alignment.");
        outputs.AddEnum<AlignV>("Vertical", "Va", "Vertical alignment.");
    }

    protected override void Process(IDataAccess access)
    {
        // The input must exist, so the result of the read is ignored.
        _ = access.GetItem<int>(0, out var justification);
        Split(justification, out var horizontal, out var vertical);

        // Enum outputs are set with their integer values.
        access.SetItem(0, (int)horizontal);
        access.SetItem(1, (int)vertical);
    }

    /// <summary>
    ///     Splits a justification from 1 to 9 across three rows and three columns, with values outside that range clamped.
    /// </summary>
    public static void Split(int justification, out AlignH horizontal, out AlignV vertical)
    {
        // Moves the value to the range 0 to 8. For example, 7 becomes 6, which gives column 0 and
        // row 2, so Left and Bottom.
        var value = Min(8, Max(0, justification - 1));
        horizontal = new[] { AlignH.Left, AlignH.Centre, AlignH.Right }[value % 3];
        vertical = new[] { AlignV.Top, AlignV.Middle, AlignV.Bottom }[value / 3];
    }
}
