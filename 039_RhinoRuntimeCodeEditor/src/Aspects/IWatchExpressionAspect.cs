/*
 * Keeps a list of watched expressions. It offers a membership test, per-expression begin and end
 * calls, and a parameterless EndWatch overload alongside the single-expression one.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Aspects;

public interface IWatchExpressionAspect : IListAspect<ExecExpression>
{
   bool IsWatching(ExecExpression expression);

   void BeginWatch(ExecExpression expression);
   void EndWatch(ExecExpression expression);
   void EndWatch();
}
