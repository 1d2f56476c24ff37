using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Undo.Actions;
using System;
using System.Collections.Generic;
using GrasshopperIO;

using Grasshopper2.Undo;

namespace Grasshopper2.Parameters
{
  public class ConnectionEventArgs : EventArgs
  {
    public ConnectionEventArgs(Guid parameter, int index)
    {
      if (index < 0)
      {
        throw new IndexOutOfRangeException(nameof(index));
      }
      Parameter = parameter;
      Index = index;
    }

    public Guid Parameter { get; }
    public int Index { get; }
  }

  /// <summary>
  /// Represents an enumerable collection of parameter ides to store all the connections made to a parameter.
  /// </summary>
  [IoId("00000000-79ac-4cfd-be35-e0ac16d15c1e")]
  public sealed class Connections : IStorable
  {
    /// <summary>
    /// Every mutation replaces this array rather than editing it in place, except ApplyIdMap, so
    /// readers that took a reference keep a consistent snapshot.
    /// </summary>
    private Guid[] _array;

    public Connections()
    {
      _array = new Guid[0];
    }

    public Connections(IReader reader)
    {
      _array = reader.GuidArray(new Name("Ids"));
    }

    void IStorable.Store(IWriter writer)
    {
      writer.GuidArray(new Name("Ids"), _array);
    }

    private readonly object _lock = new object();

    /// <summary>
    /// Count and the indexer read without the lock, so another thread may replace the array between
    /// a Count check and an index.
    /// </summary>
    public int Count => _array.Length;

    public Guid this[int index] => _array[index];

    public int IndexOf(Guid parameter)
    {
      lock (_lock)
      {
        for (int i = 0; i < _array.Length; i++)
        {
          if (_array[i] == parameter) { return i; }
        }
        return -1;
      }
    }

    /// <summary>
    /// Adds a parameter to the collection.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <param name="index">The insert location.</param>
    /// <returns></returns>
    private bool Add(Guid parameter, int index)
    {
      lock (_lock)
      {
        // int.MaxValue from Connect is clipped to Count, which means "append at the end".
        index = index.Clip(0, Count);
        // Called under the lock already held here; this relies on C# monitor locks being reentrant
        // on the same thread.
        int oldIndex = IndexOf(parameter);
        if (index == oldIndex)
        {
          // The id is already at the requested position, so nothing changes and the caller sees
          // false.
          return false; //No change
        }
        else if (oldIndex < 0)
        {
          // Only a brand-new connection raises ParameterAdded; reordering an existing id raises no
          // event.
          _array = _array.Insert(index, parameter);
          ParameterAdded?.Invoke(this, new ConnectionEventArgs(parameter, index));
          return true;
        }
        else
        {
          // Moving an existing id within the same array leaves one slot fewer to insert into, so
          // the target index is clipped to Count - 1. For example, with three connections the
          // largest valid index after withdrawal is 2.
          index = index.Clip(0, Count - 1);
          if (index == oldIndex) { return false; }
          var temp = ToArray();
          temp.Withdraw(oldIndex);
          temp.Inject(index, parameter);
          _array = temp;
          return true;
        }
      }
    }

    internal bool Remove(Guid parameter)
    {
      lock (_lock)
      {
        int index = IndexOf(parameter);
        if (index < 0) { return false; }
        _array = _array.RemoveAt(index);
        // Raised while the lock is held, so handlers run inside it.
        ParameterRemoved?.Invoke(this, new ConnectionEventArgs(parameter, index));
        return true;
      }
    }

    /// <summary>
    /// Replaces the contents without taking the lock and without raising ParameterAdded or
    /// ParameterRemoved.
    /// </summary>
    public int Mimic(Connections other)
    {
      _array = other._array.Duplicate();
      return _array.Length;
    }

    public int Mimic(Guid[] other)
    {
      _array = other.Duplicate();
      return _array.Length;
    }

    public void Reorder(Guid[] order)
    {
      lock (_lock)
      {
        _array.ReorderByKey(order);
      }
    }

    public event EventHandler<ConnectionEventArgs> ParameterAdded;

    public event EventHandler<ConnectionEventArgs> ParameterRemoved;

    /// <summary>
    /// Rewrites ids in place, for example after objects are given new ids, and returns how many
    /// entries were replaced. Ids missing from the map are left unchanged.
    /// </summary>
    internal int ApplyIdMap(Dictionary<Guid, Guid> map)
    {
      int applies = 0;
      lock (_lock)
      {
        for (int i = 0; i < _array.Length; i++)
        {
          if (map.TryGetValue(_array[i], out Guid better))
          {
            applies++;
            // This writes into the current array instead of replacing it, so a Forwards
            // enumeration already in progress can see the new id.
            _array[i] = better;
          }
        }
      }
      return applies;
    }

    /// <summary>
    /// Enumerates whatever array is current on each MoveNext without locking, so a later
    /// replacement of the array is not seen mid-loop.
    /// </summary>
    public IEnumerable<Guid> Forwards
    {
      get
      {
        foreach (Guid child in _array)
        {
          yield return child;
        }
      }
    }

    public IEnumerable<Guid> Backwards
    {
      get
      {
        // Takes a snapshot so the loop keeps working on one array even if a concurrent Add or
        // Remove replaces the field.
        var array = _array;
        for (int c = array.Length - 1; c >= 0; c--)
        {
          yield return array[c];
        }
      }
    }

    /// <summary>
    /// Extracts a clone array of connections.
    /// </summary>
    /// <returns>The array of connections. The array is always non-null but may be empty.</returns>
    public Guid[] ToArray()
    {
      lock (_lock)
      {
        return _array.Duplicate();
      }
    }

    /// <summary>
    /// Validates the arguments passed to <see cref="Connect"/>.
    /// </summary>
    /// <param name="source">The parameter which will feed information forwards.</param>
    /// <param name="target">The parameter which will accept information from behind.</param>
    private static void ValidateSourceAndTarget(IParameter source, IParameter target)
    {
      if (source == null)
      {
        throw new ArgumentNullException(nameof(source));
      }
      if (target == null)
      {
        throw new ArgumentNullException(nameof(target));
      }
      // A parameter wired to itself would be both its own source and its own target.
      if (ReferenceEquals(source, target))
      {
        throw new ArgumentException("Source and target must be different parameters.");
      }
      // The outlet and inlet checks only apply when the attributes implement IParameterAttributes;
      // any other attributes pass.
      if (source.Attributes is IParameterAttributes sourceAttributes && !sourceAttributes.HasOutlet)
      {
        throw new ArgumentException("The wire source parameter must have an outlet.");
      }
      if (target.Attributes is IParameterAttributes targetAttributes && !targetAttributes.HasInlet)
      {
        throw new ArgumentException("The wire target parameter must have an inlet.");
      }
      if (source.Kind == Kind.Input)
      {
        throw new ArgumentException("An input parameter cannot function as a data source.");
      }
      if (target.Kind == Kind.Output)
      {
        throw new ArgumentException("An output parameter cannot function as a data target.");
      }
    }

    /// <summary>
    /// Makes a connection from a source parameter to a target parameter.
    /// </summary>
    /// <param name="source">The parameter which will feed information forwards.</param>
    /// <param name="target">The parameter which will accept information from behind.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    /// <returns>True if a connection was made. False if the connection already existed.</returns>
    public static bool Connect(IParameter source, IParameter target, ActionList undo = null)
    {
      return Connect(source, target, int.MaxValue, int.MaxValue, undo);
    }

    /// <summary>
    /// Makes a connection from a source parameter to a target parameter.
    /// </summary>
    /// <param name="source">The parameter which will feed information forwards.</param>
    /// <param name="target">The parameter which will accept information from behind.</param>
    /// <param name="indexAtSource">The insertion index at the upstream parameter - this is the index at which the target will be inserted. Out of range values are clipped.</param>
    /// <param name="indexAtTarget">The insertion index at the downstream parameter - this is the index at which the source will be inserted. Out of range values are clipped.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    /// <returns>True if a connection was made. False if the connection already existed.</returns>
    public static bool Connect(IParameter source, IParameter target, int indexAtSource, int indexAtTarget, ActionList undo = null)
    {
      // Both sides are updated separately because a wire is stored twice, once in the target's
      // Inputs and once in the source's Outputs. If either side changed, the connection counts as
      // made.
      bool result = false;
      ValidateSourceAndTarget(source, target);
      result = target.Inputs.Add(source.InstanceId, indexAtTarget) || result;
      result = source.Outputs.Add(target.InstanceId, indexAtSource) || result;
      if (result)
      {
        // Only the downstream parameter is expired, because only its data depends on the new wire.
        target.Expire();
      }
      // The undo action is recorded only when something changed.
      if (result) { undo?.Add(new ConnectAction(source, target)); }
      return result;
    }

    /// <summary>
    /// Removes a forward connection between a source parameter and a target parameter.
    /// </summary>
    /// <param name="source">The upstream parameter.</param>
    /// <param name="target">The downstream parameter.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    /// <returns>True if a connection was removed. False otherwise.</returns>
    public static bool Disconnect(IParameter source, IParameter target, ActionList undo = null)
    {
      bool result = false;
      if (source == null)
      {
        throw new ArgumentNullException(nameof(source));
      }

      if (target == null)
      {
        throw new ArgumentNullException(nameof(target));
      }

      // An undo action is recorded only when both halves of the wire exist. A half-connected wire
      // is still removed but cannot be undone.
      if (source.Outputs.IndexOf(target.InstanceId) >= 0 && target.Inputs.IndexOf(source.InstanceId) >= 0)
      {
        undo?.Add(new DisconnectAction(source, target));
      }

      // Both sides are removed even if only one exists, which also cleans up half-connected wires.
      result = target.Inputs.Remove(source.InstanceId) || result;
      result = source.Outputs.Remove(target.InstanceId) || result;
      var document = target.Document ?? source.Document;
      if (document != null)
      {
        // A removed wire must not stay selected in the document.
        document.Objects.DeselectWire(source.InstanceId, target.InstanceId);
      }
      if (result)
      {
        target.Expire();
      }
      return result;
    }

    private static bool IsWhole(IParameter source, IParameter target)
    {
      return source.Outputs.IndexOf(target.InstanceId) >= 0 && target.Inputs.IndexOf(source.InstanceId) >= 0;
    }

    /// <summary>
    /// Removes all connections on the inlet side of the target parameter.
    /// </summary>
    /// <param name="target">The parameter to be disconnected.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int DisconnectAllInputs(IParameter target, ActionList undo = null)
    {
      return DisconnectAllInputsExcept(target, Guid.Empty, undo);
    }

    /// <summary>
    /// Removes all connections on the inlet side of the target parameter.
    /// </summary>
    /// <param name="target">The parameter to be disconnected.</param>
    /// <param name="omit">A single parameter to omit from disconnection.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int DisconnectAllInputsExcept(IParameter target, Guid omit, ActionList undo = null)
    {
      // Guid.Empty is the omission when this is reached through DisconnectAllInputs, so an input
      // with that id is kept.
      return DisconnectAllInputsExcept(target, new HashSet<Guid>() { omit }, undo);
    }

    /// <summary>
    /// Removes all connections on the inlet side of the target parameter.
    /// </summary>
    /// <param name="target">The parameter to be disconnected.</param>
    /// <param name="omissions">A set of parameters to omit from disconnection.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int DisconnectAllInputsExcept(IParameter target, HashSet<Guid> omissions, ActionList undo = null)
    {
      if (target == null)
      {
        throw new ArgumentNullException(nameof(target));
      }
      if (omissions == null)
      {
        // A null set means nothing is omitted.
        return DisconnectAllInputs(target, undo);
      }
      var document = target.Document ?? throw new ArgumentException("The Connections.DisconnectAllInputsExcept() method may only be called on parameters which are part of a document.");
      int result = 0;
      // Iterates over a copy, because removals replace the Inputs array during the loop.
      foreach (var source in target.Inputs.ToArray())
      {
        if (!omissions.Contains(source))
        {
          var wire = document.Objects.FindParameter(source);
          // The source id points to no object in the document, so only the dangling half on this
          // side is removed.
          if (wire == null)
          {
            Logger.Add(Level.Error, $"Open ended connection from {source} to {target.InstanceId}.");
            if (target.Inputs.Remove(source))
            {
              result++;
            }
          }
          else
          {
            // Whether the wire is whole must be tested before removal, since afterwards neither
            // half exists.
            var halfAction = IsWhole(wire, target) ? new DisconnectAction(wire, target) : null;
            // The non-short-circuit | makes sure both removals run even when the first one
            // succeeds.
            if (target.Inputs.Remove(wire.InstanceId) | wire.Outputs.Remove(target.InstanceId))
            {
              if (halfAction == null)
              {
                Logger.Add(Level.Error, $"Half connected wire from {wire.InstanceId} to {target.InstanceId}.");
              }
              else
              {
                undo?.Add(halfAction);
              }

              result++;
            }
          }
        }
      }

      // The target is expired once at the end rather than once per removed wire.
      if (result > 0)
      {
        target.Expire();
      }

      return result;
    }

    /// <summary>
    /// Removes all connections on the outlet side of the source parameter.
    /// </summary>
    /// <param name="source">The parameter to be disconnected.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int DisconnectAllOutputs(IParameter source, ActionList undo = null)
    {
      return DisconnectAllOutputsExcept(source, Guid.Empty, undo);
    }

    /// <summary>
    /// Removes all connections on the outlet side of the source parameter.
    /// </summary>
    /// <param name="source">The parameter to be disconnected.</param>
    /// <param name="omit">A single parameter to omit from disconnection.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int DisconnectAllOutputsExcept(IParameter source, Guid omit, ActionList undo = null)
    {
      return DisconnectAllOutputsExcept(source, new HashSet<Guid>() { omit }, undo);
    }

    /// <summary>
    /// Removes all connections on the outlet side of the source parameter.
    /// </summary>
    /// <param name="source">The parameter to be disconnected.</param>
    /// <param name="omissions">A set of parameters to omit from disconnection.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int DisconnectAllOutputsExcept(IParameter source, HashSet<Guid> omissions, ActionList undo = null)
    {
      if (source == null)
      {
        throw new ArgumentNullException(nameof(source));
      }
      if (omissions == null)
      {
        return DisconnectAllOutputs(source, undo);
      }

      var document = source.Document ?? throw new ArgumentException("The Connections.DisconnectAllOutputsExcept() method may only be called on parameters which are part of a document.");
      int result = 0;
      foreach (var target in source.Outputs.ToArray())
      {
        if (!omissions.Contains(target))
        {
          var wire = document.Objects.FindParameter(target);
          if (wire == null)
          {
            Logger.Add(Level.Error, $"Open ended connection from {source.InstanceId} to {target}.");
            if (source.Outputs.Remove(target))
            {
              result++;
            }
          }
          else
          {
            var halfAction = IsWhole(source, wire) ? new DisconnectAction(source, wire) : null;
            if (source.Outputs.Remove(wire.InstanceId) | wire.Inputs.Remove(source.InstanceId))
            {
              if (halfAction == null)
              {
                Logger.Add(Level.Error, $"Half connected wire from {source.InstanceId} to {wire.InstanceId}.");
              }
              else
              {
                undo?.Add(halfAction);
              }
              result++;
            }
            // Each downstream target is expired, even when nothing was removed from it.
            wire.Expire();
          }
        }
      }

      //No need to expire _this_ - that's upstream of us.
      return result;
    }

    /// <summary>
    /// Copies all connections on the inlet side of the target parameter to the input side of the new target.
    /// </summary>
    /// <param name="oldTarget">The original target.</param>
    /// <param name="newTarget">The new target with less inputs or no inputs.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int CopyAllInputs(IParameter oldTarget, IParameter newTarget, ActionList undo = null)
    {
      return TransferAllInputs(oldTarget, newTarget, false, undo);
    }

    /// <summary>
    /// Moves all connections on the inlet side of the target parameter to the input side of the new target.
    /// </summary>
    /// <param name="oldTarget">The original target.</param>
    /// <param name="newTarget">The new target with less inputs or no inputs.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int MigrateAllInputs(IParameter oldTarget, IParameter newTarget, ActionList undo = null)
    {
      return TransferAllInputs(oldTarget, newTarget, true, undo);
    }

    /// <summary>
    /// Copy or migrates all connections on the inlet side of the target parameter to the input side of the new target.
    /// </summary>
    /// <param name="oldTarget">The original target.</param>
    /// <param name="newTarget">The new target with less inputs or no inputs.</param>
    /// <param name="delete">If true, the input connections of the old target are removed.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    private static int TransferAllInputs(IParameter oldTarget, IParameter newTarget, bool delete, ActionList undo = null)
    {
      if (oldTarget == null)
      {
        throw new ArgumentNullException(nameof(oldTarget));
      }
      if (newTarget == null)
      {
        throw new ArgumentNullException(nameof(newTarget));
      }

      var document = oldTarget.Document ?? newTarget.Document;

      if (document == null)
      {
        throw new InvalidOperationException("At least one of the parameters must be part of a document.");
      }

      // Sources are resolved before any disconnection, so a migration keeps the original list and
      // order.
      var oldSources = oldTarget.Inputs.ToArray();
      var parameters = new IParameter[oldSources.Length];
      for (int i = 0; i < oldSources.Length; i++)
      {
        parameters[i] = document.Objects.FindParameter(oldSources[i]);
      }

      if (delete)
      {
        for (int i = 0; i < oldSources.Length; i++)
        {
          if (parameters[i] == null)
          {
            // Sources that cannot be found are dropped from the old target without an undo action,
            // and are not carried over.
            oldTarget.Inputs.Remove(oldSources[i]);
          }
          else
          {
            Disconnect(parameters[i], oldTarget, undo);
          }
        }
      }

      int result = 0;
      for (int i = 0; i < oldSources.Length; i++)
      {
        // Sources already feeding the new target are skipped, so no duplicate connection is
        // recorded.
        if (parameters[i] != null && newTarget.Inputs.IndexOf(oldSources[i]) < 0)
        {
          Connect(parameters[i], newTarget, undo);
          result++;
        }
      }
      return result;
    }

    /// <summary>
    /// Copies all connections on the outlet side of the source parameter to the output side of the new source.
    /// </summary>
    /// <param name="oldSource">The original source.</param>
    /// <param name="newSource">The new source with less outputs or no outputs.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int CopyAllOutputs(IParameter oldSource, IParameter newSource, ActionList undo = null)
    {
      return TransferAllOutputs(oldSource, newSource, false, undo);
    }

    /// <summary>
    /// Moves all connections on the outlet side of the source parameter to the output side of the new source.
    /// </summary>
    /// <param name="oldSource">The original source.</param>
    /// <param name="newSource">The new source with less outputs or no outputs.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static int MigrateAllOutputs(IParameter oldSource, IParameter newSource, ActionList undo = null)
    {
      return TransferAllOutputs(oldSource, newSource, true, undo);
    }

    /// <summary>
    /// Copy or migrates all connections on the outlet side of the source parameter to the output side of the new source.
    /// </summary>
    /// <param name="oldSource">The original source.</param>
    /// <param name="newSource">The new source with less outputs or no outputs.</param>
    /// <param name="delete">If true, the output connections of the old source are removed.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    private static int TransferAllOutputs(IParameter oldSource, IParameter newSource, bool delete, ActionList undo = null)
    {
      if (oldSource == null)
      {
        throw new ArgumentNullException(nameof(oldSource));
      }
      if (newSource == null)
      {
        throw new ArgumentNullException(nameof(newSource));
      }

      var document = oldSource.Document ?? newSource.Document;

      if (document == null)
      {
        throw new InvalidOperationException("At least one of the parameters must be part of a document.");
      }

      var oldTargets = oldSource.Outputs.ToArray();
      var parameters = new IParameter[oldTargets.Length];
      for (int i = 0; i < oldTargets.Length; i++)
      {
        parameters[i] = document.Objects.FindParameter(oldTargets[i]);
      }

      if (delete)
      {
        for (int i = 0; i < oldTargets.Length; i++)
        {
          if (parameters[i] == null)
          {
            oldSource.Outputs.Remove(oldTargets[i]);
          }
          else
          {
            Disconnect(oldSource, parameters[i], undo);
          }
        }
      }

      int result = 0;
      for (int i = 0; i < oldTargets.Length; i++)
      {
        if (parameters[i] != null && newSource.Outputs.IndexOf(oldTargets[i]) < 0)
        {
          Connect(newSource, parameters[i], undo);
          result++;
        }
      }
      return result;
    }

    /// <summary>
    /// Replace an old source parameter with a new source parameter connected to the same target.
    /// </summary>
    /// <param name="oldSource">The original source.</param>
    /// <param name="newSource">The new source.</param>
    /// <param name="target">The target connected to both the old and the new source.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static bool ReplaceSource(IParameter oldSource, IParameter newSource, IParameter target, ActionList undo = null)
    {
      // The old position is kept so the new source takes the same slot in the target's inputs. For
      // example, a source at index 1 of three is replaced at index 1.
      int oldIndex = target.Inputs.IndexOf(oldSource.InstanceId);
      if (oldIndex < 0) { return false; }
      Disconnect(oldSource, target, undo);
      Connect(newSource, target, int.MaxValue, oldIndex, undo);
      return true;
    }

    /// <summary>
    /// Replace an old target parameter with a new target parameter connected to the same source.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="oldTarget">The original target.</param>
    /// <param name="newTarget">The new target linked to the same source.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static bool ReplaceTarget(IParameter source, IParameter oldTarget, IParameter newTarget, ActionList undo = null)
    {
      int oldIndex = source.Outputs.IndexOf(oldTarget.InstanceId);
      if (oldIndex < 0) { return false; }
      Disconnect(source, oldTarget, undo);
      Connect(source, newTarget, oldIndex, int.MaxValue, undo);
      return true;
    }

    /// <summary>
    /// Swaps two connections between exactly two sources and two targets.
    /// </summary>
    /// <param name="sourceA">The first source.</param>
    /// <param name="sourceB">The second source.</param>
    /// <param name="targetA">The first target.</param>
    /// <param name="targetB">The second target.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static bool SwapSources(IParameter sourceA, IParameter sourceB, IParameter targetA, IParameter targetB, ActionList undo = null)
    {
      //All four must be connected.
      int indexA = targetA.Inputs.IndexOf(sourceA.InstanceId);
      // Both halves of both wires must exist, so a half-connected wire cannot be swapped.
      if (indexA < 0) { return false; }
      int reverseA = sourceA.Outputs.IndexOf(targetA.InstanceId);
      if (reverseA < 0) { return false; }
      int indexB = targetB.Inputs.IndexOf(sourceB.InstanceId);
      if (indexB < 0) { return false; }
      int reverseB = sourceB.Outputs.IndexOf(targetB.InstanceId);
      if (reverseB < 0) { return false; }

      // Both wires are removed first, so the indices captured above are reused as positions in the
      // now shorter arrays.
      Disconnect(sourceA, targetA, undo);
      Disconnect(sourceB, targetB, undo);
      Connect(sourceA, targetB, reverseA, indexB, undo);
      Connect(sourceB, targetA, reverseB, indexA, undo);
      return true;
    }

    /// <summary>
    /// Cuts out a "middle man" between a left and right parameter.
    /// </summary>
    /// <param name="left">The left parameter.</param>
    /// <param name="middle">The middle man parameter.</param>
    /// <param name="right">The right parameter.</param>
    /// <param name="undo">If non-null, a list which accepts undo actions.</param>
    public static bool CutOutMiddleMan(IParameter left, IParameter middle, IParameter right, ActionList undo = null)
    {
      //All three must be connected.
      int leftIndex = left.Outputs.IndexOf(middle.InstanceId);
      int rightIndex = right.Inputs.IndexOf(middle.InstanceId);
      if (leftIndex < 0 || rightIndex < 0) { return false; }

      Disconnect(left, middle, undo);
      Disconnect(middle, right, undo);
      // Disconnecting middle frees the captured slots, so left and right take middle's former
      // positions.
      Connect(left, right, leftIndex, rightIndex, undo);
      return true;
    }
  }
}
