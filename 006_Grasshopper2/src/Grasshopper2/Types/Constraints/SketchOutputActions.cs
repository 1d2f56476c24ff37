using Grasshopper2.Types.Constraints.Consol;

namespace Grasshopper2.Types.Constraints
{
    /// <summary>Interpretation of the web view's generic output actions – constants that
    /// arrive as plain strings, so the typing lives here rather than in the view.</summary>
    internal static class SketchOutputActions
    {
        /// <summary>The relation measure a <c>measure*</c> output asks for, or null when the
        /// action is not a measure.</summary>
        public static ConstraintKind? MeasureOf(SketchOutputAction action) => action switch
        {
            SketchOutputAction.MeasureDistance => ConstraintKind.Distance,
            SketchOutputAction.MeasureRadius => ConstraintKind.Radius,
            SketchOutputAction.MeasureWidth => ConstraintKind.Width,
            SketchOutputAction.MeasureHeight => ConstraintKind.Height,
            SketchOutputAction.MeasureAngle => ConstraintKind.Angle,
            SketchOutputAction.MeasureSweep => ConstraintKind.Sweep,
            _ => null,
        };
    }
}
