using Grasshopper2.UI;

namespace DisplayComponents.Scene
{
  /// <summary>Tree &amp; Plant/Vegetation types</summary>
  public enum PlantSpecies
  {
    /// <summary>
    /// Oak is the only member, so it is also the default value 0.
    /// </summary>
    Oak
  }
}
