/*
 * Declares an async hook that records a timed run result for a stored test.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System.Threading.Tasks;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Testing;
using Rhino.Runtime.Code.Editor.Models;

public interface ITestAspectOfCode
{
  Task SetResult(
      StoredTest test,
      TimedRunResult result
      );
}
