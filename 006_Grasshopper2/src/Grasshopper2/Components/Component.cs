/*
 * Provides the abstract base for every component. It builds the component's input and output
 * parameters through AddInputs and AddOutputs, and stores and restores them together with the
 * label, icon mode, threading state and pins. ComputeInternal turns each solve into iterations: it
 * gathers inputs into a SharedData and lets CreateIterations step coverages over the input trees
 * item by item and twig by twig. It then runs PreProcess, the per-iteration Process (inline,
 * threaded or on the UI thread) and PostProcess, and copies messages and trees into a
 * SolutionData. Viewport display and baking are delegated to the parameters, and the input panel
 * gains meta data mixing controls, backed by a temporary mixing document, and pin toggles with
 * undo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using GrasshopperIO;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Grasshopper2.Parallel;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Bake;
using Eto.Forms;
using Eto.Drawing;
using PointF = Eto.Drawing.PointF;

namespace Grasshopper2.Components;

/// <summary>
/// Base class for all components.
/// </summary>
public abstract class Component : ActiveObject, IBakeAware, IGuidAware
{
  #region structs
  /// <summary>
  /// Helper struct to store pin index and pin object.
  /// </summary>
  private readonly struct PinState
  {
    /// <summary>
    /// Captures a pin together with the index it held on the component, so a detached pin can later
    /// be reattached at the same place.
    /// </summary>
    public PinState(IPin pin, int index)
    {
      Pin = pin;
      Index = index;
    }

    public IPin Pin { get; }
    /// <summary>
    /// Read through the pin each time rather than stored, so it always matches the pin's current
    /// type id, which is also the key the pin toggles use for their cache.
    /// </summary>
    public Guid Type => Pin.PinTypeId;
    public int Index { get; }
  }
  #endregion

  /// <summary>
  /// This thread-local boolean instructs all Component instances to disregard their
  /// construction routine. Only Container uses this right at the end of container
  /// decompilation.
  /// </summary>
  internal static ThreadLocal<bool> _optimiseConstuctor = new();

  /// <summary>
  /// Shared zero-length array given to iterations of components without inputs, pins or outputs, so
  /// those cases allocate no coverage arrays.
  /// </summary>
  private static readonly Coverage[] _emptyCoverage = new Coverage[0];
  private string? _label;
  /// <summary>
  /// Cached result of DisplayCapable, valid only while _displayCapableKnown is true;
  /// ForgetDisplayCapable clears that flag.
  /// </summary>
  private bool _displayCapable;
  private bool _displayCapableKnown;

  /// <summary>
  /// Builds a fresh component in a fixed order. Pins come first for pin cushions, then the
  /// parameter collection, which must exist before AddInputs and AddOutputs fill it.
  /// VariableParameterMaintenance runs last, once all parameters are in place.
  /// </summary>
  protected Component(Nomen nomen) : base(nomen)
  {
    // With the thread-local flag set, Parameters and Pins stay null and no SelectedChanged handler
    // is attached.
    if (_optimiseConstuctor.Value)
    {
      // Don't do anything in the constructor and let the container decompilation code do the rest.
      return;
    }

    // Create parameter collection and populate it.
    if (this is IPinCushion)
      Pins = new Pins(this);

    Parameters = new ComponentParameters(this);
    AddInputs(new InputAdder(this));
    AddOutputs(new OutputAdder(this));

    VariableParameterMaintenance();

    // Keeps parameter selection in step with the component; the IReader constructor attaches the
    // same handler.
    SelectedChanged += SelectedChangedHandler;
  }

  /// <summary>
  /// Called to add all input parameters.
  /// </summary>
  /// <param name="inputs">Input adder instance.</param>
  protected abstract void AddInputs(InputAdder inputs);

  /// <summary>
  /// Called to add all output parameters.
  /// </summary>
  /// <param name="outputs">Output adder instance.</param>
  protected abstract void AddOutputs(OutputAdder outputs);

  /// <summary>
  /// Called once for every valid iteration.
  /// </summary>
  /// <param name="access">Data access for the current iteration.</param>
  protected abstract void Process(IDataAccess access);

  /// <summary>
  /// Supplies the component-specific canvas attributes.
  /// </summary>
  protected override IAttributes CreateAttributes()
  {
    return new ComponentAttributes(this);
  }

  /// <summary>
  /// Copies the component's selection state onto every input and output parameter whenever it
  /// changes.
  /// </summary>
  private void SelectedChangedHandler(object? sender, ObjectEventArgs e)
  {
    foreach (var parameter in Parameters)
      parameter.Selection = Selection;
  }

  /// <summary>
  /// Writes the items the IReader constructor reads back. Label and IconMode are written only when
  /// they differ from the reader's fallbacks (null and Application), so a plain component stores
  /// neither.
  /// </summary>
  public override void Store(IWriter writer)
  {
    base.Store(writer);

    writer.Integer32("Threading", (int)Threading);
    writer.Storable("Parameters", Parameters);
    if (!string.IsNullOrWhiteSpace(Label))
      writer.String("Label", Label);
    if (IconMode != NameIconMode.Application)
      writer.Integer32("IconMode", (int)IconMode);

    // Pins are stored only for pin cushions that have a collection; the reader creates an empty
    // collection when this item is absent.
    if (this is IPinCushion cushion && cushion.Pins is not null)
      writer.Storable("Pins", cushion.Pins);
  }

  /// <summary>
  /// Restores a stored component without calling AddInputs or AddOutputs. The parameters come
  /// entirely from the stored "Parameters" item, which is required, as is "Threading".
  /// </summary>
  protected Component(IReader reader) : base(reader)
  {
    SelectedChanged += SelectedChangedHandler;

    // The label goes straight into the field, skipping the setter's layout invalidation while the
    // object is still being built.
    if (reader.HasItem("Label"))
      _label = reader.String("Label");
    else
      _label = null;

    if (reader.HasItem("IconMode"))
      IconMode = (NameIconMode)reader.Integer32("IconMode");
    else
      IconMode = NameIconMode.Application;

    Threading = (ThreadingState)reader.Integer32("Threading");
    Parameters = new ComponentParameters(this);
    Parameters.Restore(reader.FindReader("Parameters")!);
    // Runs after the parameters are restored, matching the order used by the building constructor.
    VariableParameterMaintenance();

    if (this is IPinCushion)
    {
      var pinReader = reader.FindReader("Pins");
      if (pinReader is not null)
        Pins = new Pins(this, pinReader);
      else
        Pins = new Pins(this);
    }
  }

  /// <summary>
  /// Holds the inputs and outputs; assigned by both constructors unless the thread-local flag
  /// skipped construction.
  /// </summary>
  public ComponentParameters Parameters { get; }

  /// <summary>
  /// Lists the instance ids of this component's own input and output parameters, in index order.
  /// </summary>
  public override IObjectConnectivity Connectivity
  {
    get
    {
      var p = Parameters;

      var inputs = new Guid[p.InputCount];
      for (int i = 0; i < inputs.Length; i++)
        inputs[i] = p.Input(i).InstanceId;
      var outputs = new Guid[p.OutputCount];
      for (int i = 0; i < outputs.Length; i++)
        outputs[i] = p.Output(i).InstanceId;

      return new ObjectConnectivity(this.InstanceId, inputs, outputs);
    }
  }

  /// <summary>
  /// Unlike Connectivity, lists the ids of the objects wired into each input and out of each
  /// output, flattened across parameters in order. The lists start at two slots per parameter,
  /// which only affects allocation.
  /// </summary>
  public IObjectConnectivity ConnectivityComplete
  {
    get
    {
      var p = Parameters;
      var inputs = new List<Guid>(p.InputCount * 2);
      foreach (var input in p.Inputs)
        inputs.AddRange(input.Inputs.ToArray());

      var outputs = new List<Guid>(p.OutputCount * 2);
      foreach (var output in p.Outputs)
        outputs.AddRange(output.Outputs.ToArray());

      return new ObjectConnectivity(this.InstanceId, inputs, outputs);
    }
  }

  /// <summary>
  /// Yields all inputs, then all outputs, so every parameter is reached as a child of the
  /// component.
  /// </summary>
  public override IEnumerable<IDocumentObject> ChildrenObjects
  {
    get
    {
      foreach (var param in Parameters.Inputs)
        yield return param;
      foreach (var param in Parameters.Outputs)
        yield return param;
    }
  }

  public string? Label
  {
    get => _label;
    // Null, empty or whitespace-only values all clear the label. Layout is invalidated and
    // OnLayoutChanged is called only on a real change, compared ordinally, so setting "Sum" twice
    // or clearing an already null label does nothing.
    protected set
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        if (_label is not null)
        {
          _label = null;
          Attributes?.InvalidateLayout();
          OnLayoutChanged();
        }
      }
      else
      {
        if (!string.Equals(value, _label, StringComparison.Ordinal))
        {
          _label = value;
          Attributes?.InvalidateLayout();
          OnLayoutChanged();
        }
      }
    }
  }

  private NameIconMode _iconMode = NameIconMode.Application;
  public NameIconMode IconMode
  {
    get => _iconMode;
    // Relayout depends on the resolved mode, not the stored one. With canvas icons shown,
    // switching from Application to Icon stores a new value but resolves to Icon both times, so no
    // layout is invalidated.
    set
    {
      if (_iconMode == value)
        return;

      var oldResolved = ResolveIconMode(_iconMode);
      _iconMode = value;
      var newResolved = ResolveIconMode(value);

      if (oldResolved != newResolved)
      {
        Attributes?.InvalidateLayout();
        OnLayoutChanged();
      }
    }
  }

  /// <summary>
  /// Maps Application to Icon or Name according to the current CanvasShowIcons setting; any other
  /// mode is returned unchanged.
  /// </summary>
  public NameIconMode ResolveIconMode(NameIconMode mode)
  {
    if (mode == NameIconMode.Application)
      mode = Settings.CanvasShowIcons
             ? NameIconMode.Icon
             : NameIconMode.Name;
    return mode;
  }

  /// <summary>
  /// Only output parameters are expired; recipients further downstream are reached through them.
  /// </summary>
  protected override void ExpireAllRecipients()
  {
    foreach (var param in Parameters.Outputs)
      param.Expire();
  }

  /// <summary>
  /// Chooses how Process(IDataAccess[], CancellationToken) runs several iterations; stored and
  /// restored as an integer.
  /// </summary>
  public ThreadingState Threading { get; set; }

  /// <summary>
  /// Last iteration count, clipped to 1..16384, used as the initial list capacity for the next
  /// solve. For example, a solve of 40000 iterations leaves 16384 here, and a solve with none
  /// leaves 1.
  /// </summary>
  private int _iterationGuesstimate = 2;

  /// <summary>
  /// Raised with the freshly created iterations before any of them is processed, so a subscriber
  /// can adjust their state first.
  /// </summary>
  internal event EventHandler<Iteration[]>? ComputeIterationsCreated;

  /// <summary>
  /// Cancellation is checked between every stage, so a cancelled token ends the solve with an
  /// OperationCanceledException instead of returning partial solution data.
  /// </summary>
  protected override SolutionData ComputeInternal(Solution solution, CallStack stack)
  {
    solution.Token.ThrowIfCancellationRequested();

    // 1. BeforeProcess. User code executed once before anything at all happens.
    try
    {
      SetProgressPercentage(0);
      // Failures here are only logged, not turned into component messages, and the solve carries
      // on.
      BeforeProcess(solution);
    }
    catch (Exception ex)
    {
      Logger.Add(ex, "Component.ComputeInternal()");
    }

    // 2. Create sharedData definition. Gather inputs, outputs, settings.
    var shared = new SharedData(solution, stack, this);

    solution.Token.ThrowIfCancellationRequested();

    // 3. Create Iterations
    var iterations = CreateIterations(shared, _iterationGuesstimate);
    // Remembered for sizing the next solve's iteration list.
    _iterationGuesstimate = iterations.Length.Clip(1, 16384);
    shared.Iterations = iterations.Length;

    solution.Token.ThrowIfCancellationRequested();
    HasBegunSolving = true; // Signal to any Value that complains

    // Allow container solver to set specific state on Iteration instances.
    ComputeIterationsCreated?.Invoke(this, iterations);

    // 3. Process Iterations
    var timer = Stopwatch.StartNew();
    {
      // 3a. PreProcess user function.
      try
      {
        PreProcess(solution);
      }
      catch (Exception ex)
      {
        // PreProcess and PostProcess failures become error messages on the component, unlike
        // BeforeProcess failures, which only reach the log.
        shared.AddMessage(Message.Error("Exception in Component.PreProcess().", ex.Message));
      }
      solution.Token.ThrowIfCancellationRequested();

      // Progress reads 0 before BeforeProcess, 1 before processing, 99 after it and 100 after
      // PostProcess; a single iteration also reports 50 inside Process.
      SetProgressPercentage(1);

      // 3b, Run component main code
      Process(iterations, solution.Token);
      solution.Token.ThrowIfCancellationRequested();

      SetProgressPercentage(99);

      // 3c, PostProcess user function
      try
      {
        PostProcess(solution, shared.CustomData);
        solution.Token.ThrowIfCancellationRequested();
        SetProgressPercentage(100);
      }
      catch (Exception ex)
      {
        shared.AddMessage(Message.Error("Exception in Component.PostProcess().", ex.Message));
      }
    }
    // The timer covers PreProcess through PostProcess, not BeforeProcess or iteration creation;
    // its elapsed time later replaces the zero duration the solution data starts with.
    timer.Stop();

    // 4. Assemble solution data and output
    var data = SolutionData.FromData(solution.Id, TimeSpan.Zero, null);

    // 4a. Copy customdata
    data.CustomData.Siphon(shared.CustomData);

    // 4b. Copy messages
    data.AddMessages(shared.Messages);

    // Runs before the output stencils are turned into trees below.
    shared.EnsureEmptyStencils(); // Convert deceased channels to empty stencils

    // 4c. Copy input data
    for (int i = 0; i < Parameters.InputCount; i++)
    {
      var param = Parameters.Input(i);
      // Input trees are stored in the solution data under each input parameter's id, alongside the
      // output trees.
      var tree = shared.In[i].Tree;
      data.SetTree(param.InstanceId, tree);
    }

    // 4d. Copy output data
    for (int i = 0; i < Parameters.OutputCount; i++)
    {
      var param = Parameters.Output(i);
      var tree = shared.Out[i].Stencil.ToTree();
      // Each output tree passes through PostProcessTree, which returns it unchanged unless a
      // subclass overrides it.
      tree = PostProcessTree(tree, i, solution);
      data.SetTree(param.InstanceId, tree);
    }

    // 4e. Update parameters with flow state.
    if (solution.Mode == SolutionMode.Validating ||
        solution.Mode == SolutionMode.ValidatingSafe)
    {
      // Input parameters are hashed into the solution only in the two validating modes.
      foreach (var param in Parameters.Inputs)
        solution.HashParameter(param);
    }

    solution.Token.ThrowIfCancellationRequested();
    // Set last, from the stopwatch that was stopped after PostProcess.
    data.Duration = timer.Elapsed;
    return data;
  }

  /// <summary>
  /// Used by the engine to convert a raw output tree (validated) into something the user actually wants.
  /// The prime use of this function is Container, which wraps its embedded components and needs to convert its output trees 
  /// back to the original abstract level.
  /// </summary>
  /// <param name="tree">Incoming tree</param>
  /// <param name="index">Parameter index</param>
  /// <param name="solution">Originating solution</param>
  /// <returns>Output tree</returns>
  protected virtual ITree PostProcessTree(ITree tree, int index, Solution solution)
  {
    return tree;
  }

  /// <summary>
  /// Picks one of three strategies: a single empty iteration when there are no inputs, pins or
  /// outputs; a single iteration with output stencils when only outputs exist; otherwise the
  /// coverage-stepping loop. Pins count as inputs here.
  /// </summary>
  private static Iteration[] CreateIterations(SharedData shared, int iterationGuesstimate)
  {
    if (shared.In.Length + shared.Pins.Length == 0)
    {
      if (shared.Out.Length == 0)
      {
        return CreateIterationsNoInputsNoOutputs(shared);
      }
      else
      {
        return CreateIterationsNoInputs(shared);
      }
    }
    else
    {
      return CreateIterationsWithInputs(shared, iterationGuesstimate);
    }
  }

  private static Iteration[] CreateIterationsNoInputsNoOutputs(SharedData shared)
  {
    // Index 0 with empty coverages for all three groups, so Process still runs once.
    var iteration = new Iteration(shared, 0, _emptyCoverage, _emptyCoverage, _emptyCoverage);
    return [iteration];
  }

  private static Iteration[] CreateIterationsNoInputs(SharedData shared)
  {
    var outCoverage = InitialOutputCoverages(shared);
    for (int i = 0; i < shared.Out.Length; i++)
    {
      // Every output gets a stencil at Paths.Zero chosen by its access level, so the single
      // iteration has somewhere to write.
      var param = shared.Component.Parameters.Output(i);
      switch (param.Access)
      {
        case Access.Item:
          shared.Out[i].Stencil = StencilBuilder.ParameterItemStencil(param, Paths.Zero, [1]);
          break;

        case Access.Twig:
          shared.Out[i].Stencil = StencilBuilder.ParameterTwigStencil(param, Paths.Zero);
          break;

        case Access.Tree:
          shared.Out[i].Stencil = StencilBuilder.ParameterTreeStencil(param, Paths.Zero);
          break;
      }
    }

    var iteration = new Iteration(shared, 0, _emptyCoverage, _emptyCoverage, outCoverage);
    return [iteration];
  }

  /// <summary>
  /// Steps coverages across all inputs and pins in lockstep. Items advance first: every item input
  /// whose current twig still has items moves on, and the rest stay on their last item. When no
  /// item can advance, every non-tree input with another twig moves to it, and item indices reset
  /// to zero. For one item input with twigs of 3 and 1 items, this yields twig 0 items 0, 1 and 2,
  /// then twig 1 item 0: four iterations.
  /// </summary>
  private static Iteration[] CreateIterationsWithInputs(SharedData shared, int iterationGuesstimate)
  {
    // Break if any parameter is listening to an empty tree.
    foreach (var input in shared.In)
    {
      // A null or twig-less tree on any input that is not MayBeMissing ends the solve with no
      // iterations at all.
      if (input.Tree is null || input.Tree.PathCount == 0)
      {
        if (input.Requirement != Requirement.MayBeMissing)
          return [];
      }
    }

    // Pre-flight check and initial coverages.
    var coveragesIn = InitialInputCoverages(shared);
    // Pins are always treated as item access.
    var coveragesPins = InitialPinCoverages(shared);
    var coveragesOut = InitialOutputCoverages(shared);

    // Create data size template
    if (!shared.HasTreeInputs && !shared.HasInputData)
    {
      // This component has no data trees and no data at all, but it may have meta data.
      foreach (var input in shared.In)
      {
        // With no data and no trees, any required input means there is nothing to compute, so the
        // stencils are emptied and no iteration is returned. If every input may be missing, one
        // iteration runs with single stencils instead.
        if (input.Requirement != Requirement.MayBeMissing)
        {
          shared.EnsureEmptyStencils(); // In case there's any meta in
          return [];
        }
      }

      shared.EnsureSingleStencils(); // Repopulate valid meta data stencils.
      var singleIteration = new Iteration(shared, 0, coveragesIn, coveragesPins, coveragesOut);
      return [singleIteration];
    }

    // Iteration loop.
    var iterations = new List<Iteration>(iterationGuesstimate);
    // The first iteration uses the initial coverages, where every index is zero.
    iterations.Add(CreateIterationIfValid(shared, 0, coveragesIn, coveragesPins, coveragesOut));

    var token = shared.Solution.Token;
    // Iteration indices count up from 1; the loop ends through the break below once neither items
    // nor twigs can advance.
    for (int joint = 1; joint > 0; joint++)
    {
      token.ThrowIfCancellationRequested();

      if (TryIncrementItems(shared, coveragesIn, coveragesPins))
      {
        // Each item step also advances item outputs and grafts twig and tree outputs once more.
        IncrementItemsGraftTwigsAndTrees(coveragesOut);
        iterations.Add(CreateIterationIfValid(shared, joint, coveragesIn, coveragesPins, coveragesOut));
        continue;
      }

      if (TryIncrementTwigs(shared, coveragesIn, coveragesPins))
      {
        // Item indices restart at zero on the new twig for both inputs and pins. Item and twig
        // outputs move to the next twig, and tree outputs have their graft reset.
        ZeroOutItemIndices(coveragesIn);
        ZeroOutItemIndices(coveragesPins);
        IncrementTwigsGraftTrees(coveragesOut);
        iterations.Add(CreateIterationIfValid(shared, joint, coveragesIn, coveragesPins, coveragesOut));
        continue;
      }

      break;
    }

    var itArray = iterations.ToArray();
    // Output stencils are built from the complete iteration set, including any invalid iterations
    // marked with index -1.
    shared.CreateCoverageStencils(itArray);
    return itArray;
  }

  /// <summary>
  /// Starting coverage for each input, derived only from its access level.
  /// </summary>
  private static Coverage[] InitialInputCoverages(SharedData shared)
  {
    var coverages = new Coverage[shared.In.Length];
    for (int i = 0; i < coverages.Length; i++)
      coverages[i] = Coverage.CreateFromAccess(shared.In[i].Access);
    return coverages;
  }

  private static Coverage[] InitialPinCoverages(SharedData shared)
  {
    var coverages = new Coverage[shared.Pins.Length];
    for (int i = 0; i < coverages.Length; i++)
      coverages[i] = Coverage.CreateFromAccess(Access.Item);
    return coverages;
  }

  /// <summary>
  /// Output coverages start from each output's access and are then adjusted for the kinds of inputs
  /// present. With item inputs, twig outputs are grafted and tree outputs become a grafted twig
  /// coverage at twig 0. With twig inputs, tree outputs that still have tree access become a twig
  /// coverage at twig 0.
  /// </summary>
  private static Coverage[] InitialOutputCoverages(SharedData shared)
  {
    var coverages = new Coverage[shared.Out.Length];
    for (int i = 0; i < coverages.Length; i++)
      coverages[i] = Coverage.CreateFromAccess(shared.Out[i].Access);

    if (shared.HasItemInputs)
    {
      // Item inputs modulate item, twig and tree outputs.
      for (int i = 0; i < coverages.Length; i++)
      {
        if (coverages[i].Access == Access.Twig)
          coverages[i] = coverages[i].Graft();
        else if (coverages[i].Access == Access.Tree)
          coverages[i] = Coverage.CreateTwigCoverage(0).Graft();
      }
    }

    if (shared.HasTwigInputs)
    {
      // Twig inputs modulate twig and tree outputs.
      for (int i = 0; i < coverages.Length; i++)
      {
        if (coverages[i].Access == Access.Tree)
          coverages[i] = Coverage.CreateTwigCoverage(0);
      }
    }

    return coverages;
  }

  /// <summary>
  /// Advances the item index of every item-access input and every pin whose current twig has at
  /// least one more item, and reports whether any advanced. For example, with two inputs at item 1,
  /// one twig holding 3 items and the other 2, only the first moves to item 2 and the second keeps
  /// reusing item 1.
  /// </summary>
  private static bool TryIncrementItems(SharedData shared, Coverage[] coveragesIn, Coverage[] coveragesPins)
  {
    // Find items with remaining items
    bool yes = false;
    for (int i = 0; i < shared.In.Length; i++)
    {
      var coverage = coveragesIn[i];
      if (coverage.Access == Access.Item)
      {
        var tree = shared.In[i].Tree;
        // The twig bound skips inputs whose tree has no twig at the current index, such as an
        // empty tree on a MayBeMissing input.
        if (coverage.TwigIndex < tree.PathCount && coverage.ItemIndex < tree.Twigs[coverage.TwigIndex].LeafCount - 1)
        {
          coveragesIn[i] = coverage.IncrementItem();
          yes = true;
        }
      }
    }

    for (int i = 0; i < shared.Pins.Length; i++)
    {
      var coverage = coveragesPins[i];
      var tree = shared.Pins[i].Tree;
      if (coverage.TwigIndex < tree.PathCount && coverage.ItemIndex < tree.Twigs[coverage.TwigIndex].LeafCount - 1)
      {
        coveragesPins[i] = coverage.IncrementItem();
        yes = true;
      }
    }

    return yes;
  }

  /// <summary>
  /// Advances the twig index of every item or twig input, and every pin, that has another twig, and
  /// reports whether any advanced. Tree-access inputs are never stepped.
  /// </summary>
  private static bool TryIncrementTwigs(SharedData shared, Coverage[] coveragesIn, Coverage[] coveragesPins)
  {
    // Find twigs with remaining twigs
    bool yes = false;
    for (int i = 0; i < shared.In.Length; i++)
    {
      var coverage = coveragesIn[i];
      if (coverage.Access != Access.Tree)
      {
        var tree = shared.In[i].Tree;
        if (coverage.TwigIndex < tree.PathCount - 1)
        {
          coveragesIn[i] = coverage.IncrementTwig();
          yes = true;
        }
      }
    }

    for (int i = 0; i < shared.Pins.Length; i++)
    {
      var coverage = coveragesPins[i];
      var tree = shared.Pins[i].Tree;
      if (coverage.TwigIndex < tree.PathCount - 1)
      {
        coveragesPins[i] = coverage.IncrementTwig();
        yes = true;
      }
    }

    return yes;
  }

  /// <summary>
  /// Resets item coverages to item 0 on their current twig after a twig step; other access levels
  /// are left untouched.
  /// </summary>
  private static void ZeroOutItemIndices(Coverage[] coverages)
  {
    for (int i = 0; i < coverages.Length; i++)
    {
      var c = coverages[i];
      if (c.Access == Access.Item && c.ItemIndex != 0)
        coverages[i] = Coverage.CreateItemCoverage(c.TwigIndex, 0);
    }
  }

  /// <summary>
  /// Output side of an item step. Only Item, Twig and Tree access are expected; any other value
  /// throws.
  /// </summary>
  private static void IncrementItemsGraftTwigsAndTrees(Coverage[] coverages)
  {
    for (int i = 0; i < coverages.Length; i++)
    {
      switch (coverages[i].Access)
      {
        case Access.Item:
          coverages[i] = coverages[i].IncrementItem();
          break;

        case Access.Twig:
        case Access.Tree:
          coverages[i] = coverages[i].Graft();
          break;

        default:
          throw new ArgumentOutOfRangeException($"Unknown access level: '{coverages[i].Access}'");
      }
    }
  }

  /// <summary>
  /// Output side of a twig step: item and twig outputs move to the next twig, and tree outputs drop
  /// any graft back to 0.
  /// </summary>
  private static void IncrementTwigsGraftTrees(Coverage[] coverages)
  {
    for (int i = 0; i < coverages.Length; i++)
    {
      switch (coverages[i].Access)
      {
        case Access.Item:
        case Access.Twig:
          coverages[i] = coverages[i].IncrementTwig();
          break;

        case Access.Tree:
          if (coverages[i].GraftIndex > 0)
            coverages[i] = coverages[i].Graft(0);
          break;

        default:
          throw new ArgumentOutOfRangeException($"Unknown access level: '{coverages[i].Access}'");
      }
    }
  }

  /// <summary>
  /// Returns an iteration carrying the given index, or index -1 when an item or twig input that is
  /// MustExist or MayBeNull has nothing at its starting position. Invalid iterations stay in the
  /// list but are skipped when processing.
  /// </summary>
  private static Iteration CreateIterationIfValid(SharedData shared, int index, Coverage[] coveragesIn, Coverage[] coveragesPins, Coverage[] coveragesOut)
  {
    // If we're about to create an iteration of list on an empty tree and null/missing parameters are not allowed,
    // make this an invalid iteration (marked by index -1)
    // This check is only sensible once.
    for (int i = 0; i < coveragesIn.Length; i++)
    {
      var c = coveragesIn[i];
      // Only coverages at item 0 are tested, so each twig is checked once, when the stepping first
      // enters it.
      if (c.Access == Access.Item && c.ItemIndex == 0 && !shared.In[i].Tree.IsCoincidentWith(c))
      {
        var req = shared.In[i].Requirement;
        if (req == Requirement.MustExist || req == Requirement.MayBeNull)
          return new Iteration(shared, -1, coveragesIn, coveragesPins, coveragesOut);
      }
    }

    for (int i = 0; i < coveragesIn.Length; i++)
    {
      var c = coveragesIn[i];
      // A twig input at twig 0 of a tree with no paths has nothing to read.
      if (c.Access == Access.Twig && c.TwigIndex == 0 && shared.In[i].Tree.PathCount == 0)
      {
        var req = shared.In[i].Requirement;
        if (req == Requirement.MustExist || req == Requirement.MayBeNull)
          return new Iteration(shared, -1, coveragesIn, coveragesPins, coveragesOut);
      }
    }

    return new Iteration(shared, index, coveragesIn, coveragesPins, coveragesOut);
  }

  /// <summary>
  /// A lone iteration is processed inline on the calling thread, and only if it is valid; several
  /// are handed to a ComputeProcess. The array is cast to Iteration[], so it must really be one,
  /// which the arrays from CreateIterations are.
  /// </summary>
  protected virtual void Process(IDataAccess[] iterations, CancellationToken token)
  {
    if (iterations.Length == 0) return;

    if (iterations.Length == 1)
    {
      if (iterations[0] is Iteration p && p.Index >= 0 && p.HasAllRequiredInputs)
      {
        // Only one iteration and it's valid
        SetProgressPercentage(50);
        Process(p);
      }
      return;
    }

    SetProgressPercentage(1);

    var work = (Iteration[])iterations;
    var process = new ComputeProcess(this);

    // Flip threaded states for safe validation.
    var threading = Threading;
    // A ValidatingSafe solve never runs threaded; a multi-threaded component is downgraded to one
    // thread for it.
    if (threading == ThreadingState.MultiThreaded && iterations[0].Solution.Mode == SolutionMode.ValidatingSafe)
      threading = ThreadingState.SingleThreaded;

    switch (threading)
    {
      // Any unrecognised threading value processes no iterations.
      default:
        return;

      case ThreadingState.MultiThreaded:
        process.Perform(work, token);
        break;

      case ThreadingState.SingleThreaded:
        process.ThreadCount = 1;
        process.Perform(work, token);
        break;

      case ThreadingState.UiSingleThreaded:
        process.ThreadCount = 1;
        Logger.Add(Diagnostics.Level.Info, "Solving a component on the UI thread.");
        // Invoke blocks until the work has run on the UI thread, so every iteration is finished
        // when Process returns.
        Application.Instance.Invoke(() => { process.Perform(work, token); });
        break;
    }
  }

  /// <summary>
  /// Override to execute code before the engine starts processing iterations.
  /// </summary>
  /// <param name="solution">Originating solution instance.</param>
  protected virtual void BeforeProcess(Solution solution) { }

  /// <summary>
  /// Override to execute code before the main engine routine creates and solves iterations.
  /// </summary>
  /// <param name="solution">Originating solution instance.</param>
  protected virtual void PreProcess(Solution solution) { }

  /// <summary>
  /// Override to execute code after the engine has finished processing iterations and collating data.
  /// </summary>
  /// <param name="solution">Originating solution instance.</param>
  /// <param name="customData">Custom user data collected during the solve.</param>
  protected virtual void PostProcess(Solution solution, FleetingCustomData customData) { }

  /// <summary>
  /// Populates the input panel with the name, state, meta data mixing, bake and pin settings.
  /// </summary>
  /// <param name="panel">Input panel to populate.</param>
  public override void AppendToInputPanel(InputPanel panel)
  {
    // Sections are added in this order: name, state, meta mixing (only with at least one input and
    // one output), bake and, for pin cushions, pins.
    AppendUserNameInput(panel);
    AppendStateInput(panel, true, true);
    if (Parameters.InputCount > 0 && Parameters.OutputCount > 0)
      AppendMetaMixingInput(panel); // Any component that takes in an input and produces an output should at least have a meta mixing option.
    AppendBakeInput(panel);
    if (this is IPinCushion)
      AppendPinToggles(panel);
  }

  /// <summary>
  /// Four radio toggles pick the mixing behaviour, and an edit button opens the custom recipe
  /// editor. Each toggle acts only when switched on, and each choice expires the component and
  /// starts a new solution.
  /// </summary>
  protected void AppendMetaMixingInput(InputPanel panel)
  {
    using (panel.BeginCategory("Meta Data Mixing"))
    {
      var noneToggle = new RadioToggle
      (
        AbstractIcon.FromName("MetaInheritanceNone"),
        new Nomen("No Mixing", "Do not transfer any meta data from the inputs to the outputs.", "Inheritance", "Meta"),
        Parameters.MetaMixingBehaviour == MixingBehaviour.None,
        (enabled) =>
        {
          if (enabled)
            ActivateMetaMixingView(MixingBehaviour.None);
        }
      );
      var defaultToggle = new RadioToggle
      (
        AbstractIcon.FromName("MetaInheritanceDefault"),
        new Nomen("Default Mixing", "Transfer meta data from the inputs to the outputs using the default mixing recipe.", "Inheritance", "Meta"),
        Parameters.MetaMixingBehaviour == MixingBehaviour.Default,
        (enabled) =>
        {
          if (enabled)
            ActivateMetaMixingView(MixingBehaviour.Default);
        }
      );
      var fullToggle = new RadioToggle
      (
        AbstractIcon.FromName("MetaInheritanceFull"),
        new Nomen("Full Mixing", "Transfer all meta data from the inputs to the outputs.", "Inheritance", "Meta"),
        Parameters.MetaMixingBehaviour == MixingBehaviour.Full,
        (enabled) =>
        {
          if (enabled)
            ActivateMetaMixingView(MixingBehaviour.Full);
        }
      );
      var userToggle = new RadioToggle
      (
        AbstractIcon.FromName("MetaInheritanceUser"),
        new Nomen("Custom Mixing", "Transfer meta data from the inputs to the outputs using a custom mixing recipe.", "Inheritance", "Meta"),
        Parameters.MetaMixingBehaviour == MixingBehaviour.User,
        (enabled) =>
        {
          if (enabled)
          {
            // The first switch to custom mixing seeds a recipe from the previous behaviour,
            // because EnsureMetaMixRecipe reads MetaMixingBehaviour before it is set to User. It
            // then opens the editor modally; if an editor is already open, activation is skipped.
            if (Parameters.MetaMixingRecipe is null)
            {
              EnsureMetaMixRecipe();
              Parameters.MetaMixingBehaviour = MixingBehaviour.User;
              if (!DisplayMixingView(true))
                return;
            }
            ActivateMetaMixingView(MixingBehaviour.User);
          }
        }
      );
      var editButton = new PushButton
      (
        AbstractIcon.FromName("MetaInheritanceEdit"),
        new Nomen("Mixing Rules", "Edit the custom meta data mixing recipe.", "Inheritance", "Meta"),
        () => DisplayMixingView(false)
      );
      // Editing has nothing to work on until a recipe exists or custom mixing is selected.
      if (Parameters.MetaMixingRecipe is null && Parameters.MetaMixingBehaviour != MixingBehaviour.User)
        editButton.Enabled = false;
      var spacer = new Spacer(Nomen.Empty, 5, 5, false);

      var bar = panel.AddBar
      (
        false,
        [
          noneToggle,
          defaultToggle,
          fullToggle,
          spacer,
          userToggle,
          editButton
        ]
      );
      bar.ElementHeight = 26;
    }
  }

  /// <summary>
  /// Builds a display-disabled document for the mixing editor, with copies of the inputs at x=80
  /// and of the outputs at x=320. Each copy has no persistent data, is made MayBeMissing, is tagged
  /// with MixingType and MixingIndex, and is then wired according to the current recipe.
  /// ParseMixingDocument reads these tags and wires back.
  /// </summary>
  internal Document CreateMixingDocument()
  {
    var doc = Document.NewActiveDocument();
    doc.Display.Enabled = false;
    int inputCount = Parameters.InputCount;
    int outputCount = Parameters.OutputCount;
    // Both columns use one range of 50 units per parameter on the longer side, so with 2 inputs
    // and 4 outputs the range is 200 for each.
    int range = 50 * Math.Max(inputCount, outputCount);
    var incomingYPositions = 0f.ArrayTo(range, inputCount);
    var outgoingYPositions = 0f.ArrayTo(range, outputCount);
    for (int i = 0; i < inputCount; i++)
    {
      var input = Parameters.Input(i);
      // Parameters whose Duplicate returns null are replaced by a generic tree-access parameter
      // with the same nomen.
      var copy = input.Duplicate() ?? new GenericParameter(input.Nomen, Access.Tree);
      copy.PersistentDataWeak = null;
      copy.Requirement = Requirement.MayBeMissing;
      copy.CustomValues.Set("MixingType", "Input");
      copy.CustomValues.Set("MixingIndex", i);

      // Each copy sits midway between two consecutive entries of its column's position array, plus
      // 40.
      float y = 40 + (incomingYPositions[i] + incomingYPositions[i + 1]) / 2;
      doc.Objects.Add(copy, new PointF(80, y));
      // Input copies lose their incoming wires and output copies their outgoing ones, so the only
      // wires left are those the recipe adds between the two columns.
      Connections.DisconnectAllInputs(copy, null);
    }

    for (int i = 0; i < outputCount; i++)
    {
      var output = Parameters.Output(i);
      var copy = output.Duplicate() ?? new GenericParameter(output.Nomen, Access.Tree);
      copy.PersistentDataWeak = null;
      copy.Requirement = Requirement.MayBeMissing;
      copy.CustomValues.Set("MixingType", "Output");
      copy.CustomValues.Set("MixingIndex", i);

      float y = 40 + (outgoingYPositions[i] + outgoingYPositions[i + 1]) / 2;
      doc.Objects.Add(copy, new PointF(320, y));
      Connections.DisconnectAllOutputs(copy, null);
    }

    var recipe = Parameters.MetaMixingRecipe;
    if (recipe != null)
    {
      foreach (var output in Parameters.Outputs)
      {
        // Sources are looked up by the original output's instance id, and both ends are then found
        // in the mixing document by id.
        var sources = recipe.Sources(output.InstanceId);
        if (sources is not null)
        {
          foreach (var source in sources)
          {
            Connections.Connect(doc.Objects.FindParameter(source), doc.Objects.FindParameter(output.InstanceId), null);
          }
        }
      }
    }

    return doc;
  }

  /// <summary>
  /// Turns an edited mixing document back into a recipe, making every wire into a parameter tagged
  /// as an Output a source for it. A null or empty document yields null, and a document with no
  /// tagged outputs yields an empty recipe.
  /// </summary>
  internal static MixingRecipe? ParseMixingDocument(Document? doc)
  {
    if (doc is null || doc.Objects.Count == 0)
      return null;

    var recipe = new MixingRecipe();
    foreach (var obj in doc.Objects.Forwards)
    {
      if (obj is not IParameter param)
        continue;

      if (param.CustomValues.Get("MixingType", string.Empty) != "Output")
        continue;

      foreach (var source in param.Connectivity.Inputs)
      {
        // The recipe is replaced by whatever Include returns on each step.
        recipe = recipe.Include(source, param.InstanceId);
      }
    }

    return recipe;
  }

  /// <summary>
  /// Parameters whose previews are drawn: enabled, visible outputs, and enabled, visible inputs
  /// that have no wires. Modular components use their modular visible parameter sets instead and
  /// yield nothing when ModularInputs is null.
  /// </summary>
  protected IEnumerable<IParameter> DisplayParameters
  {
    get
    {
      if (this is ModularComponent mc)
      {
        if (mc.ModularInputs is null)
          yield break;

        foreach (var param in mc.ModularInputs.VisibleParameters)
        {
          if (param.Inputs.Count == 0 &&
              param.Activity == ObjectActivity.Enabled &&
              param.Display == ObjectDisplay.Visible)
            yield return param;
        }
        foreach (var param in mc.ModularOutputs.VisibleParameters)
        {
          if (param.Activity == ObjectActivity.Enabled &&
              param.Display == ObjectDisplay.Visible)
            yield return param;
        }
      }
      else
      {
        foreach (var param in Parameters.Inputs)
        {
          if (param.Inputs.Count == 0 &&
              param.Activity == ObjectActivity.Enabled &&
              param.Display == ObjectDisplay.Visible)
            yield return param;
        }
        foreach (var param in Parameters.Outputs)
        {
          if (param.Activity == ObjectActivity.Enabled &&
              param.Display == ObjectDisplay.Visible)
            yield return param;
        }
      }
    }
  }

  /// <summary>
  /// Computed once by asking every parameter, not only the display ones, then cached until
  /// ForgetDisplayCapable is called.
  /// </summary>
  public override bool DisplayCapable
  {
    get
    {
      if (!_displayCapableKnown)
      {
        _displayCapable = false;
        foreach (IParameter param in Parameters)
        {
          if (param.DisplayCapable)
          {
            _displayCapable = true;
            break;
          }
        }

        _displayCapableKnown = true;
      }

      return _displayCapable;
    }
  }

  /// <summary>
  /// Clears the cache so the next DisplayCapable read asks the parameters again.
  /// </summary>
  internal void ForgetDisplayCapable()
  {
    _displayCapableKnown = false;
  }

  /// <summary>
  /// Union of the bounds of the display parameters only; with none, BoundingBox.Empty is returned.
  /// </summary>
  public override BoundingBox DisplayBounds()
  {
    var box = BoundingBox.Empty;
    foreach (var param in DisplayParameters)
      box.Union(param.DisplayBounds());
    return box;
  }

  /// <summary>
  /// Base wires are drawn before those of each display parameter; faces below follow the same
  /// order.
  /// </summary>
  public override void DisplayWires(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
  {
    base.DisplayWires(pipeline, guises, ref extents);

    foreach (var param in DisplayParameters)
      param.DisplayWires(pipeline, guises, ref extents);
  }

  public override void DisplayFaces(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
  {
    base.DisplayFaces(pipeline, guises, ref extents);

    foreach (var param in DisplayParameters)
      param.DisplayFaces(pipeline, guises, ref extents);
  }

  /// <summary>
  /// Folds each display parameter's stamp into the base stamp with a factor of 31, so both the
  /// stamps and their order affect the result. For example, a base of 5 and one parameter stamp of
  /// 7 give 5*31+7 = 162. Parameters that are not DocumentObjects add 0.
  /// </summary>
  internal override long DisplayContentStamp()
  {
    long s = base.DisplayContentStamp();
    foreach (var param in DisplayParameters)
      s = s * 31L + ((param as DocumentObject)?.DisplayContentStamp() ?? 0L);
    return s;
  }

  /// <summary>
  /// True as soon as one output is bake-aware and bake capable; inputs are not considered.
  /// </summary>
  public virtual bool BakeCapable
  {
    get
    {
      foreach (var param in Parameters.Outputs)
      {
        if (param is IBakeAware ba && ba.BakeCapable)
          return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Collects the strings returned by each bake-aware output. Every output gets a context with the
  /// same process name and its own instance id. Returns null rather than an empty array when no
  /// output returned anything.
  /// </summary>
  public string[]? BakeShapes(BakeContext context, BakeUpdateMode mode)
  {
    var shapes = new List<string>();
    foreach (var param in Parameters.Outputs)
    {
      if (param is not IBakeAware ba)
        continue;

      var newContext = context;
      if (Guid.TryParse(context.ProcessName, out var oldid) && oldid == this.InstanceId)
        newContext = context.WithProcess(context.ProcessName, param.InstanceId);

      if (newContext == context)
        newContext = context.WithProcess(context.ProcessName, param.InstanceId);

      var s = ba.BakeShapes(newContext, mode);
      if (s is not null)
        shapes.AddRange(s);
    }

    if (shapes.Count == 0)
      return null;
    return shapes.ToArray();
  }

  private bool _variableKnown;
  private bool _variableState;

  /// <summary>
  /// Walks from the runtime type up towards Component and reports true when one class in the chain
  /// reimplements CanRemoveParameter, CanCreateParameter and DoCreateParameter together. The answer
  /// is cached per instance.
  /// </summary>
  public bool SupportsVariableParameters
  {
    get
    {
      if (!_variableKnown)
      {
        var t = GetType();
        do
        {
          _variableState =
            t.IsReimplemented(nameof(CanRemoveParameter)) &&
            t.IsReimplemented(nameof(CanCreateParameter)) &&
            t.IsReimplemented(nameof(DoCreateParameter));
          if (_variableState)
            break;

          t = t.BaseType;
        } while (t != typeof(Component) && typeof(Component).IsAssignableFrom(t));
        _variableKnown = true;
      }

      return _variableState;
    }
  }

  /// <summary>
  /// Refuses by default; a subclass overrides this together with CanCreateParameter and
  /// DoCreateParameter to support variable parameters.
  /// </summary>
  public virtual bool CanRemoveParameter(Side side, int index)
  {
    return false;
  }

  public virtual bool CanCreateParameter(Side side, int index)
  {
    return false;
  }

  /// <summary>
  /// Out-of-range indexes are ignored without error.
  /// </summary>
  public virtual void DoRemoveParameter(Side side, int index, ActionList undo)
  {
    if (side == Side.Input && index >= 0 && index < Parameters.InputCount)
      Parameters.RemoveInput(index, undo);
    else if (side == Side.Output && index >= 0 && index < Parameters.OutputCount)
      Parameters.RemoveOutput(index, undo);
  }

  public virtual void DoCreateParameter(Side side, int index, ActionList undo) { }

  /// <summary>
  /// Called once the parameters are first built or restored; empty by default.
  /// </summary>
  public virtual void VariableParameterMaintenance() { }

  /// <summary>
  /// Adds a Pins section with one toggle for each supported pin type that has a known proxy.
  /// Attached pins are cached with their index, and detached pins are recached, so switching a pin
  /// back on reattaches the same object at the same index instead of creating a new one. A
  /// successful attach or detach becomes one undo step.
  /// </summary>
  protected void AppendPinToggles(InputPanel panel)
  {
    var doc = Document;
    // Without a document there is nowhere to add or find pin objects, so no toggles are shown.
    if (doc is null)
      return;

    if (this is IPinCushion cushion)
    {
      var pinCache = new Dictionary<Guid, PinState>();

      // 1. Collect all existing pins that we'll need to attach.
      foreach (var item in Pins.AboveAndBelow)
      {
        if (Pins.IsPinned(item, out var index))
          pinCache.Add(item.PinTypeId, new PinState(item, index));
      }

      // 2. Collect the toggles.
      var toggles = new List<RadioToggle>();
      foreach (var pinId in cushion.SupportedPins)
      {
        var pinProxy = ObjectProxies.FindById(pinId);
        if (pinProxy is null)
          continue;

        bool hasIt = pinCache.TryGetValue(pinId, out _);
        string name = pinProxy.Nomen.Name.ToLowerInvariant();
        // The last two nomen fields receive fresh GUIDs on every call.
        var nomen = new Nomen("Toggle Pin", "Attach or detach " + Prose.DefaultArticle(name) + " " + name + " pin.", Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        var button = new RadioToggle(pinProxy.Icon, nomen, hasIt, (state) => ChangePin(pinProxy.Id, state))
        {
          Optional = true,
          OnColour = OpenColor.Yellow3
        };
        toggles.Add(button);
      }

      // When no supported pin has a proxy, no Pins section is added.
      if (toggles.Count == 0)
        return;

      // 3. Create new category at the end and move it.
      using (panel.BeginCategory("Pins"))
      {
        var bar = panel.AddBar(false, toggles.ToArray());
        bar.ElementHeight = 26;
      }
      // The new section is moved below State and renamed to State, which places the pin toggles
      // with the state controls.
      panel.MoveCategoryBelow("Pins", "State");
      panel.RenameCategory("Pins", "State");

      void ChangePin(Guid typeId, bool state)
      {
        if (state)
        {
          // 3a. Add pin as the inactive object it represents.
          if (!Pins.IsPinned(typeId, out var _))
          {
            var actions = new ActionList();
            if (pinCache.TryGetValue(typeId, out var pinState))
            {
              // This is a cached object, so we add that one to the canvas.
              actions.Add(new PivotAction((IDocumentObject)pinState.Pin));
              // The cached object is restored with a PivotAction recorded first, and the undo step
              // is committed only if pinning succeeds.
              if (Pins.Pin(pinState.Pin, this, pinState.Index, actions))
                doc.Undo.Do(new VerbNoun("Attach", ((IDocumentObject)pinState.Pin).Nomen.Name), actions);
            }
            else
            {
              // There's no cached object, so we create one and add it to the canvas.
              var obj = ObjectProxies.TryEmit<IParameter>(typeId);
              if (obj is IPin pin)
              {
                // A new pin is placed at the component's pivot shifted by -50 on y and attached at
                // index 0.
                doc.Objects.Add(obj, Attributes.Pivot.Move(0f, -50f));
                actions.Add(new CreateObjectAction(obj));
                if (Pins.Pin(pin, this, 0, actions))
                {
                  pinCache.Add(typeId, new PinState(pin, 0));
                  doc.Undo.Do(new VerbNoun("Attach", obj.Nomen.Name), actions);
                }
              }
            }
            doc.Solution.Start(SolutionMode.Regular);
          }
        }
        else
        {
          // 3b. Remove relevant pins.
          if (Pins.IsPinned(typeId, out int index))
          {
            var obj = doc.Objects.Find(Pins[index]) as IPin;
            if (obj is not null)
            {
              // Removed before adding, because Dictionary.Add throws on an existing key; the cache
              // then holds this object and its index for a later reattach.
              pinCache.Remove(typeId);
              pinCache.Add(typeId, new PinState(obj, index));

              var actions = new ActionList();
              if (Pins.Unpin(obj, actions))
              {
                actions.Add(new PivotAction((IDocumentObject)obj));
                // The generator is seeded from the pin's instance id hash, so a given pin is
                // nudged by the same offset each time: 50 to 69 on x and -30 to -11 on y.
                var rnd = new Random(obj.InstanceId.GetHashCode());
                ((IDocumentObject)obj).Attributes.Move(rnd.Next(50, 70), rnd.Next(-30, -10));

                doc.Undo.Do(new VerbNoun("Detach", ((IDocumentObject)obj).Nomen.Name), actions);
                doc.Solution.Start(SolutionMode.Regular);
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// List of pins currently attached to the component.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public Pins Pins { get; }

  /// <summary>
  /// Components that are not pin cushions have no pin collection, so nothing is remapped for them.
  /// </summary>
  void IGuidAware.ApplyIdMap(Dictionary<Guid, Guid> map)
  {
    Pins?.ApplyIdMap(map);
  }

  /// <summary>
  /// Switches the behaviour, expires the component and starts a regular solution so the outputs
  /// pick up the new meta data.
  /// </summary>
  private void ActivateMetaMixingView(MixingBehaviour behaviour)
  {
    Parameters.MetaMixingBehaviour = behaviour;
    Expire();
    Document?.Solution.Start(SolutionMode.Regular);
  }
  /// <summary>
  /// Creates a recipe matching the current None, Default or Full behaviour when none exists; for
  /// User or any other behaviour, it leaves the recipe null.
  /// </summary>
  private void EnsureMetaMixRecipe()
  {
    if (Parameters.MetaMixingRecipe is not null)
      return;
    switch (Parameters.MetaMixingBehaviour)
    {
      default:
        return;
      case MixingBehaviour.None:
        Parameters.MetaMixingRecipe = MixingRecipe.CreateEmptyRecipe(Parameters);
        break;

      case MixingBehaviour.Default:
        Parameters.MetaMixingRecipe = MixingRecipe.CreateDefaultRecipe(Parameters);
        break;
      case MixingBehaviour.Full:
        Parameters.MetaMixingRecipe = MixingRecipe.CreateFullRecipe(Parameters);
        break;
    }
  }

  /// <summary>
  /// Display the meta data mixing view, either as a modal dialog or as a floating form.
  /// </summary>
  private bool DisplayMixingView(bool modal)
  {
    // A CustomValues flag allows only one editor per component at a time; it is set before opening
    // and deleted when the window closes. Returns false when an editor is already open. A modal
    // view returns only after it is closed, while a floating form returns at once.
    if (CustomValues.Get("ShowMixingEditor", false))
      return false;

    CustomValues.Set("ShowMixingEditor", true);

    var mixing = new MixingCanvas(this);

    if (modal)
    {
      var view = new Dialog
      {
        Title = "Meta data mixing",
        ShowInTaskbar = false,
        Content = mixing.CreateCanvas(),
        Owner = UI.Editor.ThisOrRhino
      };
      view.Closing += (_, _) => CustomValues.Delete("ShowMixingEditor");
      view.ShowModal();
    }
    else
    {
      var view = new global::Eto.Forms.Form
      {
        Title = "Meta data mixing",
        ShowInTaskbar = false,
        Content = mixing.CreateCanvas(),
        Owner = UI.Editor.ThisOrRhino
      };
      view.Closing += (_, _) => CustomValues.Delete("ShowMixingEditor");
      view.Show();
    }

    return true;
  }

  /// <summary>
  /// Runs iterations through ParallelProcess, with the thread count set by the caller. Invalid
  /// iterations and those missing required inputs are skipped. An exception in one iteration
  /// becomes an error on that iteration while the others continue, and progress is completed for
  /// every iteration, processed or not.
  /// </summary>
  private sealed class ComputeProcess : ParallelProcess<Iteration>
  {
    private readonly Component _component;
    private bool _cancelled;

    public ComputeProcess(Component component)
    {
      _component = component;
      _cancelled = false;
    }

    protected override void Process(Iteration iteration, CancellationToken token)
    {
      if (_cancelled)
        return;

      try
      {
        if (iteration.Index >= 0 && iteration.HasAllRequiredInputs)
          _component.Process(iteration);
      }
      catch (Exception ex)
      {
        iteration.AddError("Component error", ex.Message);
      }
      finally
      {
        iteration.CompleteProgress();
      }
    }
  }
}
