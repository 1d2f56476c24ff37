namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Denotes a canvas type, either the main canvas, or a nested canvas over a grouped cluster.
  /// </summary>
  public enum CanvasKind : int
  {
    /// <summary>
    /// Numeric values index skin arrays; order must stay Normal = 0, Nested = 1.
    /// </summary>
    Normal,
    Nested
  }
}
