using System;
using System.Collections.Generic;

namespace Grasshopper.UI.Flex
{
    /// <summary>
    /// A FILO (first in last out) stack.
    /// </summary>
    internal sealed class FocusStack
    {
        /// <summary>
        /// The list end is the top of the stack, so the Head is the last item.
        /// </summary>
        private readonly List<IResponsive> _stack = new List<IResponsive>(5);

        public FocusStack(IFlexControl owner)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));

            Owner = owner;
        }

        /// <summary>
        /// Gets the control this stack is attached to.
        /// </summary>
        public IFlexControl Owner { get; }

        /// <summary>
        /// Gets the element that is currently in focus. This will be the last element in the stack, if any such element exists.
        /// </summary>
        public IResponsive Head
        {
            get
            {
                if (IsEmpty)
                    return null;

                return _stack[_stack.Count - 1];
            }
        }

        /// <summary>
        /// Gets all the remainder elements in the focus stack. These elements are ordered by last in first out, so the collection
        /// starts with the second last added element and ends with the very first.
        /// </summary>
        public IEnumerable<IResponsive> Tail
        {
            get
            {
                for (var i = _stack.Count - 2; i >= 0; i--)
                    yield return _stack[i];
            }
        }

        /// <summary>
        /// Gets the amount of elements in the stack.
        /// </summary>
        public int Count => _stack.Count;

        /// <summary>
        /// Gets a value indicating whether there are elements in the stack.
        /// </summary>
        public bool IsEmpty => _stack.Count == 0;

        /// <summary>
        /// Pushes a responsive unto the stack. This element immediately gains focus.
        /// </summary>
        /// <param name="responsive">The element to add to the stack.</param>
        public void Push(IResponsive responsive)
        {
            if (responsive == null) throw new ArgumentNullException(nameof(responsive));

            var head = Head;

            // Pushing the current head again changes nothing, so focus events do not repeat.
            if (head == responsive)
                return;

            if (head != null)
            {
                head.HasFocus = false;
                // A head that cannot be interrupted is removed entirely, without refocusing
                // anything, instead of waiting beneath.
                if (!head.IsInterruptable)
                    Pop(head, false);
            }

            // An element already in the stack is moved to the top without a second Bind.
            if (_stack.Remove(responsive))
            {
                _stack.Add(responsive);
            }
            else
            {
                _stack.Add(responsive);
                // Only interactions are bound on first entry, matching the Release in Pop.
                if (responsive is IInteraction)
                    responsive.Bind(Owner);
            }
            responsive.HasFocus = true;
        }

        /// <summary>
        /// Removes a responsive from the stack.
        /// </summary>
        /// <param name="responsive">The element to remove from the stack.</param>
        /// <param name="focusOnNewHead">Whether the very last item in the stack should be focused after the operation.</param>
        public void Pop(IResponsive responsive, bool focusOnNewHead)
        {
            if (responsive == null) throw new ArgumentNullException(nameof(responsive));

            var index = _stack.IndexOf(responsive);
            if (index < 0)
                return;

            _stack.RemoveAt(index);

            // Focus is cleared before Release so the element is unfocused when it lets go of the
            // owner.
            if (responsive.HasFocus)
                responsive.HasFocus = false;

            if (responsive is IInteraction)
                responsive.Release(Owner);

            if (focusOnNewHead)
            {
                var head = Head;
                // The new head only gains focus when asked for; Push passes false because it
                // focuses its own element next.
                if (head != null && !head.HasFocus)
                    head.HasFocus = true;
            }
        }

        /// <summary>
        /// Retrieves all elements from the stack. The first element is the last added element,
        /// and the last element is the first added element.
        /// </summary>
        public IEnumerable<IResponsive> All
        {
            get
            {
                for (var i = _stack.Count - 1; i >= 0; i--)
                    yield return _stack[i];
            }
        }

        /// <summary>
        /// Retrieves the interactions stored in this focus stack.
        /// </summary>
        public IEnumerable<IInteraction> Interactions
        {
            get
            {
                for (var i = _stack.Count - 1; i >= 0; i--)
                    if (_stack[i] is IInteraction cre)
                        yield return cre;
            }
        }

        /// <summary>
        /// Retrieves the responsives stored in this focus stack.
        /// </summary>
        public IEnumerable<IResponsive> Responsives
        {
            get
            {
                for (var i = _stack.Count - 1; i >= 0; i--)
                {
                    var res = _stack[i];
                    // Interactions are listed separately, so this yields only the plain
                    // responsives.
                    if (res != null && !(res is IInteraction))
                        yield return res;
                }
            }
        }
    }
}
