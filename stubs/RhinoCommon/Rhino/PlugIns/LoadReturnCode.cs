// Stand-in for the host SDK: Rhino.PlugIns.LoadReturnCode, what PlugIn.OnLoad answers.
namespace Rhino.PlugIns
{
  public enum LoadReturnCode
  {
    Success = 1,
    ErrorShowDialog = 0
  }
}
