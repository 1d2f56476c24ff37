using Grasshopper2.Collections;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.SpecialObjects;

using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2.Parameters.Special;
using System.Collections.Immutable;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Represents the base element in connectivity analysis.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("{Description}")]
  public class ConnectiveObject
  {
    /// <summary>
    /// The node id used for connectivity analysis.
    /// </summary>
    public Guid Id { get; }
    /// <summary>
    /// The i/o type id.
    /// </summary>
    public Guid IoId { get; }
    /// <summary>
    /// The debug display.
    /// </summary>
    public string Description { get; }
    /// <summary>
    /// The owning connectivity data.
    /// </summary>
    public Connectivity Owner { get; }
    /// <summary>
    /// The ids of the connective objects which immediately precede this one.
    /// </summary>
    public IEnumerable<Guid> In { get; }
    /// <summary>
    /// The ids of the connective objects which immediately succeed this one.
    /// </summary>
    public IEnumerable<Guid> Out { get; }
    /// <summary>
    /// The ids of the pins. These may be connected or disconnected.
    /// </summary>
    public IEnumerable<Guid> Pins { get; }
    /// <summary>
    /// Determines if this object has any connections so far discovered.
    /// This value is dynamic and will only accurately represent 
    /// the status of the object during the creation of the object.
    /// </summary>
    public bool IsIsolated => !In.Any() && !Out.Any();
    /// <summary>
    /// Creates a node with a new set of connections.
    /// </summary>
    /// <param name="owner">The node owner.</param>
    /// <param name="description">The string description.</param>
    /// <param name="ioId">The i/o id.</param>
    /// <param name="id">The unique id.</param>
    /// <param name="inputs">The ids of the connective objects which immediately precede this one.</param>
    /// <param name="outputs">The ids of the connective objects which immediately succeed this one.</param>
    /// <param name="pins">The ids of the pins (connected and disconnected).</param>
    public ConnectiveObject(Connectivity owner, string description, Guid ioId, Guid id, Guid[] inputs, Guid[] outputs, Guid[] pins)
    {
      Id = id;
      IoId = ioId;
      Owner = owner;
      Description = description;
      In = inputs ?? Array.Empty<Guid>();
      Out = outputs ?? Array.Empty<Guid>();
      Pins = pins ?? Array.Empty<Guid>();
    }

    /// <summary>
    /// Returns a copy in which every neighbour id found in map is replaced by that node's own
    /// neighbours, followed recursively until an unmapped id is reached. Pins and identity are kept
    /// as they are.
    /// </summary>
    internal ConnectiveObject RemapConnections(Dictionary<Guid, ConnectiveObject> map)
    {
      // A mapped node with no inputs yields nothing, so a dangling relay simply disappears from
      // the list. Duplicates are not removed, so two paths through relays to the same source give
      // that source twice. A cycle made only of mapped relays would recurse without end.
      System.Collections.Generic.IEnumerable<Guid> MapInputs(Guid id)
      {
        if (map.TryGetValue(id, out var o))
        {
          foreach (var i in o.In)
            foreach (var j in MapInputs(i))
              yield return j;
        }
        else
          yield return id;
      }
      System.Collections.Generic.IEnumerable<Guid> MapOutputs(Guid id)
      {
        if (map.TryGetValue(id, out var o))
        {
          foreach (var i in o.Out)
            foreach (var j in MapOutputs(i))
              yield return j;
        }
        else
          yield return id;
      }
      // Expands through relays upstream. Example: A -> R1 -> R2 -> B with both relays mapped gives
      // B an input list of just A.
      List<Guid> in2 = new List<Guid>();
      foreach (var i in In)
        foreach (var j in MapInputs(i))
          in2.Add(j);
      List<Guid> out2 = new List<Guid>();
      foreach (var i in Out)
        foreach (var j in MapOutputs(i))
          out2.Add(j);

      return new ConnectiveObject(Owner, Description, IoId, Id, in2.ToArray(), out2.ToArray(), Pins.ToArray());
    }
  }

  /// <summary>
  /// Represents the graph topology of the id connectivity
  /// graph nodes.
  /// </summary>
  public sealed class Connectivity
  {
    private readonly IdList<ConnectiveObject> _objects;
    private readonly IdList<ConnectiveGroup> _groups;

    /// <summary>
    /// Creates a connectivity graph from a document.
    /// </summary>
    public Connectivity(Document doc)
    {
      _objects = CreateObjectList(this, doc);
      _groups = CreateGroupList(this, doc);
    }

    private Connectivity(IdList<ConnectiveObject> objects, IdList<ConnectiveGroup> groups)
    {
      _objects = objects;
      _groups = groups;
    }

    /// <summary>
    /// Creates a connectivity graph from a set of objects.
    /// </summary>
    public Connectivity(IEnumerable<IDocumentObject> objects)
    {
      _objects = CreateObjectList(this, objects);
      _groups = CreateGroupList(this, objects);
    }

    private static IdList<ConnectiveObject> CreateObjectList(Connectivity owner, Document doc)
    {
      var objects = new IdList<ConnectiveObject>(to => to.Id);
      foreach (var item in doc.Objects.Forwards)
      {
        if (item is IPin pin)
        {
          // A pin that its cushion reports as pinned is represented by the cushion itself, so it
          // gets no node of its own.
          if (doc.Objects.Find(pin.PinningTarget) is IPinCushion cushion &&
              cushion.Pins.IsPinned(pin, out _))
          {
            // Always exclude a pinned parameter since 
            // we don't need it for connectivity.
            continue;
          }
        }
        // Groups are kept in the separate group list and never become object nodes.
        if (item is GroupObject)
          continue;
        objects.Add(CreateObject(owner, doc, item));
      }
      return objects;
    }

    private static IdList<ConnectiveObject> CreateObjectList(Connectivity owner, IEnumerable<IDocumentObject> objects)
    {
      var list = new IdList<ConnectiveObject>(to => to.Id);
      foreach (var item in objects)
      {
        if (item is IPin pin)
        {
          // To be excluded from connectivity analysis, 
          // pinned parameters must also be present in the
          // *same* changed set of objects.
          bool isPinnedLocal = false;
          // The pinning target must be in this same set and both sides must agree; a pin whose
          // target lies outside the set stays as its own node.
          foreach (var obj in objects)
          {
            if (obj.InstanceId == pin.PinningTarget &&
                Pins.BothAgree(pin, obj))
            {
              isPinnedLocal = true;
              break;
            }
          }
          // The parameter is NOT pinned *locally* so let it include it.
          if (isPinnedLocal) continue;

        }
        if (item is GroupObject)
          continue;
        list.Add(CreateObject(owner, item.Document, item));
      }
      return list;
    }

    /// <summary>
    /// Collects the input and output ids of every parameter in the object's family and its pins,
    /// each translated through GetConnectiveId. Lists that are never created stay null and become
    /// empty arrays in the node.
    /// </summary>
    private static ConnectiveObject CreateObject(Connectivity owner, Document doc, IDocumentObject obj)
    {
      // The id of a pin or param object does not matter since
      // it is pinned to another. No need to store the connections.
      // The connections will only be present on the pinning obj.

      List<Guid>? pins = null;
      List<Guid>? inputs = null;
      List<Guid>? outputs = null;

      void AddParameter(IParameter p)
      {
        if (p.Inputs.Count > 0)
        {
          inputs ??= new List<Guid>();
          foreach (var input in p.Inputs.Forwards)
          {
            var ci = GetConnectiveId(doc, input);
            // Guid.Empty marks an id that could not be found in the document. Duplicates are
            // skipped because several parameters may lead to the same neighbour.
            if (ci != Guid.Empty && !inputs.Contains(ci))
              inputs.Add(ci);
          }
        }
        if (p.Outputs.Count > 0)
        {
          outputs ??= new List<Guid>();
          foreach (var output in p.Outputs.Forwards)
          {
            var ci = GetConnectiveId(doc, output);
            if (ci != Guid.Empty && !outputs.Contains(ci))
              outputs.Add(ci);
          }
        }
      }

      // First, determine the connective space of *all*
      // parameters embedded or not.
      foreach (var doe in obj.EntireFamily)
      {
        if (doe is IParameter param)
          AddParameter(param);
      }

      // Only handle free param / components in the solution.
      if (obj is IPinCushion cushion && cushion.Pins.Count > 0)
      {
        pins = new List<Guid>();
        foreach (var pin in cushion.Pins.AboveAndBelow)
        {
          pins.Add(pin.InstanceId);
          if (pin is IParameter param)
            AddParameter(param);
        }
      }

      // This text is only used for the debugger display.
      var description = obj is DocumentObject dObj ? dObj.DebuggerDisplay : obj.Nomen.Name + ", " + obj.InstanceId.ToGrasshopperString();
      return new ConnectiveObject(
        owner,
        description,
        IO.GetIoId(obj.GetType(), false),
        obj.InstanceId,
        inputs?.ToArray(),
        outputs?.ToArray(),
        pins?.ToArray());
    }

    private static IdList<ConnectiveGroup> CreateGroupList(Connectivity owner, Document doc)
    {
      var groups = new IdList<ConnectiveGroup>(to => to.Id);
      foreach (var group in doc.Objects.Groups)
        groups.Add(CreateGroup(owner, doc, group));
      return groups;
    }

    private static IdList<ConnectiveGroup> CreateGroupList(Connectivity owner, IEnumerable<IDocumentObject> objects)
    {
      var groups = new IdList<ConnectiveGroup>(to => to.Id);
      foreach (var item in objects)
        if (item is GroupObject group) groups.Add(CreateGroup(owner, group.Document, group));
      return groups;
    }

    private static ConnectiveGroup CreateGroup(Connectivity owner, Document doc, GroupObject group)
    {
      List<Guid>? pins = null;
      List<Guid>? inputs = null;
      List<Guid>? outputs = null;

      void AddParameter(IParameter p)
      {
        if (p.Inputs.Count > 0)
        {
          inputs ??= new List<Guid>();
          foreach (var input in p.Inputs.Forwards)
          {
            var ci = GetConnectiveId(doc, input);
            // Unlike object nodes, group inputs and outputs are not de-duplicated.
            if (ci != Guid.Empty)
              inputs.Add(ci);
          }
        }
        if (p.Outputs.Count > 0)
        {
          outputs ??= new List<Guid>();
          foreach (var output in p.Outputs.Forwards)
          {
            var ci = GetConnectiveId(doc, output);
            if (ci != Guid.Empty)
              outputs.Add(ci);
          }
        }
      }

      List<Guid> contents = new List<Guid>();
      if (group.Pins.Count > 0)
      {
        pins = new List<Guid>();
        foreach (var pin in group.Pins.AboveAndBelow)
        {
          pins.Add(pin.InstanceId);
          if (pin is IParameter param)
            AddParameter(param);
        }
      }
      foreach (var id in group.ContentIds)
      {
        // Content ids that no longer resolve in the document are dropped, so Contents only lists
        // objects that still exist.
        if (doc.Objects.Find(id) != null)
          contents.Add(id);
      }

      return new ConnectiveGroup(owner, group.InstanceId, inputs?.ToArray(), outputs?.ToArray(), pins?.ToArray(), contents?.ToArray());
    }

    /// <summary>
    /// If the object is a pinned parameter without connections, replace the id with the pinning target's id.
    /// </summary>
    public static Guid GetConnectiveId(Document doc, Guid id)
    {
      return GetConnectiveId(doc.Objects.Find(id));
    }
    /// <summary>
    /// If the object is a pinned parameter without connections, replace the id with the pinning target's id.
    /// </summary>
    /// <returns>The new Guid or Guid.Empty if the object is null.</returns>
    public static Guid GetConnectiveId(IDocumentObject? obj)
    {
      if (obj is null) return Guid.Empty;

      // Works on the founding object, so an embedded child stands in for its top-level owner.
      obj = obj.FoundingObject;

      // IMPORTANT: Don't "find" another object if there are param connections.
      if (obj is IPin pin &&
          obj.Document?.Objects.Find(pin.PinningTarget) is IDocumentObject target &&
          target is IPinCushion owner &&
          owner.Pins.IsPinned(pin, out _))
        obj = target;

      return obj.InstanceId;
    }

    ///<summary>Gets the collection of connectivity nodes as they are stored.</summary>
    public IEnumerable<ConnectiveObject> ObjectNodes => _objects.Values;
    ///<summary>Gets the collection of group connectivity nodes as they are stored.</summary>
    public IEnumerable<ConnectiveGroup> GroupNodes => _groups.Values;

    ///<summary>Gets the collection of connectivity nodes.</summary>
    public IEnumerable<ConnectiveObject> AllNodes
    {
      get
      {
        foreach (var o in _objects.Values)
          yield return o;
        foreach (var o in _groups.Values)
          yield return o;
      }
    }

    /// <summary>
    /// Collapses any relays within this set into their equivalent values.
    /// </summary>
    /// <param name="dangling">Remove dangling relays which have no inputs or outputs.</param>
    /// <param name="simple">Remove simple relays which have one input and one output.</param>
    /// <param name="complex">Remove complex relays which have two or more inputs and outputs.</param>
    /// <returns>A connectivity graph with all relays collapsed.</returns>
    public Connectivity WithoutRelays(bool dangling, bool simple, bool complex)
    {
      // Relays that match one of the enabled categories go into map and are left out of the
      // result. Every other node is rewired around them.
      List<ConnectiveObject> objs = new List<ConnectiveObject>();
      Dictionary<Guid, ConnectiveObject> map = new Dictionary<Guid, ConnectiveObject>();
      var relayId = IO.GetIoId(typeof(Relay), false);
      foreach (var obj in _objects.Values)
      {
        if (obj.IoId == relayId)
        {
          int ins = obj.In.Count();
          int outs = obj.Out.Count();
          if (dangling && (ins == 0 || outs == 0))
          {
            map.Add(obj.Id, obj);
            continue;
          }
          if (simple && ins == 1 && outs == 1)
          {
            map.Add(obj.Id, obj);
            continue;
          }
          // Complex means connections on both sides with more than two in total, for example 1 in
          // and 2 out. A relay with 1 in and 1 out counts as simple.
          if (complex && ins > 0 && outs > 0 && ins + outs > 2)
          {
            map.Add(obj.Id, obj);
            continue;
          }
        }
        objs.Add(obj);
      }
      // Remapping waits until map is complete, because a relay later in the list may still sit in
      // an earlier node's path.
      for (int i = 0; i < objs.Count; i++)
        objs[i] = objs[i].RemapConnections(map);
      var list = new IdList<ConnectiveObject>(to => to.Id);
      foreach (var obj in objs) list.Add(obj);
      var gs = new IdList<ConnectiveGroup>(to => to.Id);
      // Group nodes are carried over unchanged, and their In and Out lists may still refer to
      // relays that were removed.
      foreach (var g in _groups.Values) gs.Add(g);
      return new Connectivity(list, gs);
    }

    /// <summary>
    /// Finds a node in the current connectivity query.
    /// </summary>
    public bool Find(Guid id, out ConnectiveObject? node)
    {
      // Object nodes take precedence, so a group is only returned when no object has the same id.
      if (!_objects.Find(id, out node) && _groups.Find(id, out var group))
        node = group;
      return node != null;
    }

    /// <summary>
    /// Finds a group of nodes based on the ids.
    /// </summary>
    public IEnumerable<ConnectiveObject> FindNodes(IEnumerable<Guid> ids, List<Guid>? failures = null)
    {
      foreach (var id in ids)
      {
        if (Find(id, out var node))
          yield return node!;
        else failures?.Add(id);
      }
    }

    /// <summary>
    /// Finds all immediate input objects. This only returns true
    /// for objects *we* have analyzed and have stored in the 
    /// connectivity graph.
    /// </summary>
    public IEnumerable<ConnectiveObject> FindImmediateInputs(Guid id)
    {
      if (Find(id, out var obj))
        return FindImmediateInputs(obj!);
      return Array.Empty<ConnectiveObject>();
    }

    /// <summary>
    /// Finds all immediate input objects. This only returns true
    /// for objects *we* have analyzed and have stored in the 
    /// connectivity graph.
    /// </summary>
    public IEnumerable<ConnectiveObject> FindImmediateInputs(ConnectiveObject obj)
    {
      foreach (var id in obj.In)
        if (Find(id, out var n))
          yield return n!;
    }

    /// <summary>
    /// Finds all immediate output objects. This only returns true
    /// for objects *we* have analyzed and have stored in the 
    /// connectivity graph.
    /// </summary>
    public IEnumerable<ConnectiveObject> FindImmediateOutputs(Guid id)
    {
      if (Find(id, out var obj))
        return FindImmediateOutputs(obj!);
      return Array.Empty<ConnectiveObject>();
    }

    /// <summary>
    /// Finds all immediate output objects. This only returns true
    /// for objects *we* have analyzed and have stored in the 
    /// connectivity graph.
    /// </summary>
    public IEnumerable<ConnectiveObject> FindImmediateOutputs(ConnectiveObject obj)
    {
      foreach (var id in obj.Out)
        if (Find(id, out var n))
          yield return n!;
    }

    /// <summary>
    /// Finds all input objects. This finds objects *we* have analyzed and have stored
    /// in the connectivity graph --> it might not discover some objects not currently
    /// being analyzed. ie date flow.
    /// </summary>
    public IEnumerable<ConnectiveObject> FindAllInputs(Guid id)
    {
      if (Find(id, out var obj))
        return FindAllInputs(obj!);
      return Array.Empty<ConnectiveObject>();
    }
    /// <summary>
    /// Finds all input objects. This finds objects *we* have analyzed and have stored
    /// in the connectivity graph --> it might not discover some objects not currently
    /// being analyzed. ie date flow.
    /// </summary>
    public IEnumerable<ConnectiveObject> FindAllInputs(ConnectiveObject obj)
    {
      // Breadth-first search over In ids. Ids with no node are marked visited but not expanded, so
      // the search stops at objects outside the graph. The start node itself is never yielded,
      // even if a cycle leads back to it.
      var visited = new HashSet<Guid>();
      var queue = new Queue<Guid>();
      queue.Enqueue(obj.Id);
      while (queue.Count > 0)
      {
        var id = queue.Dequeue();
        if (visited.Add(id))
        {
          // We find our analyzed nodes and pass their inputs on.
          if (Find(id, out var node))
          {
            if (node!.Id != obj.Id)
              yield return node;

            foreach (var nextId in node!.In)
              queue.Enqueue(nextId);
          }
        }
      }
    }

    /// <summary>
    /// Finds all output objects. This only returns true
    /// for objects *we* have analyzed and have stored in the 
    /// connectivity graph.
    /// </summary>
    public IEnumerable<ConnectiveObject> FindAllOutputs(Guid id)
    {
      if (Find(id, out var obj))
        return FindAllOutputs(obj!);
      return Array.Empty<ConnectiveObject>();
    }

    /// <summary>
    /// Finds all output objects. This only returns true
    /// for objects *we* have analyzed and have stored in the 
    /// connectivity graph.
    /// </summary>
    public IEnumerable<ConnectiveObject> FindAllOutputs(ConnectiveObject obj)
    {
      var visited = new HashSet<Guid>();
      var queue = new Queue<Guid>();
      queue.Enqueue(obj.Id);
      while (queue.Count > 0)
      {
        var id = queue.Dequeue();
        if (visited.Add(id))
        {
          // We find our analyzed nodes and pass their output on.
          if (Find(id, out var node))
          {
            if (node!.Id != obj.Id)
              yield return node;

            foreach (var nextId in node!.Out)
              queue.Enqueue(nextId);
          }
        }
      }
    }

    private ConnectiveObject? FindFirstInput(ConnectiveObject initial, Func<ConnectiveObject, bool> predicate)
    {
      foreach (var obj in FindAllInputs(initial))
        if (predicate(obj))
          return obj;
      return null;
    }

    private ConnectiveObject? FindFirstOutput(ConnectiveObject initial, Func<ConnectiveObject, bool> predicate)
    {
      foreach (var obj in FindAllOutputs(initial))
        if (predicate(obj))
          return obj;
      return null;
    }

    /// <summary>
    /// Finds all the connections between two nodes. This method
    /// traverses the graph in a BFS stack manner. Each queued
    /// path represents the crumb trail of that somewhat.
    /// </summary>
    public IEnumerable<ConnectiveObject[]> FindConnections(Guid upstream, Guid downstream)
    {
      if (Find(upstream, out var upObj) && Find(downstream, out var dwObj))
        return FindConnections(upObj!, dwObj!);
      return Array.Empty<ConnectiveObject[]>();
    }

    /// <summary>
    /// Finds all the connections between two nodes. This method
    /// traverses the graph in a BFS stack manner. Each queued
    /// path represents the crumb trail of that somewhat.
    /// </summary>
    public IEnumerable<ConnectiveObject[]> FindConnections(ConnectiveObject upstream, ConnectiveObject downstream)
    {
      // Each queued entry is the full path from upstream, with the newest node on top; ToArray
      // therefore returns paths ordered from downstream back to upstream. A path never revisits a
      // node it already holds, so every distinct path without repeated nodes is enumerated.
      var queue = new Queue<ImmutableStack<ConnectiveObject>>();
      queue.Enqueue(ImmutableStack.Create(upstream));
      while (queue.Count > 0)
      {
        var path = queue.Dequeue();
        var current = path.Peek();
        foreach (var id in current.Out)
        {
          if (Find(id, out var next))
          {
            var newPath = path.Push(next!);
            // Once downstream is reached the path is not extended further, so paths that pass
            // through downstream and return to it are not reported.
            if (next!.Id == downstream.Id)
              yield return newPath.ToArray();
            else if (!path.Any(p => p.Id == next!.Id)) queue.Enqueue(newPath);
          }
        }
      }
    }

    /// <summary>
    /// Determines the <see cref="GraphTopology"/> of a set of ids.
    /// </summary>
    public GraphTopology SubsetTopology(IEnumerable<Guid> ids)
    {
      var inner = new HashSet<Guid>(ids);
      if (inner.Count == 0) return GraphTopology.Empty;
      // A single id counts as Singleton only if it is a known node. An unknown id gives Empty.
      if (inner.Count == 1)
      {
        if (Find(inner.First(), out _))
          return GraphTopology.Singleton;
        return GraphTopology.Empty;
      }

      // Convex is tested first, so a set that is both convex and disconnected is reported as
      // Convex.
      if (IsConvex(inner)) return GraphTopology.Convex;
      if (IsDisjoint(inner)) return GraphTopology.Disjoint;
      return GraphTopology.Concave;
    }

    /// <summary>
    /// Determines the <see cref="GraphTopology"/> of a set of objects.
    /// </summary>
    public GraphTopology SubsetTopology(IEnumerable<IDocumentObject> objects)
    {
      var ids = new List<Guid>();
      foreach (var obj in objects) ids.Add(obj.FoundingObject.InstanceId);
      ids.Sort();
      // Sorting puts duplicate ids next to each other so one backward pass removes them. A set
      // would remove them anyway; this only keeps the list short.
      for (int i = ids.Count - 1; i > 0; i--)
        if (ids[i] == ids[i - 1])
          ids.RemoveAt(i); // Discard dupes since Distinct allocs unnecesarily
      return SubsetTopology(ids);
    }

    private bool IsDisjoint(HashSet<Guid> inner)
    {
      var start = inner.First();
      var queue = new Queue<Guid>();
      var visited = new HashSet<Guid>();

      queue.Enqueue(start);
      visited.Add(start);

      while (queue.Count > 0)
      {
        var id = queue.Dequeue();
        if (Find(id, out var obj))
        {
          // We only want to look at links the connectivity graph
          // can see. ie, only document objects should come back.
          foreach (var input in FindImmediateInputs(obj!))
            if (inner.Contains(input.Id) && visited.Add(input.Id))
              queue.Enqueue(input.Id);
          foreach (var output in FindImmediateOutputs(obj!))
            if (inner.Contains(output.Id) && visited.Add(output.Id))
              queue.Enqueue(output.Id);
        }
      }

      // If some members could not be reached through links inside the set, the set is disjoint.
      // Unknown ids are never reached, so they also make the set disjoint.
      return visited.Count != inner.Count;
    }

    private bool IsConvex(HashSet<Guid> inner)
    {
      foreach (var id in inner)
      {
        if (Find(id, out var obj))
        {
          // The set is not convex if a path leaves the set and later comes back into it, in either
          // direction. FindFirstOutput searches all downstream nodes, not only the immediate ones.
          foreach (var upstream in FindAllOutputs(obj!))
          {
            if (!inner.Contains(upstream.Id) && FindFirstOutput(upstream, o => inner.Contains(o.Id)) != null)
              return false;
          }

          var downstream = FindFirstInput(obj!, o => !inner.Contains(o.Id));
          if (downstream != null)
          {
            downstream = FindFirstInput(downstream!, o => inner.Contains(o.Id));
            if (downstream != null)
              return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Determines if the ids represent a linear path.
    /// This extends properly through and filters groups.
    /// </summary>
    /// <param name="ids">The ids to check.</param>
    /// <param name="first">The leading node or null if not linear.</param>
    /// <param name="last">The trailing node or null if not linear.</param>
    /// <returns>True if the inputs constitute a lienar path; False otherwise.</returns>
    public bool IsLinear(IEnumerable<Guid> ids, out ConnectiveObject? first, out ConnectiveObject? last)
    {
      List<Guid> failures = new List<Guid>();
      // FindNodes runs lazily, so it is enumerated here to fill in failures before the check.
      var objs = FindNodes(ids, failures).ToArray();
      if (failures.Count > 0)
      {
        first = null;
        last = null;
        return false;
      }
      return IsLinear(objs, out first, out last);
    }

    /// <summary>
    /// Determines if the objects represent a linear path.
    /// This extends properly through and filters groups.
    /// </summary>
    /// <param name="objects">The objects to check.</param>
    /// <param name="leading">The leading node or null if not linear.</param>
    /// <param name="trailing">The trailing node or null if not linear.</param>
    /// <returns>True if the inputs constitute a lienar path; False otherwise.</returns>
    public bool IsLinear(IEnumerable<ConnectiveObject> objects, out ConnectiveObject? leading, out ConnectiveObject? trailing)
    {
      leading = null;
      trailing = null;

      var all = objects.ToArray();
      var inner = new HashSet<Guid>(all.Length);
      foreach (var obj in all) inner.Add(obj.Id);

      // If this is a group, we must filter it out and test its members.
      for (int i = all.Length - 1; i >= 0; i--)
      {
        // A group is accepted only if all of its contents are in the set and it has no connections
        // of its own. It is then dropped, and its members are checked as ordinary nodes.
        if (all[i] is ConnectiveGroup group)
        {
          foreach (var item in group.Contents)
            if (!inner.Contains(item))
              return false; // Group is not contained in the set.
          if (group.In.Any())
            return false; // Group has incoming connections to outside the set.
          if (group.Out.Any())
            return false; // Group has outgoing connections to outside the set.

          all = all.RemoveAt(i);
        }
      }

      // Nothing left to form a path from.
      if (all.Length == 0)
        return false;

      // Causal sort makes position i the predecessor of position i + 1, so the check below only
      // has to compare neighbours.
      all = SortCausally(all);
      // One object is a special case.
      if (all.Length == 1)
      {
        leading = all[0];
        trailing = leading;
        return true;
      }

      leading = all[0];
      trailing = all.Last();

      // We'll just manually check to see if there are any 
      // inputs outside of the range of objects we have
      // and if any output from or into them is within
      // the range of the set itself.
      for (int i = 0; i < all.Length; i++)
      {
        var current = all[i];
        if (i > 0)
        {
          // Every input of a node after the first must be its direct predecessor, and every output
          // of a node before the last must be its direct successor. The leading node's inputs and
          // the trailing node's outputs are not checked.
          foreach (var input in current.In)
          {
            var iid = all[i - 1].Id;
            if (input != iid) return false;
          }
        }
        if (i < all.Length - 1)
        {
          foreach (var output in current.Out)
          {
            var iid = all[i + 1].Id;
            if (output != iid) return false;
          }
        }
      }

      return leading != null && trailing != null;
    }

    /// <summary>
    /// Sort causally puts the objects in causal order based on connections.
    /// </summary>
    public ConnectiveObject[] SortCausally(ConnectiveObject[] objects)
    {
      int IdIndex(Guid id)
      {
        for (int i = 0; i < objects.Length; i++)
          if (objects[i].Id == id) return i;
        return -1;
      }

      // depends[i] holds the indices of every object in the array that lies anywhere upstream of
      // object i, not only the direct ones. Objects with no dependencies keep a null entry.
      var depends = new int[objects.Length][];

      var list = new List<int>();
      for (int i = 0; i < objects.Length; i++)
      {
        list.Clear();
        foreach (var input in FindAllInputs(objects[i]))
        {
          var j = IdIndex(input.Id);
          if (j >= 0)
            list.Add(j);
        }
        if (list.Count > 0)
          depends[i] = list.ToArray();
      }

      var sorted = Maths.SortTopological(depends);
      return sorted.Apply(objects);
    }
  }

  /// <summary>
  /// Thrown when a cyclical graph is created.
  /// </summary>
  public sealed class CyclicalGraphException : Exception
  {
    /// <summary>
    /// New <see cref="CyclicalGraphException"/>.
    /// </summary>
    public CyclicalGraphException() : base("A cyclical graph has been detected. The solution will short-circuit.") { }
  }
}
