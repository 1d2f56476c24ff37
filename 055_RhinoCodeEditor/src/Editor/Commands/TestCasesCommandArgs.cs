/*
 * Carries several stored test cases as command arguments, copying the given sequence into an array
 * at construction.
 */
using System.Collections.Generic;
using System.Linq;
using RhinoCodeEditor.Editor.Panels.Browsers;

namespace RhinoCodeEditor.Editor.Commands
{
  internal readonly struct TestCasesCommandArgs
  {
    public StoredTestCase[] TestCases { get; }

    public TestCasesCommandArgs(IEnumerable<StoredTestCase> testCases)
    {
      TestCases = testCases.ToArray();
    }
  }
}
