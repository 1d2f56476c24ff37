/*
 * Wraps a Laplace distribution. Process reads a location and a scale, positive-rectifies only the
 * scale through its ref argument, and builds the distribution with CreateLaplace for the single
 * output.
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

[IoId("00000000-2D98-4A24-B114-44EBFF5882F3")]
[Author("QuinnM")]
public sealed class LaplaceDistribution : Component, ICustomTooltipPainter
  {
  public LaplaceDistribution() : base(new Nomen("Laplace Distribution","Generate a Laplace distribution.","Maths","Statistics",12,Rank.Vital)) { }

  public LaplaceDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Mode","Md","Location, or mode parameter.",Access.Item).Set(0.0);
    _=inputs.AddNumber("Scale","Sc","Scale parameter.",Access.Item).Set(1.0);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Laplace distribution","Cl","Continuous Laplace distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    // Index 0 is the mode and index 1 the scale, following the order the inputs were added.
    // Reordering the AddInputs lines would swap these meanings.
    _=access.GetItem<double>(0,out double mode);
    _=access.GetItem<double>(1,out double scale);
    // A mode of any sign is accepted. Only the scale, which must exceed zero for the density to
    // exist, is checked.
    access.RectifyPositive(ref scale,"scale");
    access.SetItem(0,ContinuousDistribution.CreateLaplace(mode,scale));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.Laplace).Draw;
  }
