using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Models
{
    /// <summary>
    /// Base for tree nodes that can show or hide a subtree and carry one status message; subclasses
    /// react through the changing/changed hooks.
    /// </summary>
    public abstract class Expandable : Binder
    {
        protected readonly Guid m_msgId = Guid.NewGuid();
        protected Message m_message = Message.None;

        protected bool m_isExpandable;
        protected bool m_isExpanded;

        protected Expandable() {}

        /// <summary>Gets whether the node has an associated message.</summary>
        public bool HasMessage
        {
            get;
            protected set;
        }

        /// <summary>Gets the node's associated message.</summary>
        /// <value>Defaults to `Message.None` to indicate it does not have an associated message.</value>
        public Message Message
        {
            get => m_message;
            protected set
            {
                // Compared by reference, so a different instance with the same id still replaces
                // the stored one and raises change events.
                if (ReferenceEquals(m_message, value)) return;
                m_message = value;

                OnPropertyChanged(nameof(Message));

                // HasMessage follows Message, using Message equality by id, so any message whose
                // id equals that of Message.None counts as no message.
                HasMessage = !Equals(m_message, Message.None);
                OnPropertyChanged(nameof(HasMessage));
            }
        }

        /// <summary>Gets whether the node's children can be expanded, therefore can expand/reduced its subtree.</summary>
        public bool IsExpandable
        {
            get => m_isExpandable;
            protected set
            {
                if (m_isExpandable == value) return;
                m_isExpandable = value;

                CancelEventArgs args = new CancelEventArgs();

                OnIsExpandableChanging(value, args);

                if (args.Cancel) return;

                OnPropertyChanged();
                OnIsExpandableChanged();
            }
        }

        /// <summary>Gets whether the node is showing or hiding its subtree.</summary>
        public bool Expanded
        {
            get => m_isExpanded;
            protected set
            {
                if (m_isExpanded == value) return;
                // The field is written before the hook runs, so cancelling only skips the
                // notifications; the stored value stays changed.
                m_isExpanded = value;

                CancelEventArgs args = new CancelEventArgs();

                OnExpandedChanging(value, args);

                if (args.Cancel) return;

                OnPropertyChanged();
                OnExpandedChanged();
            }
        }

        protected virtual void OnIsExpandableChanging(bool value, CancelEventArgs args) {}
        protected virtual void OnIsExpandableChanged() {}

        protected virtual void OnExpandedChanging(bool value, CancelEventArgs args) {}
        protected virtual void OnExpandedChanged() {}

        #region Helper Methods

        /// <summary>Set `e.IsExpandable = value` without raising changed events.</summary>
        protected void SetIsExpandable(bool value)
        {
            // Writes the field directly so OnIsExpandableChanging and OnIsExpandableChanged are
            // skipped, though PropertyChanged is still raised.
            m_isExpandable = value;
            OnPropertyChanged(nameof(IsExpandable));
        }

        /// <summary>Set `e.Expanded = true` on every expandable item.</summary>
        protected void SetExpanded<T>(IEnumerable<T> items) where T : Expandable
        {
            foreach (T item in items)
                if (item.IsExpandable) item.Expanded = true;
        }

        /// <summary>Set `e.Expanded = value` without raising changed events.</summary>
        protected void SetExpanded(bool value)
        {
            m_isExpanded = value;
            OnPropertyChanged(nameof(Expanded));
        }

        #endregion // Helper Methods
    }
}
