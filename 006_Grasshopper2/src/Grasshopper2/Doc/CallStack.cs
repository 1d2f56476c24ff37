using System;
using System.Collections.Generic;
using System.Collections.Immutable;

#nullable enable

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Represents a stack of objects, used to keep track of execution.
  /// </summary>
  /// <remarks>
  /// The call stack is typically used by executable objects such as components. The stack is
  /// tracked on the main thread, but when components enter their compute method, they may then
  /// switch context to a different thread. In this situation, it is important to `Pop` the stack
  /// because the result is always a new immutable stack. It is not legal to push multiple different
  /// items onto the same call stack on disparate threads.
  /// </remarks>
  public sealed class CallStack
  {
    /// <summary>
    /// The stack keeps order while the set gives constant-time membership checks. Both must always
    /// change together.
    /// </summary>
    readonly ImmutableStack<IDocumentObject> _stack;
    readonly ImmutableHashSet<Guid> _guids;

    private static readonly CallStack _empty = new CallStack(
      ImmutableStack<IDocumentObject>.Empty,
      ImmutableHashSet<Guid>.Empty
    );

    /// <summary>
    /// Gets an empty call stack with no context. An empty stack can be pushed.
    /// </summary>
    public static CallStack Empty => _empty;

    private CallStack(ImmutableStack<IDocumentObject> stack, ImmutableHashSet<Guid> guids)
    {
      _stack = stack;
      _guids = guids;
    }

    /// <summary>
    /// Create a new stack on top of an existing stack. The new element is the head.
    /// </summary>
    /// <param name="stack">The source stack.</param>
    /// <param name="obj">The object that was just pushed onto the stack.</param>
    /// <exception cref="CyclicalGraphException">Thrown when an attempt is made to push a
    /// component that is already stacked.</exception>
    public static CallStack operator +(CallStack stack, IDocumentObject obj)
    {
      if (stack is null) throw new ArgumentNullException(nameof(stack));
      if (obj is null) throw new ArgumentNullException(nameof(obj));

      // Identity is the InstanceId, not the reference. Pushing any object whose id is already on
      // the stack means a cycle, even when the stack is empty at the top.
      if (stack.Contains(obj.InstanceId))
        throw new CyclicalGraphException();

      // Push returns a new stack. The source stack is left unchanged and can still be used.
      var s = stack._stack.Push(obj);
      var g = stack._guids.Add(obj.InstanceId);
      return new CallStack(s, g);
    }

    /// <summary>
    /// Returns the tail stack that corresponds to the stack on which Pop was called. Note that
    /// the tail stack might not immediately correspond to the stack on which Push was called
    /// because multiple calls to Pop may in fact result in a different stack.
    /// </summary>
    /// <returns>The tail stack, which might be the same instance as the original.</returns>
    public CallStack Pop()
    {
      // Popping an empty stack returns the same instance and never throws.
      if (_stack.IsEmpty) return this;
      // Removing the head's id is valid because the push rule keeps ids unique. No lower entry can
      // share it.
      return new CallStack(_stack.Pop(), _guids.Remove(Head!.InstanceId));
    }

    /// <summary>
    /// The current top of the stack. Null if the stack is empty.
    /// </summary>
    public IDocumentObject? Head => _stack.IsEmpty ? null : _stack.Peek();

    /// <summary>
    /// An enumerator of objects in the stack, starting from the head everytime.
    /// </summary>
    public IEnumerable<IDocumentObject> All => _stack;

    /// <summary>
    /// Checks to see whether a component with the specified identifier is already in the
    /// stack.
    /// </summary>
    /// <returns>True if the object is already in the stack; false otherwise.</returns>
    public bool Contains(IDocumentObject obj) => Contains(obj.InstanceId);

    /// <summary>
    /// Checks to see whether a component with the specified identifier is already in the
    /// stack.
    /// </summary>
    /// <returns>True if the object is already in the stack; false otherwise.</returns>
    public bool Contains(Guid id) => _guids.Contains(id);
  }
}
