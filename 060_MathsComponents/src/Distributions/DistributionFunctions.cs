/*
 * Turns a continuous distribution into a smooth density function. The distribution supplies
 * sampled x and y arrays for a preview. These are paired into points, and a monotone cubic
 * interpolation through them goes to the first output.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace MathsComponents.Distributions;

[IoId("00000000-5735-4827-A588-AF7B4C3F060F")]
[Author("ObleDor")]
public sealed class DistributionFunctions : Component
{
  public DistributionFunctions()
    : base(new Nomen("Distribution Functions", "Extract the PDF and CDF functions of a statistical distribution.", nameof(Maths), nameof(Statistics), 3, Rank.Important))
  {
  }

  public DistributionFunctions(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // 0
    inputs.AddContinuous("Distribution", "Cd", "Continuous distribution.");
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // 0
    outputs.AddFunction("Probability function", "PDF", "Probability density function of the distribution.");

    // 1
    outputs.AddFunction("Cumulative function", "CDF", "Cumulative density function of the distribution.");
  }

  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out ContinuousDistribution dist)) return;
    
    // Create PDF
    dist.GetPdfPreview(500, out double[] xPdf, out double[] yPdf);
    Point2d[] ptsPdf = new Point2d[xPdf.Length];
    for (int i = 0; i < xPdf.Length; i++)
      ptsPdf[i] = new Point2d(xPdf[i], yPdf[i]);
    var pdfFunction = new InterpolationFunction(InterpolationAlgorithm.CubicMonotone, ptsPdf);

    // Only output 0 is assigned in this method.
    access.SetItem(0, pdfFunction);
  }
}
