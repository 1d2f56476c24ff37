using Grasshopper.Types.Colour;

namespace Grasshopper.UI.Gradient;

/// <summary>
/// Provides information about an updated gradient within the GradientControl.
/// </summary>
public class GradientEventArgs : BeforeAfterEventArgs<GradientControl, Types.Colour.Gradient>
{
    /// <summary>
    /// The control that raised the change, with the gradient before and after it.
    /// </summary>
    public GradientEventArgs(GradientControl control, Types.Colour.Gradient before, Types.Colour.Gradient after)
        : base(control, before, after)
    {
    }
}
