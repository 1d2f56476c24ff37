/*
 * Models editor status messages and a priority-ordered stack that shows them, plus reporters that
 * turn progress and language-load events into stack entries. Messages are identified by Id alone,
 * so pushing one whose Id is already present replaces the old entry. Each reporter keeps one Id
 * and updates that same entry until it pops it. The stack keeps index 0 as the top, sorted by
 * GetPriorityOrder, and Push, Swap and the single-item Pop overloads cancel m_tokens before
 * changing the list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class Message : IEquatable<Message>
    {
        /// <summary>
        /// None has Guid.Empty as Id, empty text and Ok kind; any other message built with
        /// Guid.Empty compares equal to it.
        /// </summary>
        public static Message None { get; } = new Message();

        protected Message() { }

        public Message(Guid id, string message, MessageKind kind = MessageKind.Ok)
        {
            Id = id;
            Text = message;
            Kind = kind;
        }

        public Message(Guid id, MessageKind kind = MessageKind.Ok)
            : this(id, string.Empty, kind) {}

        public Guid Id { get; protected set; } = Guid.Empty;
        public string Text { get; protected set; } = string.Empty;
        public MessageKind Kind { get; protected set; } = MessageKind.Ok;

        /// <summary>
        /// Counts as an error when Kind's numeric value is at or below Error, so every MessageKind
        /// value placed before Error is an error too.
        /// </summary>
        public bool IsError => Kind <= MessageKind.Error;

        /// <summary>Tests the messages for inequality.</summary>
        public static bool operator !=(Message left, Message right)
        {
            return !(left == right);
        }

        /// <summary>Equate the messages.</summary>
        public static bool operator ==(Message left, Message right)
        {
            // Two nulls are equal and a null never equals a non-null; otherwise equality is by Id
            // only, ignoring text and kind.
            if (left is null) return right is null;
            return left.Equals(right);
        }

        /// <inheritdoc/>
        public bool Equals(Message other)
        {
            if (other is null) return false;
            return Id.Equals(other.Id);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is Message other)
                return Equals(other);

            // A non-Message object falls back to object reference equality, which is false here
            // since obj cannot be this instance.
            return base.Equals(obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode() { return Id.GetHashCode(); }
    }

    public class ErrorMessage : Message
    {
        protected readonly Exception m_exception;

        public ErrorMessage(Guid id, string message, Exception exception)
            : base(id, message, MessageKind.Error)
        {
            m_exception = exception;
        }

        public bool TryGetException(out Exception exception)
        {
            exception = m_exception;
            return exception is not null;
        }
    }

    public class ProgressMessage : Message
    {
        /// <summary>
        /// Kind is always Information; ProgressKind and Value carry the progress details.
        /// </summary>
        public ProgressMessage(Guid id, float value, string message, ProgressMessageKind kind)
            : base(id, message, MessageKind.Information)
        {
            ProgressKind = kind;
            Value = value;
        }

        public ProgressMessage(Guid id, string message, ProgressMessageKind kind)
            : this(id, float.NaN, message, kind) { }

        public ProgressMessage(Guid id, ProgressMessageKind kind)
            : this(id, float.NaN, string.Empty, kind) { }

        public ProgressMessageKind ProgressKind { get; }
        public float Value { get; }
    }

    public class CodeRunMessage : Message
    {
        public CodeRunMessage(Guid id, Execution.BuildKind runKind)
            : base(id, MessageKind.Information)
        {
            RunKind = runKind;
        }

        public Execution.BuildKind RunKind { get; }
    }

    public class CodeErrorMessage : ErrorMessage
    {
        public CodeErrorMessage(Guid id, string message, Execution.ContextIdentity context, Exception exception)
            : base(id, message, exception)
        {
            Context = context;
        }

        public CodeErrorMessage(Guid id, string message, Execution.ContextIdentity context, Execution.CodeReference reference, Exception exception, bool platformError = false)
            : base(id, message, exception)
        {
            // Overrides the Error kind set by the base constructor; a platform error raises it to
            // CriticalError.
            Kind = platformError ? MessageKind.CriticalError : MessageKind.Error;
            Context = context;
            Reference = reference;
        }

        /// <summary>
        /// The shorter constructor leaves Reference at CodeReference.Empty.
        /// </summary>
        public Execution.ContextIdentity Context { get; } = Execution.ContextIdentity.Empty;
        public Execution.CodeReference Reference { get; } = Execution.CodeReference.Empty;
    }

    public class MessageStack : ListAspect<Message>
    {
        /// <summary>
        /// Supplies the token each PushLater waits on; Push, Swap and the single-item Pop overloads
        /// call Cancel on it before touching the list.
        /// </summary>
        protected readonly AutoTokenSource m_tokens = new AutoTokenSource();

        public MessageStack() {}

        /// <summary>Try to peek the first message on the stack.</summary>
        /// <returns>
        /// This will return `false` if the stack was empty.
        /// Either way the out `message` is set to what's on the `Stack`.
        /// Out `message` will be `null` if stack is empty.
        /// </returns>
        public bool TryPeek(out Message message)
        {
            message = null;

            if (Count > 0)
            {
                message = m_items[0];
                return true;
            }

            return false;
        }

        /// <summary>Tries to find the first `message` by its type.</summary>
        /// <param name="message">The message typed object.</param>
        /// <typeparam name="TMessage">The `message` type.</typeparam>
        /// <returns>
        /// This will return `false` if the message could not be found.
        /// Either way the out `message` is set to what was found or `default`.
        /// </returns>
        public bool TryFind<TMessage>(out TMessage message) where TMessage : Message
        {
            message = default;

            if (Count > 0)
            {
                foreach (Message m in m_items)
                {
                    if (m is TMessage msg)
                    {
                        message = msg;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>Tries to find the first `Message` of `kind`.</summary>
        /// <param name="kind">The kind of the message to find.</param>
        /// <param name="message">The message object or `null` not found.</param>
        /// <returns>This will return `false` if `message` is `null`.</returns>
        public bool TryFind(MessageKind kind, out Message message)
        {
            message = null;

            if (Count > 0)
            {
                foreach (Message m in m_items)
                {
                    if (m.Kind == kind)
                    {
                        message = m;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>Tries to find the first `Message` with `id`.</summary>
        /// <param name="id">The id of the message to find.</param>
        /// <param name="message">The message object or `null` not found.</param>
        /// <returns>This will return `false` if `message` is `null`.</returns>
        public bool TryFind(Guid id, out Message message)
        {
            message = null;

            if (Count > 0)
            {
                foreach (Message m in m_items)
                {
                    if (m.Id.Equals(id))
                    {
                        message = m;
                        return true;
                    }
                }
            }

            return false;
        }

        public async Task PushLater(Message message, TimeSpan delay)
        {
            // If this token is cancelled during the wait, Task.Delay throws TaskCanceledException
            // and the returned task ends cancelled; the check after it covers a cancel that lands
            // once the delay has finished.
            var token = m_tokens.NextToken();
            await Task.Delay(delay, token);

            if (token.IsCancellationRequested) return;
            Push(message);
        }

        public void Push(Message message)
        {
            // Cancels pending delayed pushes first, then removes any entry with the same Id so the
            // message is replaced, not duplicated.
            m_tokens.Cancel();

            if (TryFind(message.Id, out Message existing))
                m_items.Remove(existing);

            int priority = GetPriorityOrder(message);
            // The message goes before the first entry whose order is equal or greater, so it lands
            // at the top of its priority group; with orders 2, 4, 4, 7 a new 4 goes to index 1.
            int index = GetInsertIndexByPriority(priority);

            m_items.Insert(index, message);
        }

        public void Swap(Message existing, Message replacement)
        {
            Swap(existing.Id, replacement);
        }

        public void Swap(Guid id, Message replacement)
        {
            m_tokens.Cancel();

            // Nothing happens when id is absent, so the replacement is not added in that case; the
            // index is computed while the old entry is still in the list and ReplaceMove puts the
            // replacement there.
            if (TryFind(id, out Message existing))
            {
                int priority = GetPriorityOrder(replacement);
                int index = GetInsertIndexByPriority(priority);

                m_items.ReplaceMove(existing, replacement, index);
            }
        }

        public void PopErrors()
        {
            // Removes every error message in one go; unlike the single-item Pop overloads it does
            // not cancel delayed pushes.
            if (Count > 0)
                m_items.RemoveMany(m_items.Where(m => m.IsError));
        }

        public void PopAny()
        {
            if (Count > 0)
                m_items.RemoveAny();
        }

        public void Pop<TMessage>() where TMessage : Message
        {
            m_tokens.Cancel();

            // Removes only the first message of that type, the highest-placed one.
            if (TryFind(out TMessage message))
                m_items.Remove(message);
        }

        public void Pop(Message message)
        {
            Pop(message.Id);
        }

        public void Pop(Guid id)
        {
            m_tokens.Cancel();

            if (TryFind(id, out Message message))
                m_items.Remove(message);
        }

        public void Pop()
        {
            m_tokens.Cancel();

            // Removes the top message at index 0.
            if (Count > 0)
                m_items.RemoveAt(0);
        }

        /// <summary>Gets the message placement priority.</summary>
        protected virtual int GetPriorityOrder(Message message)
        {
            // Lower numbers sit higher. Errors score their Kind value; every non-error starts at
            // 3, progress messages then add their ProgressKind value, and other messages add one
            // less than the count of ProgressMessageKind values plus their Kind's distance from
            // Error.
            int i = 0;

            // messages will appear in this order, from top to bottom:
            // 1. errors as they have more details
            // 2. progress messages by their progress kind
            // 3. all other messages by their kind

            if (message.IsError)
            {
                i += (int)message.Kind;
                return i;
            }

            i += 0 + 2 + 1;

            if (message is ProgressMessage status)
            {
                // For example, a non-error progress message whose ProgressKind value is 1 scores 3
                // + 1 = 4.
                i += (int)status.ProgressKind;
                return i;
            }

            i += Enum.GetValues(typeof(ProgressMessageKind)).Length - 1;
            i += (int)message.Kind - (int)MessageKind.Error;

            return i;
        }

        protected int GetInsertIndexByPriority(int priority)
        {
            // Linear scan that recomputes GetPriorityOrder for each entry; an empty list, or a
            // priority above every entry's order, yields Count and appends at the bottom.
            for (int i = 0; i < m_items.Count; i++)
            {
                Message placement = m_items[i];

                int order = GetPriorityOrder(placement);

                if (order >= priority)
                    return i;
            }

            return m_items.Count;
        }
    }

    public abstract class MessageStackProgressReporter : ProgressReporter
    {
        /// <summary>
        /// One Id per reporter, so each report replaces the previous progress entry through Push
        /// instead of adding another.
        /// </summary>
        protected readonly Guid m_msgId = Guid.NewGuid();
        protected readonly MessageStack m_messages;
        protected readonly ProgressMessageKind m_kind;

        protected bool m_completed;

        protected abstract string GetDefaultMessage();

        public MessageStackProgressReporter(MessageStack messages, ProgressMessageKind kind)
            : base(false)
        {
            m_messages = messages;
            m_kind = kind;
        }

        public override void Report(ProgressReport report)
        {
            // After a complete report, m_completed drops every later report, so the entry cannot
            // come back.
            if (IsSuppressed(report) || m_completed) return;

            if (report.IsComplete)
            {
                m_completed = true;
                m_messages.Pop(m_msgId);
            }
            else
            {
                // Each unfinished report replaces the entry with the report's text under the
                // reporter's fixed progress kind.
                var message = new ProgressMessage(m_msgId, report.Message, m_kind);
                PushMessage(message);
            }
        }

        /// <summary>
        /// Overridable point that every push from Report goes through.
        /// </summary>
        protected virtual void PushMessage(Message message)
        {
            m_messages.Push(message);
        }
    }

    public abstract class MessageStackRestoreProgressReporter : ProgressReporter
    {
        protected readonly Guid m_msgId = Guid.NewGuid();
        protected readonly MessageStack m_messages;

        protected string m_last = string.Empty;
        protected bool m_completed;
        protected bool m_enabled;

        protected abstract string GetDefaultMessage();

        public MessageStackRestoreProgressReporter(MessageStack messages, int delayMilliseconds = 0)
        : base(false)
        {
            m_messages = messages;
            // Only a delay of exactly 0 enables the reporter at once; any other value starts
            // EnableAfterDelay without awaiting it, so the constructor returns immediately.
            m_enabled = delayMilliseconds.Equals(0);

            // An enabled reporter shows the default message right away, before any report arrives.
            if (m_enabled)
                BeginContextProgress();
            else
                EnableAfterDelay(delayMilliseconds);
        }

        public override void Report(ProgressReport report)
        {
            if (IsSuppressed(report) || m_completed) return;

            if (report.IsComplete)
            {
                // A complete report that comes before the delay ends means no message is ever
                // shown for this reporter.
                m_completed = true;
                m_messages.Pop(m_msgId);
            }
            else if (m_enabled)
            {
                // While enabled, each report replaces the entry with its text under the Restoring
                // kind.
                var message = new ProgressMessage(m_msgId, report.Message, ProgressMessageKind.Restoring);
                PushMessage(message);
            }
            else
            {
                // Before enabling, reports are only remembered in m_last and nothing is pushed.
                m_last = report.Message;
            }
        }

        /// <summary>Prevents hanging seen when restoring a language takes 1 millisecond.</summary>
        protected async Task EnableAfterDelay(int delayMilliseconds)
        {
            await Task.Delay(delayMilliseconds);
            // Completion during the wait skips enabling, so no default message is pushed.
            if (m_completed) return;
            Enable();
        }

        protected virtual void Enable()
        {
            // Guarded so a second call does not push the default message again.
            if (m_enabled) return;
            m_enabled = true;
            BeginContextProgress();
        }

        protected virtual void PushMessage(Message message)
        {
            m_messages.Push(message);
        }

        protected void BeginContextProgress()
        {
            // Uses the same Id as later reports, so the first shown report replaces this default
            // entry.
            var message = new ProgressMessage(m_msgId, GetDefaultMessage(), ProgressMessageKind.Restoring);
            m_messages.Push(message);
        }
    }

    public abstract class MessageStackLanguageStatusResponder : LanguageQueryResponder
    {
        /// <summary>
        /// Shared Id for every entry this responder shows, so begin, change and error messages
        /// replace one another in place.
        /// </summary>
        protected readonly Guid m_msgId = Guid.NewGuid();
        protected readonly MessageStack m_messages;
        protected readonly LanguageSpec m_spec;

        protected bool m_loadStarted;

        protected MessageStackLanguageStatusResponder(MessageStack messages, LanguageSpec spec)
        {
            m_messages = messages;
            m_spec = spec;
        }

        protected MessageStackLanguageStatusResponder(MessageStack messages)
            : this(messages, LanguageSpec.Any) { }

        protected abstract string GetDefaultMessage();
        protected abstract string GetMessage(LanguageSpec spec);
        protected abstract string GetMessage(LanguageLoadProgressReport report);
        protected abstract string GetMessage(ILanguage language, ProgressChangedEventArgs report);
        protected abstract string GetErroredMessage(ILanguage language);

        public override void LoadProgressBegin()
        {
            // Ignored while a load is already showing; EndProgress clears the flag so a later load
            // can show again.
            if (m_loadStarted) return;

            // LanguageSpec.Any selects the generic default text; any other spec gets text from
            // GetMessage(m_spec).
            var message = m_spec == LanguageSpec.Any ?
                        new ProgressMessage(m_msgId, GetDefaultMessage(), ProgressMessageKind.LoadingLanguage) :
                        new ProgressMessage(m_msgId, GetMessage(m_spec), ProgressMessageKind.LoadingLanguage);

            m_loadStarted = true;
            PushMessage(message);
        }

        public override void LoadProgressChanged(LanguageLoadProgressReport report)
        {
            // A complete report ends the display the same way LoadProgressEnd does.
            if (report.IsComplete)
                EndProgress();
            else
            {
                var message = new ProgressMessage(m_msgId, GetMessage(report), ProgressMessageKind.LoadingLanguage);
                PushMessage(message);
            }
        }

        public override void LoadProgressEnd()
        {
            EndProgress();
        }

        public override void StatusChanged(ILanguage language, ProgressChangedEventArgs args)
        {
            if (language.Status.IsComplete)
            {
                if (language.Status.IsErrored)
                {
                    // A failed language replaces the progress entry with a CriticalError message
                    // under the same Id; EndProgress is not called, so that message stays and
                    // m_loadStarted keeps its value.
                    var message = new Message(m_msgId, GetErroredMessage(language), MessageKind.CriticalError);
                    PushMessage(message);
                }
                else EndProgress();
            }
            else
            {
                var message = new ProgressMessage(m_msgId, GetMessage(language, args), ProgressMessageKind.LoadingLanguage);
                PushMessage(message);
            }
        }

        protected virtual void PushMessage(Message message)
        {
            m_messages.Push(message);
        }

        protected void EndProgress()
        {
            // Removes whatever entry currently holds m_msgId, progress or error alike.
            m_messages.Pop(m_msgId);
            m_loadStarted = false;
        }
    }
}
