/*
 * Produces a gamma distribution from a shape and a rate. Process reads both numbers and lets
 * RectifyNonNegative adjust each through its ref argument, shape first. It then passes the results
 * to CreateGamma for the single output, and the tooltip draws the standard gamma PDF/CDF figure.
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

[IoId("00000000-307C-4C15-821A-BECAB9C1E622")]
[Author("QuinnM")]
public sealed class GammaDistribution : Component, ICustomTooltipPainter
  {
  public GammaDistribution() : base(new Nomen("Gamma Distribution","Generate a gamma distribution.","Maths","Statistics",12,Rank.Vital)) { }

  public GammaDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Shape","Sh","Shape parameter.",new UiNumber(2,2.0m,0,10.0m),Access.Item);
    // The second input is a rate, not a scale, so CreateGamma receives the rate as typed. To enter
    // a scale, supply its reciprocal: a scale of 2 becomes a rate of 0.5.
    _=inputs.AddNumber("Rate","Rt","Rate parameter.",new UiNumber(2,0.5m,0,10.0m),Access.Item);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Gamma distribution","Cγ","Continuous gamma distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    _=access.GetItem<double>(0,out double shape);
    _=access.GetItem<double>(1,out double rate);
    access.RectifyNonNegative(ref shape,"shape");
    access.RectifyNonNegative(ref rate,"rate");
    access.SetItem(0,ContinuousDistribution.CreateGamma(shape,rate));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.Gamma).Draw;
  }
