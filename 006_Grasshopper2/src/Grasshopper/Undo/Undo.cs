namespace Grasshopper.Undo
{
  using GrasshopperIO;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using Documentation;
  using Extensions;
  using Diagnostics;
  using Doc;
  /// <summary>A basic Undo action describing a modification to a Grasshopper Document.</summary>
  public abstract class Action : GrasshopperIO.IStorable
  {
    /// <summary>Gets the user who made the modification.</summary>
    public string User { get; }

    /// <summary>Gets the date on which the modification was made, UTC.</summary>
    public DateTime Time { get; }

    /// <summary>Gets the undo record response hint.</summary>
    public Effects Response { get; }

    /// <summary>Gets the state of this action.</summary>
    public State State { get; internal set; }

    /// <summary>Gets the icon representing this action.</summary>
    /// <remarks>This icon will be used to visually describe the undo action in undo lists.</remarks>
    public virtual UI.Icon.IIcon Icon => null;

    /// <summary>Initializes a new instance of the <see cref="Action"/> class.</summary>
    /// <param name="response">Undo response type.</param>
    protected Action(Effects response)
    {
      // A new action starts in the Undo state: it has been performed and can only be undone next.
      this.State = Grasshopper.Undo.State.Undo;
      this.Response = response;

      this.User = Settings.UserName;
      this.Time = DateTime.UtcNow;
    }
    #region [Serialization]
    /// <summary>
    /// Initializes a new instance of the <see cref="Action"/> class.
    /// </summary>
    /// <param name="reader">An object with which the action can be deserialized.</param>
    protected Action(GrasshopperIO.IReader reader)
    {
      // State and Response are required, while User and Time are optional so archives without them
      // can still be read.
      this.State = (State)reader.Integer32("State");
      this.Response = (Effects)reader.Integer32("Response");

      this.User = string.Empty;
      // MinValue marks an unknown time; Store leaves it out, so an action with no time stays
      // without one after a save and reload.
      this.Time = DateTime.MinValue;

      if (reader.HasItem("User"))
      {
        this.User = reader.String("User");
      }

      if (reader.HasItem("Time"))
      {
        this.Time = reader.DateTime("Time");
      }
    }

    /// <summary>
    /// Appends this action to an archive.
    /// </summary>
    /// <param name="writer">An object to which this action can be serialized.</param>
    public virtual void Store(GrasshopperIO.IWriter writer)
    {
      writer.Integer32("State", (int)this.State);
      writer.Integer32("Response", (int)this.Response);

      // A blank user is left out rather than written as an empty string.
      if (!string.IsNullOrWhiteSpace(this.User))
      {
        writer.String("User", this.User);
      }

      if (this.Time != DateTime.MinValue)
      {
        writer.DateTime("Time", this.Time);
      }
    }
    #endregion

    #region [Internal methods]
    /// <summary>
    /// Prepares the undo action for undo on the specified document.
    /// This method will be called right before the last call to PerformUndo and
    /// only after none of the previous undone actions replace this action.
    /// </summary>
    /// <param name="doc">Document to prepare undo for.</param>
    /// <returns>True to confirm this action can be undone so far; False otherwise.</returns>
    public bool PrepareUndo(Document doc)
    {
      // Calling this in the wrong state is a caller error and throws, unlike failures inside the
      // override, which are logged and return false.
      if (this.State != Grasshopper.Undo.State.Undo)
      {
        throw UndoException.CannotUndo;
      }

      try
      {
        this.PrepareUndoInternal(doc);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(Action) + "." + nameof(this.PrepareUndo) + "(Document doc)");
        return false;
      }
    }

    /// <summary>
    /// Prepares the undo action for redo on the specified document.
    /// This method will be called right before the last call to PerformRedo.
    /// </summary>
    /// <param name="doc">Document to prepare redo for.</param>
    /// <returns>True to confirm this action can be redone so far; False otherwise.</returns>
    public bool PrepareRedo(Document doc)
    {
      if (this.State != Grasshopper.Undo.State.Redo)
      {
        throw UndoException.CannotRedo;
      }

      try
      {
        this.PrepareRedoInternal(doc);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(Action) + "." + nameof(this.PrepareRedo) + "(Document doc)");
        return false;
      }
    }

    /// <summary>
    /// Performs the involved modifications for undoing.
    /// </summary>
    /// <param name="doc">Document to perform undo on.</param>
    /// <returns>True if this action was undone properly; False otherwise.</returns>
    public bool PerformUndo(Document doc)
    {
      if (this.State != Grasshopper.Undo.State.Undo)
      {
        throw UndoException.CannotUndo;
      }

      try
      {
        this.PerformUndoInternal(doc);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(Action) + "." + nameof(this.PerformUndo) + "(Document doc)");
        return false;
      }
      finally
      {
        // The state flips even when the undo throws, so a failed action is not retried as an undo
        // and is offered as a redo instead.
        this.State = Grasshopper.Undo.State.Redo;
      }
    }

    /// <summary>
    /// Performs the involved modifications for redoing.
    /// </summary>
    /// <param name="doc">Document to perform redo on.</param>
    /// <returns>True if this action was redone properly; False otherwise.</returns>
    public bool PerformRedo(Document doc)
    {
      if (this.State != Grasshopper.Undo.State.Redo)
      {
        throw UndoException.CannotRedo;
      }

      try
      {
        this.PerformRedoInternal(doc);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(Action) + "." + nameof(this.PerformRedo) + "(Document doc)");
        return false;
      }
      finally
      {
        // A failed redo likewise flips back to Undo, keeping the state alternating one call after
        // another.
        this.State = Grasshopper.Undo.State.Undo;
      }
    }
    #endregion

    #region [Event methods]
    /// <summary>
    /// Prepares the undo action for undo on the specified document.
    /// This method will be called right before the last call to PerformUndo and
    /// only after none of the previous undone actions replace this action.
    /// </summary>
    /// <param name="doc">Document to prepare undo for.</param>
    protected virtual void PrepareUndoInternal(Document doc)
    {
    }

    /// <summary>
    /// Prepares the undo action for redo on the specified document.
    /// This method will be called right before the last call to PerformRedo.
    /// </summary>
    /// <param name="doc">Document to prepare redo for.</param>
    protected virtual void PrepareRedoInternal(Document doc)
    {
    }

    /// <summary>
    /// Performs the involved modifications for undoing.
    /// </summary>
    /// <param name="doc">Document to perform undo on.</param>
    protected abstract void PerformUndoInternal(Document doc);

    /// <summary>
    /// Performs the involved modifications for redoing.
    /// </summary>
    /// <param name="doc">Document to perform redo on.</param>
    protected abstract void PerformRedoInternal(Document doc);

    /// <summary>
    /// Actions implementing the <see cref="Action"/> interface can override this method
    /// to report withdrawal of older undo actions.
    /// </summary>
    /// <param name="action">Newer action being added to the Undo record.</param>
    /// <returns>true if the specified action can replace this action; otherwise, false.</returns>
    public virtual bool CanReplace(Action action) => false;

    /// <summary>
    /// Actions implementing the <see cref="Action"/> interface can override this method
    /// to report potential cross-section of older undo actions.
    /// </summary>
    /// <param name="action">Newer action being added to the Undo record.</param>
    /// <returns>true if the specified action can combine with this action; otherwise, false.</returns>
    public virtual bool CanCombine(Action action) => false;
    #endregion
  }

  /// <summary>
  /// A list of undo actions.
  /// </summary>
  public sealed class ActionList
  {
    private readonly List<Action> _list;

    private ActionList()
    {
      _list = new List<Action>();
    }

    /// <summary>
    /// Joins two action lists together.
    /// </summary>
    /// <param name="a">List a.</param>
    /// <param name="b">List b.</param>
    /// <returns>A new action list.</returns>
    public static ActionList operator +(ActionList a, ActionList b)
    {
      // An empty or null operand returns the other list itself, not a copy, so the result may
      // share its storage with an input.
      if (a == null || a.Count == 0)
        return b;
      if (b == null || b.Count == 0)
        return a;

      // Unlike Add, concatenation keeps duplicates that appear in both lists.
      var result = new ActionList();
      result._list.AddRange(a._list);
      result._list.AddRange(b._list);
      return result;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionList"/> class.
    /// </summary>
    /// <param name="actions">The actions to populate this list with.</param>
    public ActionList(params Action[] actions)
    {
      // The constructors copy the actions as given, including nulls and duplicates, which Add
      // would skip.
      _list = new List<Action>(actions);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionList"/> class.
    /// </summary>
    /// <param name="actions">The actions to populate this list with.</param>
    public ActionList(IEnumerable<Action> actions)
    {
      _list = new List<Action>(actions);
    }

    /// <summary>
    /// Gets an empty action list.
    /// </summary>
    public static ActionList Empty => new ActionList();

    /// <summary>
    /// Adds an action to this list.
    /// </summary>
    /// <param name="action">Action to add.</param>
    public void Add(Action action)
    {
      if (action == null)
        return;
      // Duplicates are found by Contains, which uses Equals, so the same action is never recorded
      // twice.
      if (_list.Contains(action))
        return;

      _list.Add(action);
    }

    /// <summary>
    /// Adds an entire list of actions to this list.
    /// </summary>
    /// <param name="list">List to add.</param>
    public void Add(ActionList list)
    {
      if (list == null)
        return;

      foreach (var action in list.Actions)
        this.Add(action);
    }

    /// <summary>
    /// Gets the number of actions in this list.
    /// </summary>
    public int Count => _list.Count;

    /// <summary>
    /// Gets an enumerable collection of actions in this list.
    /// </summary>
    public IEnumerable<Action> Actions => _list;

    /// <summary>
    /// Gets an array of actions in this list.
    /// </summary>
    public Action[] ToArray() => _list.ToArray();

    /// <summary>
    /// Converts this action list into a Record that can be pushed onto an UndoRecord stack.
    /// </summary>
    public Record ToRecord(VerbNoun name)
    {
      // An empty list gives null instead of a record with no actions, so callers must check for
      // null before pushing.
      if (_list.Count == 0)
        return null;
      return new Record(name, this.ToArray());
    }
  }
}
