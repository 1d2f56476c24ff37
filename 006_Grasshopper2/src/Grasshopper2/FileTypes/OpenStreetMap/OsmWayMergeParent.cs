/*
 * Two criteria, Longest and MostDetailed, for choosing the parent way when ways are merged.
 */
namespace Grasshopper2.FileTypes.OpenStreetMap
{
  public enum OsmWayMergeParent
  {
    Longest,
    MostDetailed,
  }
}
