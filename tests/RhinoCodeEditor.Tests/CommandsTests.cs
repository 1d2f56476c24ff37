using System.Threading;
using static RhinoCodeEditor.Tests.EditorWindow;

namespace RhinoCodeEditor.Tests;

public class CommandsTests
{
  // The logs console (part 055's ConsoleVM on part 039's Console) with its "errors only" toggle switched on: the error
  // entries are shown with their continuation lines, each line once, and no blank lines between them.
  [Fact]
  public void LogsConsole_ErrorsOnly_ShowsTheErrorEntriesLineByLine()
  {
    var console = OnUI(() => new ConsoleVM("Logs", "Info started\nError failed to load\n  at line 3\nInfo done\nError stopped\n"));

    OnUI(() => console.ToggleErrorsCommand.Toggle(CancellationToken.None).Wait());

    Assert.Equal("Error failed to load\n  at line 3\nError stopped\n", OnUI(() => console.Text));
  }
}
