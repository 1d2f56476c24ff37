/*
 * Computes an integer distance between two texts with a metric taken from the StringMetric
 * enumeration, which defaults to Levenshtein. The comparison passed to Distance is ordinal, so
 * characters that differ only in case still count as different. No culture pin is offered, unlike
 * the other analysis components.
 */
using System;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using static Grasshopper2.Prose;

namespace TextComponents.Analysis
{
  [Author("ObleDor")]
  [IoId("00000000-8124-462F-94E1-008168180F8D")]
  public sealed class TextDistance : Component
  {
    public TextDistance() : base
      (new Nomen("Text Distance",
        "Compute the distance between two strings of text.",
        "Text", "Analysis", 1, Rank.Normal))
    { }
    public TextDistance(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("First Text String", "Ta", "First text for distance.", Access.Item)
        .Set("Polynomial");
      inputs.AddText("Second Text String", "Tb", "Second text for distance.", Access.Item)
        .Set("Parochial");
      // The metric is stored as an integer input shown as enum choices. Process reads it back as a
      // StringMetric value.
      inputs.AddInteger("Metric", "M", "Distance metric to be used.", Access.Item)
        .SetEnum(StringMetric.Levenshtein);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Distance", "D", "Distance between texts.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      // All three inputs are required. If any item cannot be read, Process returns early and
      // leaves the Distance output unset.
      if (!access.GetItem(0, out string ta)) { return; }
      if (!access.GetItem(1, out string tb)) { return; }
      if (!access.GetItem(2, out StringMetric me)) { return; }
      // Distance comes from the statically imported Prose class and receives the two texts, the
      // ordinal comparison and the metric.
      var di = Distance(ta, tb, StringComparison.Ordinal, me);
      access.SetItem(0, di);
    }
  }
}
