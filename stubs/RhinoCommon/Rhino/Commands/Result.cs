// Stand-in for the host SDK: Rhino.Commands.Result, what a command returns to the host.
namespace Rhino.Commands
{
  public enum Result
  {
    Success = 0,
    Cancel = 1,
    Nothing = 2,
    Failure = 3,
    UnknownCommand = 4,
    ExitRhino = 0x0fffffff
  }
}
