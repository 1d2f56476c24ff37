using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditorCore.Tests;

// Part 039's aspects, run through the editor core's own classes.
public class AspectsTests
{
  // The history's own async edit (as replace-all makes it) is not taken for an outside edit, so the
  // text action on top of the history stays.
  [Fact]
  public async Task CodeActionStack_AsyncEdit_KeepsTheTextAction()
  {
    var code = EditorTestLanguage.Registered.CreateCode();
    code.Text.Set("a = 1");
    using var stack = new Actions(code);
    var action = new SetText(stack, code, "a = 1", "a = 2");
    using (var scope = stack.With(action))
      await scope.TryExecute(() => action.Redo(CancellationToken.None));
    Assert.Equal(1, stack.UndoCount);

    var ready = new TaskCompletionSource();
    var editing = stack.WithTextChangeAsync(async () =>
    {
      await ready.Task;
      code.Text.Set("a = 3");
    });
    ready.SetResult();
    await editing;

    Assert.Equal("a = 3", (string)code.Text);
    Assert.Equal(1, stack.UndoCount);
  }

  // Swapping a status message keeps the stack's order (the newest of a priority on top) and the
  // Move event tells where the message went from and to.
  [Fact]
  public void MessageStack_Swap_PlacesTheMessageAndReportsItsMove()
  {
    var stack = new MessageStack();
    var building = new Message(Guid.NewGuid(), "Building", MessageKind.Error);
    stack.Push(building);
    stack.Push(new Message(Guid.NewGuid(), "Build failed", MessageKind.Error));
    stack.Push(new Message(Guid.NewGuid(), "Loaded", MessageKind.Information));
    var moves = new List<NotifyCollectionChangedEventArgs>();
    stack.CollectionChanged += (_, e) => { if (e.Action == NotifyCollectionChangedAction.Move) moves.Add(e); };

    stack.Swap(building.Id, new Message(building.Id, "Built", MessageKind.Information));

    Assert.Equal(new[] { "Build failed", "Built", "Loaded" }, stack.Cast<Message>().Select(m => m.Text));
    var move = Assert.Single(moves);
    Assert.Equal((1, 1), (move.OldStartingIndex, move.NewStartingIndex));
  }

  // Replacing a list's items with a filter of its own items keeps the items that pass.
  [Fact]
  public void ListAspectList_ReplaceAny_WithItsOwnFilteredItems()
  {
    var list = new ListAspectList<int>(new[] { 1, 2, 3, 4 });

    list.ReplaceAny(list.Where(i => i % 2 == 0));

    Assert.Equal(new[] { 2, 4 }, list);
  }

  sealed class Actions : CodeActionStack
  {
    public Actions(Code code) : base(code) { }
    protected override string GetUndoErrorMessage() => "Undo failed";
    protected override string GetRedoErrorMessage() => "Redo failed";
  }

  sealed class SetText : ITextAction
  {
    readonly CodeActionStack m_stack;
    readonly Code m_code;

    public SetText(CodeActionStack stack, Code code, string undoText, string redoText)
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
