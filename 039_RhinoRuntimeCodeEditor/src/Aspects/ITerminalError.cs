/*
 * Declares a serializable choice list of execution trace lines together with its stack trace text.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;

public interface ITerminalError : IChoiceListAspect<ExecuteTraceLine>,
                                  ISerializable
{
  string StackTrace { get; }
}
