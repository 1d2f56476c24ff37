using GrasshopperIO;

namespace Grasshopper.UI.Preview
{
  /// <summary>
  /// Signed visibility: Back is -1, Silhouette is 0 and the default, Front is 1.
  /// </summary>
  public enum CrystalVisibility : int
  {
    Back = -1,
    Silhouette = 0,
    Front = 1
  }
}
