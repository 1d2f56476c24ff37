namespace Grasshopper2.UI.TimeLine;

/// <summary>
/// An encapsulation of one visible strip item.
/// </summary>
public readonly struct StripItem {
  /// <summary>
  /// X0 and X1 are screen x coordinates of the item's time span, not label widths; an item may
  /// reach past the strip bounds.
  /// </summary>
  public StripItem(float x0, float x1, string label) {
    X0 = x0;
    X1 = x1;
    Label = label;
  }

  /// <summary>
  /// The left extent of the item.
  /// </summary>
  public float X0 { get; }

  /// <summary>
  /// The right extent of the item.
  /// </summary>
  public float X1 { get; }

  /// <summary>
  /// Text to display on the item.
  /// </summary>
  public string Label { get; }
}
