using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;

namespace Grasshopper.Parameters
{
  #region Connection Event Args
  /// <summary>
  /// Provides information for events relative to the four modifications listed below:
  /// - Adding parameters as inputs,
  /// - Adding parameters as outputs,
  /// - Removing parameters as inputs,
  /// - Removing parameters as outputs.
  /// </summary>
  public class ConnectionEventArgs : EventArgs
  {
    #region construction
    /// <summary>
    /// Construct a new event data container.
    /// </summary>
    /// <param name="parameter">Id of parameter which is added or removed.</param>
    /// <param name="index">Index at which to add or remove.</param>
    public ConnectionEventArgs(Guid parameter, int index)
    {
      // Index zero is allowed because it is the first slot; only negative indices are rejected,
      // and no upper bound is checked here.
      if (index < 0)
        throw new IndexOutOfRangeException(nameof(index));

      Parameter = parameter;
      Index = index;
    }
    #endregion

    /// <summary>
    /// Referenced parameter's unique identifier.
    /// </summary>
    public Guid Parameter { get; }

    /// <summary>
    /// Index at which the action will either occur or has occurred.
    /// </summary>
    public int Index { get; }
  }
  #endregion

  /// <summary>
  /// Manages a data structure containing a prioritised list of incoming connections.
  /// This class is threadsafe.
  /// </summary>
  [IoId("00000000-79ac-4cfd-be35-e0ac16d15c1e")]
  public sealed class Connections : IStorable
  {
    #region data
    /// <summary>
    /// Internal storage for i/o connections.
    /// The data in this array should be treated as read-only!
    /// To modify this data, only the controlled interface methods may be used to implement changes.
    /// The indices in this collection do not need to coincide with the WireGoo interface.
    /// </summary>
    private Guid[] _array;
    #endregion

    #region construction
    /// <summary>
    /// Initialise a new empty connection collection.
    /// </summary>
    public Connections()
    {
      // Starts empty rather than null, so Count, the enumerators and ToArray work without null
      // checks.
      _array = new Guid[0];
    }

    /// <summary>
    /// Initialise a new connection collection from a data reader.
    /// </summary>
    /// <param name="reader">Data reader.</param>
    /// <exception cref="ArgumentNullException"><paramref name="reader"/> is null.</exception>
    public Connections(IReader reader)
    {
      // The "Ids" key must match the one written by Store, or stored connections will not
      // round-trip.
      _array = reader.GuidArray("Ids");
    }

    void IStorable.Store(IWriter writer)
    {
      writer.GuidArray("Ids", _array);
    }
    #endregion

    #region properties
    /// <summary>
    /// Retrieves the amount of connections in this collection.
    /// </summary>
    public int Count => _array.Length;

    /// <summary>
    /// Retrieves a parameter Id by index.
    /// </summary>
    public Guid this[int index] => _array[index];
    #endregion

    #region methods
    /// <summary>
    /// Determines which index a parameter is referenced at.
    /// </summary>
    /// <param name="parameter">Parameter Id.</param>
    /// <returns>Referential index, or -1 if parameter is not referenced.</returns>
    public int IndexOf(Guid parameter)
    {
      // Lock is re-entrant, so Add and Remove can call this while they already hold the same lock.
      lock (_lock)
        for (int i = 0; i < _array.Length; i++)
        {
          if (_array[i] == parameter)
            return i;
        }

      return -1;
    }
    #endregion

    #region events
    /// <summary>
    /// Occurs when a new connection is added.
    /// </summary>
    public event EventHandler<ConnectionEventArgs> ParameterAdded;

    /// <summary>
    /// Occurs when a connection is removed.
    /// </summary>
    public event EventHandler<ConnectionEventArgs> ParameterRemoved;
    #endregion

    #region modification

    /// <summary>
    /// Synchronisation lock.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Replaces connection ids according to a map.
    /// </summary>
    /// <returns>Amount of replaced connections.</returns>
    internal int ApplyIdMap(Dictionary<Guid, Guid> map)
    {
      int rc = 0;
      // Ids are rewritten in place, so the order of connections is kept; ids absent from the map
      // are left as they are.
      lock (_lock)
      {
        for (int i = 0; i < _array.Length; i++)
        {
          Guid id;
          if (map.TryGetValue(_array[i], out id))
          {
            rc++;
            _array[i] = id;
          }
        }
      }
      return rc;
    }
    #endregion

    #region iteration
    /// <summary>
    /// Enumerates incoming connections in ascending order.
    /// </summary>
    /// <remarks>The underlying array may change during enumeration,
    /// but only copies are ever enumerated.</remarks>
    public IEnumerable<Guid> Forwards
    {
      get
      {
        // The field is read once into a local, so this enumeration keeps the array it started with
        // even if a later call replaces the field.
        var array = _array;
        for (int i = 0; i < array.Length; i++)
          yield return array[i];
      }
    }

    /// <summary>
    /// Enumerates incoming connections in descending order.
    /// </summary>
    /// <remarks>The underlying array may change during enumeration,
    /// but only copies are ever enumerated.</remarks>
    public IEnumerable<Guid> Backwards
    {
      get
      {
        // Same snapshot rule as Forwards: the array is read once, so replacements made during
        // enumeration are not seen.
        var array = _array;
        for (int i = array.Length - 1; i >= 0; i--)
          yield return array[i];
      }
    }

    /// <summary>
    /// Convert this collection into an array of Guids that can be used for referencing parameters.
    /// </summary>
    public Guid[] ToArray()
    {
      // A copy is returned, so callers may change or iterate the result without touching the
      // stored connections.
      lock (_lock)
        return _array.Duplicate();
    }
    #endregion

    #region inwards expert methods

    /// <summary>
    /// Inserts a new id at the clipped index, or moves an existing id there. ParameterAdded is
    /// raised only for a new id, never for a move.
    /// </summary>
    private bool Add(Guid parameter, int index)
    {
      lock (_lock)
      {
        // Out-of-range indices are clipped, so int.MaxValue means "append". With 3 connections, an
        // index of 99 becomes 3.
        index = index.Clip(0, Count);

        int o = IndexOf(parameter);
        // Returns false when the id is already at the requested slot, so Connect can report that
        // nothing changed.
        if (index == o) return false;

        if (o < 0)
        {
          _array = _array.Insert(index, parameter);
          ParameterAdded?.Invoke(this, new ConnectionEventArgs(parameter, index));
          return true;
        }

        // A moved id does not grow the array, so the last valid slot is Count - 1. With 3
        // connections, an append request of 3 becomes 2.
        index = index.Clip(0, Count - 1);
        // The move works on a copy and the field is replaced only at the end, so enumerators
        // holding the old array are unaffected.
        var array = ToArray();
        array.Withdraw(o);
        array.Inject(index, parameter);
        _array = array;

        return true;
      }
    }

    internal bool Remove(Guid parameter)
    {
      lock (_lock)
      {
        int o = IndexOf(parameter);
        if (o < 0) return false;

        // The field is replaced rather than edited in place, so snapshot enumerators keep their
        // old contents.
        _array = _array.RemoveAt(o);
        // The event reports the index the id held before it was removed.
        ParameterRemoved?.Invoke(this, new ConnectionEventArgs(parameter, o));
        return true;
      }
    }
    #endregion

    #region connection expert methods

    private static void ValidateSourceAndTarget(IParameter source, IParameter target)
    {
      if (source == null) throw new ArgumentNullException(nameof(source));
      if (target == null) throw new ArgumentNullException(nameof(target));

      if (source == target) throw new ArgumentException("Source and target must be different parameters.");

      var sourceAttributes = source.Attributes as IParameterAttributes;
      if (sourceAttributes != null && !sourceAttributes.HasOutlet)
        throw new ArgumentException("The wire source parameter must have an outlet.");

      var targetAttributes = target.Attributes as IParameterAttributes;
      if (targetAttributes != null && !targetAttributes.HasInlet)
        throw new ArgumentException("The wire target parameter must have an inlet.");

      if (source.Kind == Kind.Input)
        throw new ArgumentException("An input parameter cannot function as a data source.");

      if (target.Kind == Kind.Output)
        throw new ArgumentException("An output parameter cannot function as a data target.");
    }

    /// <summary>
    /// Connect a source to a target parameter.
    /// </summary>
    /// <param name="source">Source parameter.</param>
    /// <param name="target">Target parameter.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>True if the connection was created; False if the connection already existed.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="target"/> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="source"/> is identical to <paramref name="target"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="source"/> has no output.</exception>
    /// <exception cref="ArgumentException"><paramref name="target"/> has no input.</exception>
    /// <exception cref="ArgumentException"><paramref name="source"/> is an <see cref="Kind.Input"/> parameter.</exception>
    /// <exception cref="ArgumentException"><paramref name="target"/> is an <see cref="Kind.Output"/> parameter.</exception>
    public static bool Connect(IParameter source, IParameter target, Undo.ActionList undo = null)
    {
      return Connect(source, target, int.MaxValue, int.MaxValue, undo);
    }

    /// <summary>
    /// Connect a source to a target parameter.
    /// </summary>
    /// <param name="source">Source parameter.</param>
    /// <param name="target">Target parameter.</param>
    /// <param name="indexAtSource">Reference index on the source.</param>
    /// <param name="indexAtTarget">Reference index on the target.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>True if the connection was created; False if the connection already existed.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="target"/> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="source"/> is identical to <paramref name="target"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="source"/> has no output.</exception>
    /// <exception cref="ArgumentException"><paramref name="target"/> has no input.</exception>
    /// <exception cref="ArgumentException"><paramref name="source"/> is an <see cref="Kind.Input"/> parameter.</exception>
    /// <exception cref="ArgumentException"><paramref name="target"/> is an <see cref="Kind.Output"/> parameter.</exception>
    public static bool Connect(IParameter source, IParameter target, int indexAtSource, int indexAtTarget, Undo.ActionList undo = null)
    {
      bool rc = false;

      ValidateSourceAndTarget(source, target);

      // The non-short-circuit | is used so that both sides are always updated, even when the first
      // Add reports no change.
      rc |= target.Inputs.Add(source.InstanceId, indexAtTarget)
          | source.Outputs.Add(target.InstanceId, indexAtSource);

      #region mutate target
      // the target inputs have changed, therefore, the target has been modified.
      if (rc) target.Expire();
      #endregion

      // The undo record is added even when rc is false, that is, when both ends already held the
      // connection.
      undo?.Add(new Undo.Actions.ConnectAction(source, target));

      return rc;
    }

    /// <summary>
    /// Disconnect a source from a target parameter.
    /// </summary>
    /// <param name="source">Source parameter.</param>
    /// <param name="target">Target parameter.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>True if any connection was removed; False if the parameters were already disconnected.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="target"/> is null.</exception>
    public static bool Disconnect(IParameter source, IParameter target, Undo.ActionList undo = null)
    {
      bool rc = false;

      if (source == null) throw new ArgumentNullException(nameof(source));
      if (target == null) throw new ArgumentNullException(nameof(target));

      // The undo record is written before the removal, and only when both sides still reference
      // each other.
      if (source.Outputs.IndexOf(target.InstanceId) >= 0 && target.Inputs.IndexOf(source.InstanceId) >= 0)
      {
        undo?.Add(new Undo.Actions.DisconnectAction(source, target));
      }

      // The | makes sure both Remove calls run, so a half-linked connection is cleaned up from
      // either end.
      rc |= target.Inputs.Remove(source.InstanceId) | source.Outputs.Remove(target.InstanceId);

      // Either document is enough to clear the wire selection; if neither parameter is in a
      // document, this step is skipped.
      var doc = target.Document ?? source.Document;
      doc?.Objects.DeselectWire(source.InstanceId, target.InstanceId);

      #region mutate target
      // the target inputs have changed, therefore, the target has been modified.
      if (rc) target.Expire();
      #endregion

      return rc;
    }

    /// <summary>
    /// Disconnect all sources from a target parameter.
    /// </summary>
    /// <param name="target">Target parameter.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <exception cref="ArgumentNullException"><paramref name="target"/> is null.</exception>
    public static int DisconnectAllInputs(IParameter target, Undo.ActionList undo = null)
    {
      // Guid.Empty serves as the excluded id, which in practice excludes nothing.
      return DisconnectAllInputsExcept(target, Guid.Empty, undo);
    }

    /// <summary>
    /// Disconnect all sources from a target parameter but skip one in particular.
    /// </summary>
    /// <param name="target">Target parameter.</param>
    /// <param name="exception">Parameter to exclude.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <exception cref="ArgumentNullException"><paramref name="target"/> is null.</exception>
    public static int DisconnectAllInputsExcept(IParameter target, Guid exception, Undo.ActionList undo = null)
    {
      return DisconnectAllInputsExcept(target, new HashSet<Guid> { exception }, undo);
    }

    /// <summary>
    /// Disconnect all sources from a target parameter but skip those listed in a set of exceptions.
    /// </summary>
    /// <param name="target">Target parameter.</param>
    /// <param name="exceptions">Parameters to exclude.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <exception cref="ArgumentNullException"><paramref name="target"/> is null.</exception>
    public static int DisconnectAllInputsExcept(IParameter target, HashSet<Guid> exceptions, Undo.ActionList undo = null)
    {
      if (target == null) throw new ArgumentNullException(nameof(target));

      // If exceptions is null then we use the regular .DisconnectAllInputs() method
      if (exceptions == null) return DisconnectAllInputs(target, undo);

      var doc = target.Document;
      if (doc == null) throw new ArgumentException("The Connections.DisconnectAllInputsExcept() method may only be called on parameters which are part of a document.");

      int rc = 0;

      // Iterates over a copy because the loop removes entries from target.Inputs.
      var ids = target.Inputs.ToArray();
      foreach (var source_id in ids)
      {
        if (!exceptions.Contains(source_id))
        {
          var source = doc.Objects.FindParameter(source_id);
          // A source id that cannot be found is dropped from the inputs only. It still counts
          // toward rc, but no undo record is written for it.
          if (source == null)
          {
            Logger.Add(Level.Error, $"Open ended connection from {source_id} to {target.InstanceId}.");
            if (target.Inputs.Remove(source_id)) rc++;
            continue;
          }

          var action = new Undo.Actions.DisconnectAction(source, target);
          // The action is built before the removal, but it is added to undo only if something was
          // actually removed.
          if (target.Inputs.Remove(source.InstanceId) | source.Outputs.Remove(target.InstanceId))
          {
            undo?.Add(action);
            rc++;
          }
        }
      }

      #region mutate target
      // the target inputs have changed, therefore, the target has been modified.
      if (rc > 0) target.Expire();
      #endregion

      return rc;
    }

    /// <summary>
    /// Disconnect all targets from a source parameter.
    /// </summary>
    /// <param name="source">Source parameter.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
    public static int DisconnectAllOutputs(IParameter source, Undo.ActionList undo = null)
    {
      // Guid.Empty serves as the excluded id, which in practice excludes nothing.
      return DisconnectAllOutputsExcept(source, Guid.Empty, undo);
    }

    /// <summary>
    /// Disconnect all targets from a source parameter but skip one in particular.
    /// </summary>
    /// <param name="source">Source parameter.</param>
    /// <param name="exception">Parameter to exclude.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
    public static int DisconnectAllOutputsExcept(IParameter source, Guid exception, Undo.ActionList undo = null)
    {
      return DisconnectAllOutputsExcept(source, new HashSet<Guid> { exception }, undo);
    }

    /// <summary>
    /// Disconnect all targets from a source parameter but skip those listed in a set of exceptions.
    /// </summary>
    /// <param name="source">Source parameter.</param>
    /// <param name="exceptions">Parameters to exclude.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
    public static int DisconnectAllOutputsExcept(IParameter source, HashSet<Guid> exceptions, Undo.ActionList undo = null)
    {
      if (source == null) throw new ArgumentNullException(nameof(source));

      // If exceptions is null then we use the regular .DisconnectAllOutputs() method
      if (exceptions == null) return DisconnectAllOutputs(source, undo);

      var doc = source.Document;
      if (doc == null) throw new ArgumentException("The Connections.DisconnectAllOutputsExcept() method may only be called on parameters which are part of a document.");


      int rc = 0;

      // Iterates over a copy because the loop removes entries from source.Outputs.
      var ids = source.Outputs.ToArray();
      foreach (var target_id in ids)
      {
        if (!exceptions.Contains(target_id))
        {
          var target = doc.Objects.FindParameter(target_id);
          if (target == null)
          {
            Logger.Add(Level.Error, $"Open ended connection from {source.InstanceId} to {target_id}.");
            if (source.Outputs.Remove(target_id)) rc++;
            continue;
          }

          var action = new Undo.Actions.DisconnectAction(source, target);
          if (source.Outputs.Remove(target.InstanceId) | target.Inputs.Remove(source.InstanceId))
          {
            undo?.Add(action);
            rc++;
          }

          // Here each visited target is expired on its own, even when nothing was removed, unlike
          // the input version, which expires once at the end.
          target.Expire();
        }
      }

      return rc;
    }

    /// <summary>
    /// Move connections from one parameter to another.
    /// </summary>
    /// <param name="oldTarget">Source of moving connections.</param>
    /// <param name="newTarget">Target of migrating connections.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>Number of connections created.</returns>
    /// <exception cref="ArgumentNullException">An argument is null.</exception>
    /// <exception cref="InvalidOperationException">The <paramref name="oldTarget"/> and <paramref name="newTarget"/> parameters aren't in a document.</exception>
    public static int MigrateAllInputs(IParameter oldTarget, IParameter newTarget, Undo.ActionList undo = null)
    {
      return TransferAllInputs(oldTarget, newTarget, true, undo);
    }

    /// <summary>
    /// Copy all connections from one parameter to another.
    /// </summary>
    /// <param name="oldTarget">Source of moving connections.</param>
    /// <param name="newTarget">Target of migrating connections.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>Number of connections created.</returns>
    /// <exception cref="ArgumentNullException">An argument is null.</exception>
    /// <exception cref="InvalidOperationException">The <paramref name="oldTarget"/> and <paramref name="newTarget"/> parameters aren't in a document.</exception>
    public static int CopyAllInputs(IParameter oldTarget, IParameter newTarget, Undo.ActionList undo = null)
    {
      return TransferAllInputs(oldTarget, newTarget, false, undo);
    }

    /// <summary>
    /// Internal method to transfer connections.
    /// </summary>
    private static int TransferAllInputs(IParameter oldTarget, IParameter newTarget, bool delete, Undo.ActionList undo = null)
    {
      if (oldTarget == null) throw new ArgumentNullException(nameof(oldTarget));
      if (newTarget == null) throw new ArgumentNullException(nameof(newTarget));

      var doc = oldTarget.Document ?? newTarget.Document;
      if (doc == null) throw new InvalidOperationException("At least one of the parameters must be part of a document.");

      // All sources are resolved before anything is disconnected, so the later connect pass can
      // still reach them.
      var ids = oldTarget.Inputs.ToArray();
      var ps = new IParameter[ids.Length];

      for (int i = 0; i < ids.Length; i++)
        ps[i] = doc.Objects.FindParameter(ids[i]);

      // Disconnect all old parameters
      if (delete)
      {
        for (int i = 0; i < ids.Length; i++)
        {
          // Ids that cannot be resolved are removed directly from the old target's inputs. They
          // are not reconnected.
          if (ps[i] == null)
            oldTarget.Inputs.Remove(ids[i]);
          else
            Disconnect(ps[i], oldTarget, undo);
        }
      }

      // Connect all old parameters to the new target
      int rc = 0;
      for (int i = 0; i < ids.Length; i++)
      {
        // Sources already wired to the new target are skipped, so rc counts only new connections.
        if (ps[i] != null && newTarget.Inputs.IndexOf(ids[i]) < 0)
        {
          Connect(ps[i], newTarget, undo);
          rc++;
        }
      }

      return rc;
    }

    /// <summary>
    /// Move connections from one parameter to another.
    /// </summary>
    /// <param name="oldSource">Source from which to migrate connections.</param>
    /// <param name="newSource">Source to which to migrate connections.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>Number of connections created.</returns>
    /// <exception cref="ArgumentNullException">An argument is null.</exception>
    /// <exception cref="InvalidOperationException">The <paramref name="oldSource"/> and <paramref name="newSource"/> parameters aren't in a document.</exception>
    public static int MigrateAllOutputs(IParameter oldSource, IParameter newSource, Undo.ActionList undo = null)
    {
      return TransferAllOutputs(oldSource, newSource, true, undo);
    }

    /// <summary>
    /// Copy connections from one parameter to another.
    /// </summary>
    /// <param name="oldSource">Source from which to copy connections.</param>
    /// <param name="newSource">Source to which to copy connections.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>Number of connections created.</returns>
    /// <exception cref="ArgumentNullException">An argument is null.</exception>
    /// <exception cref="InvalidOperationException">The <paramref name="oldSource"/> and <paramref name="newSource"/> parameters aren't in a document.</exception>
    public static int CopyAllOutputs(IParameter oldSource, IParameter newSource, Undo.ActionList undo = null)
    {
      return TransferAllOutputs(oldSource, newSource, false, undo);
    }

    /// <summary>
    /// Internal method to transfer connections.
    /// </summary>
    private static int TransferAllOutputs(IParameter oldSource, IParameter newSource, bool delete, Undo.ActionList undo = null)
    {
      if (oldSource == null) throw new ArgumentNullException(nameof(oldSource));
      if (newSource == null) throw new ArgumentNullException(nameof(newSource));

      var doc = oldSource.Document ?? newSource.Document;
      if (doc == null) throw new InvalidOperationException("At least one of the parameters must be part of a document.");

      // All targets are resolved before anything is disconnected, so the later connect pass can
      // still reach them.
      var ids = oldSource.Outputs.ToArray();
      var ps = new IParameter[ids.Length];

      for (int i = 0; i < ids.Length; i++)
        ps[i] = doc.Objects.FindParameter(ids[i]);

      // Disconnect all old parameters
      if (delete)
      {
        for (int i = 0; i < ids.Length; i++)
        {
          // Ids that cannot be resolved are removed directly from the old source's outputs. They
          // are not reconnected.
          if (ps[i] == null)
            oldSource.Outputs.Remove(ids[i]);
          else
            Disconnect(oldSource, ps[i], undo);
        }
      }

      // Connect the new source to all old targets
      int rc = 0;
      for (int i = 0; i < ids.Length; i++)
      {
        // Targets already wired to the new source are skipped, so rc counts only new connections.
        if (ps[i] != null && newSource.Outputs.IndexOf(ids[i]) < 0)
        {
          Connect(newSource, ps[i], undo);
          rc++;
        }
      }

      return rc;
    }

    /// <summary>
    /// Replace a source connection with another.
    /// </summary>
    /// <param name="oldSource">Current connection to remove.</param>
    /// <param name="newSource">New connection to add.</param>
    /// <param name="target">Target on which to perform modifications.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>True if the old source was found and replaced.</returns>
    public static bool ReplaceSource(IParameter oldSource, IParameter newSource, IParameter target, Undo.ActionList undo = null)
    {
      // The index is read before Disconnect so the new source can take the same slot in the
      // target's input order.
      int index = target.Inputs.IndexOf(oldSource.InstanceId);
      if (index < 0) return false;

      Disconnect(oldSource, target, undo);
      Connect(newSource, target, int.MaxValue, index, undo);
      return true;
    }

    /// <summary>
    /// Replace a target connection with another.
    /// </summary>
    /// <param name="source">Source on which to perform modifications.</param>
    /// <param name="oldTarget">Current connection to remove.</param>
    /// <param name="newTarget">New connection to add.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>True if the old target was found and replaced.</returns>
    public static bool ReplaceTarget(IParameter source, IParameter oldTarget, IParameter newTarget, Undo.ActionList undo = null)
    {
      // The index is read before Disconnect so the new target can take the same slot in the
      // source's output order.
      int index = source.Outputs.IndexOf(oldTarget.InstanceId);
      if (index < 0) return false;

      Disconnect(source, oldTarget, undo);
      Connect(source, newTarget, index, int.MaxValue, undo);
      return true;
    }


    /// <summary>
    /// Swap sources over.
    /// </summary>
    /// <param name="sourceA">Source of connection A.</param>
    /// <param name="sourceB">Source of connection B.</param>
    /// <param name="targetA">Target of connection A.</param>
    /// <param name="targetB">Target of connection B.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    /// <returns>True if the swap was successful. False if any of the supplied parameters wasn't connected.</returns>
    public static bool SwapSources(IParameter sourceA, IParameter sourceB, IParameter targetA, IParameter targetB, Undo.ActionList undo = null)
    {
      #region verify topology
      // All four indices are captured before any change, so each new wire can reuse the slot its
      // predecessor held.
      int inA = targetA.Inputs.IndexOf(sourceA.InstanceId);
      if (inA < 0) return false;

      int outA = sourceA.Outputs.IndexOf(targetA.InstanceId);
      if (outA < 0) return false;

      int inB = targetB.Inputs.IndexOf(sourceB.InstanceId);
      if (inB < 0) return false;

      int outB = sourceB.Outputs.IndexOf(targetB.InstanceId);
      if (outB < 0) return false;
      #endregion

      // Both old wires are removed first, so the reconnects insert into the shortened lists at the
      // saved indices.
      Disconnect(sourceA, targetA, undo);
      Disconnect(sourceB, targetB, undo);

      Connect(sourceA, targetB, outA, inB, undo);
      Connect(sourceB, targetA, outB, inA, undo);

      return true;
    }

    /// <summary>
    /// Remove a middle-man from a set of three connections.
    /// </summary>
    /// <param name="left">Left-hand side parameter of middle-man.</param>
    /// <param name="middle">Intermediary parameter to disconnect.</param>
    /// <param name="right">Right-hand side parameter of middle-man.</param>
    /// <param name="undo">Add undo record to the specified undo action list if possible.</param>
    public static bool CutOutMiddleMan(IParameter left, IParameter middle, IParameter right, Undo.ActionList undo = null)
    {
      // Both indices are read before disconnecting, so the new direct wire takes the middle's
      // slots on each side.
      int leftIndex = left.Outputs.IndexOf(middle.InstanceId);
      int rightIndex = right.Inputs.IndexOf(middle.InstanceId);

      if (leftIndex < 0 || rightIndex < 0) return false;

      Disconnect(left, middle, undo);
      Disconnect(middle, right, undo);
      Connect(left, right, leftIndex, rightIndex, undo);

      return true;
    }
    #endregion
  }
}
