using System.Linq;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Tests;

public class ToggleAndExplorerFilterTests
{
  // A two-way toggle (as the language options' tab size) with a default of 4: its choices read "Default (4)" and "Custom".
  [Fact]
  public void TwoWayToggle_WithDefault_ChoicesAreLabelled()
  {
    var toggle = new EditorToggle2VM<int?>("Tab Size", "Set tab size") { Default = 4 };

    Assert.Equal(new[] { "Default (4)", "Custom" }, toggle.GetItems().Select(i => i.Text));
  }
}
