/*
 * Reports descriptive statistics of a continuous distribution on nine outputs: a text description,
 * then the limits, mean, mode, median, standard deviation, skewness and entropy. Every value
 * starts as NaN, or "unknown" for the text, and each property is read in its own try block. A
 * distribution that cannot supply one statistic therefore still yields the others, and all nine
 * outputs are set once an input arrives.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

namespace MathsComponents.Distributions;

[IoId("00000000-0A3B-4ED2-B59B-A85301A9C103")]
[Author("ObleDor")]
public sealed class DistributionStatistics : Component
{
  public DistributionStatistics()
    : base(new Nomen("Distribution Statistics", "Analyse properties of a statistical distribution.", nameof(Maths), nameof(Statistics), 3, Rank.Important))
  {
  }

  public DistributionStatistics(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // 0
    inputs.AddContinuous("Distribution", "Cd", "Continuous distribution.");
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // 0
    outputs.AddText("Description", "Dx", "Textual description of distribution.");

    // 1
    outputs.AddNumber("Minimum", "Lo", "Lower limit of distribution.");

    // 2
    outputs.AddNumber("Maximum", "Up", "Upper limit of distribution.");

    // 3
    outputs.AddNumber("Mean", "Mn", "Mean of distribution.");

    // 4
    outputs.AddNumber("Mode", "Md", "Mode of distribution.");

    // 5
    outputs.AddNumber("Median", "Me", "Median of distribution.");

    // 6
    outputs.AddNumber("Deviation", "Dv", "Standard deviation of distribution.");

    // 7
    outputs.AddNumber("Skewness", "Sk", "Skewness of distribution.");

    // 8
    outputs.AddNumber("Entropy", "En", "Entropy of distribution.");
  }

  protected override void Process(IDataAccess access)
  {
    // Without a distribution, the component returns before setting any output.
    if (!access.GetItem(0, out ContinuousDistribution dist)) return;

    // These defaults survive when the matching property throws, so NaN marks a statistic the
    // distribution could not provide.
    string desc = "unknown";
    double min = double.NaN, max = double.NaN;
    double mean = double.NaN, mode = double.NaN, median = double.NaN, deviation = double.NaN;
    double skewness = double.NaN, entropy = double.NaN;

    // Each read is isolated, with the exception swallowed. A throw from Mode, for instance, leaves
    // mode as NaN but does not stop Median or Entropy from being read.
    try { desc = dist.ToString(); } catch {}
    try { min = dist.Minimum; } catch {}
    try { max = dist.Maximum; } catch {}
    try { mean = dist.Mean; } catch { }
    try { mode = dist.Mode; } catch { }
    try { median = dist.Median; } catch { }
    try { deviation = dist.Deviation; } catch { }
    try { skewness = dist.Skewness; } catch { }
    try { entropy = dist.Entropy; } catch { }

    access.SetItem(0, desc);
    access.SetItem(1, min);
    access.SetItem(2, max);
    access.SetItem(3, mean);
    access.SetItem(4, mode);
    access.SetItem(5, median);
    access.SetItem(6, deviation);
    access.SetItem(7, skewness);
    access.SetItem(8, entropy);
  }
}
