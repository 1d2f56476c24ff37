/*
 * Exposes a normal distribution from a mean and a standard deviation. Process reads both and
 * passes the deviation by reference to RectifyPositive. It then applies Math.Abs to the deviation
 * before CreateNormal and sets the result as the single output.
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

[IoId("00000000-65E0-4410-9B1B-63BE46BD50A1")]
[Author("QuinnM")]
public sealed class NormalDistribution : Component, ICustomTooltipPainter
  {
  public NormalDistribution() : base(new Nomen("Normal Distribution","Generate a normal, or Gaussian, distribution.","Maths","Statistics",10,Rank.Vital)) { }

  public NormalDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Mean","Mn","Mean of normal distribution.",Access.Item).Set(0.0);
    _=inputs.AddNumber("Deviation","Dv","Standard deviation of normal distribution.",Access.Item).Set(1.0);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Normal distribution","Nc","Continuous normal distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    _=access.GetItem(0,out double mean);
    _=access.GetItem(1,out double deviation);
    // The deviation goes through RectifyPositive first and Math.Abs second, so whatever value the
    // helper leaves in the variable is then forced non-negative. For example, a -1 left in place
    // would reach CreateNormal as 1.
    access.RectifyPositive(ref deviation,"deviation");
    access.SetItem(0,ContinuousDistribution.CreateNormal(mean,Math.Abs(deviation)));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.Normal).Draw;
  }
