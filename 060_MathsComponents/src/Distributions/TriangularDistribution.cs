/*
 * Builds a triangular distribution from a lower limit, a mode and an upper limit. Process runs the
 * limits through Maths.Sort and then ContinuousDistribution.AdjustInterval, warning on each true
 * result. It then checks the mode against the final limits, clips it if it falls outside, and
 * passes all three to CreateTriangular.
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

[IoId("00000000-7F75-4A3F-81C3-BC038BB521AB")]
[Author("QuinnM")]
public sealed class TriangularDistribution : Component, ICustomTooltipPainter
  {
  /// <summary>
  /// These are the warning title and text for a mode outside the limits; only the mode check in
  /// Process uses them.
  /// </summary>
  private const string ModeMessage="Invalid mode";
  private const string ModeExplanation="The mode of a triangular interval must lie in between the lower and upper limits.";

  public TriangularDistribution() : base(new Nomen("Triangular Distribution","Generate a triangular distribution between two limits.","Maths","Statistics",11,Rank.Vital)) { }

  public TriangularDistribution(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
    _=inputs.AddNumber("Lower limit","Lo","Start of distribution.",Access.Item).Set(0.0);
    _=inputs.AddNumber("Mode","Md","Mode of distribution.",Access.Item).Set(0.5);
    _=inputs.AddNumber("Upper limit","Up","End of distribution.",Access.Item).Set(1.0);
    }
  protected override void AddOutputs(OutputAdder outputs)
    {
    _=outputs.AddContinuous("Triangular distribution","Tc","Continuous triangular distribution.",Access.Item);
    }
  protected override void Process(IDataAccess access)
    {
    _=access.GetItem(0,out double adjMin);
    _=access.GetItem(1,out double adjMode);
    _=access.GetItem(2,out double adjMax);

    if(Maths.Sort(ref adjMin,ref adjMax))
      access.AddWarning("Decreasing limits","The lower limit may not exceed the upper limit.");
    if(ContinuousDistribution.AdjustInterval(ref adjMin,ref adjMax))
      access.AddWarning("Coincident limits","The limits are too close together.");
    // This runs after Sort and AdjustInterval, so the mode is compared with the final limits, not
    // the raw inputs. For example, Lo 0, Md 2, Up 1 raises the warning, and Clip with the two
    // limits brings the mode back to 1, putting the peak at the upper limit.
    if(adjMode<adjMin||adjMode>adjMax)
      {
      access.AddWarning(ModeMessage,ModeExplanation);
      adjMode=adjMode.Clip(adjMin,adjMax);
      }
    access.SetItem(0,ContinuousDistribution.CreateTriangular(adjMin,adjMode,adjMax));
    }

  Action<Context,Rectangle> ICustomTooltipPainter.TooltipPainter
    => FxBundle.CreateStandardPdfCdf(DistributionType.Triangular).Draw;
  }
