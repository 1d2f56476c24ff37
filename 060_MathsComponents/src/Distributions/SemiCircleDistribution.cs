/*
 * Produces a Wigner semicircle distribution between two limits. Process reads both limits, passes
 * them by reference to Maths.Sort and then to ContinuousDistribution.AdjustInterval, and builds
 * the distribution from the final pair. A true result from either step adds a warning but never
 * prevents the output from being set.
 */
namespace MathsComponents.Distributions;

using Eto.Drawing;
using GrasshopperIO;
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;

[IoId("00000000-693E-494B-B657-3797204BFCAF")]
[Author("QuinnM")]
public sealed class SemiCircleDistribution : Component, ICustomTooltipPainter
  {
  public SemiCircleDistribution() : base(new Nomen("Wigner Distribution","Generate a semi-elliptical, or Wigner, distribution between two limits.","Maths","Statistics",11,Rank.Vital)) { }

  public SemiCircleDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Lower limit","Lo","Start of Wigner distribution.",Access.Item).Set(-1.0);
    _=inputs.AddNumber("Upper limit","Up","End of Wigner distribution.",Access.Item).Set(1.0);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Wigner distribution","Wc","Continuous Wigner distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    _=access.GetItem(0,out double min);
    _=access.GetItem(1,out double max);

    // A true result from Sort raises the decreasing-limits warning. The limits are then used as
    // Sort leaves them, rather than being rejected.
    if(Maths.Sort(ref min,ref max))
      access.AddWarning("Decreasing limits","The lower limit may not exceed the upper limit.");
    // AdjustInterval runs after Sort, so it receives the limits in the order Sort produced. A true
    // result means the limits were too close, and they may have been changed by reference.
    if(ContinuousDistribution.AdjustInterval(ref min,ref max))
      access.AddWarning("Coincident limits","The limits are too close together.");
    access.SetItem(0,ContinuousDistribution.CreateWignerSemiCircle(min,max));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.Wigner).Draw;
  }
