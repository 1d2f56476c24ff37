/*
 * Wraps a beta distribution as a component. Process reads two numbers and passes each by reference
 * to RectifyNonNegative, so either may be altered before both reach
 * ContinuousDistribution.CreateBeta, and the result is set on the one output. The tooltip painter
 * is built only from DistributionType.Beta, with no input values passed in.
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

[IoId("00000000-E3DD-4358-B540-0CB02AAB015D")]
[Author("QuinnM")]
public sealed class BetaDistribution : Component, ICustomTooltipPainter
  {
  public BetaDistribution() : base(new Nomen("Beta Distribution","Generate a beta distribution.","Maths","Statistics",12,Rank.Vital)) { }

  /// <summary>
  /// Restores the component from a reader by handing it straight to the base constructor; the class
  /// keeps no state of its own to read back.
  /// </summary>
  public BetaDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Alpha","α","Alpha parameter.",new UiNumber(2,0.5m,0,10.0m),Access.Item);
    _=inputs.AddNumber("Beta","β","Beta parameter.",new UiNumber(2,0.5m,0,10.0m),Access.Item);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Beta distribution","Cβ","Continuous beta distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    _=access.GetItem<double>(0,out double alpha);
    _=access.GetItem<double>(1,out double beta);
    access.RectifyNonNegative(ref alpha,"alpha");
    access.RectifyNonNegative(ref beta,"beta");
    access.SetItem(0,ContinuousDistribution.CreateBeta(alpha,beta));
    }

  /// <summary>
  /// Expression-bodied, so each read of this property calls CreateStandardPdfCdf again and returns
  /// the Draw method of the new bundle.
  /// </summary>
  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.Beta).Draw;
  }
