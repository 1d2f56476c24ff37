/*
 * Names twenty people figurine kinds; members take implicit values 0 to 19 in declared order, so
 * inserting one shifts every later value.
 */
using Grasshopper2.UI;

namespace DisplayComponents.Scene
{
  /// <summary>People figurine types</summary>
  public enum FigurinePerson
  {
    Backpacker,
    Dame,
    Father,
    Friends,
    Granddad,
    Grandmom,
    Joggers,
    Lovers,
    Mother,
    Pupil,
    Shopper,
    Stander,
    Stroller,
    Talker,
    Tourist,
    Traveller,
    Walker,
    Watcher,
    Wheelchair,
    Worker,
  }
}
