using System;
using Grasshopper.Doc;
using System.Collections.Generic;
using Grasshopper.Extensions;
using GrasshopperIO;
using GrasshopperIO.Serialization;

namespace Grasshopper.Undo
{
  /// <summary>
  /// An undo <see cref="Record"/> represents a collection of <see cref="UndoAction"/>s which are performed upon a document together.
  /// The <see cref="Record"/> encapsulates the necessary data to revert and repeat the actions on the document.
  /// Once an action is undone it can be <see cref="Redo(Document)"/>ne, and a redone action can be <see cref="Undo(Document)"/>one.
  /// </summary>
  [IoId("00000000-0232-47FE-BD69-F62A9F5CACC9")]
  public sealed class Record : IStorable
  {
    /// <summary>
    /// Actions in execution order. Undo walks them backwards and redo walks them forwards, so an
    /// action may rely on the ones stored before it.
    /// </summary>
    readonly Action[] _actions;

    /// <summary>
    /// Creates a new <see cref="Record"/> with the given name and actions performed in the same order as they appear in the array.
    /// </summary>
    public Record(VerbNoun name, params Action[] actions)
    {
      // A record needs at least one action. A null or empty array throws before any state is read
      // from it.
      if (actions.IsNullOrEmpty())
        throw new ArgumentNullException("At least a single action is required per undo record.");

      // The record takes its state from the first action, and the loop below requires every other
      // action to match it.
      State = actions[0].State;
      Name = name ?? new VerbNoun(string.Empty, string.Empty);
      Created = DateTime.UtcNow;
      // MinValue means the record has never been undone or redone.
      Invoked = DateTime.MinValue;
      Response = Effects.None;
      _actions = actions ?? new Action[0];

      foreach (var action in _actions)
      {
        if (action == null)
          throw new ArgumentException("Actions in an undo record may not be null.");

        if (action.State != State)
          throw new ArgumentException("Only actions with identical states may be grouped into a single record.");

        // Response is the union of all action effects. For example, InvalidateDisplay from one
        // action and InvalidateSolution from another gives both flags.
        Response |= action.Response;
      }
    }

    /// <summary>
    /// Deserializes an existing undo record from the reader.
    /// </summary>
    public Record(IReader reader)
    {
      Name = reader.Storable<VerbNoun>("Name");
      State = (State)reader.Integer32("State");
      Created = reader.DateTime("Created");
      Invoked = reader.DateTime("Invoked");
      // Response is not stored, so it is rebuilt from the deserialized actions.
      _actions = reader.StorableArray<Action>("Actions");
      Response = Effects.None;

      foreach (var action in _actions)
        Response |= action.Response;
    }

    /// <summary>
    /// Stores this undo record in the writer.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.Storable("Name", Name);
      writer.Integer32("State", (int)State);
      writer.DateTime("Created", Created);
      writer.DateTime("Invoked", Invoked);
      writer.StorableArray("Actions", _actions);
    }

    /// <summary>
    /// Gets the name of the action. The name encapsulates a Verb (optionally singular) and a Noun (optionally singular)
    /// which combined form a complete single sentence describing what the action did, eg. "Rename Parameter".
    /// Undo actions associated with identifiers are reported as "... object".
    /// </summary>
    public VerbNoun Name
    {
      get;
    }

    /// <summary>
    /// Gets the number of actions in this record. All records must contain at least one action.
    /// </summary>
    public int Count => _actions.Length;

    /// <summary>
    /// Gets the last known state of this record, and by extension all the contained actions.
    /// </summary>
    public State State
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the document effects this record will produce during an undo/redo.
    /// </summary>
    public Effects Response
    {
      get;
    }

    internal Action this[int index] => _actions[index];

    /// <summary>
    /// When this action was created. This value is set during construction of the record.
    /// </summary>
    public DateTime Created
    {
      get;
    }

    /// <summary>
    /// Gets the last time this record was undone or redone.
    /// Returns <see cref="DateTime.MinValue"/> if this record was never used.
    /// </summary>
    public DateTime Invoked
    {
      get;
      private set;
    }

    /// <summary>
    /// Retrieves the identifiers of all objects associated with the actions of this record.
    /// The returned enumeration contains only unique identifiers;
    /// so if the same identifier is associated with multiple undo actions it will still only be returned once.
    /// </summary>
    public IEnumerable<Guid> AssociatedIds
    {
      get
      {
        var ids = new HashSet<Guid>();
        foreach (var action in _actions)
        {
          // Only object actions contribute identifiers. The set drops repeats, so each identifier
          // is yielded once, in order of first appearance.
          if (action is Actions.ObjectAction oa)
            if (ids.Add(oa.Id))
              yield return oa.Id;
        }
      }
    }

    /// <summary>
    /// Undoes all actions in this record in reverse order.
    /// Once an action is undone, it may be redone via <see cref="Redo(Document)"/>.
    /// </summary>
    public void Undo(Document doc) => Undo(doc, true, true);

    /// <summary>
    /// Undoes all actions in this record in reverse order.
    /// Once an action is undone, it may be redone via <see cref="Redo(Document)"/>.
    /// Preparation and performance may be decoupled via the <paramref name="prepare"/> and <paramref name="perform"/> arguments.
    /// </summary>
    internal void Undo(Document doc, bool prepare, bool perform)
    {
      // A record alternates between states. In the Undo state it can only be undone and then
      // becomes Redo; in the Redo state it can only be redone and then becomes Undo.
      if (State != State.Undo)
        throw UndoException.CannotUndo;

      // Only a pass that actually performs the actions counts as an invocation. A prepare-only
      // pass leaves Invoked unchanged.
      if (perform)
        Invoked = DateTime.UtcNow;
      
      // Reverse order, so that later actions are reverted before the earlier actions they were
      // built on.
      foreach (var action in _actions.ForEachBackwards())
      {
        if (prepare)
          action.PrepareUndo(doc);
        if (perform)
          action.PerformUndo(doc);
      }

      // The state flips even when only preparing. In that case the actions are also given the new
      // state, so they agree with the record.
      State = State.Redo;
      if (prepare && !perform)
        AssignRecordStateToActions();
    }

    /// <summary>
    /// Redoes all actions in this record in document order.
    /// Once an action is redone, it may be reundone via <see cref="Undo(Document)"/>.
    /// </summary>
    public void Redo(Document doc) => Redo(doc, true, true);

    /// <summary>
    /// Redoes all actions in this record in document order.
    /// Once an action is redone, it may be reundone via <see cref="Undo(Document)"/>.
    /// Preparation and performance may be decoupled via the <paramref name="prepare"/> and <paramref name="perform"/> arguments.
    /// </summary>
    internal void Redo(Document doc, bool prepare, bool perform)
    {
      if (State != State.Redo)
        throw UndoException.CannotRedo;

      if (perform)
        Invoked = DateTime.UtcNow;
      
      foreach (var action in _actions.ForEachForwards())
      {
        if (prepare)
          action.PrepareRedo(doc);
        if (perform)
          action.PerformRedo(doc);
      }

      State = State.Undo;
      if (prepare && !perform)
        AssignRecordStateToActions();
    }

    /// <summary>
    /// Copies the record state onto every contained action.
    /// </summary>
    void AssignRecordStateToActions()
    {
      foreach (var action in _actions.ForEachForwards())
        action.State = State;
    }

    /// <summary>
    /// Returns a new record holding both sets of actions, or null when other is null, when the
    /// states differ, or when any action of this record cannot combine with any action of other.
    /// Neither input record is changed.
    /// </summary>
    public Record TryMerge(Record other)
    {
      if (other == null)
        return null;

      if (State != other.State)
        return null;

      foreach (var a in _actions)
      {
        foreach (var b in other._actions)
        {
          if (!a.CanCombine(b))
            return null;
        }
      }

      // Names merge through the VerbNoun union, and other's actions follow this record's actions.
      // The initializer sets State after the constructor has copied it from the first action.
      return new Record(Name + other.Name, _actions.Append(other._actions)) { State = State };
    }
  }
}
