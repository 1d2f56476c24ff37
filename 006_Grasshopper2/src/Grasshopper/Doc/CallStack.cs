/*
 * Records the chain of objects currently being computed as an immutable stack, together with a set
 * of their instance ids for fast membership tests. Pushing an object whose id is already present
 * throws CyclicalGraphException, which detects recursion around a cycle in the graph. Every push
 * and pop returns a new instance, and Empty is one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Grasshopper.Doc
{
  public sealed class CallStack
  {
    private readonly ImmutableStack<IDocumentObject> _stack;
    private readonly ImmutableHashSet<Guid> _guids;

    public static CallStack Empty => _empty;

    private CallStack(ImmutableStack<IDocumentObject> stack, ImmutableHashSet<Guid> guids)
    {
      _stack = stack;
      _guids = guids;
    }

    /// <summary>
    /// For example, Empty + A + B holds B over A, and adding A again throws before anything is
    /// pushed.
    /// </summary>
    public static CallStack operator +(CallStack stack, IDocumentObject obj)
    {
      if (stack is null)
        throw new ArgumentNullException(nameof(stack));
      if (obj is null)
        throw new ArgumentNullException(nameof(obj));
      if (stack.Contains(obj.InstanceId))
        throw new CyclicalGraphException();

      var resultStack = stack._stack.Push(obj);
      var resultGuids = stack._guids.Add(obj.InstanceId);

      return new CallStack(resultStack, resultGuids);
    }
    
    public CallStack Pop()
    {
      // Popping an empty stack returns the same instance instead of throwing. Otherwise the head's
      // id leaves the set along with the head itself.
      if (_stack.IsEmpty)
        return this;

      return new CallStack(_stack.Pop(), _guids.Remove(Head.InstanceId));
    }

    public IDocumentObject Head => _stack.IsEmpty ? null : _stack.Peek();

    /// <summary>
    /// Enumerates from the most recently pushed object down to the first one.
    /// </summary>
    public IEnumerable<IDocumentObject> All => _stack;

    public bool Contains(IDocumentObject obj)
    {
      return Contains(obj.InstanceId);
    }
    
    public bool Contains(Guid id)
    {
      return _guids.Contains(id);
    }

    private static readonly CallStack _empty = new CallStack(
      ImmutableStack<IDocumentObject>.Empty,
      ImmutableHashSet<Guid>.Empty);
  }
}
