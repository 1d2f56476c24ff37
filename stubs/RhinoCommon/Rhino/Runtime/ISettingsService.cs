// Stand-in for the host SDK: Rhino.Runtime.ISettingsService, a platform's store for the host's settings
// files (part 020 keeps them in the macOS user defaults). The stand-in keeps settings in memory and calls
// no store.
namespace Rhino.Runtime
{
  public interface ISettingsService
  {
  }
}
