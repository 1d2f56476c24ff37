/*
 * Describes one remark, warning or error for the user, with a short text, optional info, a level,
 * a count of merged duplicates and optional click-through actions. Instances come from the static
 * factories or from a stored reader. Every edit (WithText, WithActions, WithoutActions, Merge)
 * returns a new instance rather than changing this one, except through the settable Valence.
 * Equality and hashing use only level, text and info, so two messages with different actions or
 * valence count as equal; Messages relies on this to fold duplicates together through Merge.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.Doc
{
    /// <summary>
    /// Messages are otherwise stateless and may be shared across elements.
    /// </summary>
    [IoId("00000000-5c9b-4a8f-813c-468ba16d9f27")]
    public sealed class Message : IComparable<Message>, IEquatable<Message>, IStorable
    {
        #region static constructors
        public static Message Remark(string text, string info, params MessageAction[] actions)
        {
            return new Message(text, info, MessageLevel.Remark, actions);
        }
        public static Message Warning(string text, string info, params MessageAction[] actions)
        {
            return new Message(text, info, MessageLevel.Warning, actions);
        }
        /// <summary>
        /// Overload with no actions. A call with only text and info binds here, because C# prefers
        /// a normal-form match over the expanded params forms beside it.
        /// </summary>
        public static Message Error(string text, string info)
        {
            return new Message(text, info, MessageLevel.Error, null);
        }
        public static Message Error(string text, string info, params MessageAction[] actions)
        {
            return new Message(text, info, MessageLevel.Error, actions);
        }
        public static Message Error(string text, string info, params MessageDelegate[] delegates)
        {
            // Each delegate is wrapped in a MessageAction. Its name and info come from the UiName
            // and UiInfo attributes of the delegate's method, or from the method name if there are
            // no attributes.
            MessageAction[] actions = delegates.Convert(d => new MessageAction(d));
            return Error(text, info, actions);
        }
        #endregion

        #region constructors and fields

        /// <summary>
        /// Null whenever there are no actions, so an empty array is never kept. Actions and
        /// ActionCount both treat null as zero actions.
        /// </summary>
        private readonly MessageAction[] _actions;

        /// <summary>
        /// If the text is null, white-space or empty, an ArgumentException is thrown.
        /// If the actions array is null or empty, no actions are recorded with this error.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="actions"></param>
        private Message(string text, string info, MessageLevel level, MessageAction[] actions)
        {
            // Text is required; every factory and Merge route through here, so whitespace-only
            // text throws on all of them.
            if (string.IsNullOrWhiteSpace(text))
            { throw new ArgumentException("'text' argument must contain actual text."); }

            // Blank info is stored as an empty string, so Equals, GetHashCode and CompareTo get no
            // null info from this path.
            if (string.IsNullOrWhiteSpace(info))
            { info = string.Empty; }

            // An unset level (the enum's default value) falls back to Remark.
            if (level == default)
            { level = MessageLevel.Remark; }

            // A fresh message counts once; only the public setter, Merge and the reader set any
            // other value.
            Valence = 1;
            Text = text;
            Info = info;
            Level = level;

            if (actions.IsNullOrEmpty())
            {
                _actions = null;
            }
            else
            {
                _actions = actions;
            }
        }

        /// <summary>
        /// Rebuilds text, info, level and valence as written by Store. Actions are not stored, so a
        /// message read here has none.
        /// </summary>
        public Message(IReader reader)
        {
            Text = reader.String("Text");
            Info = reader.String("Info");
            Level = (MessageLevel)reader.Integer32("Level");

            Valence = 1;
            // Store writes valence only when it is above 1, so a missing entry means a single
            // occurrence.
            if (reader.HasItem("Valence"))
            {
                Valence = reader.Integer32("Valence");
            }
        }
        #endregion

        #region public properties

        /// <summary>
        /// The message to supply to the user.
        /// </summary>
        public string Text { get; }

        public string Info { get; }

        /// <summary>
        /// Represents the number of identical messages of this sort
        /// in the messages list.
        /// </summary>
        public int Valence
        {
            get;
            set;
        }

        /// <summary>
        /// An enumeration of offered actions to the user upon clickthrough.
        /// </summary>
        public IEnumerable<MessageAction> Actions
        {
            // Yields the stored actions one by one instead of handing out the array, so callers
            // cannot replace its elements; yields nothing when there are no actions.
            get
            {
                if (_actions != null)
                {
                    for (int i = 0; i < _actions.Length; i++)
                    {
                        yield return _actions[i];
                    }
                }
            }
        }

        public int ActionCount
        {
            get
            {
                if (_actions.IsNullOrEmpty())
                    return 0;

                return _actions.Length;
            }
        }


        /// <summary>
        /// The level of severity of this message.
        /// </summary>
        public MessageLevel Level { get; }
        #endregion

        #region public methods
        /// <summary>
        /// Combines a duplicate into one message that keeps this text, the higher level, joined
        /// info, the union of both action lists and the summed valence. Example: valence 2 merged
        /// with valence 3 gives 5. Info "a" merged with "A" stays "a", while "a" merged with "b"
        /// becomes "a", a newline, then "b".
        /// </summary>
        internal Message Merge(Message other)
        {
            string info = this.Info;
            if (!string.IsNullOrWhiteSpace(other.Info))
            {
                if (string.IsNullOrWhiteSpace(info))
                {
                    info = other.Info;
                }
                else if (!string.Equals(info, other.Info, StringComparison.OrdinalIgnoreCase))
                {
                    info = info + Environment.NewLine + other.Info;
                }
            }

            MessageLevel combinedLevel = this.Level;
            // Levels compare by their underlying values, so the larger of the two enum values
            // wins.
            if (combinedLevel < other.Level) { combinedLevel = other.Level; }

            // Actions are deduplicated on ordinal Name plus Info, this message's first and then
            // the other's, in first-seen order. Repeats inside a single list are dropped as well.
            List<MessageAction> combined = new List<MessageAction>();
            foreach (MessageAction ma in this.Actions)
            {
                bool unique = true;
                foreach (MessageAction c in combined)
                {
                    if (string.Equals(c.Name, ma.Name, StringComparison.Ordinal)
                        && string.Equals(c.Info, ma.Info, StringComparison.Ordinal))
                    {
                        unique = false;
                        break;
                    }
                }

                if (unique)
                {
                    combined.Add(ma);
                }
            }

            foreach (MessageAction ma in other.Actions)
            {
                bool unique = true;
                foreach (MessageAction c in combined)
                {
                    if (string.Equals(c.Name, ma.Name, StringComparison.Ordinal)
                        && string.Equals(c.Info, ma.Info, StringComparison.Ordinal))
                    {
                        unique = false;
                        break;
                    }
                }

                if (unique)
                {
                    combined.Add(ma);
                }
            }

            // The constructor turns an empty combined list back into null actions. Valence is set
            // afterwards because the constructor resets it to 1.
            Message r = new Message(Text, info, combinedLevel, combined.ToArray());
            r.Valence = Valence + other.Valence;

            return r;
        }

        /// <summary>
        /// Returns this same instance when the text is ordinally unchanged. A changed text gives a
        /// new message whose valence restarts at 1.
        /// </summary>
        public Message WithText(string newText)
        {
            if (string.IsNullOrWhiteSpace(newText)) { throw new ArgumentNullException(nameof(newText)); }
            if (string.Equals(Text, newText, StringComparison.Ordinal)) { return this; }

            return new Message(newText, Info, Level, _actions);
        }

        /// <summary>
        /// New actions go after the existing ones, with no duplicate check here, unlike in Merge.
        /// </summary>
        public Message WithActions(params MessageAction[] actions)
        {
            if (actions.IsNullOrEmpty()) { return this; }

            return new Message(Text, Info, Level, _actions.Append(actions));
        }

        public Message WithoutActions()
        {
            if (ActionCount == 0) { return this; }

            return new Message(Text, Info, Level, null);
        }
        #endregion

        #region overrides

        /// <summary>
        /// Uses the same three fields as Equals, so equal messages hash alike; actions and valence
        /// play no part.
        /// </summary>
        public override int GetHashCode()
        {
            return Text.GetHashCode() ^ Info.GetHashCode() ^ Level.GetHashCode();
        }

        public override string ToString()
        {
            return Text;
        }

        #endregion

        #region IStorable implementation
        /// <summary>
        /// Actions are not written, and null text or info is stored as an empty string.
        /// </summary>
        public void Store(IWriter writer)
        {
            writer.String("Text", Text ?? string.Empty);
            writer.String("Info", Info ?? string.Empty);
            writer.Integer32("Level", (int)Level);

            if (Valence > 1)
            { writer.Integer32("Valence", Valence); }
        }
        #endregion

        #region IComparable implementation
        /// <summary>
        /// Orders by level, then text, then info. String.CompareTo compares using the current
        /// culture, while Equals compares ordinally.
        /// </summary>
        public int CompareTo(Message other)
        {
            if (other == null) { return 1; }

            int r;

            r = Level.CompareTo(other.Level);
            if (r != 0) { return r; }

            r = Text.CompareTo(other.Text);
            if (r != 0) { return r; }

            r = Info.CompareTo(other.Info);
            if (r != 0) { return r; }

            return 0;
        }
        #endregion

        #region IIEquatable<Message> implementation
        public override bool Equals(object obj)
        {
            Message m = obj as Message;
            if (m == null) { return false; }

            return Equals(m);
        }

        /// <summary>
        /// Ordinal match on level, text and info only. Messages with different actions or valence
        /// count as equal, and Messages merges them.
        /// </summary>
        public bool Equals(Message other)
        {
            if (other == null) { return false; }

            if (Level != other.Level) { return false; }

            if (!string.Equals(Text, other.Text, StringComparison.Ordinal)) { return false; }
            if (!string.Equals(Info, other.Info, StringComparison.Ordinal)) { return false; }

            return true;
        }
        #endregion
    }
}
