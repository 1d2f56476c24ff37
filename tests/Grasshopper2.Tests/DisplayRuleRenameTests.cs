/*
 * Checks that renaming a display rule set to a name another set already holds leaves both sets
 * under their old names.
 */
using Grasshopper2.Display;
using Grasshopper2.Doc;

namespace Grasshopper2Tests
{
  /// <summary>Renaming the named display rule sets of a document.</summary>
  public class DisplayRuleRenameTests
  {
    public DisplayRuleRenameTests() => Core.Start();

    [Fact]
    public void RenameToATakenNameKeepsBothRuleSets()
    {
      var display = Document.NewInertDocument().Display;
      var first = DisplayRules.Parse("// first");
      var second = DisplayRules.Parse("// second");
      display.ModifyRules("First", first);
      display.ModifyRules("Second", second);

      display.RenameRules("First", "Second");

      // Assert.Same demands the very parsed instances given to ModifyRules, not copies with equal
      // text.
      Assert.Same(first, display.FindRuleSet("First"));
      Assert.Same(second, display.FindRuleSet("Second"));
    }
  }
}
