/*
 * Builds an Irwin-Hall distribution from one integer input, the number of summed uniform
 * variables. Process reads it as an int, passes it by reference to RectifyPositive, and hands the
 * possibly adjusted count to CreateIrwinHall as the component's one output.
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

[IoId("00000000-FEC2-49BF-BD08-0FE8402F59F2")]
[Author("QuinnM")]
public sealed class IrwinHallDistribution : Component, ICustomTooltipPainter
  {
  public IrwinHallDistribution() : base(new Nomen("Irwin-Hall Distribution","Generate an Irwin-Hall distribution.","Maths","Statistics",12,Rank.Vital)) { }

  public IrwinHallDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddInteger("Valence","N","Number of independent variables.",new UiInteger(3,1,20),Access.Item);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Irwin-Hall distribution","Ic","Continuous Irwin-Hall distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    // The input is read with GetItem<int>, matching the integer parameter registered in AddInputs.
    // The int overload of RectifyPositive is then used, so no fractional count reaches
    // CreateIrwinHall.
    _=access.GetItem<int>(0,out int valence);
    access.RectifyPositive(ref valence,"valence");
    access.SetItem(0,ContinuousDistribution.CreateIrwinHall(valence));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.IrwinHall).Draw;
  }
