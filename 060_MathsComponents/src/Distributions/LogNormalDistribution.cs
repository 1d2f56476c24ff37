/*
 * Creates a log-normal distribution from the mean and standard deviation of its logarithm. Process
 * reads both, passes the log deviation by reference to RectifyPositive under the name sigma, and
 * sends the pair to CreateLogNormal for the single output.
 */
namespace MathsComponents.Distributions;

using Eto.Drawing;
using GrasshopperIO;
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;

[IoId("00000000-F076-49E1-A8CA-CE68CE9894E3")]
[Author("QuinnM")]
public sealed class LogNormalDistribution : Component, ICustomTooltipPainter
  {
  public LogNormalDistribution() : base(new Nomen("Log-Normal Distribution","Generate a log-normal distribution.","Maths","Statistics",12,Rank.Vital)) { }

  public LogNormalDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Mu","μ","Logarithmic mean of the distribution.",Access.Item).Set(0.0);
    _=inputs.AddNumber("Sigma","σ","Logarithmic standard deviation of the distribution.",Access.Item).Set(0.5);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Log-Normal distribution","Lc","Continuous log-normal distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    // logMean and logDeviation hold the Mu and Sigma inputs. These are parameters of ln X, not of
    // X, so Mu 0 with Sigma 0.5 gives X a median of e^0 = 1.
    _=access.GetItem(0,out double logMean);
    _=access.GetItem(1,out double logDeviation);
    access.RectifyPositive(ref logDeviation,"sigma");
    access.SetItem(0,ContinuousDistribution.CreateLogNormal(logMean,logDeviation));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.LogNormal).Draw;
  }
