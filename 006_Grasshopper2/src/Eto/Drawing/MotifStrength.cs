namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Describes the strength of a motif.
/// This is typically denoted with an alpha value.
/// </summary>
public enum MotifStrength
{
  /// <summary>
  /// The weakest strength motif.
  /// </summary>
  Weak,
  
  /// <summary>
  /// A medium strength motif.
  /// </summary>
  Medium,
  
  /// <summary>
  /// The strongest motif.
  /// </summary>
  Strong,
}
