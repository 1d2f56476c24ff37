/*
 * Exposes a chi distribution with one degrees-of-freedom input. Process reads it, lets
 * RectifyPositive adjust it through the ref parameter, then builds the distribution with CreateChi
 * and sets it as the only output.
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

[IoId("00000000-0C30-424B-8B9C-B0463FEEF826")]
[Author("QuinnM")]
public sealed class ChiDistribution : Component, ICustomTooltipPainter
  {
  public ChiDistribution() : base(new Nomen("Chi Distribution","Generate a chi distribution.","Maths","Statistics",11,Rank.Vital)) { }

  public ChiDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Freedom","Fr","Degrees of freedom.",new UiNumber(2,3,0,20),Access.Item);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Chi distribution","χ","Continuous chi distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    _=access.GetItem<double>(0,out double freedom);
    // Freedom is read as a double, not an integer, so fractional values such as 2.5 reach
    // CreateChi; the only check applied to it is this positive rectification.
    access.RectifyPositive(ref freedom,"freedom");
    access.SetItem(0,ContinuousDistribution.CreateChi(freedom));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.Chi).Draw;
  }
