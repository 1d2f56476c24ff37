/*
 * Follows the chi component's flow but feeds CreateChiSquare. One freedom input is read, passed by
 * reference to RectifyPositive, and the resulting distribution becomes the single output.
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

[IoId("00000000-3D0F-4F9F-BAAC-EAC3C45DB8F4")]
[Author("QuinnM")]
public sealed class ChiSquareDistribution : Component, ICustomTooltipPainter
  {
  public ChiSquareDistribution() : base(new Nomen("Chi\u00B2 Distribution","Generate a $chi\u00B2$ distribution.","Maths","Statistics",11,Rank.Vital)) { }

  public ChiSquareDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Freedom","Fr","Degrees of freedom.",new UiNumber(2,3,0,20),Access.Item);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Chi\u00B2 distribution","χ²","Continuous chi-square distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    _=access.GetItem<double>(0,out double freedom);
    access.RectifyPositive(ref freedom,"freedom");
    access.SetItem(0,ContinuousDistribution.CreateChiSquare(freedom));
    }

  /// <summary>
  /// Passes DistributionType.ChiSquare, so the tooltip figure differs from the chi component's even
  /// though both take the same input.
  /// </summary>
  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.ChiSquare).Draw;
  }
