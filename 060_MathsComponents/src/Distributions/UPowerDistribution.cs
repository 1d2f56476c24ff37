/*
 * Builds a U-power distribution from two limits and an integer power. Process orders the limits
 * with Maths.Sort, then checks them with VerifyNonEqual. It rectifies the power through its ref
 * argument and passes all three values to CreateUPower for the single output.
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
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;

[IoId("00000000-8622-40BA-859F-76C382FA44A3")]
[Author("QuinnM")]
public sealed class UPowerDistribution : Component, ICustomTooltipPainter
  {
  public UPowerDistribution() : base(new Nomen("U-Power Distribution","Generate a U-power distribution.","Maths","Statistics",12,Rank.Vital)) { }

  public UPowerDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Lower limit","Mn","Start of distribution.",Access.Item).Set(0.0);
    _=inputs.AddNumber("Upper limit","Mx","End of distribution.",Access.Item).Set(1.0);
    _=inputs.AddInteger("Power coefficient","Pc","Power coefficient.",new UiInteger(2,1,10),Access.Item);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("U-Power distribution","Cu","Continuous U-power distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    _=access.GetItem(0,out double min);
    _=access.GetItem(1,out double max);
    _=access.GetItem<int>(2,out int power);
    // Unlike the Wigner and triangular components, the bool returned by Sort is discarded here, so
    // reversed limits add no warning. Equality is checked only after the limits are ordered.
    Maths.Sort(ref min,ref max);
    access.VerifyNonEqual(min,max,"lower","upper");
    // The power is read as an int and rectified with the non-negative variant, the same helper
    // used for the beta and gamma parameters.
    access.RectifyNonNegative(ref power,"power");
    access.SetItem(0,ContinuousDistribution.CreateUPower(min,max,power));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.UPower).Draw;
  }
