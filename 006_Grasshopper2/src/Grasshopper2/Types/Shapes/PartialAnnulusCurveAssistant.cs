/*
 * Lets partial annulus values be handled as curves by converting each one to a Rhino curve.
 */
using Grasshopper2.Types.Assistant;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes;

public sealed class PartialAnnulusCurveAssistant : CurveAssistant<PartialAnnulus>
{
    public override Curve ConvertToRhinoCurve(PartialAnnulus instance)
    {
        return instance.ToRhinoCurve();
    }
}
