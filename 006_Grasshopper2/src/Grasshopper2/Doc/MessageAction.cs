/*
 * Wraps a MessageDelegate that a message offers to the user as a clickable action, together with a
 * display name and info. The name defaults to the delegate's method name and the info to empty.
 * UiName and UiInfo attributes on that method replace these, and explicit arguments to the second
 * constructor replace those in turn. Message.Merge treats two actions with the same ordinal Name
 * and Info as one.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace Grasshopper2.Doc
{
    /// <summary>
    /// <see cref="Message"/> actions are otherwise stateless and may be shared across messages.
    /// </summary>
    public sealed class MessageAction
    {
        public MessageAction(MessageDelegate @delegate)
        {
            Delegate = @delegate ?? throw new ArgumentNullException(nameof(@delegate));
            Name = @delegate.Method.Name;
            Info = null;

            // Reads only attributes declared directly on the method (inherit is false), and uses
            // just the first attribute of each kind.
            object[] array = @delegate.Method.GetCustomAttributes(typeof(UiNameAttribute), false);
            if (!array.IsNullOrEmpty())
            {
                UiNameAttribute uiName = (UiNameAttribute)array[0];
                Name = uiName.Name;
            }

            array = @delegate.Method.GetCustomAttributes(typeof(UiInfoAttribute), false);
            if (!array.IsNullOrEmpty())
            {
                UiInfoAttribute uiInfo = (UiInfoAttribute)array[0];
                Info = uiInfo.Info;
            }

            // Blank values become empty strings, so Name and Info are never null when
            // Message.Merge compares them.
            if (string.IsNullOrWhiteSpace(Name))
            {
                Name = string.Empty;
            }
            if (string.IsNullOrWhiteSpace(Info))
            {
                Info = string.Empty;
            }
        }

        /// <summary>
        /// Runs the attribute lookup first, then overrides name or info only with arguments that
        /// are not blank.
        /// </summary>
        public MessageAction(MessageDelegate @delegate, string name, string info) : this(@delegate)
        {
            if (!string.IsNullOrWhiteSpace(name))
            { Name = name; }
            if (!string.IsNullOrWhiteSpace(info))
            { Info = info; }
        }

        public MessageDelegate Delegate { get; }

        public string Name { get; }

        public string Info { get; }
    }
}
