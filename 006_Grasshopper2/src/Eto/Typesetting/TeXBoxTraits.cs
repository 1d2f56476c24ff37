namespace Eto.Typesetting;

/// <summary>
/// These are flags, so values can be combined. For example, Math | ExplicitColour is 5.
/// </summary>
[Flags]
internal enum TeXBoxTraits : byte
{
  /// <summary>
  /// There are no special features.
  /// </summary>
  None = 0,

  /// <summary>
  /// The box should be rendered in Math mode.
  /// </summary>
  Math = 1,

  /// <summary>
  /// The box should be rendered in Code mode.
  /// </summary>
  Code = 2,

  /// <summary>
  /// The box colour should be honoured and not overwritten.
  /// </summary>
  ExplicitColour = 4,
}
