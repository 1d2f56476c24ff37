/*
 * Lists the kinds of resource folder as a plain enumeration.
 */
namespace Grasshopper2 {
  public enum ResourceFolder {
    Templates,
    Fonts,
    Skins,
    Crystals,
    Colours,
    Emaps,
  }
}
