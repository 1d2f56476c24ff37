namespace Grasshopper2.Framework
{
  /// <summary>
  /// Defines methods to be used to transcribe the word <i>type</i>.
  /// </summary>
  public enum TypeDescription
  {
    /// <summary>
    /// No change. Use this enum value if no transcription is desired.
    /// </summary>
    None,

    /// <summary>
    /// The word type should be in lower case. Example results include 'byte', 'class'.
    /// </summary>
    NormalLowerCase,

    /// <summary>
    /// The word type should be in upper case. Example results include 'Byte', 'Class'.
    /// </summary>
    NormalUpperCase
  }
}
