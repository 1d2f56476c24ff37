// Stand-in for the host SDK: Rhino.UI.DistanceDisplayMode, how a document shows distances.
namespace Rhino.UI
{
  public enum DistanceDisplayMode
  {
    Decimal = 0,
    Fractional = 1,
    FeetInches = 2,
  }
}
