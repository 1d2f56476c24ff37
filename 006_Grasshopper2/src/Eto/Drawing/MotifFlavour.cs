namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Describe the types of motifs.
/// This is now used for background surfaces.
/// </summary>
public enum MotifFlavour
{
  /// <summary>
  /// Draws a network of diagonal lines across the surface.
  /// </summary>
  Lines,
  
  /// <summary>
  /// Draws a sequence of dots in a hexagonal arrangement across the surface.
  /// </summary>
  Dots,
  
  /// <summary>
  /// Draws a matrix of orthogonal and diagonal lines across the surface.
  /// </summary>
  Grid,
}
