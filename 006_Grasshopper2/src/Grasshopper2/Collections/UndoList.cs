using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Collections
{
  /// <summary>
  /// A simple wrapper around stacks of undo and redo states.
  /// This class doesn't do anything spectacular. It is intended to permit more
  /// compact code in a number of scenarios.
  /// </summary>
  public class UndoList<T>
  {
    private T _current;
    private readonly Stack<T> _undo = new Stack<T>();
    private readonly Stack<T> _redo = new Stack<T>();

    public UndoList(T initial)
    {
      _current = initial;
    }

    /// <summary>
    /// Gets or sets the current state of this Undo list. When changing the current state,
    /// all redo records are erased.
    /// </summary>
    public T Current
    {
      get
      {
        return _current;
      }
      // Assigning Current always pushes the old state and clears redo, even when the new value
      // equals the current one.
      set
      {
        _redo.Clear();
        _undo.Push(_current);
        _current = value;
      }
    }

    /// <summary>
    /// Sets the current state of this Undo list without disturbing the undo or redo records.
    /// </summary>
    /// <param name="state">The state to set.</param>
    public void SetCurrentQuietly(T state)
    {
      // Nothing is pushed here, so the state being replaced cannot be reached by undo.
      _current = state;
    }

    /// <summary>
    /// Gets the number of Undo records that have been stored.
    /// </summary>
    public int UndoCount => _undo.Count;

    /// <summary>
    /// Gets the number of Redo records that have been stored.
    /// </summary>
    public int RedoCount => _redo.Count;

    /// <summary>
    /// Gets whether there are Undo records available to use.
    /// </summary>
    public bool CanUndo => _undo.Count > 0;

    /// <summary>
    /// Gets whether there are Redo records available to use.
    /// </summary>
    public bool CanRedo => _redo.Count > 0;

    /// <summary>
    /// Gets the sequence of Undo records stored in this undo list in reverse chronological order.
    /// </summary>
    public IEnumerable<T> UndoRecords
    {
      get
      {
        foreach (var record in _undo)
          yield return record;
      }
    }

    /// <summary>
    /// Gets the sequence of Redo records stored in this undo list in reverse chronological order.
    /// </summary>
    public IEnumerable<T> RedoRecords
    {
      get
      {
        foreach (var record in _redo)
          yield return record;
      }
    }

    /// <summary>
    /// Gets the most immediate undo record.
    /// </summary>
    /// <param name="record">The most immediate undo record.</param>
    /// <returns>True on success, false on failure.</returns>
    public bool FirstUndoRecord(out T record)
    {
      if (_undo.Count == 0)
      {
        record = default;
        return false;
      }

      record = _undo.Peek();
      return true;
    }

    /// <summary>
    /// Gets the most immediate redo record.
    /// </summary>
    /// <param name="record">The most immediate redo record.</param>
    /// <returns>True on success, false on failure.</returns>
    public bool FirstRedoRecord(out T record)
    {
      if (_redo.Count == 0)
      {
        record = default;
        return false;
      }

      record = _redo.Peek();
      return true;
    }

    /// <summary>
    /// Clears both the Undo and Redo list.
    /// </summary>
    public void Clear()
    {
      Clear(true, true);
    }

    /// <summary>
    /// Clears Undo and Redo lists separately.
    /// </summary>
    /// <param name="clearUndo">If true, the Undo list is cleared.</param>
    /// <param name="clearRedo">If true, the Redo list is cleared.</param>
    public void Clear(bool clearUndo, bool clearRedo)
    {
      if (clearUndo)
        _undo.Clear();
      if (clearRedo)
        _redo.Clear();
    }

    /// <summary>
    /// Transition from the Current state to the most immediate Undo record state.
    /// If this cannot be done because there are no Undo records, the method simply returns false.
    /// </summary>
    public bool PerformUndo()
    {
      if (_undo.Count == 0)
        return false;

      // The current state moves onto the opposite stack before the swap, so undo and redo reverse
      // each other exactly.
      _redo.Push(Current);
      _current = _undo.Pop();
      return true;
    }

    /// <summary>
    /// Transition from the Current state to the most immediate Redo record state.
    /// If this cannot be done because there are no Redo records, the method simply returns false.
    /// </summary>
    public bool PerformRedo()
    {
      if (_redo.Count == 0)
        return false;

      _undo.Push(Current);
      _current = _redo.Pop();
      return true;
    }
  }
}
