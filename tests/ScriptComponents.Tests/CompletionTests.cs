using CSharpCompletionProvider;

namespace ScriptComponents.Tests
{
  // The C# script editor's completion, as the editor asks for it while the user types.
  public class CompletionTests
  {
    // Only "new" typed at the start of the editor: completions are offered, none preselected.
    [Fact]
    public void NewAloneAtTheStartGivesCompletions()
    {
      var provider = CompletionProvider.Create(new[] { "System" }, new[] { typeof(object).Assembly.Location });

      var items = provider.GetCompletion("new", 0, 3, 0, ' ').Result;

      Assert.NotEmpty(items);
      Assert.DoesNotContain(items, i => i.Preselect);
    }
  }
}
