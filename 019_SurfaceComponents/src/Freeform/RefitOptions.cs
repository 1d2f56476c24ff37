/*
 * Adds or replaces a "refit" tolerance entry in a surface-options tuple, for components that
 * support a refitting post-process. The options input defaults to an empty tuple, so the component
 * can also start a fresh set of options.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Types;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
  [Author("JordanP")]
  [IoId("00000000-422e-4093-9df4-b0c378473cec")]
  public sealed class RefitOptions
    : Component
  {
    public RefitOptions()
      : base(new Nomen(
          "Refit Options",
          "Modify surface creation options to include a refitting " +
          "post-process step. Components in the 'Loft' and 'Sweep' " +
          "categories support refitting steps.",
          "Surface",
          "Modifier",
          1, (Rank)10))
    {
    }

    public RefitOptions(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTuple("Options", "Op",
        "Surface creation options to modify.",
        Access.Item)
        .Set(NTuple.Empty);
      inputs.AddNumber("Tolerance", "Tl",
        "Refitting tolerance to apply.",
        new UiNumber(3, 0.1M, 0.0M, 1.0M),
        Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTuple("Options", "Op",
        "Surface options with a modified refitting post-process.",
        Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out NTuple options);
      // Without a tolerance, the options pass through unchanged.
      if (access.GetItem(1, out double tolerance))
      {
        // Any existing refit entry, matched case-insensitively, is removed first, so at most the
        // new entry remains. An invalid tolerance therefore leaves the options with no refit entry
        // at all: for example, 0 fails the 1e-12 test, an error is raised, and the old entry is
        // gone.
        options.Pare("refit", System.StringComparison.OrdinalIgnoreCase);
        if (double.IsNaN(tolerance) || double.IsInfinity(tolerance) || tolerance < 1e-12)
          access.AddError(
            $"The '{access.NameIn(1)}' input contains an invalid tolerance value.",
            "Valid refitting tolerances must be significantly positive numbers.");
        else
         options += ("refit", tolerance);
      }
      access.SetItem(0, options);
    }
  }
}
