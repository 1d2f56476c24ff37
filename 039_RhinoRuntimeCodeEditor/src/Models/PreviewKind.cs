namespace Rhino.Runtime.Code.Editor.Models
{
  /// <summary>
  /// Preview type enumeration.
  /// </summary>
  public enum PreviewKind
  {
    /// <summary>
    /// No preview type defined.
    /// </summary>
    None,

    /// <summary>
    /// Previews script source code.
    /// </summary>
    Script,

    /// <summary>
    /// Previews help content.
    /// </summary>
    Help
  }
}
