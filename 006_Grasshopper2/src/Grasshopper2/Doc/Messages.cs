/*
 * Immutable set of Message items whose per-level counts, action flags and worst level are computed
 * once, in the constructor. The public constructor folds messages that are Equal (same level, text
 * and info) into the earliest one through Message.Merge. With and Merge instead match only on text
 * and level through IndexOf before merging. Every change returns a new Messages. FromException and
 * FromConversionRecord turn exceptions and conversion records into Error and Warning messages, and
 * return Empty when there is nothing to report.
 */
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using Grasshopper2.Types.Conversion;

namespace Grasshopper2.Doc
{
    public sealed class Messages
    {
        #region static methods
        /// <summary>
        /// Walks the exception and its InnerException chain, flattening AggregateException members
        /// recursively. Adds one Error per exception, using the exception's message as the text.
        /// </summary>
        public static Messages FromException(Exception exception, string info = null, params MessageAction[] actions)
        {
            if (exception == null) { return Empty; }

            var messages = new List<Message>();
            void AddException(Exception x)
            {
                if (x is AggregateException ae)
                {
                    foreach (Exception inner in ae.InnerExceptions)
                    { AddException(inner); }

                    return;
                }

                // The local function captures info and changes it in place, so each later
                // exception's info starts with the text built for the earlier ones.
                if (string.IsNullOrWhiteSpace(info))
                { info = "No further details are known about this error."; }
                info += Environment.NewLine + " Error message: " + x.Message;
                messages.Add(Message.Error(x.Message, info, actions));
            }

            while (exception != null)
            {
                AddException(exception);
                exception = exception.InnerException;
            }

            return new Messages(messages.ToArray());
        }

        /// <summary>
        /// Produces an error for each conversion with Zilch merit and a warning for each merit at
        /// or above the warning setting; the rest produce nothing. A null or empty record gives
        /// Empty.
        /// </summary>
        public static Messages FromConversionRecord(ConversionRecord record, params MessageAction[] actions)
        {
            if (record == null) { return Empty; }
            if (record.Count == 0) { return Empty; }

            List<Message> messages = new List<Message>();
            foreach ((Merit merit, string msg) in record.AllMessages)
            {
                if (merit == Merit.Zilch)
                {
                    messages.Add(Message.Error("Failed data conversion.", msg, actions));
                    continue;
                }

                // Merits below the application's warning setting are skipped without a message.
                if ((int)merit < (int)Settings.MeritWarning)
                { continue; }

                // Report this as a warning.
                MessageDelegate action = (o, _) => RaiseWarningThreshold(o, merit);
                // Gives each warning an action that raises the global threshold past that
                // warning's own merit, so the merit stops being reported.
                actions = actions.Append(new MessageAction(action,
                    "Raise Global Warning Threshold",
                    $"Raise the application-wide conversion warning threshold to above '{merit}'."));
                Message message = Message.Warning($"{merit} data conversion.", msg, actions);
                messages.Add(message);
            }

            if (messages.Count == 0) { return Empty; }

            return new Messages(messages.ToArray());

            // Raises the warning threshold.
            static void RaiseWarningThreshold(IDocumentObject obj, Merit newLimit)
            {
                // Example: a merit whose value is 3 sets the setting to 4, so the merit check then
                // skips it. The calling object, if any, is then expired and its document's
                // solution restarted.
                Settings.MeritWarning.Value = (int)newLimit + 1;

                obj?.Expire();
                obj?.Document?.Solution.Start(SolutionMode.Regular);
            }
        }
        #endregion

        #region fields and constructors
        private readonly Message[] _messages;

        public Messages(params Message[] messages)
            : this(true, messages)
        { }

        /// <summary>
        /// validate is false only for Empty, which skips both the null handling and the duplicate
        /// pass.
        /// </summary>
        private Messages(bool validate, params Message[] messages)
        {
            if (validate)
            {
                if (messages == null)
                {
                    messages = Array.Empty<Message>();
                    HasErrorActions = false;
                    HasRemarkActions = false;
                    HasWarningActions = false;
                }
                else
                {
                    // Check for duplicate messages and merge the offending indec
                    // into the kept and the undesirable near the end of the list.
                    for (int d = messages.Length - 1; d > 0; d--)
                    {
                        for (int k = d - 1; k >= 0; k--)
                        {
                            // Later duplicates fold into the earliest equal message. Example: [A,
                            // B, A2] with A2 equal to A: d=2 finds k=0, so A becomes A.Merge(A2)
                            // with the summed valence and index 2 is removed, leaving [A, B].
                            // Because d counts down, every index below d stays valid after each
                            // removal.
                            if (messages[d].Equals(messages[k]))
                            {
                                messages[k] = messages[k].Merge(messages[d]);
                                messages = messages.RemoveAt(d);
                                break;
                            }
                        }
                    }
                }
            }

            _messages = messages;

            // Counts are tallied per level; a level value matched by none of these cases is
            // counted nowhere.
            ErrorCount = 0;
            RemarkCount = 0;
            WarningCount = 0;
            for (int i = 0; i < messages.Length; i++)
            {
                switch (messages[i].Level)
                {
                    case MessageLevel.Error:
                        ErrorCount++;
                        if (messages[i].ActionCount > 0)
                        { HasErrorActions = true; }
                        break;

                    case MessageLevel.Remark:
                        RemarkCount++;
                        if (messages[i].ActionCount > 0)
                        { HasRemarkActions = true; }
                        break;

                    case MessageLevel.Warning:
                        WarningCount++;
                        if (messages[i].ActionCount > 0)
                        { HasWarningActions = true; }
                        break;
                }
            }

            // The worst level is the largest enum value present. The scan stops as soon as an
            // Error is seen; with no messages the result is the enum's zero value.
            int worst = 0;
            for (int i = 0; i < _messages.Length; i++)
            {
                worst = Math.Max(worst, (int)_messages[i].Level);
                if (worst == (int)MessageLevel.Error)
                { break; }
            }
            WorstMessageLevel = (MessageLevel)worst;
        }

        /// <summary>
        /// Passing only false leaves the params array empty, so Empty holds zero messages and every
        /// count is zero.
        /// </summary>
        public static Messages Empty { get; } = new Messages(false);
        #endregion

        #region indexers, properties, and enumerators
        public Message this[int index] => _messages[index];

        public int Count => _messages.Length;

        /// <summary>
        /// Sum of valences, with each message counted at least once, so merged duplicates are
        /// counted again. Example: valences 2, 1 and 3 give 6, while Count is 3. The sum runs in a
        /// long and is clamped to int.MaxValue.
        /// </summary>
        public int RealCount
        {
            get
            {
                long sum = 0;
                for (int i = 0; i < _messages.Length; i++)
                {
                    sum += Math.Max(1, _messages[i].Valence);
                }

                if (sum >= int.MaxValue) { return int.MaxValue; }

                return (int)sum;
            }
        }


        public int RemarkCount { get; }

        public int WarningCount { get; }

        public int ErrorCount { get; }

        public bool HasRemarkActions { get; }

        public bool HasWarningActions { get; }

        public bool HasErrorActions { get; }

        public MessageLevel WorstMessageLevel { get; }

        public IEnumerable<Message> Remarks => LevelEnumerator(MessageLevel.Remark);

        public IEnumerable<Message> Warnings => LevelEnumerator(MessageLevel.Warning);

        public IEnumerable<Message> Errors => LevelEnumerator(MessageLevel.Error);

        private IEnumerable<Message> LevelEnumerator(MessageLevel level)
        {
            for (int i = 0; i < _messages.Length; i++)
            {
                if (_messages[i].Level == level)
                {
                    yield return _messages[i];
                }
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Find the index of a message given a description/text and a level.
        /// Only the description and level are considered, not action nor info.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        private int IndexOf(string text, MessageLevel level)
        {
            // Searches from the end, so the last matching message is returned; info and actions
            // are ignored.
            for (int i = _messages.Length - 1; i >= 0; i--)
            {
                Message m = _messages[i];
                if (m.Level != level) { continue; }

                if (string.Equals(m.Text, text, StringComparison.Ordinal))
                { return i; }
            }

            return -1;
        }

        /// <summary>
        /// Works on a copy of the array. Adds the message, or merges it into an existing one with
        /// the same text and level even when their info differs. The new Messages then runs the
        /// duplicate pass again.
        /// </summary>
        public Messages With(Message message)
        {
            if (message == null) { return this; }

            if (Count == 0) { return new Messages(message); }

            int idx = IndexOf(message.Text, message.Level);
            if (idx < 0)
            {
                return new Messages(_messages.Append(message));
            }

            Message[] ar = _messages.Duplicate();
            ar[idx] = ar[idx].Merge(message);
            return new Messages(ar);
        }

        public Messages Without(MessageLevel level)
        {
            if (Count == 0) { return this; }

            // Removes every message of the given level, and returns Empty when nothing remains.
            Message[] ar = _messages.RemoveAll(m => m.Level == level);
            if (ar.IsNullOrEmpty()) { return Empty; }

            return new Messages(ar);
        }

        public Messages Without(MessageLevel level, string filter)
        {
            if (Count == 0) { return this; }

            // Text.Contains is an ordinal, case-sensitive substring test and throws on a null
            // filter.
            Message[] ar = _messages.RemoveAll(m => m.Level == level && m.Text.Contains(filter));
            if (ar.IsNullOrEmpty()) { return Empty; }

            return new Messages(ar);
        }

        /// <summary>
        /// Appends the other set's messages after this set's, merging each into a matching original
        /// message by text and level. IndexOf searches only this set's own array, so incoming
        /// messages are never matched against each other here. The constructor still folds any that
        /// are fully Equal.
        /// </summary>
        public Messages Merge(Messages messages)
        {
            if (messages == null) { return this; }
            if (messages.Count == 0) { return this; }

            // Sized for the case of no matches. Example: 2 messages here and 3 incoming with one
            // match fill 4 slots, and the array is trimmed from 5 to 4 below.
            Message[] ar = new Message[Count + messages.Count];
            Array.Copy(_messages, ar, _messages.Length);

            int n = _messages.Length;
            for (int i = 0; i < messages._messages.Length; i++)
            {
                Message m = messages[i];
                int idx = IndexOf(m.Text, m.Level);
                if (idx < 0)
                { ar[n++] = m; }
                else
                {
                    ar[idx] = ar[idx].Merge(m);
                }
            }

            Array.Resize(ref ar, n);
            return new Messages(ar);
        }
        #endregion
    }
}
