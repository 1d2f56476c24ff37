namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Describes features and reference points of a disc shape.
/// </summary>
public enum DiscVertex
{
  /// <summary>
  /// Reference point in the middle of the disc's curved top.
  /// </summary>
  ApexCentre,

  /// <summary>
  /// Reference point in the middle of the disc's flat bottom.
  /// </summary>
  BottomCentre,

  /// <summary>
  /// Reference point in the middle of the disc's curved top, right of the middle.
  /// </summary>
  ApexRight,

  /// <summary>
  /// Reference point in the middle of the disc's curved top, left of the middle.
  /// </summary>
  ApexLeft,

  /// <summary>
  /// Reference point in the middle of the disc's flat bottom, right of the middle.
  /// </summary>
  BottomRight,

  /// <summary>
  /// Reference point in the middle of the disc's flat bottom, left of the middle.
  /// </summary>
  BottomLeft,
}
