/*
 * Wraps a separate inner document as a single component. Listen objects flagged as cluster inputs
 * become its inputs, and Shout objects flagged as cluster outputs become its outputs.
 * RepairParameters rebuilds those parameters whenever the inner document changes and tags each one
 * with the ID of its Listen or Shout, and EnsureMaps turns those tags into index-aligned arrays
 * cached under _lock. Solving runs in two steps: BeforeProcess records which inputs expired for
 * the current solution, then Process pushes the input trees into the mapped Listen objects, runs
 * the inner solution to completion and copies the Shout trees to the outputs, or hands the work to
 * a Loop. Clusters whose inner documents share a hash are entangled: they are saved once and
 * edited together. Explode and the edit, undo and looping tools rewire the outer document through
 * undoable action lists.
 */
using GrasshopperIO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Eto.Drawing;
using EtoForms = Eto.Forms;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Documentation;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.SpecialObjects;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// A component whose parameters mirror the cluster Listen and Shout objects of its inner
  /// document. It also acts as the parent of that document, resolving globals through the outer
  /// document, and as a pin cushion that forwards pins to the inner objects.
  /// </summary>
  [IoId("00000000-5b8c-4ffa-b0d9-38e86ca1f51d")]
  [Author("ObleDor")]
  public sealed class Cluster : Component, IDocumentParent, IPinCushion
  {
    /// <remarks/>
    internal static Nomen ClusterNomen =>
      new Nomen
      (
        "Cluster",
        string.Empty,
        "Params",
        "Util",
        0,
        Rank.Hidden
      );
    #region Constructors
    /// <remarks/>
    public Cluster() : base(ClusterNomen)
    {
      // Process drives one shared inner document and the cached input and output maps, so this
      // component is solved on a single thread.
      Threading = ThreadingState.SingleThreaded;
    }
    /// <remarks/>
    public Cluster(IDocumentObject[] objects, out Guid[][] inputMapping, out Guid[][] outputMapping) : this()
    {
      // Both outs are overwritten further down. ObjectsToDocument throws ArgumentNullException
      // when the selection is null or empty, so nothing after this line runs in that case.
      inputMapping = null;
      outputMapping = null;
      // Reconnect later looks up inner parameters by the instance IDs of the selected outer
      // objects, so the copies placed in this document must carry the same IDs as the originals.
      Document innerDoc = ObjectsToDocument(objects);
      // Cache the instance IDs of all document objects
      HashSet<Guid> hash = objects.AllInstanceIds();
      // Listeners and shouters
      ListenPlusMapping[] listeners = CreateListeners(objects, hash);
      // Each entry stands for one distinct run of outside source IDs. Its Listen is added to the
      // inner document, and then Reconnect swaps that run out of every inner parameter's source
      // list for the Listen.
      if (!listeners.IsNullOrEmpty())
      {
        foreach (ListenPlusMapping x in listeners)
        {
          innerDoc.Objects.Add(x.Object);
          x.Reconnect(innerDoc);
        }
      }
      // Mirror of the listener step for outgoing links: each distinct run of outside recipients
      // gets a Shout that the inner parameters feed instead.
      ShoutPlusMapping[] shouts = CreateShouters(objects, hash);
      if (!shouts.IsNullOrEmpty())
      {
        foreach (ShoutPlusMapping x in shouts)
        {
          innerDoc.Objects.Add(x.Object);
          x.Reconnect(innerDoc);
        }
      }
      // Assign inner document
      InnerDocument = innerDoc;
      // Build maps
      inputMapping = new Guid[Parameters.InputCount][];
      // Assigning InnerDocument above ran RepairParameters, which made one outer input per flagged
      // Listen and stored the Listen's ID under MapKey. The loop matches that ID back to a
      // listener to learn which inner parameters the input feeds. For example, if input 0 holds
      // Listen A's ID and A was wired to inner parameters P and Q, inputMapping[0] is {P, Q}. An
      // input with no match gets an empty array, not null.
      for (int i = 0; i < Parameters.InputCount; i++)
      {
        Guid key = Parameters.Input(i).CustomValues.Get(MapKey, Guid.Empty);
        Guid[] ids = null;
        foreach (ListenPlusMapping x in listeners)
        {
          if (key == x.Object.InstanceId)
          {
            ids = x.InnerIds.ToArray();
            break;
          }
        }
        inputMapping[i] = ids ?? Array.Empty<Guid>();
      }
      // Same matching for outputs, using the Shout objects made by CreateShouters.
      outputMapping = new Guid[Parameters.OutputCount][];
      for (int i = 0; i < Parameters.OutputCount; i++)
      {
        Guid key = Parameters.Output(i).CustomValues.Get(MapKey, Guid.Empty);
        Guid[] ids = null;
        foreach (ShoutPlusMapping x in shouts)
        {
          if (key == x.Object.InstanceId)
          {
            ids = x.InnerIds.ToArray();
            break;
          }
        }
        outputMapping[i] = ids ?? Array.Empty<Guid>();
      }
    }
    /// <remarks/>
    public Cluster(IReader reader) : base(reader)
    {
      Threading = ThreadingState.SingleThreaded;

      // The backing field is read directly so that loading does not run the LoopSolution setter,
      // which would write CustomValues and expire the component.
      _loop = CustomValues.Get(nameof(LoopSolution), false);

      // Store writes the document body only once per hash, so a file may hold only the hash for
      // this cluster. In that case FindEarlierDocument fetches the body written by an earlier
      // cluster with the same hash. If neither is found, the InnerDocument getter later supplies
      // an empty inactive document.
      IReader innerReader = reader.FindReader("InnerDocument");
      if (innerReader != null)
      {
        InnerDocument = new Document(innerReader) { State = DocumentState.Inactive };
      }
      else if (reader.HasItem(InnerDocumentHash))
      {
        Guid documentHash = reader.Guid128(InnerDocumentHash);
        innerReader = FindEarlierDocument(reader, documentHash);
        if (innerReader != null)
        {
          InnerDocument = new Document(innerReader) { State = DocumentState.Inactive };
        }
      }
      // Builds the input and output parameters to match the loaded inner document, clears the
      // cached maps and forces tree access before the component is used.
      RepairParameters();
      UpdateIcon();
      // Read straight into the field for the same reason as _loop: the setter would write the
      // value back to CustomValues.
      _relayMessages = CustomValues.Get(nameof(RelayMessages), false);
    }
    /// <remarks/>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // Entangled clusters have equal hashes, so only the first of them to be stored writes the
      // full document.
      Guid innerHash = InnerDocument.Hash;
      // The hash of this cluster is written only after this check, so its own node can never match
      // itself. Writers that are not database nodes always get the full document.
      if (!DocumentAlreadyExists(writer, innerHash))
      {
        // Undo is included, so the inner history that ClusterPositionUndoAction moves through by
        // node ID is kept with the document.
        FileContents flags = FileContents.Objects | FileContents.Undo | FileContents.Plugins | FileContents.CustomValues | FileContents.NamedViews | FileContents.Projection;
        InnerDocument.Store(writer.CreateWriter("InnerDocument"), flags);
      }
      // Always written, even when the body was skipped, because the reading constructor uses it to
      // find the shared body.
      writer.Guid128(InnerDocumentHash, innerHash);
    }

    /// <summary>
    /// Key under which each cluster's object node stores its inner document hash, both in files and
    /// in DocumentAlreadyExists and FindEarlierDocument.
    /// </summary>
    const string InnerDocumentHash = "InnerDocumentHash";

    /// <summary>
    /// Searches every "Objects" ancestor of the writer and checks each child labelled "blob". A
    /// match is a blob whose "obj" node already stores the same hash.
    /// </summary>
    private static bool DocumentAlreadyExists(IWriter writer, Guid documentHash)
    {
      if (writer is GrasshopperIO.DataBase.Node node)
      {
        foreach (GrasshopperIO.DataBase.Node parent in node.FindParents("Objects"))
        {
          foreach (GrasshopperIO.DataBase.Node blob in parent.Nodes)
          {
            if (blob.Name.Label == "blob")
            {
              GrasshopperIO.DataBase.Node objNode = blob.FindNode("obj");
              if (objNode != null && objNode.HasItem(InnerDocumentHash) && objNode.Guid128(InnerDocumentHash) == documentHash)
              {
                return true;
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Walks the same structure as DocumentAlreadyExists. A node that stores the hash but has no
    /// "InnerDocument" child was itself deduplicated, so it is skipped and the search goes on.
    /// Returns null when the reader is not a database node or nothing matches.
    /// </summary>
    private static IReader FindEarlierDocument(IReader reader, Guid documentHash)
    {
      if (reader is GrasshopperIO.DataBase.Node node)
      {
        foreach (GrasshopperIO.DataBase.Node parent in node.FindParents("Objects"))
        {
          foreach (GrasshopperIO.DataBase.Node blob in parent.Nodes)
          {
            if (blob.Name.Label == "blob")
            {
              GrasshopperIO.DataBase.Node objNode = blob.FindNode("obj");
              if (objNode != null && objNode.HasItem(InnerDocumentHash) && objNode.Guid128(InnerDocumentHash) == documentHash)
              {
                GrasshopperIO.DataBase.Node foundInnerDoc = objNode.FindNode("InnerDocument");
                if (foundInnerDoc != null)
                {
                  return foundInnerDoc;
                }
              }
            }
          }
        }
      }
      return null;
    }
    #endregion

    #region Attributes
    /// <remarks/>
    protected override IAttributes CreateAttributes()
    {
      return new ClusterAttributes(this);
    }
    #endregion

    #region Static Helpers
    /// <remarks/>
    static readonly IIcon
      _iconCluster = AbstractIcon.FromName("Cluster"),
      _iconLooping = AbstractIcon.FromName("LoopSolution");
    #endregion

    /// <remarks/>
    private readonly object _lock = new object();
    /// <summary>
    /// Instance IDs of inner objects that resolved a global through this cluster. ResolveGlobal
    /// adds them and BeforeProcess drains them, so those objects solve again with the cluster. The
    /// same ID may be added several times; each copy just expires the object again.
    /// </summary>
    private readonly ConcurrentBag<Guid> _globalCallers = new ConcurrentBag<Guid>();
    #region Extensions
    /// <summary>
    /// Copies the selection into a new inactive document. The objects are stored to a dataset and
    /// read back as a plain object list, and each copy is laid out again before use.
    /// </summary>
    static Document ObjectsToDocument(IDocumentObject[] objects)
    {
      if (objects.IsNullOrEmpty())
      {
        throw new ArgumentNullException(nameof(objects));
      }
      Document doc = Document.NewInactiveDocument();
      GrasshopperIO.DataBase.Node dataset = GrasshopperIO.DataBase.Node.Create();
      ObjectList.Store(dataset, objects);
      foreach (IDocumentObject o in ObjectList.ReadPureObjectList(dataset))
      {
        doc.Objects.Add(o);
        o.Attributes.Layout(Shape.Default);
      }
      return doc;
    }

    #region Creating Clusters
    /// <summary>
    /// Listen side of a mapping: the Listen stands in for the outside sources of every inner
    /// parameter that shared the same run of source IDs.
    /// </summary>
    sealed class ListenPlusMapping : ObjectPlusMapping<Listen>
    {
      public ListenPlusMapping(Listen listen, List<Guid> outer) : base(listen, outer)
      {
      }

      public override void Reconnect(Document doc)
      {
        // The product is zero when either list is empty, and then there is nothing to rewire.
        if (InnerIds.Count * OuterIds.Count == 0)
        {
          return;
        }
        Guid[] outerPattern = OuterIds.ToArray();
        foreach (Guid id in InnerIds)
        {
          IParameter p = doc.Objects.FindParameter(id);
          if (p != null)
          {
            // The outside run that keyed this mapping is handed to ReplacePattern together with
            // the Listen's ID, and the result replaces the parameter's source list.
            Guid[] inputs = p.Inputs.ToArray().ReplacePattern(outerPattern, Object.InstanceId);
            p.Inputs.Mimic(inputs);
          }
        }
        // The Listen's own recipient list is set to the same inner parameters, so the link is
        // recorded at both ends.
        Object.Outputs.Mimic(InnerIds.ToArray());
      }
    }
    /// <summary>
    /// Shout side of a mapping: the Shout stands in for the outside recipients that shared one run
    /// of recipient IDs, and the inner parameters feed it.
    /// </summary>
    sealed class ShoutPlusMapping : ObjectPlusMapping<Shout>
    {
      public ShoutPlusMapping(Shout shout, List<Guid> outer) : base(shout, outer)
      {
      }

      public override void Reconnect(Document doc)
      {
        if (InnerIds.Count * OuterIds.Count == 0)
        {
          return;
        }
        Guid[] outerPattern = OuterIds.ToArray();
        foreach (Guid id in InnerIds)
        {
          IParameter p = doc.Objects.FindParameter(id);
          if (p != null)
          {
            Guid[] outputs = p.Outputs.ToArray().ReplacePattern(outerPattern, Object.InstanceId);
            p.Outputs.Mimic(outputs);
          }
        }
        // The Shout takes its inputs from the inner parameters whose output lists were just
        // rewritten.
        Object.Inputs.Mimic(InnerIds.ToArray());
      }
    }
    /// <summary>
    /// OuterIds is the outside run that keys the mapping. InnerIds collects every inner parameter
    /// that had that run, in visiting order. InnerAnchor sets where the new Listen or Shout is
    /// placed.
    /// </summary>
    abstract class ObjectPlusMapping<T>
    {
      public abstract void Reconnect(Document doc);

      public ObjectPlusMapping(T obj, List<Guid> outer)
      {
        Object = obj;
        OuterIds = outer;
        InnerIds = new List<Guid>();
        InnerNames = new List<string>();
      }

      public T Object { get; }

      public List<Guid> OuterIds { get; }
      public List<Guid> InnerIds { get; }
      public List<string> InnerNames { get; }
      /// <summary>
      /// Each display name is kept once, no matter how many parameters carry it.
      /// </summary>
      public void AddName(string name)
      {
        if (!InnerNames.Contains(name))
        {
          InnerNames.Add(name);
        }
      }

      /// <summary>
      /// Positive infinity marks "no anchor yet", so the getter returns PointF.Empty until the
      /// first assignment.
      /// </summary>
      private PointF _anchor = new PointF(float.PositiveInfinity, float.PositiveInfinity);
      public PointF InnerAnchor
      {
        get
        {
          if (float.IsInfinity(_anchor.X))
          {
            return PointF.Empty;
          }
          return _anchor;
        }
        set
        {
          if (float.IsInfinity(_anchor.X))
          {
            _anchor = value;
          }
          else
          {
            // After the first value, a Listen keeps the leftmost point (smallest X) and a Shout
            // keeps the rightmost. Only X is compared, and Y comes from whichever point wins. For
            // example, Listen anchors at X 300 and then 250 leave 250.
            if (typeof(T).IsAssignableFrom(typeof(Listen)))
            {
              if (value.X < _anchor.X)
              {
                _anchor = value;
              }
            }
            else if (value.X > _anchor.X)
            {
              _anchor = value;
            }
          }
        }
      }
    }
    /// <summary>
    /// Two runs are equal only when they hold the same IDs in the same order. The hash uses just
    /// the first ID, so runs that start alike share a bucket and are told apart by Equals. An empty
    /// list hashes to 0.
    /// </summary>
    sealed class GuidListEqualityComparer : IEqualityComparer<List<Guid>>
    {
      public bool Equals(List<Guid> x, List<Guid> y)
      {
        return x.Count == y.Count && x.SequenceEqual(y);
      }

      public int GetHashCode(List<Guid> obj)
      {
        if (obj.Count == 0)
        {
          return 0;
        }
        return obj[0].GetHashCode();
      }
    }

    /// <summary>
    /// Visits every parameter in the selection, including parameters owned by selected components
    /// through EntireFamily. Each run of outside sources is grouped, and parameters with an
    /// identical run share one ListenPlusMapping.
    /// </summary>
    static ListenPlusMapping[] CreateListeners(IDocumentObject[] objects, HashSet<Guid> hash)
    {
      // Determine all combinations of external links and their destination parameters.
      Dictionary<List<Guid>, ListenPlusMapping> sequences = new Dictionary<List<Guid>, ListenPlusMapping>(new GuidListEqualityComparer());
      foreach (IDocumentObject o in objects)
      {
        foreach (IDocumentObject f in o.EntireFamily)
        {
          if (f is IParameter param)
          {
            foreach (List<Guid> ids in ExternalSequences(param.Inputs.Forwards, hash))
            {
              if (!sequences.TryGetValue(ids, out ListenPlusMapping listenPlus))
              {
                listenPlus = new ListenPlusMapping(new Listen(), ids);
                sequences.Add(ids, listenPlus);
              }
              // A parameter joins the mapping once for every time the run appears in its source
              // list.
              listenPlus.InnerIds.Add(param.InstanceId);
              listenPlus.AddName(param.DisplayName);
              if (param.Attributes is IParameterAttributes paramAtts)
              {
                listenPlus.InnerAnchor = paramAtts.Inlet;
              }
            }
          }
        }
      }
      // Create the actual objects!
      ListenPlusMapping[] results = sequences.Values.ToArray();
      foreach (ListenPlusMapping x in results)
      {
        x.Object.ClusterInput = true;
        // The Listen sits 200 units left of its anchor. For example, an anchor at (300, 120) gives
        // a pivot of (100, 120). If no parameter had IParameterAttributes, the anchor is Empty and
        // the pivot lands at (-200, 0).
        x.Object.Attributes.Pivot = x.InnerAnchor.Move(-200, 0);
      }
      return results;
    }
    /// <summary>
    /// Mirror of CreateListeners over recipient lists. Grouping by identical runs makes one Shout
    /// per distinct set of outside recipients.
    /// </summary>
    static ShoutPlusMapping[] CreateShouters(IDocumentObject[] objects, HashSet<Guid> hash)
    {
      // Determine all combinations of external links and their destination parameters.
      Dictionary<List<Guid>, ShoutPlusMapping> sequences = new Dictionary<List<Guid>, ShoutPlusMapping>(new GuidListEqualityComparer());
      foreach (IDocumentObject o in objects)
      {
        foreach (IDocumentObject f in o.EntireFamily)
        {
          if (f is IParameter param)
          {
            foreach (List<Guid> ids in ExternalSequences(param.Outputs.Forwards, hash))
            {
              if (!sequences.TryGetValue(ids, out ShoutPlusMapping shoutPlus))
              {
                shoutPlus = new ShoutPlusMapping(new Shout(), ids);
                sequences.Add(ids, shoutPlus);
              }
              shoutPlus.InnerIds.Add(param.InstanceId);
              shoutPlus.AddName(param.DisplayName);
              if (param.Attributes is IParameterAttributes paramAtts)
              {
                shoutPlus.InnerAnchor = paramAtts.Inlet;
              }
            }
          }
        }
      }
      // Create the actual objects!
      ShoutPlusMapping[] results = sequences.Values.ToArray();
      foreach (ShoutPlusMapping x in results)
      {
        x.Object.ClusterOutput = true;
        // The Shout sits 100 units right of the rightmost anchor, which here is taken from each
        // parameter's Inlet.
        x.Object.Attributes.Pivot = x.InnerAnchor.Move(100, 0);
      }
      return results;
    }
    /// <summary>
    /// Splits an ID list into maximal runs of consecutive IDs that are not in the selection. Any
    /// selected ID ends the current run. For example, [E1, E2, I1, E3], where only I1 is selected,
    /// yields [E1, E2] and then [E3]. An empty list yields nothing, and each yielded list is new.
    /// </summary>
    static IEnumerable<List<Guid>> ExternalSequences(IEnumerable<Guid> ids, HashSet<Guid> hash)
    {
      List<Guid> list = null;
      foreach (var x in ids)
      {
        bool internalConnection = hash.Contains(x);
        if (internalConnection)
        {
          if (list != null)
          {
            yield return list;
            list = null;
          }
        }
        else if (list == null)
        {
          list = new List<Guid> { x };
        }
        else
        {
          list.Add(x);
        }
      }
      if (list != null)
      {
        yield return list;
      }
    }
    #endregion

    /// <summary>
    /// The LoopSolution setter does not touch the icon, so every place that changes looping calls
    /// this afterwards.
    /// </summary>
    private void UpdateIcon()
    {
      if (LoopSolution)
      {
        ModifyIcon(_iconLooping, false);
      }
      else
      {
        ModifyIcon(_iconCluster, false);
      }
    }
    #endregion

    #region Clustering
    bool _relayMessages;
    /// <remarks/>
    public bool RelayMessages
    {
      get
      {
        return _relayMessages;
      }
      set
      {
        if (value != _relayMessages)
        {
          _relayMessages = value;
          // The value is mirrored into CustomValues under its property name. That is the key the
          // reading constructor loads and the one ToggleRelay passes to CustomValueAction.
          CustomValues.Set(nameof(RelayMessages), value);
        }
      }
    }
    /// <summary>
    /// Backing store for InnerDocument. Stays null until first accessed or assigned.
    /// </summary>
    Document _innerDocument;
    /// <remarks/>
    public Document InnerDocument
    {
      // Never returns null: the first read creates an inactive document and keeps it.
      get
      {
        Document doc = _innerDocument;
        if (doc == null)
        {
          doc = Document.NewInactiveDocument();
          _innerDocument = doc;
        }
        return doc;
      }
      set
      {
        // Re-assigning the same instance is ignored, so it does not rebuild parameters or expire.
        if (_innerDocument == value) { return; }
        if (value != null)
        {
          value.State = DocumentState.Inactive;
        }
        else
        {
          // Null is replaced with an inert document, so the cluster always has a document to
          // inspect.
          value = Document.NewInertDocument();
        }
        // The old document is stopped and detached before the swap, so it no longer solves or
        // reports to this cluster.
        if (_innerDocument != null)
        {
          _innerDocument.Solution.Stop();
          _innerDocument.Parent = null;
          _innerDocument.State = DocumentState.Inactive;
        }
        // The naming repair must run before RepairParameters, because RepairParameters only turns
        // flagged Listen and Shout objects into parameters.
        TryRepairOldStyleDocument(value);
        value.Parent = this;
        _innerDocument = value;
        RepairParameters();
        Expire();
      }
    }
    // Sneaky function to update listen/shout naming convention from old system to new
    private static void TryRepairOldStyleDocument(Document doc)
    {
      foreach (IDocumentObject obj in doc.Objects.ActiveObjects)
      {
        if (obj is Listen listen)
        {
          if (listen.ClusterInput || listen.ClusterIndex)
          {
            return;
          }
        }
        else if (obj is Shout shout)
        {
          if (shout.ClusterOutput)
          {
            return;
          }
        }
      }
      foreach (IDocumentObject obj in doc.Objects.ActiveObjects)
      {
        if (obj is Listen { UserName: string l } listen && l.StartsWith("In:"))
        {
          listen.ClusterInput = true;
        }
      }
      foreach (IDocumentObject obj in doc.Objects.ActiveObjects)
      {
        if (obj is Shout { UserName: string s } shout && s.StartsWith("Out:"))
        {
          shout.ClusterOutput = true;
        }
      }
    }
    /// <summary>
    /// Cached union of supported pins. RepairParameters sets it to null so it is rebuilt after the
    /// inner document changes.
    /// </summary>
    Guid[] _supportedPins;
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        Guid[] pins = _supportedPins;
        if (pins == null)
        {
          // LoopRepeatPin is always offered. Inner pin cushions add their supported pins, except
          // pins they have already pinned themselves. The HashSet removes duplicates across inner
          // objects.
          HashSet<Guid> set = new HashSet<Guid>
          {
            LoopRepeatPin.Id
          };
          foreach (IDocumentObject obj in InnerDocument.Objects.ActiveObjects)
          {
            if (obj is IPinCushion sub)
            {
              foreach (Guid pin in sub.SupportedPins)
              {
                if (!sub.Pins.IsPinned(pin, out _))
                {
                  set.Add(pin);
                }
              }
            }
          }
          pins = set.ToArrayUnsafe();
          _supportedPins = pins;
        }
        return pins;
      }
    }
    /// <remarks/>
    public void ExpireDueToPin(Guid pinTypeId)
    {
      Document inner = InnerDocument;
      if (inner == null)
      {
        return;
      }
      bool any = false;
      foreach (IDocumentObject obj in inner.Objects.ActiveObjects)
      {
        if (obj is IPinCushion sub)
        {
          foreach (Guid pin in sub.SupportedPins)
          {
            if (pin == pinTypeId && !sub.Pins.IsPinned(pinTypeId, out _))
            {
              if (obj is GroupObject group)
              {
                group.ExpireDueToPin(pinTypeId);
              }
              else if (obj is Cluster cluster)
              {
                cluster.ExpireDueToPin(pinTypeId);
              }
              else
              {
                obj.Expire();
              }
              any = true;
            }
          }
        }
      }
      if (any)
      {
        Expire();
      }
    }
    #endregion

    #region Disentangle
    /// <summary>
    /// Custom-value key in the inner document. Disentangle stores a new random Guid under it, so
    /// that document no longer matches the ones it was entangled with.
    /// </summary>
    const string QuantumState = "QuantumState";
    /// <remarks/>
    public IEnumerable<Cluster> EntangledClusters
    {
      // Yields this cluster and every other cluster in the outer document whose inner document
      // hash equals this one, in forward document order. If this cluster is not found in that
      // walk, for example because it has no document yet, it is yielded last. Each cluster appears
      // once.
      get
      {
        bool doneThis = false;
        Document doc = Document;
        if (doc != null)
        {
          Guid id = InnerDocument.Hash;
          foreach (IDocumentObject obj in doc.Objects.Forwards)
          {
            if (obj is Cluster cluster)
            {
              if (cluster == this)
              {
                doneThis = true;
                yield return cluster;
              }
              else if (cluster.InnerDocument.Hash == id)
              {
                yield return cluster;
              }
            }
          }
        }
        // Paranoia check in case this function is called before the cluster is added to a document.
        if (!doneThis)
        {
          yield return this;
        }
      }
    }
    /// <remarks/>
    public void Disentangle(ActionList actions = null)
    {
      // The action is built before the new Guid is written, so it captures the previous
      // QuantumState (Guid.Empty when none) and undo can swap back to it. With a caller-supplied
      // list, no record is added here and the caller commits it.
      var random = new ClusterEntanglementAction(this);
      InnerDocument.CustomValues.Set(QuantumState, Guid.NewGuid());
      if (actions == null)
      {
        AddUndoRecord(new VerbNoun("Disentangle", "Cluster"), random);
      }
      else
      {
        actions.Add(random);
      }
    }
    #endregion

    #region Edit Inner Document
    /// <remarks/>
    public bool EditInnerDocument()
    {
      // Edits a copy, so the live inner document is untouched until the editor accepts. Returns
      // false when BeginInnerDocumentEdit declines.
      Document duplicate = IO.Duplicate(InnerDocument);
      return BeginInnerDocumentEdit(duplicate) != null;
    }

    /// <summary>
    /// Parent given to the copy while it is open in the editor, so globals inside the edit session
    /// still resolve through the owning cluster.
    /// </summary>
    internal class ClusterInnerDocumentParent : IDocumentParent
    {
      public readonly Cluster _cluster;
      public readonly Document _document;
      public ClusterInnerDocumentParent(Cluster cluster)
      {
        this._cluster = cluster;
        this._document = cluster.InnerDocument;
      }

      public IDocumentObject ParentObject => _cluster;

      public ITree ResolveGlobal(string search, IDocumentObject caller, Solution solution)
      {
        // A Listen mapped to outer input i returns that input's current data tree, so the editor
        // shows live incoming data. This returns null when the input has no state or data yet. Any
        // other caller falls back to the cluster's normal global lookup.
        _cluster.EnsureMaps(out Listen[] mapIn, out _);
        if (caller is Listen callerListen && !mapIn.IsNullOrEmpty())
        {
          for (int i = 0; i < mapIn.Length; i++)
          {
            if (callerListen.InstanceId == mapIn[i].InstanceId)
            {
              return _cluster.Parameters.Input(i).State?.Data?.Tree();
            }
          }
        }
        return ((IDocumentParent)_cluster).ResolveGlobal(search, caller, solution);
      }
    }
    /// <summary>
    /// Returns null and changes nothing when there is no copy, no editor, or the editor's current
    /// document is not the one holding this cluster. Otherwise it pushes the copy onto the editor
    /// stack and registers what happens on accept and on reject.
    /// </summary>
    internal Document BeginInnerDocumentEdit(Document duplicate)
    {
      if (duplicate == null)
      {
        return null;
      }
      Editor ed = Editor.Instance;
      if (ed == null)
      {
        return null;
      }
      // Avoid editing inside a cluster while editing another cluster.
      if (ed.Documents.Current != Document)
      {
        return null;
      }
      duplicate.Parent = new ClusterInnerDocumentParent(this);
      ed.Documents.Push(duplicate, Document);
      // Runs only when the copy that comes back was actually modified. Every entangled cluster
      // receives the edited content, and all changes share one "Modify Cluster" undo record.
      ed.Documents.RegisterAcceptHandler(duplicate, (Document accepted) =>
      {
        if (accepted.Modified && duplicate == accepted)
        {
          ActionList actions = new ActionList();
          foreach (Cluster cluster in EntangledClusters)
          {
            // The first cluster enumerated takes the accepted document itself, and each later one
            // gets a fresh duplicate. The InnerDocument setter makes its cluster the document's
            // parent, so no two clusters may share one Document instance. For example, with
            // clusters A, B and C, A gets the accepted copy, B a duplicate of it, and C a
            // duplicate of B's.
            if (actions.Count > 0)
            {
              accepted = IO.Duplicate(accepted);
            }
            // Recorded before the swap, so it holds the inner history position of the document
            // being replaced.
            actions.Add(new ClusterPositionUndoAction(cluster));
            cluster.InnerDocument = accepted;
          }
          Document.Undo.Do(new VerbNoun("Modify", "Cluster"), actions);
        }
        // The autosave file of the edited copy is deleted on accept, whether or not anything
        // changed.
        duplicate.File.DeleteAutoSaveFile();
      });
      // On reject the copy is thrown away: autosave deleted, state set to inert, and the document
      // closed.
      void Reject(Document rejected)
      {
        rejected.File.DeleteAutoSaveFile();
        rejected.State = DocumentState.Inert;
        rejected.Close();
      }
      ed.Documents.RegisterRejectHandler(duplicate, Reject);
      return duplicate;
    }

    /// <remarks/>
    [IoId("00000000-56c7-4f89-92f0-6c040630db48")]
    public sealed class ClusterEntanglementAction : ObjectAction
    {
      /// <summary>
      /// Snapshots the inner document's QuantumState at construction, or Guid.Empty when the key is
      /// missing.
      /// </summary>
      public ClusterEntanglementAction(Cluster owner) : base(owner.InstanceId, Effects.ExpireLayout)
      {
        Document doc = owner.InnerDocument;
        if (doc == null)
        {
          QState = Guid.Empty;
        }
        else
        {
          QState = doc.CustomValues.Get(QuantumState, Guid.Empty);
        }
      }
      public ClusterEntanglementAction(IReader reader) : base(reader)
      {
        QState = reader.Guid128(QuantumState);
      }
      public override void Store(IWriter writer)
      {
        base.Store(writer);
        writer.Guid128(QuantumState, QState);
      }

      /// <remarks/>
      private Guid QState { get; set; }

      /// <remarks/>
      protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
      {
        // Swaps the stored state with the current one, so the same call serves as both undo and
        // redo. An empty stored value deletes the key instead of writing Guid.Empty. For example,
        // undoing a first Disentangle removes the key and keeps the new Guid for redo.
        if (obj is Cluster cluster)
        {
          doc = cluster.InnerDocument;
          Guid state = doc.CustomValues.Get(QuantumState, Guid.Empty);
          if (QState == Guid.Empty)
          {
            doc.CustomValues.Delete(QuantumState);
          }
          else
          {
            doc.CustomValues.Set(QuantumState, QState);
          }
          QState = state;
        }
        else
        {
          Logger.Add(Level.Error, "ClusterEntanglementAction undo action invoked on something other than a cluster.");
        }
      }
      /// <remarks/>
      protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
      {
        PerformUndoInternal(doc, obj);
      }
    }
    /// <remarks/>
    [IoId("00000000-ddba-41d5-bc7e-5805044b2f3a")]
    public sealed class ClusterDocumentUndoAction : ObjectAction
    {
      /// <summary>
      /// Snapshots the whole inner document as bytes, using an inert empty document when none
      /// exists.
      /// </summary>
      public ClusterDocumentUndoAction(Cluster cluster) : base(cluster.InstanceId, Effects.ExpireSolution)
      {
        Document doc = cluster.InnerDocument ?? Document.NewInertDocument();
        DocumentBytes = IO.WriteStorableToByteArray(doc);
      }
      /// <summary>
      /// Newer records store the bytes directly. Older records hold a Document storable, which is
      /// converted to bytes here, so both kinds behave the same afterwards.
      /// </summary>
      public ClusterDocumentUndoAction(IReader reader) : base(reader)
      {
        // Newer version.
        if (reader.HasItem("DocumentBytes"))
        {
          DocumentBytes = reader.Integer8Array("DocumentBytes");
          return;
        }
        // Backward compatibility.
        Document doc = reader.Storable<Document>("Document") ?? Document.NewInertDocument();
        DocumentBytes = IO.WriteStorableToByteArray(doc);
      }
      public override void Store(IWriter writer)
      {
        base.Store(writer);
        writer.Integer8Array("DocumentBytes", DocumentBytes);
      }

      /// <remarks/>
      private byte[] DocumentBytes { get; set; }

      /// <remarks/>
      protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
      {
        PerformUndoInternal(doc, obj);
      }
      /// <remarks/>
      protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
      {
        if (obj is Cluster cluster)
        {
          // Undo and redo both swap: the stored bytes become the inner document through the
          // setter, which also rebuilds the parameters, and the document it replaced is serialized
          // for the next call.
          var oldDoc = cluster.InnerDocument ?? Document.NewInertDocument();
          if (DocumentBytes != null)
          {
            Document doc2 = IO.ReadStorableFromByteArray<Document>(DocumentBytes);
            cluster.InnerDocument = doc2;
          }
          DocumentBytes = IO.WriteStorableToByteArray(oldDoc);
        }
      }
    }
    /// <remarks/>
    [IoId("00000000-a3a7-419e-8001-99364871d09d")]
    public sealed class ClusterPositionUndoAction : ObjectAction
    {
      /// <summary>
      /// Records the ID of the inner history's latest undo node, or of the root when nothing has
      /// been done yet.
      /// </summary>
      public ClusterPositionUndoAction(Cluster cluster) : base(cluster.InstanceId, Effects.ExpireSolution)
      {
        History history = cluster.InnerDocument.Undo;
        Node node = history.FirstUndo ?? history.Root;
        UndoPosition = node.Id;
      }
      public ClusterPositionUndoAction(IReader reader) : base(reader)
      {
        UndoPosition = reader.Guid128("UndoPosition");
      }
      public override void Store(IWriter writer)
      {
        base.Store(writer);
        writer.Guid128("UndoPosition", UndoPosition);
      }

      /// <remarks/>
      private Guid UndoPosition { get; set; }

      /// <remarks/>
      protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
      {
        PerformUndoInternal(doc, obj);
      }
      /// <remarks/>
      protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
      {
        // Moves the inner history to the recorded node and then stores where it came from, so
        // calling again goes back. Nothing happens when the history is already at that node.
        if (obj is Cluster cluster)
        {
          History history = cluster.InnerDocument.Undo;
          Node node = history.FirstUndo ?? history.Root;
          if (UndoPosition == node.Id)
          {
            return;
          }
          var found = history.Find(UndoPosition);
          if (found == null)
          {
            Logger.Add(Level.Error, $"Cluster '{cluster.InstanceId.ToString(8)}' inner document failed to restore to position '{UndoPosition.ToString(8)}'.");
          }
          else
          {
            // The root or a node whose record is in Undo state is reached by undoing; any other
            // node is reached by redoing.
            if (found.IsRoot || found.Record.State == Grasshopper2.Undo.State.Undo)
            {
              history.Undo(found);
            }
            else
            {
              history.Redo(found);
            }
            // Moving through the history changes the inner objects without going through the
            // InnerDocument setter, so the parameters are rebuilt here.
            cluster.RepairParameters();
          }
          // Updated even when the node was not found, so the next call records the position that
          // was current now.
          UndoPosition = node.Id;
        }
      }
    }
    #endregion

    /// <remarks/>
    public bool Explode()
    {
      // Refuses looping clusters, a cluster not placed in a document, or a missing inner document,
      // and returns false without changing anything.
      if (LoopSolution)
      {
        return false;
      }
      Document outerDoc = Document;
      if (outerDoc == null)
      {
        return false;
      }
      Document innerDoc = InnerDocument;
      if (innerDoc == null)
      {
        return false;
      }
      // Prepare dictionaries of mapped parameters.
      EnsureMaps(out Listen[] mapIn, out Shout[] mapOut);
      // Maps the ID of each cluster input Listen to its outer input parameter, so links into a
      // Listen can be replaced by that input's outside sources. Unmapped slots (null) are skipped.
      Dictionary<Guid, IParameter> inputClusterLookup = new Dictionary<Guid, IParameter>();
      for (int i = 0; mapIn != null && i < mapIn.Length; i++)
      {
        if (mapIn[i] != null)
        {
          inputClusterLookup[mapIn[i].InstanceId] = Parameters.Input(i);
        }
      }
      Dictionary<Guid, IParameter> outputClusterLookup = new Dictionary<Guid, IParameter>();
      for (int i = 0; mapOut != null && i < mapOut.Length; i++)
      {
        if (mapOut[i] != null)
        {
          outputClusterLookup[mapOut[i].InstanceId] = Parameters.Output(i);
        }
      }

      // We need to copy the conenctions of all objects that interact with the cluster.
      var objs = innerDoc.Objects.Forwards.Where((IDocumentObject o) => !IsClusterIoParameterObject(o)).ToArray();
      // Looks up a parameter in the outer document by ID. Returns null for IDs that are missing or
      // are not parameters.
      IParameter HostParam(Guid id) => outerDoc.Objects.Find(id) as IParameter;

      // We need to extract to a pure object list, otherwise duplicating the objects will mangle their connections.
      GrasshopperIO.DataBase.Node dataset = GrasshopperIO.DataBase.Node.Create();
      ObjectList.Store(dataset, objs);
      IDocumentObject[] duplicates = ObjectList.ReadPureObjectList(dataset).ToArray();

      // Scan for encoded input/output connections.
      Dictionary<Guid, Guid[]> fullInputMaps = new Dictionary<Guid, Guid[]>();
      Dictionary<Guid, Guid[]> fullOutputMaps = new Dictionary<Guid, Guid[]>();
      foreach (IDocumentObject dup in duplicates)
      {
        foreach (IDocumentObject child in dup.EntireFamily)
        {
          if (child is IParameter param)
          {
            // Each parameter's original source and recipient lists, still holding inner IDs, are
            // saved and then cleared. They are rebuilt below through Connections.Connect with
            // outer IDs and undo actions.
            fullInputMaps[param.InstanceId] = param.Inputs.ToArray();
            fullOutputMaps[param.InstanceId] = param.Outputs.ToArray();
            param.Inputs.Mimic(Array.Empty<Guid>());
            param.Outputs.Mimic(Array.Empty<Guid>());
          }
        }
      }
      // Reset the attributes (it seems that objects loaded from a blob are moved onto one another?)
      foreach (IDocumentObject dup in duplicates)
      {
        dup.Attributes.Layout(Shape.Default);
      }

      // Move contents into position.
      RectangleF duplicateBounds = AggregateBounds(duplicates);
      // Duplicates are shifted so their left edge meets the cluster's left edge and their vertical
      // centres align. For example, a cluster with left 100 and middle Y 50 and duplicates with
      // left 20 and middle Y 80 give dx 80 and dy -30.
      RectangleF selfBounds = Attributes.Bounds;
      if (!duplicateBounds.IsEmpty)
      {
        float dx = selfBounds.Left - duplicateBounds.Left;
        float dy = selfBounds.MiddleY - duplicateBounds.MiddleY;
        foreach (IDocumentObject dup in duplicates)
        {
          dup.Attributes.Move(dx, dy);
        }
        duplicateBounds.Offset(dx, dy);
      }

      // Clear some space for these objects.
      ActionList actions = new ActionList();
      if (!duplicateBounds.IsEmpty)
      {
        // Outer objects are pushed aside to fit the duplicates, with the moves recorded in the
        // same action list.
        outerDoc.Methods.MakeRoom(selfBounds, duplicateBounds, actions);
      }

      // Add the objects.
      Dictionary<Guid, Guid> dupToHost = new Dictionary<Guid, Guid>();
      foreach (IDocumentObject dup in duplicates)
      {
        // Add records in dupToHost the ID each duplicate ends up with in the outer document. The
        // saved connection lists are translated through this map.
        if (outerDoc.Objects.Add(dup, dupToHost))
        {
          dup.SetCreationInfo();
          actions.Add(new CreateObjectAction(dup));
        }
      }

      // Map input connections.
      foreach (var relation in fullInputMaps)
      {
        if (dupToHost.TryGetValue(relation.Key, out Guid guid))
        {
          IParameter host = HostParam(guid);
          if (host != null)
          {
            foreach (Guid id in relation.Value)
            {
              // A source that was a cluster input Listen is replaced by every outside source of
              // the matching outer input. Sources that were neither such a Listen nor another
              // duplicated object are dropped.
              if (inputClusterLookup.TryGetValue(id, out IParameter param))
              {
                // Connection to cluster input; relink to root object(s).
                foreach (Guid externalId in param.Inputs.Forwards)
                {
                  var extparam = HostParam(externalId);
                  if (extparam != null)
                  {
                    Connections.Connect(extparam, host, actions);
                  }
                }
                continue;
              }
              if (dupToHost.TryGetValue(id, out Guid dup))
              {
                var relink = HostParam(dup);
                if (relink != null)
                {
                  Connections.Connect(relink, host, actions);
                }
              }
              // Don't worry - reconnections handle themselves.
            }
          }
        }
      }
      // Map output connections.
      foreach (var relation in fullOutputMaps)
      {
        // Only links to cluster outputs are handled here. A link between two inner objects also
        // appears in the receiving parameter's source list, so the input pass above has already
        // restored it.
        if (dupToHost.TryGetValue(relation.Key, out Guid guid))
        {
          IParameter host = HostParam(guid);
          if (host != null)
          {
            foreach (Guid id in relation.Value)
            {
              if (outputClusterLookup.TryGetValue(id, out IParameter param))
              {
                // Connection to cluster output; relink to root object(s).
                foreach (Guid externalId in param.Outputs.Forwards)
                {
                  var extparam = HostParam(externalId);
                  if (extparam != null)
                  {
                    Connections.Connect(host, extparam, actions);
                  }
                }
              }
            }
          }
        }
      }

      // Special case: cluster outputs to cluster inputs
      foreach (IDocumentObject obj in innerDoc.Objects.Forwards)
      {
        // Covers a Shout fed directly by an input Listen, with no object in between. Every outside
        // source of that input is wired to every outside recipient of that output. For example,
        // two sources and three recipients give six connections.
        if (obj is Shout shout && shout.ClusterOutput && outputClusterLookup.TryGetValue(shout.InstanceId, out IParameter output))
        {
          foreach (Guid listenGuid in shout.Inputs.Forwards)
          {
            if (inputClusterLookup.TryGetValue(listenGuid, out IParameter param))
            {
              foreach (Guid externalId in param.Inputs.Forwards)
              {
                foreach (Guid externalOut in output.Outputs.Forwards)
                {
                  var extparam = HostParam(externalId);
                  if (extparam != null)
                  {
                    var extout = HostParam(externalOut);
                    if (extout != null)
                    {
                      Connections.Connect(extparam, extout, actions);
                    }
                  }
                }
              }
            }
          }
        }
      }

      // Get all pinned objects.
      IPin[] pins = Pins.AboveAndBelow.ToArray();
      // Pins attached to the cluster are moved onto a new blue group holding all the duplicates,
      // keeping each pin's tag. Without pins or duplicates, no group is made.
      if (pins.Length > 0 && duplicates.Length > 0)
      {
        GroupObject group = new GroupObject { GroupColour = OpenColor.Family.Blue };
        foreach (IDocumentObject dup in duplicates)
        {
          group.AddContent(dup.InstanceId);
        }
        group.SetCreationInfo();
        if (outerDoc.Objects.Add(group))
        {
          actions.Add(new CreateObjectAction(group));
        }
        foreach (IPin pin in pins)
        {
          if (Pins.IsPinned(pin, out int tag))
          {
            Grasshopper2.Parameters.Pins.Unpin(pin, actions);
            Grasshopper2.Parameters.Pins.Pin(pin, group, tag, actions);
          }
        }
      }

      // Delete self.
      actions.Add(new DeleteObjectAction(this));
      // The deletion is added to the same action list, so the whole explode is a single undo
      // record.
      outerDoc.Objects.Remove(InstanceId);
      outerDoc.Undo.Do(new VerbNoun("Explode", "Cluster"), actions);

      return true;
    }

    /// <summary>
    /// Union of every non-empty aggregate bound, or RectangleF.Empty when all are empty or the
    /// array is empty.
    /// </summary>
    private static RectangleF AggregateBounds(IDocumentObject[] objects)
    {
      RectangleF result = RectangleF.Empty;
      // Set once the first non-empty bound has been taken as the starting rectangle.
      bool first = false;
      foreach (IDocumentObject obj in objects)
      {
        RectangleF bounds = obj.Attributes.AggregateBounds;
        if (!bounds.IsEmpty)
        {
          if (!first)
          {
            result = bounds;
            first = true;
          }
          else
          {
            result = RectangleF.Union(result, bounds);
          }
        }
      }
      if (first)
      {
        return result;
      }
      return RectangleF.Empty;
    }

    #region UI
    /// <remarks/>
    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendUiProperties(panel);
      AppendStateInput(panel, true, true);
      AppendPinToggles(panel);
      AppendClusterTools(panel);
      AppendLoopingTools(panel);
      AppendBakeInput(panel);
    }
    /// <remarks/>
    private void AppendUiProperties(InputPanel panel)
    {
      using var x1 = panel.BeginCategory("Name");
      Nomen nomen = new Nomen
      (
        name: "Properties",
        info: "Set the UI and Author properties of this cluster."
      );
      // Disabled while the properties window is open, because ShowUiAndAuthorEditor allows only
      // one window at a time.
      PushButton option = new PushButton(null, nomen, ShowUiAndAuthorEditor)
      {
        Enabled = _uiEditor == null
      };
      panel.AddBar((false), option);
    }
    private void AppendClusterTools(InputPanel panel)
    {
      using var x1 = panel.BeginCategory("Clustering");
      Bar bar = panel.AddBar(false);
      bar.ElementHeight = 28;
      // Buttons
      Nomen nomenEdit = new Nomen
      (
        name: "Edit Cluster",
        info: "Edit the contents of this cluster."
      );
      Nomen nomenExplode = new Nomen
      (
        name: "Explode Cluster",
        info: "Explode this cluster and re-insert the components into the current document."
      );
      Nomen nomenDisentangle = new Nomen
      (
        name: "Disentangle Cluster",
        info: "Disassociate this cluster from its entangled cousins."
      );
      Nomen nomenReference = new Nomen
      (
        name: "Reference Cluster",
        info: "Save this cluster to a file and reference that file."
      );
      void ReferenceHandler()
      {
      }
      Nomen nomenRelay = new Nomen("Relay Messages", "Relay warnings and errors from inside the cluster. Takes effect starting from the next solution.");
      bar.AddPushButton(AbstractIcon.FromName("EditCluster"), nomenEdit, () => EditInnerDocument()).CloseOnActivate = true;
      // Explode restarts the outer solution. It is disabled for looping clusters, matching the
      // check at the top of Explode.
      var explode = bar.AddPushButton(AbstractIcon.FromName("ExplodeCluster"), nomenExplode, () =>
      {
        Explode();
        Document?.Solution.Start(SolutionMode.Regular);
      });
      explode.CloseOnActivate = true;
      explode.Enabled = !LoopSolution;
      bar.AddPushButton(AbstractIcon.FromName("DisentangleCluster"), nomenDisentangle, () => Disentangle());
      bar.AddPushButton(AbstractIcon.FromName("ReferenceCluster"), nomenReference, ReferenceHandler);
      void ToggleRelay(bool state)
      {
        // The undo record is added before the value changes, so the action can capture the
        // previous setting.
        AddUndoRecord(new VerbNoun("Toggle", "Messaging"), new CustomValueAction(this, nameof(RelayMessages), Effects.ExpireSolution));
        RelayMessages = state;
      }
      bar.AddRadioToggle(AbstractIcon.FromName("RelayClusterMessages"), nomenRelay, RelayMessages, ToggleRelay);

    }
    private void AppendLoopingTools(InputPanel panel)
    {
      using var scope = panel.BeginCategory("Looping");
      Bar bar = panel.AddBar(false);
      bar.ElementHeight = 28;
      Nomen nomenEnable = new Nomen(name: "Enable Looping", info: "Enable custom looping behaviour for this cluster.");
      // Does nothing when the state already matches. Otherwise it records undo, switches looping,
      // which expires the whole component, refreshes the icon and restarts the outer solution.
      void Enable(bool state)
      {
        if (LoopSolution != state)
        {
          if (state)
          {
            AddUndoRecord(new VerbNoun("Enable", "Looping"), new PropertyAction(this, nameof(LoopSolution), Effects.ExpireSolution, true));
          }
          else
          {
            AddUndoRecord(new VerbNoun("Disable", "Looping"), new PropertyAction(this, nameof(LoopSolution), Effects.ExpireSolution, true));
          }
          LoopSolution = state;
          UpdateIcon();
          Document?.Solution.Start(SolutionMode.Regular);
        }
      }
      void MainButtonHandler() => ShowLoopingEditor(true);
      bar.AddRadioToggle(AbstractIcon.FromName("LoopSolution"), nomenEnable, LoopSolution, Enable);
      void DocumentationHandler()
      {
        Docs.ShowTopicInNewWindow("Looping");
      }
      Nomen nomenEditor = new Nomen(name: "Edit Looping Logic", info: "Edit the cluster looping rules.");
      Nomen nomenDocs = new Nomen(name: "Looping Documentation", info: "Show the documentation for cluster looping.");
      var option = bar.AddPushButton(AbstractIcon.FromName("LoopEditor"), nomenEditor, MainButtonHandler);
      bar.AddPushButton(AbstractIcon.FromName("Help"), nomenDocs, DocumentationHandler);
      option.SetSizeLimits(120, int.MaxValue / 2);
      // Repeats
      Nomen nomenLower = new Nomen(name: "Lower", info: "Number of iterations is the lower of the Repeat integer and the innate looping behaviour.", "Repeat Logic", "Repeat Logic");
      Nomen nomenExact = new Nomen(name: "Exact", info: "Number of iterations exactly matches the Repeat integer.", "Repeat Logic", "Repeat Logic");
      Nomen nomenUpper = new Nomen(name: "Upper", info: "Number of iterations is the upper of the Repeat integer and the innate looping behaviour.", "Repeat Logic", "Repeat Logic");
      Bar repeats = panel.AddBar(true);
      // Each of the three toggles acts only when the repeat mode actually changes. It records undo
      // before writing the new mode and then schedules a delayed expire of this cluster.
      RadioToggle one = repeats.AddRadioToggle(AbstractIcon.FromName("RepeatLower"), nomenLower, LoopRepeats == LoopRepeats.Lower, (bool state) =>
      {
        if (LoopRepeats != LoopRepeats.Lower)
        {
          AddUndoRecord(new VerbNoun("Repeat", "Lower"), new CustomValueAction(this, nameof(LoopRepeats), Effects.ExpireSolution));
          LoopRepeats = LoopRepeats.Lower;
          Document?.Solution.DelayedExpire(this);
        }
      });
      RadioToggle two = repeats.AddRadioToggle(AbstractIcon.FromName("RepeatExact"), nomenExact, LoopRepeats == LoopRepeats.Exact, (bool state) =>
      {
        if (LoopRepeats != LoopRepeats.Exact)
        {
          AddUndoRecord(new VerbNoun("Repeat", "Exact"), new CustomValueAction(this, nameof(LoopRepeats), Effects.ExpireSolution));
          LoopRepeats = LoopRepeats.Exact;
          Document?.Solution.DelayedExpire(this);
        }
      });
      RadioToggle three = repeats.AddRadioToggle(AbstractIcon.FromName("RepeatUpper"), nomenUpper, LoopRepeats == LoopRepeats.Upper, (bool state) =>
      {
        if (LoopRepeats != LoopRepeats.Upper)
        {
          AddUndoRecord(new VerbNoun("Repeat", "Upper"), new CustomValueAction(this, nameof(LoopRepeats), Effects.ExpireSolution));
          LoopRepeats = LoopRepeats.Upper;
          Document?.Solution.DelayedExpire(this);
        }
      });
      one.OnColour = OpenColor.Yellow1;
      two.OnColour = OpenColor.Yellow2;
      three.OnColour = OpenColor.Yellow3;
      two.SetSizeLimits(120, int.MaxValue / 2);
    }
    /// <remarks/>
    internal const string LoopCycle = "LoopCycle", LoopAccess = "LoopAccess", LoopRepeatIndex = "LoopRepeatIndex", LoopRepeatMethod = "LoopRepeatMethod", LoopAccumulation = "LoopAccum";
    /// <summary>
    /// Custom-value keys for the author fields edited in the properties window.
    /// </summary>
    const string AuthorName = "AuthorName", AuthorComp = "AuthorComp", AuthorContact = "AuthorContact";
    /// <summary>
    /// Non-null while the properties window is open. The Closing handler resets it.
    /// </summary>
    EtoForms.Form _uiEditor = null;
    /// <remarks/>
    public void ShowUiAndAuthorEditor()
    {
      // Returns early so only one properties window can exist for this cluster.
      if (_uiEditor != null)
      {
        return;
      }
      // UI Editor
      EtoForms.TextBox textObjectName = new EtoForms.TextBox
      {
        Text = Nomen.Name,
        ToolTip = "Set the cluster object name.",
        TextAlignment = EtoForms.TextAlignment.Left
      };
      // Info
      EtoForms.TextArea textObjectInfo = new EtoForms.TextArea
      {
        Text = Nomen.Info,
        ToolTip = "Set the cluster object description.",
        TextAlignment = EtoForms.TextAlignment.Left
      };
      // Set nomen icon
      IconHostingControl editObjectIcon = new IconHostingControl(Icon, null);
      // Author
      EtoForms.TextBox textAuthorName = new EtoForms.TextBox
      {
        Text = CustomValues.Get(AuthorName, string.Empty),
        PlaceholderText = "Author Name",
        TextAlignment = EtoForms.TextAlignment.Left
      };
      EtoForms.TextBox textAuthorComp = new EtoForms.TextBox
      {
        Text = CustomValues.Get(AuthorComp, string.Empty),
        PlaceholderText = "Author Company",
        TextAlignment = EtoForms.TextAlignment.Left
      };
      EtoForms.TextArea textAuthorContact = new EtoForms.TextArea
      {
        Text = CustomValues.Get(AuthorContact, string.Empty),
        ToolTip = "Author Contact details",
        TextAlignment = EtoForms.TextAlignment.Left
      };
      // Change interaction
      EtoForms.StackLayout leftSide = new EtoForms.StackLayout
      {
        Padding = 0,
        Spacing = 5,
        Orientation = EtoForms.Orientation.Vertical,
        VerticalContentAlignment = EtoForms.VerticalAlignment.Top,
        HorizontalContentAlignment = EtoForms.HorizontalAlignment.Stretch
      };
      var labels = new string[] { "Name", "Info", "Icon", "Author", "Company", "Contact" };
      leftSide.Items.AddWithLabel(labels[0], labels, textObjectName);
      leftSide.Items.AddWithLabel(labels[1], labels, textObjectInfo, true);
      leftSide.Items.AddWithLabel(labels[2], labels, editObjectIcon);
      leftSide.Items.Add(new EtoForms.StackLayoutItem(new EtoForms.Label(), false));
      leftSide.Items.AddWithLabel(labels[3], labels, textAuthorName);
      leftSide.Items.AddWithLabel(labels[4], labels, textAuthorComp);
      leftSide.Items.AddWithLabel(labels[5], labels, textAuthorContact, true);
      // Right side
      EtoForms.StackLayout rightSide = new EtoForms.StackLayout
      {
        Padding = 0,
        Spacing = 5,
        Orientation = EtoForms.Orientation.Horizontal,
        VerticalContentAlignment = EtoForms.VerticalAlignment.Stretch,
        HorizontalContentAlignment = EtoForms.HorizontalAlignment.Stretch
      };
      rightSide.Items.Add(new EtoForms.StackLayoutItem(new EtoForms.Label(), true));
      // Actions
      rightSide.Items.Add(new EtoForms.StackLayoutItem(new EtoForms.Button((sender, e) =>
      {
        ActionList actions = new ActionList();
        // Names and descriptions are compared after trimming, so whitespace-only edits are
        // ignored. Each changed field adds its undo action before the change is applied.
        if (!string.Equals(Nomen.Name.Trim(), textObjectName.Text.Trim()))
        {
          actions.Add(new NomenNameAction(this));
          ModifyNameAndInfo(textObjectName.Text.Trim(), Nomen.Info);
        }
        if (!string.Equals(Nomen.Info.Trim(), textObjectInfo.Text.Trim()))
        {
          actions.Add(new NomenInfoAction(this));
          ModifyNameAndInfo(Nomen.Name, textObjectInfo.Text.Trim());
        }
        // The icon is compared by reference against the one held by the icon control.
        if (Icon != editObjectIcon.CurrentIcon)
        {
          actions.Add(new ModifyIconAction(this));
          ModifyIcon(editObjectIcon.CurrentIcon, true);
        }
        // Author fields are stored trimmed. A missing key counts as an empty string, so leaving a
        // field blank records no change.
        if (!string.Equals(CustomValues.Get(AuthorName, string.Empty), textAuthorName.Text.Trim()))
        {
          actions.Add(new CustomValueAction(this, AuthorName, Effects.None));
          CustomValues.Set(AuthorName, textAuthorName.Text.Trim());
        }
        if (!string.Equals(CustomValues.Get(AuthorComp, string.Empty), textAuthorComp.Text.Trim()))
        {
          actions.Add(new CustomValueAction(this, AuthorComp, Effects.None));
          CustomValues.Set(AuthorComp, textAuthorComp.Text.Trim());
        }
        if (!string.Equals(CustomValues.Get(AuthorContact, string.Empty), textAuthorContact.Text.Trim()))
        {
          actions.Add(new CustomValueAction(this, AuthorContact, Effects.None));
          CustomValues.Set(AuthorContact, textAuthorContact.Text.Trim());
        }
        // All changes go into one "Modify Cluster" record. When nothing changed, no record is
        // added, but the window still closes.
        if (actions.Count > 0)
        {
          AddUndoRecord(actions.ToRecord(new VerbNoun("Modify", "Cluster")));
        }
        if (sender is EtoForms.Control c)
        {
          c.ParentWindow?.Close();
        }
      })
      {
        Text = "OK"
      }, false));
      void HandleCancel(object sender, EventArgs e)
      {
        if (sender is EtoForms.Control c)
        {
          c.ParentWindow?.Close();
        }
      }
      rightSide.Items.Add(new EtoForms.StackLayoutItem(new EtoForms.Button(HandleCancel)
      {
        Text = "Cancel"
      }, false));
      rightSide.Items.Add(new EtoForms.StackLayoutItem(new EtoForms.Label(), true));
      // Composite into ui
      EtoForms.StackLayout ui = new EtoForms.StackLayout
      {
        Padding = 0,
        Spacing = 5,
        Orientation = EtoForms.Orientation.Vertical,
        VerticalContentAlignment = EtoForms.VerticalAlignment.Stretch,
        HorizontalContentAlignment = EtoForms.HorizontalAlignment.Stretch
      };
      ui.Items.Add(new EtoForms.StackLayoutItem(leftSide, true));
      ui.Items.Add(new EtoForms.StackLayoutItem(rightSide, false));
      _uiEditor = new EtoForms.Form
      {
        Owner = Editor.ThisOrRhino,
        Title = "Cluster Properties",
        ShowInTaskbar = false,
        Padding = 5,
        Minimizable = false,
        Maximizable = false,
        MinimumSize = new global::Eto.Drawing.Size(350, 500),
        Content = ui
      };
      // Clearing the field on close re-enables the Properties button and allows a new window.
      _uiEditor.Closing += (_, __) => _uiEditor = null;
      _uiEditor.Show();
    }
    #endregion

    #region IO Mapping

    /// <summary>
    /// Custom-value key on every outer input and output parameter. It holds the instance ID of the
    /// Listen or Shout that the parameter represents.
    /// </summary>
    const string MapKey = "__cluster";
    /// <summary>
    /// Listen for each input index and Shout for each output index. Built lazily by EnsureMaps and
    /// set to null by ClearMaps whenever the parameters are rebuilt.
    /// </summary>
    Listen[] _mapIn;
    Shout[] _mapOut;
    /// <summary>
    /// Done under _lock so EnsureMaps never returns a half-built pair of arrays.
    /// </summary>
    private void ClearMaps()
    {
      lock (_lock)
      {
        _mapIn = null;
        _mapOut = null;
      }
    }
    /// <remarks/>
    public void EnsureMaps(out Listen[] mapIn, out Shout[] mapOut)
    {
      // Returns the cached arrays, or builds them from each parameter's MapKey. A slot stays null
      // when no inner Listen or Shout carries that ID. For example, three inputs of which only the
      // second maps give [null, listen, null].
      lock (_lock)
      {
        mapIn = _mapIn;
        mapOut = _mapOut;
        if (mapIn == null)
        {
          mapIn = new Listen[Parameters.InputCount];
          mapOut = new Shout[Parameters.OutputCount];
          Document inner = InnerDocument;
          if (inner == null)
          {
            return;
          }
          for (int i = 0; i < mapIn.Length; i++)
          {
            Guid key = Parameters.Input(i).CustomValues.Get(MapKey, Guid.Empty);
            if (inner.Objects.FindParameter(key) is Listen listen)
            {
              mapIn[i] = listen;
            }
          }
          for (int i = 0; i < mapOut.Length; i++)
          {
            Guid key = Parameters.Output(i).CustomValues.Get(MapKey, Guid.Empty);
            if (inner.Objects.FindParameter(key) is Shout shout)
            {
              mapOut[i] = shout;
            }
          }
          // Both arrays are cached together, so a non-null input map always comes with its
          // matching output map.
          _mapIn = mapIn;
          _mapOut = mapOut;
        }
      }
    }
    #endregion

    #region Parameters
    /// <remarks/>
    protected override void AddInputs(InputAdder inputs)
    {
      // We will respond to document changes.
    }
    /// <remarks/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      // We will respond to document changes.
    }
    /// <summary>
    /// Rebuilds inputs and outputs, drops the cached maps and pins, and forces every parameter to
    /// tree access with no variability. Whole trees pass between the outer and inner documents
    /// unchanged.
    /// </summary>
    private void RepairParameters()
    {
      if (Parameters == null)
      {
        return;
      }
      lock (_lock)
      {
        RepairInputs();
        RepairOutputs();
        ClearMaps();
        _supportedPins = null;
        foreach (IParameter input in Parameters.Inputs)
        {
          if (input.Access != Access.Tree)
          {
            if (input is AbstractParameter abstractParam)
            {
              abstractParam.OverrideAccess(Access.Tree);
            }
          }
          input.AccessVariability = AccessVariability.None;
        }
        foreach (IParameter output in Parameters.Outputs)
        {
          if (output.Access != Access.Tree)
          {
            if (output is AbstractParameter abstractParam)
            {
              abstractParam.OverrideAccess(Access.Tree);
            }
          }
          output.AccessVariability = AccessVariability.None;
        }
      }
    }
    private void RepairInputs()
    {
      Document doc = InnerDocument;
      // Flagged Listen objects sorted top to bottom set the target order of inputs. Existing
      // inputs are reused through their MapKey; the rest are created.
      FindAllListeners(doc, out Listen[] listeners);
      List<IParameter> available = new List<IParameter>(Parameters.Inputs);
      IParameter[] newInputs = new IParameter[listeners.Length];
      int Index(IParameter p)
      {
        for (int i = 0; i < newInputs.Length; i++)
        {
          if (newInputs[i] == p)
          {
            return i;
          }
        }
        return -1;
      }
      for (int i = 0; i < listeners.Length; i++)
      {
        newInputs[i] = RepurposeOrCreate(InstanceId, doc, listeners[i], available);
      }
      // Delete redundant inputs.
      for (int i = Parameters.InputCount - 1; i >= 0; i--)
      {
        // Removal walks backwards so the indices not yet visited stay valid. Any input not in the
        // target list goes, including one that RepurposeOrCreate replaced with a new parameter.
        if (Index(Parameters.Input(i)) < 0)
        {
          Parameters.RemoveInput(i, null);
        }
      }
      // Sort
      if (Parameters.InputCount > 1)
      {
        // Each remaining input gets the key 1000 times its target index plus its current index.
        // For example, current inputs [B, A] with target order [A, B] get keys 1000 and 1, so they
        // sort to [A, B].
        int[] order = new int[Parameters.InputCount];
        for (int i = 0; i < order.Length; i++)
        {
          order[i] = 1000 * Index(Parameters.Input(i)) + i;
        }
        Parameters.SortInputs(order);
      }
      // Build missing ones
      int j = 0;
      // Walks the target list and inserts any parameter missing from its slot. For example,
      // targets [A, N, B] against sorted [A, B] insert N at index 1, after which B already sits at
      // index 2.
      for (int i = 0; i < newInputs.Length; i++)
      {
        if (j == Parameters.InputCount)
        {
          Parameters.AddInput(newInputs[i], j, null);
        }
        else if (Parameters.Input(j) != newInputs[i])
        {
          Parameters.AddInput(newInputs[i], j, null);
        }
        j++;
      }
    }
    /// <summary>
    /// Same rebuild as RepairInputs, using flagged Shout objects and the output parameters.
    /// </summary>
    private void RepairOutputs()
    {
      Document doc = InnerDocument;
      FindAllShouters(doc, out Shout[] shouters);
      List<IParameter> available = new List<IParameter>(Parameters.Outputs);
      IParameter[] newOutputs = new IParameter[shouters.Length];
      int Index(IParameter p)
      {
        for (int i = 0; i < newOutputs.Length; i++)
        {
          if (newOutputs[i] == p)
          {
            return i;
          }
        }
        return -1;
      }
      for (int i = 0; i < shouters.Length; i++)
      {
        newOutputs[i] = RepurposeOrCreate(InstanceId, doc, shouters[i], available);
      }
      // Delete redundant outputs.
      for (int i = Parameters.OutputCount - 1; i >= 0; i--)
      {
        if (Index(Parameters.Output(i)) < 0)
        {
          Parameters.RemoveOutput(i, null);
        }
      }
      // Sort
      if (Parameters.OutputCount > 1)
      {
        int[] order = new int[Parameters.OutputCount];
        for (int i = 0; i < order.Length; i++)
        {
          order[i] = 1000 * Index(Parameters.Output(i)) + i;
        }
        Parameters.SortOutputs(order);
      }
      // Build missing ones
      int j = 0;
      for (int i = 0; i < newOutputs.Length; i++)
      {
        if (j == Parameters.OutputCount)
        {
          Parameters.AddOutput(newOutputs[i], j, null);
        }
        else if (Parameters.Output(j) != newOutputs[i])
        {
          Parameters.AddOutput(newOutputs[i], j, null);
        }
        j++;
      }
    }
    private static void FindAllListeners(Document doc, out Listen[] map)
    {
      List<Listen> list = new List<Listen>();
      foreach (IDocumentObject obj in doc.Objects.ActiveObjects)
      {
        if (obj is Listen listen && listen.ClusterInput)
        {
          list.Add(listen);
        }
      }
      // Vertical position on the canvas sets the parameter order, so moving a Listen or Shout
      // inside the cluster reorders its parameters.
      list.SortTopToBottom();
      map = list.ToArray();
    }
    private static void FindAllShouters(Document doc, out Shout[] map)
    {
      List<Shout> list = new List<Shout>();
      foreach (IDocumentObject obj in doc.Objects.ActiveObjects)
      {
        if (obj is Shout shout && shout.ClusterOutput)
        {
          list.Add(shout);
        }
      }
      list.SortTopToBottom();
      map = list.ToArray();
    }
    /// <summary>
    /// Returns the first parameter tagged with the given Listen or Shout ID and removes it from the
    /// list, so no parameter is claimed twice. Returns null when none is tagged.
    /// </summary>
    private static IParameter FindAvailable(Guid goBetween, List<IParameter> availableInputs)
    {
      for (int i = 0; i < availableInputs.Count; i++)
      {
        if (availableInputs[i].CustomValues.Get(MapKey, Guid.Empty) == goBetween)
        {
          var list = availableInputs[i];
          availableInputs.RemoveAt(i);
          return list;
        }
      }
      return null;
    }
    internal static bool IsClusterIoParameterObject(IDocumentObject obj)
    {
      if (obj is Listen listen && listen.ClusterInput)
      {
        return true;
      }
      if (obj is Shout shout && shout.ClusterOutput)
      {
        return true;
      }
      return false;
    }
    private static IParameter RepurposeOrCreate(Guid clusterInstanceId, Document doc, Listen listen, List<IParameter> availableOutputs)
    {
      // The inner parameters this Listen feeds decide the standard parameter type of the outer
      // input.
      List<IParameter> dependents = new List<IParameter>(listen.Outputs.Count);
      foreach (Guid id in listen.Outputs.Forwards)
      {
        var dependent = doc.Objects.FindParameter(id);
        if (dependent != null)
        {
          dependents.Add(dependent);
        }
      }
      Guid ioId = ObjectProxies.StandardParameterIoId(dependents);
      // ID for a fresh parameter, combined from the cluster ID and the Listen ID. It is replaced
      // by the old parameter's ID whenever one is reused.
      Guid newGuid = clusterInstanceId.SuperImpose(listen.InstanceId);
      IParameter match = FindAvailable(listen.InstanceId, availableOutputs);// found a previous param created for this access
      IParameter prev = match;
      if (match != null)
      {
        newGuid = match.InstanceId;
        // An existing parameter whose type no longer matches is replaced. Its replacement keeps
        // the same instance ID, and its outside wires are moved across below.
        if (IO.GetIoId(match.GetType(), false) != ioId)
        {
          match = null;
        }
      }
      if (match == null)
      {
        match = ObjectProxies.CreateOverlappingParameter(dependents);
        match.InstanceId = newGuid;
        match.AccessVariability = AccessVariability.None;
        // Inputs may be left unconnected, so a cluster input can run without data.
        match.Requirement = Requirement.MayBeMissing;
        if (match.Access != Access.Tree)
        {
          if (match is AbstractParameter abstractParam)
          {
            abstractParam.OverrideAccess(Access.Tree);
          }
          else
          {
            match = new GenericParameter();
          }
        }
      }
      // Presets come from the inner parameter nearest the Listen's right edge, preferring ones of
      // the matching type.
      IParameter sample = FindMostRelevant(doc, listen.Outputs.Forwards, listen.Attributes.Bounds.MiddleRight, ioId);
      TryHarvestPresets(match, sample);
      // A new input takes persistent data from the nearest inner parameter. A replaced input takes
      // it from the parameter it replaces and inherits that parameter's incoming wires.
      if (prev == null)
      {
        TryHarvestPersistent(match, sample);//this param is the most relevant found, get persistent from it
      }
      else if (match != prev)
      {
        TryHarvestPersistent(match, prev);
        Connections.MigrateAllInputs(prev, match);
      }
      match.CustomValues.Set(MapKey, listen.InstanceId);
      return match;
    }
    /// <summary>
    /// Output version of the Listen overload. It sets no Requirement and copies no persistent data,
    /// and a replacement inherits the old output's outgoing wires.
    /// </summary>
    private static IParameter RepurposeOrCreate(Guid clusterInstanceId, Document doc, Shout shout, List<IParameter> availableInputs)
    {
      List<IParameter> dependents = new List<IParameter>(shout.Inputs.Count);
      foreach (Guid id in shout.Inputs.Forwards)
      {
        var dependent = doc.Objects.FindParameter(id);
        if (dependent != null)
        {
          dependents.Add(dependent);
        }
      }
      Guid ioId = ObjectProxies.StandardParameterIoId(dependents);
      Guid newGuid = clusterInstanceId.SuperImpose(shout.InstanceId);
      IParameter match = FindAvailable(shout.InstanceId, availableInputs);// found a previous param created for this access
      IParameter prev = match;
      if (match != null)
      {
        newGuid = match.InstanceId;
        if (IO.GetIoId(match.GetType(), false) != ioId)
        {
          match = null;
        }
      }
      if (match == null)
      {
        match = ObjectProxies.CreateOverlappingParameter(dependents);
        match.InstanceId = newGuid;
        match.AccessVariability = AccessVariability.None;
        if (match.Access != Access.Tree)
        {
          if (match is AbstractParameter abstractParam)
          {
            abstractParam.OverrideAccess(Access.Tree);
          }
          else
          {
            match = new GenericParameter();
          }
        }
      }
      IParameter sample = FindMostRelevant(doc, shout.Inputs.Forwards, shout.Attributes.Bounds.MiddleLeft, ioId);
      TryHarvestPresets(match, sample);
      if (prev != null && prev != match)
      {
        Connections.MigrateAllOutputs(prev, match);
      }
      match.CustomValues.Set(MapKey, shout.InstanceId);
      return match;
    }
    /// <summary>
    /// Picks the parameter nearest the anchor among those whose type matches ioid, falling back to
    /// the nearest of the rest. Returns null when none of the IDs resolve to a parameter.
    /// </summary>
    private static IParameter FindMostRelevant(Document doc, IEnumerable<Guid> ids, PointF anchor, Guid ioid)
    {
      IParameter best = null;
      IParameter right = null;
      foreach (Guid id in ids)
      {
        IParameter prm = doc.Objects.FindParameter(id);
        if (prm != null)
        {
          if (IO.GetIoId(prm.GetType(), false) == ioid)
          {
            if (best == null)
            {
              best = prm;
            }
            else
            {
              if (DistanceFunc(prm) < DistanceFunc(best))
              {
                best = prm;
              }
            }
          }
          else if (right == null)
          {
            right = prm;
          }
          else if (DistanceFunc(prm) < DistanceFunc(right))
          {
            right = prm;
          }
        }
      }
      return best ?? right;

      float DistanceFunc(IParameter p) => anchor.Distance(p.Attributes.Bounds.Center);
    }
    private static void TryHarvestPresets(IParameter clusterInput, IParameter innerParameter)
    {
      var presets = innerParameter?.PresetsWeak;
      // The cluster parameter's presets are replaced only when the source has at least one;
      // otherwise the existing ones are kept.
      if (presets != null && presets.Count > 0)
      {
        clusterInput.PresetsWeak.Clear();
        clusterInput.PresetsWeak.TryCopyFrom(presets);
      }
    }
    /// <summary>
    /// Assigns persistent data only when the source has at least one path, so an empty source never
    /// clears existing values.
    /// </summary>
    private static void TryHarvestPersistent(IParameter clusterInput, IParameter innerParameter)
    {
      var persistent = innerParameter?.PersistentDataWeak;
      if (persistent != null && persistent.PathCount > 0)
      {
        clusterInput.PersistentDataWeak = persistent;
      }
    }
    #endregion

    #region Processing
    IDocumentObject IDocumentParent.ParentObject => this;
    /// <remarks/>
    protected override void ExpireAllRecipients()
    {
      // The inner solution is stopped before recipients are expired, so it does not keep running
      // on stale inputs.
      InnerDocument?.Solution.Stop();
      base.ExpireAllRecipients();
    }
    /// <summary>
    /// Expires every input and then the cluster itself. Toggling looping uses this because the way
    /// inputs are consumed changes.
    /// </summary>
    private void ExpireFull()
    {
      foreach (IParameter input in Parameters.Inputs)
      {
        input.Expire();
      }
      Expire();
    }
    ITree IDocumentParent.ResolveGlobal(string search, IDocumentObject caller, Solution solution)
    {
      Document doc = Document;
      if (doc != null)
      {
        // Globals resolve in the outer document with this cluster as the caller. The result is
        // null when the cluster has no document or the name is unknown.
        ITree gl = doc.Globals.Resolve(search, this, solution, CallStack.Empty);
        if (gl != null)
        {
          // The inner caller is remembered so BeforeProcess expires it on the next solution,
          // because the global's value may have changed outside.
          _globalCallers.Add(caller.InstanceId);
          return gl;
        }
      }
      return null;
    }
    /// <summary>
    /// Snapshot, per solution, of which inputs were not Completed when BeforeProcess ran.
    /// ProcessNormal uses it to decide which Listen objects need fresh data.
    /// </summary>
    class Expirations
    {
      public readonly SolutionId Id;
      public readonly bool[] Expired;

      public Expirations(SolutionId id, Cluster cluster)
      {
        var expired = new bool[cluster.Parameters.InputCount];
        for (int i = 0; i < cluster.Parameters.InputCount; i++)
        {
          expired[i] = cluster.Parameters.Input(i).Phase != Phase.Completed;
        }
        this.Id = id;
        this.Expired = expired;
      }
    }
    Expirations _expirations;
    protected override void BeforeProcess(Solution solution)
    {
      lock (_lock)
      {
        // The snapshot is taken under _lock, alongside RepairParameters and the map building.
        solution.Token.ThrowIfCancellationRequested();
        // Record which inputs have expired.
        _expirations = new Expirations(solution.Id, this);
        // Expire all inner objects that resolved globals through this cluster.
        while (_globalCallers.TryTake(out Guid id))
        {
          solution.Token.ThrowIfCancellationRequested();
          // Objects that have since been removed from the inner document are skipped through the
          // null-conditional call.
          InnerDocument.Objects.Find(id)?.Expire();
        }
      }
    }
    protected override void Process(IDataAccess access)
    {
      EnsureMaps(out Listen[] mapIn, out Shout[] mapOut);
      // Prepare to solve.
      Document innerDocument = InnerDocument;
      // Makes this cluster the parent of the inner document again before solving.
      innerDocument.Parent = this;
      
      // Adjust state and go for it.
      if (LoopSolution)
      {
        ProcessLoop(access, mapIn, mapOut);
      }
      else
      {
        Expirations expirations = _expirations;
        // The snapshot must come from this solution's BeforeProcess. A missing or stale one stops
        // the solve with an error, unless cancellation explains it.
        if (expirations == null || expirations.Id != access.Solution.Id)
        {
          // Abort - but because BeforeProcess may have been aborted too, check for explicit cancellation.
          access.Solution.Token.ThrowIfCancellationRequested();
          access.AddError("Invalid Expirations", "The input expiration bookkeeping is wrong. Cluster did not solve.");
          return;
        }
        ProcessNormal(innerDocument, access, expirations, mapIn, mapOut);
      }
      // Relay any inner messages.
      if (RelayMessages)
      {
        // Warnings and errors from inner primary and secondary objects are copied onto the cluster
        // with a "Relayed: " prefix.
        foreach (IDocumentObject obj in innerDocument.Objects.PrimaryAndSecondary)
        {
          if (obj.State?.Data is SolutionData data)
          {
            foreach (Message m in data.Messages.Warnings)
            {
              access.AddMessage(m.WithText("Relayed: " + m.Text));
            }
            foreach (Message m in data.Messages.Errors)
            {
              access.AddMessage(m.WithText("Relayed: " + m.Text));
            }
          }
        }
      }
    }
    private static void ProcessNormal(Document innerDocument, IDataAccess access, Expirations expirations, Listen[] mapIn, Shout[] mapOut)
    {
      // Feed inputs.
      for (int i = 0; i < mapIn.Length; i++)
      {
        // Only expired inputs, or Listen objects not in a Completed state, are fed, so unchanged
        // inputs keep their previous data. A missing tree becomes an empty tree.
        if (expirations.Expired[i] || mapIn[i].Phase != Phase.Completed)
        {
          access.Solution.Token.ThrowIfCancellationRequested();
          access.GetITree(i, out ITree tree);
          SolutionData data = SolutionData.FromData(access.Solution.Id, TimeSpan.Zero, tree ?? Garden.ITreeEmpty());
          // Lazy solvers will ignore the data - but metadata may still be required.
          ObjectSolutionState override_ = ObjectSolutionState.Initial.Complete(data);
          // The Listen is expired first and then given a completed state holding the incoming
          // tree, so the inner solution reads it as already solved.
          mapIn[i].Expire();
          ActiveObject.OverrideState(mapIn[i], override_);
        }
      }
      access.Solution.Token.ThrowIfCancellationRequested();

      // Runs the inner solution and waits for it to finish. Cancelled, faulted or unfinished
      // phases only add warnings, so partial outputs are still collected.
      SolutionPhase phase = innerDocument.Solution.StartWait(access.Solution.Source, SolutionMode.Regular).Phase;
      if (phase == SolutionPhase.Cancelled)
      {
        access.AddWarning("Cancelled Solution", "The solution inside the cluster was cancelled. Results may be partial.");
      }
      else if (phase == SolutionPhase.Faulted)
      {
        access.AddWarning("Faulted Solution", "The solution inside the cluster faulted. Results may be partial.");
      }
      else if (phase is (SolutionPhase.Required or SolutionPhase.Running or SolutionPhase.Ending))
      {
        access.AddWarning("Invalid Solution", "The solution inside the cluster did not complete as expected. Results may be incorrect.");
      }

      // Collect outputs.
      for (int i = 0; i < mapOut.Length; i++)
      {
        Shout prm = mapOut[i];
        if (prm == null)
        {
          // The ordinal is taken from i + 1, so index 0 is reported as the first output.
          access.AddWarning("Dangling Output", "The " + (i + 1).ToEnglishOrdinal() + " cluster output is not linked to a Shout object inside the cluster.");
        }
        else
        {
          access.Solution.Token.ThrowIfCancellationRequested();
          // An output whose Shout has no state or data is set to null.
          ITree output = prm.State?.Data?.Tree();
          access.SetTree(i, output);
        }
      }
    }
    #endregion

    #region Looping
    /// <remarks/>
    public bool LoopSolution
    {
      get
      {
        return _loop;
      }
      set
      {
        if (value == _loop)
        {
          return;
        }
        // The new value is saved to CustomValues and the whole component is expired. The icon is
        // left to the caller.
        _loop = value;
        CustomValues.Set(nameof(LoopSolution), value);
        ExpireFull();
      }
    }
    bool _loop;
    /// <remarks/>
    internal int LoopChicken
    {
      get
      {
        // Defaults to 10000 when never set. The setter clips to the range 0 to 1,000,000; for
        // example, 2,000,000 is stored as 1,000,000.
        return CustomValues.Get(nameof(LoopChicken), 10000);
      }
      set
      {
        CustomValues.Set(nameof(LoopChicken), value.Clip(0, 1000000));
      }
    }
    /// <remarks/>
    internal LoopRepeats LoopRepeats
    {
      get
      {
        // Stored as an integer in CustomValues, with Exact as the default.
        return (LoopRepeats)CustomValues.Get(nameof(LoopRepeats), (int)LoopRepeats.Exact);
      }
      set
      {
        CustomValues.Set(nameof(LoopRepeats), (int)value);
      }
    }
    /// <remarks/>
    public void ShowLoopingEditor(bool autoEnableLooping)
    {
      bool wasLooping = false;
      // Looping is switched on with an undo record only when requested and not already active. The
      // flag then triggers a restart of the outer solution once the window is shown.
      if (autoEnableLooping && !LoopSolution)
      {
        AddUndoRecord(new VerbNoun("Enable", "Looping"), new PropertyAction(this, nameof(LoopSolution), Effects.ExpireSolution, true));
        LoopSolution = true;
        UpdateIcon();
        wasLooping = true;
      }
      LoopUI ui = new LoopUI(this);
      FlexControl edit = new FlexControl
      {
        CanFocus = true,
        AllowPan = false,
        AllowZoom = false,
        IntegerOrigin = true,
        BackgroundColor = OsColours.WindowBackground,
        MouseDwellDelay = TimeSpan.FromMilliseconds(250),
        ResizeBehaviour = ContentResizeBehaviour.RetainOrigin
      };
      ui.Host = edit;
      edit.Draw += (_, e) =>
      {
        // Paint background
        global::Eto.Drawing.Rectangle inClient = new global::Eto.Drawing.Rectangle(0, 0, edit.Width, edit.Height);
        Context content = e.Graphics.ContentContext;
        ui.Draw(content, inClient, StandardFonts.Sans());
      };
      edit.MouseMove += (_, e) => ui.MouseMove(e.Buttons, e.Location.ToPoint());
      // Leaving the control sends a far-off point, so the editor clears any hover state.
      edit.MouseLeave += (_, e) => ui.MouseMove(EtoForms.MouseButtons.None, new global::Eto.Drawing.Point(1000000, 1000000));
      edit.MouseDown += (_, e) => ui.MouseDown(e.Location.ToPoint());
      edit.MouseUp += (_, e) => ui.MouseUp(e.Buttons, e.Location.ToPoint());
      edit.MouseDwell += (_, e) => ui.MouseDwell(e.ContentPoint.ToPoint());
      ui.Layout(StandardFonts.Sans());
      // The window is sized to the laid-out content plus a margin of 300 by 200.
      edit.Width = ui.Bounds.Width + 300;
      edit.Height = ui.Bounds.Height + 200;
      EtoForms.Form window = new EtoForms.Form
      {
        Title = "Custom Looping Logic",
        ShowInTaskbar = false,
        ShowActivated = true,
        Minimizable = false,
        Maximizable = false,
        Content = edit,
        Owner = Editor.ThisOrRhino,
      };
      window.Show();
      if (wasLooping)
      {
        Document?.Solution.Start(SolutionMode.Regular);
      }
    }
    void ProcessLoop(IDataAccess access, Listen[] mapIn, Shout[] mapOut)
    {
      Loop loop = new Loop(this, access, mapIn, mapOut);
      // A loop without proper settings still runs, but carries a warning offering the standard
      // looping actions.
      if (!loop.IsProperLoop)
      {
        access.AddWarning(
          "Unset Loop",
          "This looping cluster lacks looping settings.",
          ClusterMessageActions.StandardLoopingActions(this, loop));
      }
      // Each initial iteration is pushed and then flushed before the next one starts.
      foreach (LoopingIteration iteration in loop.InitialIterations)
      {
        loop.Push(iteration);
        loop.Flush();
      }
      // Accumulated trees are assigned to outputs by index.
      ITree[] trees = loop.AccumulatedTrees;
      for (int i = 0; i < trees.Length; i++)
      {
        access.SetTree(i, trees[i]);
      }
      if (loop.BukBagawk)
      {
        access.AddWarning("Chicken Limit Reached", "The loop was terminated early since it exceeded the chicken integer limit.");
      }
      // The loop outcome is saved as custom data: whether it was cyclical, how many iterations
      // ran, and the BukBagawk flag under "LoopChickenLimit".
      access.CustomData.Set("LoopCyclical", loop.IsCyclical);
      access.CustomData.Set("LoopIterations", loop.Iterations);
      access.CustomData.Set("LoopChickenLimit", loop.BukBagawk);
    }
    #endregion
  }
}
