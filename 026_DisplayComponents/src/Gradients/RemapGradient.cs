/*
 * Produces a copy of a gradient whose colours are moved from a source interval onto a target
 * interval. When no source is supplied, the gradient's own lower and upper bounds are used, so the
 * whole gradient is stretched onto the target. The automatic lower and upper flags of the existing
 * mapping are carried over into the new one.
 */
using Grasshopper2.Components;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace DisplayComponents.Gradients
{
  [IoId("00000000-d39e-49d0-a552-ddfbbdf642b5")]
  [Author("ObleDor")]
  public sealed class RemapGradient : Component
  {
    public RemapGradient()
    : base(new Nomen("Remap Gradient", "Remap a gradient from a source interval into a target interval.", "Display", "Gradient", 1, Rank.Normal))
    {
    }
    public RemapGradient(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGradient("Gradient", "Gr", "Gradient to map.").Set(StandardGradients.Matter);
      inputs.AddInterval("Source", "Si", "Optional source interval to map from. If omitted, the gradient's own interval is used.", Access.Item, Requirement.MayBeMissing);
      inputs.AddInterval("Target", "Ti", "Target interval to map into.").Set(new Interval(0, 10));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGradient("Gradient", "Gr", "Remapped gradient.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Gradient gradient);
      // GetItem returns false when the optional source is missing, which is what triggers the
      // fallback to the gradient's own bounds.
      if (!access.GetItem(1, out Interval source))
        source = new Interval(gradient.Mapping.GradientLower, gradient.Mapping.GradientUpper);
      access.GetItem(2, out Interval target);
      
      // An exact comparison, so only a length of exactly zero is caught and a very short interval
      // still passes through to the remap.
      if (source.Length.Equals(0))
      {
        access.AddError("Zero-length interval.", $"The '{access.NameIn(1)}' input contains a zero length interval, which cannot be mapped from.");
        access.SetItem(0, target);
      }
      else if (target.Length.Equals(0))
      {
        access.AddWarning("Zero-length interval.", $"The '{access.NameIn(2)}' input contains a zero length interval, which cannot be mapperd into.");
        // The unchanged gradient is passed on, so downstream components still receive a usable
        // value alongside the warning.
        access.SetItem(0, gradient);
      }
      else
      {
        var old_mapping = gradient.Mapping;
        // Example: source 0 to 1 and target 0 to 10 place the colour that sat at 0.5 at 5 instead.
        var new_mapping = new GradientMapping(source.T0, source.T1, target.T0, target.T1, old_mapping.AutoLower, old_mapping.AutoUpper);
        gradient = gradient.Remap(new_mapping);
        access.SetItem(0, gradient);
      }
    }
  }
}
