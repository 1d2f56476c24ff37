// Stand-in for the host SDK: Rhino.Commands.RunMode, how a command is run (typed or scripted).
namespace Rhino.Commands
{
  public enum RunMode
  {
    Interactive = 0,
    Scripted = 1
  }
}
