namespace Grasshopper2.Framework
{
  /// <summary>
  /// Defines methods to be used to transcribe the name of a type or a member.
  /// </summary>
  public enum NameDescription
  {
    /// <summary>
    /// No change. Use this enum value if no transcription is desired.
    /// </summary>
    None,

    /// <summary>
    /// Type or member name should be in lower case. Example results include 'print', 'special'.
    /// </summary>
    NormalLowerCase,

    /// <summary>
    /// Type or member name should be in word case. Example results include 'Print', 'Special'.
    /// </summary>
    NormalWordCase,

    /// <summary>
    /// Type or member should be quoted in lower case. Example results include '"print"', '"special"'.
    /// </summary>
    QuotedLowerCase,

    /// <summary>
    /// Type or member should be quoted in word case. Example results include '"Print"', '"Special"'.
    /// </summary>
    QuotedWordCase,
  }
}
