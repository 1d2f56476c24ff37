/*
 * Lengthens or shortens both ends of a curve by amounts taken from fields sampled where the curve
 * starts and ends. A type assistant handles the curve input, supplying its domain, its end
 * positions and the extension itself. Each end's scalar is paired with the shared extension style
 * and passed to the assistant's Extend.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;

namespace CurveComponents.Freeform
{
  [IoId("00000000-a834-4fc4-9d2e-4ebf9b9ef4bf")]
  [Author("PeterK")]
  public sealed class ExtendCurve : Component
  {
    public ExtendCurve() : base(new Nomen("Extend Curve", "Extend or shorten the ends of a curve.", "Curve", "Freeform", 32, Rank.Normal)) { }
    public ExtendCurve(GrasshopperIO.IReader reader) : base(reader) { }
    
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cr", "Curve to extend.", Access.Item)
        .Set([new Arc(Plane.WorldXY, radius: 1.0, angleRadians: 2.0)]);
      
      inputs.AddEnum<CurveExtensionStyle>("Type", "Ty", "Extension type.", CurveExtensionStyle.Line);
      inputs.AddField("Start Length", "La", "Extension length at curve start. Negative lengths will shorten the curve.",
        new UiNumber(2, 1m, -100m, 100m));
      inputs.AddField("End Length", "Lb", "Extension length at curve end. Negative lengths will shorten the curve.",
        new UiNumber(2, -1m, -100m, 100m));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Extended or shortened curve.");
    }
    
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curve, out var curveAssist);
      access.GetItem(1, out CurveExtensionStyle ext);
      access.GetItem(2, out Field extAField);
      access.GetItem(3, out Field extBField);

      var domain = curveAssist.GetDomain(curve);
      // Each length is the field's value at that end's position. A constant field gives the same
      // length at both ends, while a spatially varying field can give different ones.
      var pointA = curveAssist.EvaluatePosition(curve, domain.Min);
      var pointB = curveAssist.EvaluatePosition(curve, domain.Max);
      
      var extA = new CurveExtension(extAField.ScalarAt(pointA), ext);
      var extB = new CurveExtension(extBField.ScalarAt(pointB), ext);

      // Both ends use the same extension style chosen by the Type input.
      curve = curveAssist.Extend(curve, extA, extB);
      
      access.SetItem(0, curve);
    }
  }
}
