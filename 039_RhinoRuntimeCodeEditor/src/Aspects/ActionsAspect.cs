/*
 * Keeps one undo/redo stack per code item of the assigned codes list, keyed by the code's Id, and
 * keeps that set in step as items are added, removed or replaced. Assigning Codes first tears down
 * the old list, unsubscribing from it and disposing every stack, and only then subscribes to the
 * new list and creates stacks for its current items. Stack changes, current-index changes and
 * completed undo/redo calls all raise a change for CurrentCodeStack, so bindings re-read the stack
 * of the selected code. Subclasses supply the concrete stack through CreateStack.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class ActionsAspect : ActionStack, IActionsAspect
  {
    protected ICodesList m_codes;

    /// <summary>
    /// One entry per code Id; AddStacks skips Ids already present, so a code listed twice still has
    /// a single stack.
    /// </summary>
    protected readonly Dictionary<Guid, CodeActionStack> m_stacks
      = new Dictionary<Guid, CodeActionStack>();

    protected abstract CodeActionStack CreateStack(Code code);

    public ICodesList Codes
    {
      get => m_codes;
      set
      {
        if (ReferenceEquals(m_codes, value))
          return;

        // The old list is ended before the field changes so its stacks are disposed and its
        // handlers removed; reversing the order would leak subscriptions on the previous list.
        EndCodes(m_codes);
        m_codes = value;
        BeginCodes(m_codes);

        OnPropertyChanged(nameof(Codes));
      }
    }

    public ActionStack CurrentCodeStack
    {
      get
      {
        // Returns null when no list is set, nothing is current, or the current code has no stack
        // yet.
        if (m_codes?.Current is Code code
          && m_stacks.TryGetValue(code.Id, out var stack))
        {
          return stack;
        }

        return null;
      }
    }

    public bool TryGetStack(Guid id, out CodeActionStack stack)
    {
      return m_stacks.TryGetValue(id, out stack);
    }


    protected virtual void BeginCodes(ICodesList codes)
    {
      if (codes != null)
      {
        AddStacks(codes.GetItems());
        codes.PropertyChanged += OnCodesListPropertyChanged;
        codes.CollectionChanged += OnCodesListCollectionChanged;
      }
    }

    protected virtual void EndCodes(ICodesList codes)
    {
      if (codes != null)
      {
        codes.CollectionChanged -= OnCodesListCollectionChanged;
        codes.PropertyChanged -= OnCodesListPropertyChanged;
        // Every stack is unsubscribed and disposed, not only those of the old list's items, and
        // the dictionary is emptied before the new list adds its own.
        foreach (var stack in m_stacks.Values)
        {
          stack.Changed -= OnCodeStackChanged;
          stack.Dispose();
        }
        m_stacks.Clear();
      }
    }

    protected ActionIdentity PeekUndo(Guid id)
    {
      if (m_stacks.TryGetValue(id, out var stack))
        return stack.PeekUndo();

      return ActionIdentity.None;
    }

    protected ActionIdentity PeekRedo(Guid id)
    {
      if (m_stacks.TryGetValue(id, out var stack))
        return stack.PeekRedo();

      return ActionIdentity.None;
    }

    protected async Task UndoLast(Guid id, CancellationToken token)
    {
      if (m_stacks.TryGetValue(id, out var stack))
      {
        await stack.UndoLast(token);

        // A cancelled undo skips the change notifications, so listeners are not told about a step
        // that may not have finished.
        if (token.IsCancellationRequested)
          return;

        OnPropertyChanged(nameof(CurrentCodeStack));
        OnStackChanged();
      }
    }

    protected async Task RedoLast(Guid id, CancellationToken token)
    {
      if (m_stacks.TryGetValue(id, out var stack))
      {
        await stack.RedoLast(token);

        if (token.IsCancellationRequested)
          return;

        OnPropertyChanged(nameof(CurrentCodeStack));
        OnStackChanged();
      }
    }

    protected void OnCodesListCollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs e)
    {
      var changed = false;

      // Replace is handled as a removal followed by an addition, which disposes the old code's
      // stack and creates a new one; Move needs nothing because stacks are found by Id, not
      // position.
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          changed |= AddStacks(e.NewItems);
          break;
        case NotifyCollectionChangedAction.Remove:
          changed |= RemoveStacks(e.OldItems);
          break;
        case NotifyCollectionChangedAction.Replace:
          changed |= RemoveStacks(e.OldItems);
          changed |= AddStacks(e.NewItems);
          break;
        case NotifyCollectionChangedAction.Move:
          break;
        case NotifyCollectionChangedAction.Reset:
          break;
      }

      // OnStackChanged fires once per event, and only when a stack was really added or removed.
      if (changed)
        OnStackChanged();
    }

    protected void OnCodesListPropertyChanged(
      object sender,
      PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(ICodesList.CurrentIndex))
        OnPropertyChanged(nameof(CurrentCodeStack));
    }

    protected void OnCodeStackChanged(IActionStack stack)
    {
      OnPropertyChanged(nameof(CurrentCodeStack));
    }


    bool AddStacks(IEnumerable items)
    {
      bool added = false;

      if (items != null)
      {
        // Non-Code items in the event are skipped by OfType.
        foreach (Code code in items.OfType<Code>())
        {
          if (!m_stacks.ContainsKey(code.Id))
          {
            var stack = CreateStack(code);
            stack.Changed += OnCodeStackChanged;
            m_stacks[code.Id] = stack;
            added = true;
          }
        }
      }

      return added;
    }

    bool RemoveStacks(IEnumerable items)
    {
      bool removed = false;

      if (items != null)
      {
        foreach (Code code in items.OfType<Code>())
        {
          if (m_stacks.TryGetValue(code.Id, out var stack))
          {
            // The stack is unsubscribed and disposed only after a successful removal, so each
            // stack is disposed once.
            if (m_stacks.Remove(code.Id))
            {
              stack.Changed -= OnCodeStackChanged;
              stack.Dispose();
              removed = true;
            }
          }
        }
      }

      return removed;
    }


    protected ActionsAspect()
      : base(50)
    {
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Setting Codes to null runs EndCodes on the current list, which disposes all stacks
        // before the base stack is disposed.
        this.Codes = null;
      }

      base.Dispose(disposing);
    }
  }
}
