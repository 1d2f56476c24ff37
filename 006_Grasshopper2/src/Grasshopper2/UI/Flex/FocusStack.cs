using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Manages the history and selection of responsive objects under the same owner.
  /// </summary>
  sealed internal class FocusStack
  {
    /// <summary>
    /// The last element is the head; earlier elements are older focus holders, so popping the head
    /// hands focus back to the one before it.
    /// </summary>
    private readonly List<IResponsive> _stack = new List<IResponsive>(5);

    public FocusStack(IFlexControl owner)
    {
      Owner = owner ?? throw new ArgumentNullException(nameof(owner));
    }

    public IFlexControl Owner { get; }

    public int Count
    {
      get { return _stack.Count; }
    }

    public bool IsEmpty
    {
      get { return (_stack.Count == 0); }
    }

    /// <summary>
    /// Gets the last focussed object or null.
    /// </summary>
    public IResponsive Head
    {
      get
      {
        if (IsEmpty)
          return null;

        return _stack.Last();
      }
    }

    /// <summary>
    /// Gets all objects in the focus stack minus the head, from back to front.
    /// </summary>
    public IEnumerable<IResponsive> Tail
    {
      get
      {
        // Iterates a snapshot, so the stack may be pushed or popped while a caller is still
        // enumerating.
        var items = _stack.ToArray();

        for (int i = items.Length - 2; i >= 0; i--)
          yield return items[i];
      }
    }

    /// <summary>
    /// Gets all objects in the focus stack, including the head, from back to front.
    /// </summary>
    public IEnumerable<IResponsive> Frames
    {
      get
      {
        var items = _stack.ToArray();

        for (int i = items.Length - 1; i >= 0; i--)
          yield return items[i];
      }
    }

    /// <summary>
    /// Adds a responsive object to the top of the stack.
    /// </summary>
    /// <param name="responsive"></param>
    ///
    /// <exception cref="ArgumentNullException">When <paramref name="responsive"/> is null.</exception>
    public void Push(IResponsive responsive)
    {
      if (responsive is null)
        throw new ArgumentNullException(nameof(responsive));

      // Re-pushing the current head is a no-op, so no LostFocus/GotFocus pair fires for it.
      var head = this.Head;

      if (head == responsive)
        return;

      if (head != null)
        head.Responder.HasFocus = false;

      // Remove then Add moves an existing entry to the top instead of duplicating it, so each
      // object appears at most once.
      this._stack.Remove(responsive);
      this._stack.Add(responsive);

      responsive.Responder.HasFocus = true;
    }

    /// <summary>
    /// Removes a responsive object from the stack no matter which position it occupies.
    /// </summary>
    /// <param name="responsive"></param>
    ///
    /// <exception cref="ArgumentNullException">When <paramref name="responsive"/> is null.</exception>
    public void Pop(IResponsive responsive)
    {
      if (responsive is null)
        throw new ArgumentNullException(nameof(responsive));

      int index = this._stack.IndexOf(responsive);
      if (index < 0)
        return;

      // Focus is cleared on the removed object before the next head gains it, so two objects never
      // report focus at once.
      this._stack.RemoveAt(index);
      responsive.Responder.HasFocus = false;

      var newHead = this.Head;

      if (newHead != null)
        newHead.Responder.HasFocus = true;
    }
  }
}
