/*
 * Undo direction: Undo is zero, Redo is one.
 */
namespace Grasshopper.Undo
{
  public enum State
  {
    Undo,
    Redo
  }
}
