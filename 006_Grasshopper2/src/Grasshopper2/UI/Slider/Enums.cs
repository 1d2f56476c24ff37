namespace Grasshopper2.UI.Slider;

///<summary>Shape of a slider grip.</summary>
public enum GripShape {
  /// <summary>
  /// Slider version of GripShape, separate from the canvas and graph ones.
  /// </summary>
  Knob,
  Label,
  Bar,
}

///<summary>State of a slider grip.</summary>
internal enum GripState {
  /// <summary>
  /// States that a slider grip can be in.
  /// </summary>
  Active,
  Inactive,
  Ambiguous,
}

///<summary>How the slider rail is drawn.</summary>
public enum SliderRailDisplay {
  None,
  Simple,
  Dashed,
  Etched,
}
