/*
 * Turns a mean and a standard deviation into a folded-normal distribution. Unlike its siblings,
 * Process calls no rectify helper and adds no warning itself. The mean goes through unchanged, and
 * the deviation is made non-negative with Math.Abs before CreateFoldedNormal.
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

[IoId("00000000-792B-4291-9262-60BA62768438")]
[Author("QuinnM")]
public sealed class FoldedNormalDistribution : Component, ICustomTooltipPainter
  {
  public FoldedNormalDistribution() : base(new Nomen("Folded-Normal Distribution","Generate a folded normal distribution.","Maths","Statistics",11,Rank.Vital)) { }

  public FoldedNormalDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Mean","Mn","Mean of normal distribution.",Access.Item).Set(1.0);
    _=inputs.AddNumber("Deviation","Dv","Standard deviation of normal distribution.",Access.Item).Set(1.0);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Folded-Normal distribution","Fc","Continuous folded-normal distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    // GetItem is called without a type argument here; the type is inferred from the out double.
    _=access.GetItem(0,out double mean);
    _=access.GetItem(1,out double deviation);
    // Math.Abs maps a deviation of -2 to 2, while a deviation of 0 stays 0 and is passed on as is.
    access.SetItem(0,ContinuousDistribution.CreateFoldedNormal(mean,Math.Abs(deviation)));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.FoldedNormal).Draw;
  }
