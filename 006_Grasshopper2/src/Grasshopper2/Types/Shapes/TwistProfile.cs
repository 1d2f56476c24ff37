using Grasshopper2.UI;
namespace Grasshopper2.Types.Shapes {
    /// <summary>
    /// All the different 'shapes' of twist.
    /// </summary>
  public enum TwistProfile {

    /// <summary>
    /// A 'sudden' transition along its axis, with an instantaneous start and end.
    /// </summary>
    [UiName("Sudden"), UiTint("Gray 7"), UiInfo("Linear along the axis, with an abrupt start and stop at its ends.")]
    Sudden,

    /// <summary>
    /// An 'infinite' transition along its axis, with an instantaneous start and end and beyond.
    /// </summary>
    [UiName("Infinite"), UiTint("Red 7"), UiInfo("Linear along the axis and beyond it in both directions.")]
    Infinite,

    /// <summary>
    /// A 'smooth' transition along its axis, with a smooth (cubic) start and end.
    /// </summary>
    [UiName("Smooth"), UiTint("Blue 6"), UiInfo("Eased along the whole axis with a cubic smoothstep, like Rhino's finite twist.")]
    Smooth,

    /// <summary>
    /// A 'smoother' transition along its axis, with a smoothed (quintic) start and end.
    /// </summary>
    [UiName("Smoother"), UiTint("Blue 7"), UiInfo("Eased along the whole axis with a quintic smootherstep.")]
    Smoother,

    /// <summary>
    /// A 'smoothest' transition along its axis, with a very smoothed (septic) start and end.
    /// </summary>
    [UiName("Smoothest"), UiTint("Blue 8"), UiInfo("Eased along the whole axis with a septic smootheststep.")]
    Smoothest,

    /// <summary>
    /// A 'segmented' transition along its axis with a linear middle section and smooth start and end.
    /// </summary>
    [UiName("Segmented"), UiTint("Teal 7"), UiInfo("Linear along the middle of the axis, eased in over its first fifth and out over its last fifth.")]
    Segmented,

  } // enum TwistProfile
}
