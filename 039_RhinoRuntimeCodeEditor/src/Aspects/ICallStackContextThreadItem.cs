/*
 * A call stack item that also exposes its execution thread.
 */
namespace Rhino.Runtime.Code.Editor.Aspects
{
  public interface ICallStackContextThreadItem : ICallStackItem
  {
    Execution.ExecThread Thread { get; }
  }
}
