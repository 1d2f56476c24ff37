using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage.Local;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditorCore.Tests;

public class EditorCoreTests
{
  static Code NewCode(string text)
  {
    var code = EditorTestLanguage.Registered.CreateCode();
    code.Text.Set(text);
    return code;
  }

  // The search panel's replace-all: whole-word matches of the criteria are replaced in the code's text.
  [Fact]
  public void SearchCriteria_ReplaceAll_ReplacesWholeWordsOnly()
  {
    var code = NewCode("area = areas + Area\nprint(area)");
    var criteria = new SearchCriteria("area", "size", isCaseSensitive: false, isWholeWord: true);

    var matches = code.Text.Search(criteria).Select(m => new SearchMatch(m, string.Empty, string.Empty)).ToArray();
    Assert.Equal(3, matches.Length);

    Assert.True(code.Text.Replace(matches, out _));
    Assert.Equal("size = areas + size\nprint(size)", (string)code.Text);
  }

  // The editor's undo history of a code: a text edit is undone and redone; an edit made outside the history drops it.
  [Fact]
  public async Task CodeActionStack_UndoRedo_RestoresTheText()
  {
    var code = NewCode("a = 1");
    using var stack = new TestCodeActions(code);
    var action = new SetTextAction(stack, code, "a = 1", "a = 2");

    using (var scope = stack.With(action))
      await scope.TryExecute(() => action.Redo(CancellationToken.None));
    Assert.Equal("a = 2", (string)code.Text);
    Assert.Equal(1, stack.UndoCount);

    await stack.UndoLast(CancellationToken.None);
    Assert.Equal("a = 1", (string)code.Text);
    Assert.Equal(1, stack.RedoCount);

    await stack.RedoLast(CancellationToken.None);
    Assert.Equal("a = 2", (string)code.Text);
    Assert.Equal(1, stack.UndoCount);

    code.Text.Set("a = 3");
    Assert.Equal(0, stack.UndoCount);
  }

  // The editor's status messages: errors sit on top, a message of the same id replaces the earlier one.
  [Fact]
  public void MessageStack_OrdersErrorsFirst_AndReplacesById()
  {
    var stack = new MessageStack();
    var loading = Guid.NewGuid();
    var failed = Guid.NewGuid();

    stack.Push(new Message(loading, "Loading", MessageKind.Information));
    stack.Push(new Message(failed, "Build failed", MessageKind.Error));
    Assert.True(stack.TryPeek(out var top));
    Assert.Equal(failed, top.Id);

    stack.Push(new Message(loading, "Loaded", MessageKind.Ok));
    Assert.Equal(2, stack.Count);
    Assert.True(stack.TryFind(loading, out var replaced));
    Assert.Equal("Loaded", replaced.Text);

    stack.PopErrors();
    Assert.Equal(1, stack.Count);
    Assert.True(stack.TryPeek(out top));
    Assert.Equal(loading, top.Id);
  }

  // The tests panel's library: only "test_" folders and executable "test_" scripts of a folder are listed.
  [Fact]
  public void StoredTestsLibrary_ListsTestGroupsAndFixtures()
  {
    _ = EditorTestLanguage.Registered;
    var root = Path.Combine(Path.GetTempPath(), "rcecore-" + Guid.NewGuid().ToString("N"));
    try
    {
      Directory.CreateDirectory(Path.Combine(root, "test_shapes"));
      Directory.CreateDirectory(Path.Combine(root, "helpers"));
      File.WriteAllText(Path.Combine(root, "test_area.edtest"), "area");
      File.WriteAllText(Path.Combine(root, "helper.edtest"), "helper");
      File.WriteAllText(Path.Combine(root, "test_notes.txt"), "not a script");
      File.WriteAllText(Path.Combine(root, "test_shapes", "test_box.edtest"), "box");

      var library = new StoredTestsLibrary(new LocalLibrary(new Uri(root), LanguageSpec.Any));

      var tests = library.GetCodes().Select(t => t.Title).OrderBy(t => t).ToArray();
      Assert.Equal(new[] { "test_area", "test_box" }, tests);

      // The root folder is always kept (the top node of the tree), whatever its name.
      var groups = library.GetPaths().Select(p => p.Title).ToArray();
      Assert.Equal(new[] { Path.GetFileName(root), "test_shapes" }, groups);
    }
    finally
    {
      Directory.Delete(root, true);
    }
  }

  sealed class TestCodeActions : CodeActionStack
  {
    public TestCodeActions(Code code) : base(code) { }
    protected override string GetUndoErrorMessage() => "Undo failed";
    protected override string GetRedoErrorMessage() => "Redo failed";
  }

  // Sets the code's text through the history, so the history does not take it for an outside edit.
  sealed class SetTextAction : ITextAction
  {
    readonly CodeActionStack m_stack;
    readonly Code m_code;

    public SetTextAction(CodeActionStack stack, Code code, string undoText, string redoText)
    {
      m_stack = stack;
      m_code = code;
      UndoText = undoText;
      RedoText = redoText;
    }

    public ActionIdentity Identity { get; } = new ActionIdentity("Set text");
    public string UndoText { get; }
    public string RedoText { get; }

    public Task Undo(CancellationToken token)
    {
      m_stack.WithTextChange(() => m_code.Text.Set(UndoText));
      return Task.CompletedTask;
    }

    public Task Redo(CancellationToken token)
    {
      m_stack.WithTextChange(() => m_code.Text.Set(RedoText));
      return Task.CompletedTask;
    }
  }
}
