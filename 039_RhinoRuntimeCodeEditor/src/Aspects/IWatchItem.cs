/*
 * A frame item that pairs a watched ExecExpression with an ExecValue.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Aspects;

public interface IWatchItem : IExecFrameItem
{
   ExecExpression Expression { get; }
   ExecValue Value { get; }
}
