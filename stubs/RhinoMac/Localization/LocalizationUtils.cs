// Stand-in for part 020's localization helpers (RhinoMac.Localization.LocalizationUtils, not in the
// repository; compiled into RhinoMac), which its ServiceLocator hands to the host. Nothing in the
// repository calls a member of it.
namespace RhinoMac.Localization
{
  public class LocalizationUtils
  {
  }
}
