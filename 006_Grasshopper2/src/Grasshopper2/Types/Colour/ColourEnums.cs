/*
 * Enums used in naming, parsing and merging colours. Most of them start at None or Throw, which is
 * zero. ColourImportance starts at Primary = 1.
 */
namespace Grasshopper2.Types.Colour
{
  public enum ColourAdjective
  {
    None,
    Dim,
    Dark,
    Deep,
    Dull,
    Light,
    Faint,
    Bright,
    Brilliant,
    Pale,
    Dusty,
    Pastel,
    Strong,
    Intense,
    Vivid,
    Vibrant,
    Loud,
    Warm,
    Hot,
    Cool,
    Cold,
    Negative,
    Antipodal,
  }

  /// <summary>
  /// Primary = 1, Secondary = 2 and Obscure = 3. A value of zero has no name, so
  /// default(ColourImportance) is unnamed.
  /// </summary>
  public enum ColourImportance
  {
    Primary = 1,
    Secondary,
    Obscure,
  }

  public enum ColourParseSource
  {
    None,
    Eto,
    Channels,
    OpenColor,
    Standard,
    Interpreted,
    Random,
  }

  public enum LinguisticResolution
  {
    None,
    Exact,
    Modifier,
    Compound,
    ModifiedCompound,
  }

  public enum PaletteMergeBehaviour
  {
    /// <summary>
    /// Throw is zero, so an unset merge behaviour reads as Throw.
    /// </summary>
    Throw,
    OmitCollisions,
    UseFirst,
    UseLast,
    Average,
    Prompt,
  }
}
