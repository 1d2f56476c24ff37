namespace Grasshopper2.Eto.Forms;

/// <summary>
/// Controls the decoration of the frame. These decorations can be combined, for example:
/// <code>
///     var styling = FrameStyling.Label| FrameStyling.Line;
/// </code>
/// indicates that the frame decoration includes both a line and a label at the same time.
/// </summary>
[Flags]
public enum FrameStyling
{
  /// <summary>
  /// No frame decoration should be drawn.
  /// </summary>
  None = 0,

  /// <summary>
  /// A label should be drawn into the frame.
  /// </summary>
  Label = 1,

  /// <summary>
  /// A line should be drawn into the frame.
  /// </summary>
  Line = 2,

  /// <summary>
  /// An outlined frame should be drawn into the frame.
  /// </summary>
  Box = 4,

  /// <summary>
  /// The default frame decoration, typically Label and Line styling are both drawn.
  /// </summary>
  Default = Label | Line,
}
