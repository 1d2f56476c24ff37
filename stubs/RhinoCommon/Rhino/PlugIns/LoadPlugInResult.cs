// Stand-in for the host SDK: Rhino.PlugIns.LoadPlugInResult, how loading a plug-in by path went.
namespace Rhino.PlugIns
{
  public enum LoadPlugInResult
  {
    Success = 0,
    SuccessAlreadyLoaded = 1,
    ErrorUnknown = 2
  }
}
