namespace Eto.Typesetting;

/// <summary>
/// Describes the alignment of TeX output to rectangular boundaries.
/// </summary>
public enum TeXAlignment : byte
{
  /// <summary>
  /// Line up to the left edge.
  /// </summary>
  Left,
  
  /// <summary>
  /// Line up to the centre.
  /// </summary>
  Centre,
  
  /// <summary>
  /// Line up to the right edge.
  /// </summary>
  Right,
  
  /// <summary>
  /// Stretch each line to fit the full width.
  /// </summary>
  Justify,
}
