// Stand-in for the host SDK: Rhino.PlugIns.WriteFileResult, what a file export answers.
namespace Rhino.PlugIns
{
  public enum WriteFileResult
  {
    Cancel = -1,
    Failure = 0,
    Success = 1
  }
}
