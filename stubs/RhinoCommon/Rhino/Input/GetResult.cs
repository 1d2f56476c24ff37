// Stand-in for the host SDK: Rhino.Input.GetResult, what a command-line prompt answered.
namespace Rhino.Input
{
  public enum GetResult
  {
    NoResult = 0,
    Cancel = 1,
    Nothing = 2,
    Option = 3,
    Number = 4,
    Undo = 6,
    Point = 8,
    Object = 12,
    String = 13,
    ExitRhino = 0x0fffffff
  }
}
