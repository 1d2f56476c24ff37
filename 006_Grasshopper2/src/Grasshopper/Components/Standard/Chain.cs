/*
 * Wraps a linear run of connected components and parameters inside a private inert document so
 * that the run behaves as one component. The object constructor validates the run with
 * ValidateChain and moves its objects into the inner document, tagging each with a ChainIndex. It
 * then mirrors the leading object's inputs and the trailing object's outputs as this component's
 * own parameters, and MigrateConnections can later move outer wires onto them. During a solution,
 * ComputeInternal copies the surrounding pins inward, pushes incoming trees into the leading
 * object, runs the inner solution while forwarding global lookups outward, and reads results back
 * from the trailing object. Breaking the chain reverses this as a single undoable step.
 */
using System;
using System.Linq;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper.Components.Standard {
#pragma warning disable CA1615 // Disable XML warnings
  /// <summary>
  /// Chain is a variable component which allows several components to
  /// 'chained' together, or more specifically, the inputs of the first
  /// component and the outputs of the last component are consolidated
  /// into one big component so that they can be passed in and out at once.
  /// </summary>
#pragma warning restore CA1615
  [IoId("00000000-3baf-4e2d-8f59-4be3e23087bf")]
  public sealed class Chain : Component, IDocumentParent, IPinCushion {
    /// <summary>
    /// Holds every link of the chain; LeadingObject, TrailingObject, ObjectFromIndex, Links and the
    /// computation all look objects up here rather than in the outer document.
    /// </summary>
    private readonly Document _doc = Document.NewInertDocument();
    /// <summary>
    /// Instance ids of inner objects that asked for a global during the last inner solution; the
    /// resolve handler in ComputeInternal fills it, and the next ComputeInternal drains it and
    /// expires those objects.
    /// </summary>
    private readonly ConcurrentBag<Guid> _globalCallers = new ConcurrentBag<Guid>();
    /// <summary>
    /// Ids of the first and last chain objects (pins excluded), resolved against _doc on each
    /// access.
    /// </summary>
    private readonly Guid _leadingId;
    private readonly Guid _trailingId;
    /// <summary>
    /// Pin type ids gathered by IPinCushion.SupportedPins on first access and returned as is
    /// afterwards.
    /// </summary>
    private Guid[] _pinCache;

    /// <summary>
    /// Initializes a new, empty instance of the Chain class.
    /// </summary>
    public Chain() : base(new Nomen("Chain", "A linear chain of components.", "Params", "Util", 0, Rank.Hidden)) {
    }

    /// <summary>
    /// Initializes a new instance of the Chain class with the specified 
    /// component chain. An exception will be thrown if the chain cannot
    /// be validated through <see cref="ValidateChain"/>.
    /// </summary>
    /// <param name="objects">A chain of components to join. The components
    /// may be supplied in any order, but they must form a chain.</param>
    public Chain(params IDocumentObject[] objects) : base(new Nomen($"Chain ({objects.Length})", NomenInfo(objects))) {
      // External connections are allowed here because AddInputs and AddOutputs disconnect the end
      // parameters afterwards.
      if (!ValidateChain(objects, true, out var first, out var last, out string message))
        throw new Exception(message);

      var node = Node.Create();

      // The objects are written to a node and read back from it, and the read-back objects are
      // what enter the inner document.
      ObjectList.Store(node, objects);

      // These ids are later found in _doc by LeadingObject and TrailingObject, so AddInputs and
      // AddOutputs only mirror parameters when the read-back objects keep the ids of the
      // originals.
      _leadingId = first.InstanceId;
      _trailingId = last.InstanceId;

      // ChainIndex follows the order of the read-back list, so ObjectFromIndex(0) yields the first
      // object stored, for example.
      int i = 0;
      foreach (var item in ObjectList.ReadPureObjectList(node)) {
        item.CustomValues.Set("ChainIndex", i++);
        _doc.Objects.Add(item);
      }

      // Must follow the assignment of _leadingId and _trailingId, since both calls reach the end
      // objects through them.
      AddInputs();
      AddOutputs();
    }

    private static string NomenInfo(IDocumentObject[] objects) {
      // For three objects this gives "A linear chain of three components which only connect to
      // their immediate neighbours."
      return $"A linear chain of {objects.Length.ToEnglishNumeral(" ").ToLower()} components which only connect to their immediate neighbours.";
    }

    /// <summary>
    /// Initializes a new instance of the Chain class. This constructor 
    /// is only meant for loading previously stored chains 
    /// by means of <see cref="IReader"/>s.
    /// </summary>
    /// <param name="reader">Reader to reconstitute the chain from.</param>
    public Chain(IReader reader) : base(reader) {
      // Reads the same keys that Store writes; unlike the object constructor, no parameters are
      // added and no ChainIndex values are set here.
      _leadingId = reader.Guid128("LeadingObject");
      _trailingId = reader.Guid128("TrailingObject");
      foreach (var item in ObjectList.ReadPureObjectList(reader.FindReader("Chain"))) {
        _doc.Objects.Add(item);
      }
    }

    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Guid128("LeadingObject", _leadingId);
      writer.Guid128("TrailingObject", _trailingId);
      // The inner objects go under a child writer named "Chain", which the reader constructor
      // finds by that name.
      _doc.Objects.Store(writer.CreateWriter("Chain"));
    }
  

    /// <summary>
    /// Starts an ordering of the supplied chain links. Only the first
    /// supplied object is placed in the result.
    /// </summary>
    /// <param name="objects">Objects to order.</param>
    /// <returns>The ordered objects, or null if fewer than two objects were supplied.</returns>
    public static IDocumentObject[] OrderChainLinks(IDocumentObject[] objects) {
      // Any array of two or more objects yields a one-element array holding objects[0].
      if (objects == null || objects.Length < 2) {
        return null;
      }

      var ordered = new LinkedList<IDocumentObject>();
      ordered.AddFirst(objects[0]);

      var ps = objects.Convert(o => new Family(o));

      return ordered.ToArrayUnsafe();
    }

    protected override IAttributes CreateAttributes() {
      return new ChainAttributes(this);
    }

    #region hierarchy

    /// <summary>
    /// Checks whether the specified object can be used in a chain.
    /// </summary>
    /// <param name="obj">Object to check.</param>
    /// <returns>True if the object is a component or a parameter (but not a pin),
    /// false if otherwise.</returns>
    public static bool IsChainObject(IDocumentObject obj) {
      // Pins are excluded, so they never count towards the two links ValidateChain demands and are
      // never chosen as first or last.
      return obj is Component || (obj is IParameter && !(obj is IPin));
    }

    /// <summary>
    /// Checks whether a chain of objects could be safely combined into a Chain.
    /// </summary>
    /// <param name="chain">An ordered chain of objects to be checked.</param>
    /// <param name="allowExternalConnections">A flag which indicates whether the first component in the
    /// chain is allowed to have external input connections as well as whether
    /// the last component is allowed to have external output connections. The flag
    /// does not impact connections between the objects in the chain.</param>
    /// <param name="first">First functional link of the chain. (functional
    /// implies that pins only do not count).</param>
    /// <param name="last">Last functional link of the chain. (functional
    /// implies that pins only do not count).</param>
    /// <param name="message">The reason a component chain cannot be validated.</param>
    /// <returns>A boolean value that indicates whether the chain is valid.</returns>
    public static bool ValidateChain(IDocumentObject[] chain, bool allowExternalConnections, out IDocumentObject first, out IDocumentObject last, out string message) {
      // The checks run in a fixed order and stop at the first failure, which decides the message;
      // first and last stay null only when the array is empty or holds a null.
      if (chain.IsNullOrEmpty()) {
        message = "Chain may not be empty.";
        first = null;
        last = null;
        return false;
      }

      if (!ValidateNulls(chain)) {
        message = "Chain may not contain null objects";
        first = null;
        last = null;
        return false;
      }

      // This check also sets first and last, which the later local start and end checks need.
      if (!ValidateCount(chain, out first, out last)) {
        message = "Chain must contain at least two linking objects.";
        return false;
      }

      if (!ValidateDocument(chain)) {
        message = "Components in the chain must all belong to the same document.";
        return false;
      }

      // When external connections are allowed, the first object may still have incoming wires and
      // the last object outgoing wires.
      if (!allowExternalConnections) {

        if (!ValidateLocalStart(first)) {
          message = "The first component in the chain may not have any wires coming in.";
          return false;
        }

        if (!ValidateLocalEnd(last)) {
          message = "The last component in the chain may not have any wires going out.";
          return false;
        }
      }

      if (!ValidateLocalPins(chain)) {
        message = "Pins may only connect to other objects within the chain.";
        return false;
      }

      if (!ValidateLinearity(chain)) {
        message = "Each object in the chain must have connections to both adjacent objects and nothing else.";
        return false;
      }

      message = null;
      return true;
    }

    private static bool ValidateNulls(IDocumentObject[] chain) {
      // This duplicates the emptiness test in ValidateChain, so the method also stands on its own.
      if (chain.IsNullOrEmpty()) {
        return false;
      }

      for (int i = 0; i < chain.Length; i++) {
        if (chain[i] == null) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Scans the whole array, so first ends up as the earliest chain object and last as the latest;
    /// for [pin, A, pin, B] the result is A and B with a count of two.
    /// </summary>
    private static bool ValidateCount(IDocumentObject[] chain, out IDocumentObject first, out IDocumentObject last) {
      first = null;
      last = null;

      int count = 0;

      for (int i = 0; i < chain.Length; i++) {
        if (IsChainObject(chain[i])) {
          ++count;
          first = first ?? chain[i]; // take the first chain object we come across
          last = chain[i];
        }
      }


      return count >= 2;
    }

    private static bool ValidateDocument(IDocumentObject[] chain) {
      // Compares each Document to that of chain[0], so one mismatch anywhere fails the check.
      for (int i = 1; i < chain.Length; i++) {
        if (chain[0].Document != chain[i].Document) {
          return false;
        }
      }

      return true;
    }

    private static bool ValidateLocalStart(IDocumentObject first) {
      // A parameter counts as its own single input, so a leading parameter must have no sources at
      // all.
      foreach (var input in ObjectInputs(first)) {
        if (input.Inputs.Count != 0) {
          return false;
        }
      }

      return true;
    }

    private static bool ValidateLocalEnd(IDocumentObject last) {
      foreach (var output in ObjectOutputs(last)) {
        if (output.Outputs.Count != 0) {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Pins are only checked against the membership of the chain, so a pin may link any two chain
    /// objects, in either direction.
    /// </summary>
    private static bool ValidateLocalPins(IDocumentObject[] chain) {
      var set = chain.ToInstanceIdSet();

      foreach (var obj in chain) {
        if (obj is IPin pin) {
          // A pin that is not a parameter has no wires to inspect and is accepted.
          if (!(obj is IParameter param)) {
            continue;
          }

          foreach (var id in param.Inputs.Forwards) {
            if (!set.Contains(id)) {
              return false;
            }
          }

          foreach (var id in param.Outputs.Forwards) {
            if (!set.Contains(id)) {
              return false;
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Only consecutive chain objects are compared, so pins between them are stepped over; the test
    /// looks at the inputs of each later object and not at the outputs of the earlier one.
    /// </summary>
    private static bool ValidateLinearity(IDocumentObject[] chain) {
      IDocumentObject prev = null;
      for (int i = 0; i < chain.Length; i++) {
        if (IsChainObject(chain[i])) {
          if (prev != null) {
            int count1, count2;
            Interconnections(prev, chain[i], out count1, out count2);

            // Any source of the later object that is not an output of its predecessor breaks
            // linearity: if B takes wires from A's output and from some X, then interior = 1 and
            // exterior = 1, and the check fails.
            if (count2 > 0) {
              return false;
            }

            // At least one wire must run from the predecessor into the next object.
            if (count1 == 0) {
              return false;
            }
          }

          prev = chain[i];
        }
      }

      return true;
    }
    #endregion

    #region parameters

    /// <summary>
    /// Left empty because the parameters depend on the chained objects and are added by the private
    /// overloads below.
    /// </summary>
    protected override void AddInputs(InputAdder inputs) { }
    protected override void AddOutputs(OutputAdder outputs) { }

    /// <summary>
    /// For each input of the leading object, a fresh parameter of the same registered type is
    /// created, takes over that input's properties, and is set to tree access so whole trees pass
    /// through unchanged. The inner input is then reverted and loses all its wires, so data only
    /// reaches it through ComputeInternal.
    /// </summary>
    private void AddInputs() {
      foreach (var input in ObjectInputs(LeadingObject)) {
        var entry = ObjectProxies.FindById(IO.GetIdentifier(input.GetType()));
        var param = (IParameter)entry.Emit(null);
        AbstractParameter.SiphonProperties(input, param);
        AbstractParameter.RevertProperties(input, StateAspects.Revertable);
        Connections.DisconnectAllInputs(input);

        if (param is AbstractParameter abst) {
          abst.Access = Access.Tree;
        }
        else {
          throw new Exception("A component with input parameters which do not derive from AbstractParameter cannot be chained.");
        }

        Parameters.AddInput(param);
      }
    }

    /// <summary>
    /// Mirrors AddOutputs onto the trailing object's outputs, keeping their order, which
    /// ComputeInternal relies on to pair output i of the chain with output i of the trailing
    /// object.
    /// </summary>
    private void AddOutputs() {
      foreach (var output in ObjectOutputs(TrailingObject)) {
        var entry = ObjectProxies.FindById(IO.GetIdentifier(output.GetType()));
        var param = (IParameter)entry.Emit(null);
        AbstractParameter.SiphonProperties(output, param);
        AbstractParameter.RevertProperties(output, StateAspects.Revertable);
        Connections.DisconnectAllOutputs(output);

        if (param is AbstractParameter abst) {
          abst.Access = Access.Tree;
        }
        else {
          throw new Exception("A component with output parameters which do not derive from AbstractParameter cannot be chained.");
        }

        Parameters.AddOutput(param);
      }
    }

    /// <summary>
    /// Moves the wires on each input of leading onto the chain input at the same index, and
    /// likewise for outputs, recording every change in actions so it can be undone. The counts must
    /// match the chain's parameters exactly, otherwise an exception is raised before any wire
    /// moves.
    /// </summary>
    public void MigrateConnections(IDocumentObject leading, IDocumentObject trailing, ActionList actions) {
      var leadInputs = ObjectInputs(leading);
      if (leadInputs.Length != Parameters.InputCount) {
        throw new Exception("The provided leading object must have the correct number of inputs.");
      }

      var trailOutputs = ObjectOutputs(trailing);
      if (trailOutputs.Length != Parameters.OutputCount) {
        throw new Exception("The provided trailing object must have the correct number of outputs.");
      }

      for (int i = 0; i < leadInputs.Length; i++) {
        Connections.MigrateAllInputs(leadInputs[i], Parameters.Input(i), actions);
      }

      for (int i = 0; i < trailOutputs.Length; i++) {
        Connections.MigrateAllOutputs(trailOutputs[i], Parameters.Output(i), actions);
      }
    }

    /// <summary>
    /// The reverse of MigrateConnections: wires move from the chain's parameters back onto the
    /// matching parameters of the restored objects, with the same count checks.
    /// </summary>
    private void UnmigrateConnections(IDocumentObject leading, IDocumentObject trailing, ActionList actions) {
      var leadInputs = ObjectInputs(leading);
      if (leadInputs.Length != Parameters.InputCount) {
        throw new Exception("The provided leading object must have the correct number of inputs.");
      }

      var trailOutputs = ObjectOutputs(trailing);
      if (trailOutputs.Length != Parameters.OutputCount) {
        throw new Exception("The provided trailing object must have the correct number of outputs.");
      }

      for (int i = 0; i < leadInputs.Length; i++) {
        Connections.MigrateAllInputs(Parameters.Input(i), leadInputs[i], actions);
      }

      for (int i = 0; i < trailOutputs.Length; i++) {
        Connections.MigrateAllOutputs(Parameters.Output(i), trailOutputs[i], actions);
      }
    }
    #endregion

    #region accessors
    private IDocumentObject LeadingObject {
      get { return _doc.Objects.Find(_leadingId); }
    }

    private IDocumentObject TrailingObject {
      get { return _doc.Objects.Find(_trailingId); }
    }

    /// <summary>
    /// A linear search over the inner objects; objects without a ChainIndex read as -1, so only a
    /// request for -1 can return one of them.
    /// </summary>
    internal IDocumentObject ObjectFromIndex(int index) {
      foreach (var obj in _doc.Objects.Objects) {
        if (obj.CustomValues.Get("ChainIndex", -1) == index) {
          return obj;
        }
      }
      return null;
    }

    /// <summary>
    /// A standalone parameter serves as its own input, a component supplies its input list, and any
    /// other object has none.
    /// </summary>
    private static IParameter[] ObjectInputs(IDocumentObject obj) {
      if (obj is IParameter param) {
        return new[] { param };
      }

      if (obj is Component comp) {
        return comp.Parameters.Inputs.ToArrayUnsafe();
      }

      return new IParameter[0];
    }

    private static IParameter[] ObjectOutputs(IDocumentObject obj) {
      if (obj is IParameter param) {
        return new[] { param };
      }

      if (obj is Component comp) {
        return comp.Parameters.Outputs.ToArrayUnsafe();
      }

      return new IParameter[0];
    }
    #endregion

    #region properties

    /// <summary>
    /// The union of pins supported by every chain object that is a pin cushion, with duplicates
    /// dropped through the set.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins {
      get {
        if (_pinCache is Guid[] cache) {
          return cache;
        }

        var set = new HashSet<Guid>();
        foreach (var obj in _doc.Objects.ActiveObjects) {
          if (IsChainObject(obj)) {
            if (obj is IPinCushion cush) {
              foreach (var pin in cush.SupportedPins) {
                set.Add(pin);
              }
            }
          }
        }
        cache = set.ToArrayUnsafe();
        _pinCache = cache;
        return cache;
      }
    }

    /// <summary>
    /// Includes pins as well as components and parameters, and ChainLength counts the same
    /// collection.
    /// </summary>
    public IEnumerable<IDocumentObject> Links {
      get { return _doc.Objects.Objects; }
    }

    public int ChainLength {
      get { 
        return _doc.Objects.Count;
      }
    }
    #endregion

    #region inputpanel

    public override void AppendToInputPanel(InputPanel panel) {
      base.AppendToInputPanel(panel);
      // This category is dropped from the panel a chain inherits from its base class.
      panel.RemoveCategory("Meta Mixing Recipe");

      AppendChainBreaking(panel);
    }

    private void AppendChainBreaking(InputPanel panel) {
      using (panel.BeginCategory("Chaining")) {
        var bar = panel.AddBar(false);
        bar.ElementHeight = 48;
        // Breaking the chain does nothing while the chain sits in no document.
        bar.AddPushButton(AbstractIcon.FromName("BreakChain"), new Nomen("Break Chain", "Break this chain into loose components again."), () => {
          var doc = Document;
          if (doc != null) {
            var node = Node.Create();
            // The inner objects are written out and read back, and the read-back objects are what
            // enter the outer document.
            _doc.Objects.Store(node);

            var dict = new Dictionary<Guid, Guid>();
            var actions = new ActionList();

            foreach (var item in ObjectList.ReadPureObjectList(node)) {
              item.CustomValues.Delete("ChainIndex");
              // The outer document may give the added objects new ids; dict records old-to-new ids
              // so that ApplyIdMap can repair the links between them and the end objects can be
              // found again.
              doc.Objects.Add(item, dict);
              actions.Add(new CreateObjectAction(item));
            }

            doc.Objects.ApplyIdMap(dict);

            var leading = doc.Objects.Find(dict[_leadingId]);
            var trailing = doc.Objects.Find(dict[_trailingId]);

            // Runs after the objects are added, because the wires are moved onto their parameters,
            // and before the chain is removed, while its own parameters still hold the wires.
            UnmigrateConnections(leading, trailing, actions);

            actions.Add(new DeleteObjectAction(this));
            doc.Objects.Remove(this);
            // Object creation, wire moves and the deletion are all recorded in one action list, so
            // a single undo restores the chain.
            doc.Undo.Do(new VerbNoun("Break", "Chain"), actions);
          }
        });
      }

      panel.MoveCategoryBelow("Chaining", "State");
    }
    #endregion

    #region computation
    IDocumentObject IDocumentParent.ParentObject {
      get { return this; }
    }

    /// <summary>
    /// The time reported excludes any time spent resolving globals in the outer document, because
    /// the resolve handler pauses the stopwatch while it works.
    /// </summary>
    protected override SolutionData ComputeInternal(Solution solution, CallStack stack) {
      TransferPins(solution);

      // Sharedness
      var shared = new SharedData(solution, stack, this);

      var time = Stopwatch.StartNew();

      // Transfer all inbound data.
      var inputs = new ITree[Parameters.InputCount];
      var leading = LeadingObject;

      // Expiring the leading object, and every inner object that fetched a global last time,
      // forces them to recompute against the new inputs and the current outer globals.
      leading.Expire();
      while (_globalCallers.TryTake(out var item)) {
        _doc.Objects.Find(item)?.Expire();
      }
      var input = ObjectInputs(leading);
      // Input i of the chain feeds input i of the leading object; the leading object's input state
      // is replaced by a completed solution that already holds the incoming tree, so the inner
      // solution takes it as given.
      for (int i = 0; i < Parameters.InputCount; i++) {
        inputs[i] = Parameters.Input(i).State.Data.Tree();
        var inputSolution = SolutionData.FromData(solution.Id, TimeSpan.Zero, inputs[i]);
        var inputState = ObjectSolutionState.Initial.Complete(inputSolution);
        ActiveObject.OverrideState((ActiveObject)input[i], inputState);
      }

      // Lookups that the inner document cannot answer are resolved by the outer document with this
      // chain as the caller. When that yields nothing, the tree already on the event is kept. The
      // caller's id is saved so the next computation expires it.
      EventHandler<ResolveGlobalEventArgs> eh = (sender, e) => {
        time.Stop();
        var tree = Document?.Globals.Resolve(e.Search, this, solution, stack);
        e.Tree = tree ?? e.Tree;
        _globalCallers.Add(e.Object.InstanceId);
        time.Start();
      };
      _doc.Globals.ResolveExternal += eh;
      try {
        // Waits for the inner solution and rethrows its cancellation; the handler is removed in
        // finally so it is detached even when the wait throws.
        _doc.Solution.StartWait(solution.Source).Token.ThrowIfCancellationRequested();
      }
      finally {
        _doc.Globals.ResolveExternal -= eh;
      }

      var outputs = ObjectOutputs(TrailingObject);
      var data = SolutionData.Empty(solution.Id);
      for (int i = 0; i < Parameters.OutputCount; i++) {
        var tree = outputs[i].State.Data.Tree();
        // When an output is associated with an input, its tree is reshaped to match the incoming
        // tree for that input, provided the index lies within the input array.
        int associatedIndex = Parameters.AssociatedInput(i);
        if (associatedIndex >= 0 && associatedIndex < inputs.Length) {
          tree = Garden.MakeTreeLikeOtherTree(tree, inputs[associatedIndex]);
        }
        data.SetTree(Parameters.Output(i).InstanceId, tree);
      }

      solution.Token.ThrowIfCancellationRequested();
      data.Duration = time.Elapsed;
      return data;
    }

    /// <summary>
    /// Clears the inner document's global pins and then adds a fresh parameter for each pin above
    /// and below this chain, carrying over that pin's persistent data, so inner objects see the
    /// same pin values as the chain. The lock on _doc keeps concurrent calls from interleaving
    /// their removals and additions.
    /// </summary>
    private void TransferPins(Solution solution) {
      lock (_doc) {
        foreach (var pin in _doc.Objects.Pins) {
          _doc.Objects.RemoveGlobalPin(pin.PinTypeId);
        }
        solution.Token.ThrowIfCancellationRequested();
        foreach (var p in Pins.AboveAndBelow) {
          if (ObjectProxies.FindById(p.PinTypeId)?.Emit(null) is IParameter tkn) {
            tkn.PersistentDataWeak = ((IParameter)p).PersistentDataWeak;
            _doc.Objects.AddGlobalPin((IPin)tkn);
          }
        }
      }
    }

    /// <summary>
    /// The work is done in ComputeInternal.
    /// </summary>
    protected override void Process(IDataAccess access) { /* no-op */ }

    /// <summary>
    /// Counts the wires arriving at b's inputs: interior for those coming from one of a's outputs,
    /// exterior for those coming from anywhere else.
    /// </summary>
    internal static void Interconnections(IDocumentObject a, IDocumentObject b, out int interior, out int exterior) {
      interior = 0;
      exterior = 0;

      var outputs = ObjectOutputs(a);

      foreach (var input in ObjectInputs(b)) {
        foreach (var id in input.Inputs.Forwards) {
          if (GetIdInSequence(id, in outputs)) {
            interior += 1;
          }
          else {
            exterior += 1;
          }
        }
      }
    }

    /// <summary>
    /// A linear search for id among the instance ids of outputs.
    /// </summary>
    private static bool GetIdInSequence(Guid id, in IParameter[] outputs) {
      foreach (var value in outputs) {
        if (value.InstanceId == id)
          return true;
      }
      return false;
    }
    #endregion

    /// <summary>
    /// Pairs an object's own instance id with the ids of its whole family, taken from EntireFamily.
    /// </summary>
    private readonly struct Family {
      public readonly Guid Top;
      public readonly HashSet<Guid> Sub;
      public Family(IDocumentObject obj) {
        Top = obj.InstanceId;
        Sub = new HashSet<Guid>();
        foreach (var part in obj.EntireFamily) {
          Sub.Add(part.InstanceId);
        }
      }
    }
  }
}
