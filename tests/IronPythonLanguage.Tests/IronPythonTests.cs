/*
 * These tests drive the IronPython runtime through TestPython2.Start, which answers the deploy
 * query: once to expand the help tree, and once to run a file-backed script inside a run group so
 * that a sibling module can be imported.
 */
using System;
using System.IO;
using System.Threading;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.IronPython2;
using Rhino.Runtime.Code.Languages.IronPython2.EditorLibs;
using Rhino.Runtime.Code.Storage.Local;

namespace IronPythonLanguage.Tests;

public class IronPythonTests
{
  [Fact]
  public void ExpandingTheHelpRootListsItsGroups()
  {
    var help = new IronPythonHelp((IronPythonRuntime)TestPython2.Start().Runtime);
    var root = help.GetRootPath();
    // Expand is asynchronous, and Wait blocks until the root's paths are filled.
    help.Expand(root, CancellationToken.None).Wait();
    Assert.NotEmpty(root.Paths);
  }

  // A script run in a group with a context imports a module next to it.
  [Fact]
  public void ScriptRunInAGroupImportsAModuleFromItsFolder()
  {
    var folder = Directory.CreateTempSubdirectory("ipy-group-").FullName;
    File.WriteAllText(Path.Combine(folder, "group_helper.py"), "x = 42\n");
    var script = Path.Combine(folder, "main.py");
    File.WriteAllText(script, "import group_helper\nb = group_helper.x\n");
    var language = TestPython2.Start();
    // Backing the code by the file gives it the folder that holds group_helper.py.
    var code = language.CreateCode(Guid.NewGuid(), new FileStorage(script));
    code.Outputs.Add("b");
    var context = new RunContext();

    // The run takes place while the group is active; disposing the result of RunWith ends the
    // group.
    using (code.RunWith(new RunGroup(code, context), context))
      code.Run(context);

    Assert.True(context.Outputs.TryGet("b", out object b));
    Assert.Equal(42, b);
    Directory.Delete(folder, true);
  }
}
