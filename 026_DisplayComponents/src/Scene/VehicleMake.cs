/*
 * Names eleven vehicle kinds, numbered implicitly 0 to 10 in declared order.
 */
using Grasshopper2.UI;

namespace DisplayComponents.Scene
{
  /// <summary>Vehicle types</summary>
  public enum VehicleMake
  {
    Hatchback1,
    Hatchback2,
    Sedan1,
    Sedan2,
    Coupe,
    SUV,
    CityCar,
    Minivan,
    CamperVan,
    PoliceCar,
    CityBus
  }
}
