/*
 * Flags for how an OSM tag is attached: as a name, as user data, as both (0b11), or None.
 */
namespace Grasshopper2.FileTypes.OpenStreetMap
{
  [Flags]
  public enum OsmTagAttachment
  {
    None = 0b00,
    AsName = 0b01,
    AsUserData = 0b10
  }
}
