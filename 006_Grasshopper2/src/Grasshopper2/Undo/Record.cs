/*
 * Groups one or more actions that share a single undo state into one history step, along with its
 * name, timestamps, user and combined effects. Undo runs the actions last to first and Redo runs
 * them first to last, and each flips State to the other value. An optional split lets the prepare
 * pass and the perform pass run as separate calls. The reader constructor and Store round-trip the
 * fields, writing UserName only when it has content.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Undo.Actions;

using GrasshopperIO;

#endregion

namespace Grasshopper2.Undo
{
    [IoId("00000000-0232-47fe-bd69-f62a9f5cacc9")]
    public sealed class Record : IStorable
    {
        private readonly Action[] _actions;

        public Record(VerbNoun name, params Action[] actions)
        {
            // An empty action array raises the same exception as a null one.
            if (actions.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(actions));

            Name      = name      ?? throw new ArgumentNullException(nameof(name));
            State     = actions[0].State;
            Created   = DateTime.UtcNow;
            Invoked   = DateTime.MinValue;
            UserName  = Settings.UserName;
            Response  = Effects.None;

            _actions = actions;
            // Every action must be non-null and share the first action's state. Response
            // accumulates the flags of all actions.
            foreach (var action in _actions)
            {
                if (action == null)
                    throw new ArgumentException("Actions in an undo record may not be null.");

                if (action.State != State)
                    throw new ArgumentException("Only actions with identical states may be grouped into a single record.");

                Response |= action.Response;
            }
        }

        public Record(IReader reader)
        {
            Name      = reader.Storable<VerbNoun>("Name");
            State     = (State)reader.Integer32("State");
            Created   = reader.DateTime("Created");
            Invoked   = reader.DateTime("Invoked");
            if (reader.HasItem("UserName"))
                UserName  = reader.String("UserName");

            _actions  = reader.StorableArray<Action>("Actions");
            Response  = Effects.None;

            foreach (var action in _actions)
                Response |= action.Response;
        }

        public void Store(IWriter writer)
        {
            writer.Storable("Name",       Name);
            writer.Integer32("State",     (int)State);
            writer.DateTime("Created",    Created);
            writer.DateTime("Invoked",    Invoked);
            if (!string.IsNullOrWhiteSpace(UserName))
                writer.String("UserName", UserName);
            writer.StorableArray("Actions", _actions);
        }

        public VerbNoun        Name         { get; }
        public int             Count        => _actions.Length;
        public State           State        { get; private set; }
        public Effects         Response     { get; }
        internal Action        this[int index] => _actions[index];
        public DateTime        Created      { get; }
        public DateTime        Invoked      { get; private set; }
        public string          UserName     { get; }
        /// <summary>
        /// Yields each ObjectAction id once, in order of first appearance.
        /// </summary>
        public IEnumerable<Guid> AssociatedIds
        {
            get
            {
                var ids = new HashSet<Guid>();
                foreach (var action in _actions)
                {
                    if (!(action is ObjectAction oa))
                        continue;

                    if (!ids.Add(oa.Id))
                        continue;

                    yield return oa.Id;
                }
            }
        }

        public void Undo(Document doc)
        {
            Undo(doc, true, true);
        }

        /// <summary>
        /// Throws unless the record is currently undoable. Invoked is stamped only when performing.
        /// State flips to Redo even on a prepare-only call, so a later perform-only call must go
        /// through Redo.
        /// </summary>
        internal void Undo(Document doc, bool prepare, bool perform)
        {
            if (State != State.Undo)
                throw UndoException.CannotUndo;

            if (perform)
                Invoked = DateTime.UtcNow;

            foreach (var action in _actions.ForEachBackwards())
            {
                if (prepare)
                    action.PrepareUndo(doc);

                if (perform)
                    action.PerformUndo(doc);
            }

            State = State.Redo;

            // After a prepare-only pass, each action's own State is set to the record's new state.
            if (prepare && !perform)
                AssignRecordStateToActions();
        }

        public void Redo(Document doc)
        {
            Redo(doc, true, true);
        }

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

        private void AssignRecordStateToActions()
        {
            foreach (var action in _actions.ForEachForwards())
                action.State = State;
        }

        /// <summary>
        /// Only a record holding exactly one action can extend another, and it is tested against
        /// the older record's last action.
        /// </summary>
        public bool Extends(Record olderRecord)
        {
            if (_actions.Length == 1)
            {
                var action = olderRecord._actions.Last();
                return _actions[0].Extends(action);
            }

            return false;
        }
    }
}
