/*
 * Base class for document components that own input and output parameters and compute their
 * outputs one iteration at a time. A new component registers its parameters through the abstract
 * AddInputs and AddOutputs methods, while a loaded one restores them from a reader. Store writes
 * back the keys that the reading constructor looks for. ComputeInternal builds the iterations by
 * walking the input data trees with coverage cursors, runs PreProcess, the per-iteration Process
 * and PostProcess, then turns each output stencil into a tree for the solution. The rest of the
 * class adds meta data mixing editors, preview and bake delegation to parameters, detection of
 * variable parameters, and pin toggles for IPinCushion types.
 */
using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper.Bake;
using Grasshopper.Data;
using Grasshopper.Diagnostics;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parallel;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Preview;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Grasshopper.Doc.Repair;
using Grasshopper.Undo.Filters;

namespace Grasshopper.Components
{
    /// <summary>
    /// Defines the base class for all components in a Grasshopper document.
    /// </summary>
    public abstract class Component : ActiveObject, IBakeAware, IGuidAware
    {
        #region fields

        /// <summary>
        /// Displayed label text; the Label setter turns null or whitespace into null, so a non-null
        /// value always has visible characters.
        /// </summary>
        private string _label;
        /// <summary>
        /// Cached answer of PreviewCapable. It is only meaningful while _previewCapableKnown is
        /// true.
        /// </summary>
        private bool _previewCapable;
        /// <summary>
        /// False until PreviewCapable has scanned the parameters once; ForgetPreviewCapable sets it
        /// back to false so the next read scans again.
        /// </summary>
        private bool _previewCapableKnown;
        /// <summary>
        /// Set once SupportsVariableParameters has done its reflection walk, so the walk runs at
        /// most once per instance.
        /// </summary>
        private bool _variableKnown;
        /// <summary>
        /// Cached result of the variable parameter reflection walk, valid only when _variableKnown
        /// is true.
        /// </summary>
        private bool _variableState;
        /// <summary>
        /// Application means the mode is taken from the global canvas setting at resolve time
        /// rather than fixed on this component.
        /// </summary>
        private NameIconMode _iconMode = NameIconMode.Application;
        /// <summary>
        /// Iteration count of the previous solution, used as the initial capacity of the iteration
        /// list. It starts at 2 and is clipped to 1..16384 after each solve, so a solve with 0
        /// iterations stores 1.
        /// </summary>
        private int _iterationGuesstimate = 2;

        #endregion

        #region constructors

        /// <summary>
        /// Constructor for new components: sets up pins, creates the parameter container, lets the
        /// subclass register its inputs and outputs, then runs variable parameter maintenance.
        /// </summary>
        protected Component(Nomen nomen) : base(nomen)
        {
            // If the static optimisation flag is on and the runtime type lacks
            // DoNotOptimiseConstructorAttribute, the constructor stops here. Pins and Parameters
            // then stay null and the selection handler is not attached.
            if (_optimiseConstuctor && !DoNotOptimiseConstructorAttribute.IsAttached(GetType()))
                return;

            // Only pin cushions get a Pins helper; for all other components Pins stays null, which
            // is why ApplyIdMap uses a null-conditional call.
            if (this is IPinCushion)
                Pins = new Grasshopper.Parameters.Pins(this);

            // The container must exist before AddInputs and AddOutputs, because the adders are
            // built around this component and register into its parameters.
            Parameters = new ComponentParameters(this);
            // These abstract calls run from the base constructor, so the bodies of derived
            // constructors have not run yet when a subclass registers its parameters.
            AddInputs(new InputAdder(this));
            AddOutputs(new OutputAdder(this));
            // Called only after both sides are registered, so an override sees the complete
            // parameter set.
            VariableParameterMaintenance();
            // Selection changes are mirrored onto every parameter; see SelectedChangedHandler.
            SelectedChanged += SelectedChangedHandler;
        }

        /// <summary>
        /// Constructor for deserialisation. Parameters come from the stored "Parameters" record
        /// instead of AddInputs and AddOutputs, so the stored layout, including variable
        /// parameters, is reproduced.
        /// </summary>
        protected Component(IReader reader) : base(reader)
        {
            // Hooked first here, unlike the other constructor where it is the last step.
            SelectedChanged += SelectedChangedHandler;

            // Label is optional in the stream because Store writes it only when non-blank; a
            // missing key means no label.
            if (reader.HasItem("Label"))
                _label = reader.String("Label");
            else
                _label = null;

            // IconMode is written only when it differs from Application, so a missing key restores
            // the default.
            if (reader.HasItem("IconMode"))
                IconMode = (NameIconMode)reader.Integer32("IconMode");
            else
                IconMode = NameIconMode.Application;

            // Threading is read without a HasItem check, unlike Label and IconMode, because Store
            // always writes it.
            Threading = (ThreadingState)reader.Integer32("Threading");
            // The container is created empty and then filled from the nested reader, before
            // maintenance runs on the restored set.
            Parameters = new ComponentParameters(this);
            Parameters.Restore(reader.FindReader("Parameters"));
            VariableParameterMaintenance();

            // Pins are restored from a nested "Pins" record when one exists; the early return only
            // skips the fallback that creates an empty Pins helper.
            if (this is IPinCushion)
            {
                IReader pinReader = reader.FindReader("Pins");
                if (pinReader != null)
                {
                    Pins = new Grasshopper.Parameters.Pins(this, pinReader);
                    return;
                }
                Pins = new Grasshopper.Parameters.Pins(this);
            }
        }

        /// <summary>
        /// Register all input parameters.
        /// </summary>
        protected abstract void AddInputs(InputAdder inputs);

        /// <summary>
        /// Register all output parameters.
        /// </summary>
        protected abstract void AddOutputs(OutputAdder outputs);

        /// <summary>
        /// Solve a single iteration.
        /// </summary>
        protected abstract void Process(IDataAccess access);

        /// <summary>
        /// Supplies the canvas attributes used to draw and lay out this component.
        /// </summary>
        protected override IAttributes CreateAttributes()
        {
            return new ComponentAttributes(this);
        }

        /// <summary>
        /// Copies the component's selection state to each input and output parameter, so they are
        /// shown as selected together with their owner.
        /// </summary>
        private void SelectedChangedHandler(object sender, ObjectEventArgs e)
        {
            foreach (IParameter param in Parameters)
                param.Selection = Selection;
        }

        /// <summary>
        /// Writes the same keys the reading constructor expects. Threading and Parameters are
        /// always present, while Label, IconMode and Pins are optional.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Integer32("Threading", (int)Threading);
            writer.Storable("Parameters", Parameters);

            // Blank labels are not stored; on load the missing key gives a null label, which is
            // what the Label setter would produce anyway.
            if (!string.IsNullOrWhiteSpace(Label))
                writer.String("Label", Label);

            // The default mode is left out to keep the record small; the reader falls back to
            // Application.
            if (IconMode != NameIconMode.Application)
                writer.Integer32("IconMode", (int)IconMode);

            // Pins are written only for cushions with a Pins helper, matching the null check on
            // the reading side.
            if (this is IPinCushion cushion && cushion.Pins != null)
                writer.Storable("Pins", cushion.Pins);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the parameters registered with this component.
        /// </summary>
        public ComponentParameters Parameters { get; }

        /// <summary>
        /// Retrieves a connectivity descriptor for the local object.
        /// </summary>
        public override IObjectConnectivity Connectivity
        {
            // Describes only the component's own parameters, in order, by their InstanceId; wires
            // attached to those parameters are not included.
            get
            {
                ComponentParameters parameters = Parameters;
                Guid[] inputs = new Guid[parameters.InputCount];
                for (int p = 0; p < inputs.Length; p++)
                    inputs[p] = parameters.Input(p).InstanceId;

                Guid[] outputs = new Guid[parameters.OutputCount];
                for (int p = 0; p < outputs.Length; p++)
                    outputs[p] = parameters.Output(p).InstanceId;

                return new ObjectConnectivity(InstanceId, inputs, outputs);
            }
        }

        /// <summary>
        /// Retrieves a connectivity descriptor for the whole hierarchy.
        /// </summary>
        public IObjectConnectivity ConnectivityComplete
        {
            // Unlike Connectivity, this collects the ids stored in each parameter's Inputs and
            // Outputs, so the descriptor reflects what is wired to the parameters. Capacity is
            // guessed at two entries per parameter.
            get
            {
                ComponentParameters parameters = Parameters;
                List<Guid> inputs = new List<Guid>(parameters.InputCount * 2);
                foreach (IParameter input in parameters.Inputs)
                    inputs.AddRange(input.Inputs.ToArray());


                List<Guid> outputs = new List<Guid>(parameters.OutputCount * 2);
                foreach (IParameter output in parameters.Outputs)
                    outputs.AddRange(output.Outputs.ToArray());

                return new ObjectConnectivity(InstanceId, inputs, outputs);
            }
        }

        /// <summary>
        /// Gets a complete set of all objects contained in this object,
        /// including the object itself.
        /// </summary>
        public override IEnumerable<IDocumentObject> ChildrenObjects
        {
            // Yields the input parameters first and then the output parameters, lazily on each
            // enumeration.
            get
            {
                foreach (IParameter param in Parameters.Inputs)
                    yield return param;

                foreach (IParameter param in Parameters.Outputs)
                    yield return param;
            }
        }

        /// <summary>
        /// Get the current label text displayed next to a component.
        /// </summary>
        public string Label
        {
            // Null when there is no label.
            get => _label;

            // Null or whitespace clears the label; otherwise the value is stored only if it
            // differs ordinally. Redraw and the display-changed event happen only on a real
            // change, so setting "  " while the label is already null does nothing.
            protected set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (_label == null) return;
                    _label = null;
                    Attributes?.Invalidate();
                    OnDisplayChanged();
                }
                else if (!string.Equals(value, _label, StringComparison.Ordinal))
                {
                    _label = value;
                    Attributes?.Invalidate();
                    OnDisplayChanged();
                }
            }
        }



        /// <summary>
        /// Stores the chosen mode but redraws only when the resolved mode changes. For example,
        /// with canvas icons on, Application resolves to ShowIcon, so switching from Application to
        /// ShowIcon stores the new value without a redraw.
        /// </summary>
        public NameIconMode IconMode
        {
            get => _iconMode;
            set
            {
                if (_iconMode == value) return;

                var oldResolved = ResolveIconMode(_iconMode);
                _iconMode = value;
                var newResolved = ResolveIconMode(value);

                if (oldResolved != newResolved)
                {
                    Attributes?.Invalidate();
                    OnDisplayChanged();
                }
            }
        }

        /// <summary>
        /// Maps Application to ShowIcon or ShowName through Settings.CanvasShowIcons; explicit
        /// modes pass through unchanged.
        /// </summary>
        public NameIconMode ResolveIconMode(NameIconMode mode)
        {
            if (mode == NameIconMode.Application)
                mode = Settings.CanvasShowIcons ? NameIconMode.ShowIcon : NameIconMode.ShowName;
            return mode;
        }

        /// <summary>
        /// Expiry is passed on through the output parameters only; anything wired downstream is
        /// reached through those parameters.
        /// </summary>
        protected override void ExpireAllRecipients()
        {
            foreach (IParameter param in Parameters.Outputs)
                param.Expire();
        }

        /// <summary>
        /// Chooses how the multi-iteration path of Process(IDataAccess[], CancellationToken)
        /// dispatches work: in parallel, on one worker, or on the UI thread.
        /// </summary>
        public ThreadingState Threading { get; set; }

        /// <summary>
        /// Internal method for easy debugging.
        /// </summary>
        internal event EventHandler<Iteration[]> ComputeIterationsCreated;

        /// <summary>
        /// Runs one solve: builds iterations, then runs PreProcess, Process and PostProcess, then
        /// collects messages, custom data and output trees into a SolutionData. Cancellation is
        /// checked between phases. Only PreProcess and PostProcess are wrapped here, and their
        /// exceptions become error messages on the result.
        /// </summary>
        protected override SolutionData ComputeInternal(Solution solution, CallStack stack)
        {
            solution.Token.ThrowIfCancellationRequested();
            SharedData sharedData = new SharedData(solution, stack, this);

            solution.Token.ThrowIfCancellationRequested();
            // Matching happens before any processing, so the iterations carry their input
            // coverages into Process.
            Iteration[] iterations = CreateIterations(sharedData, _iterationGuesstimate);
            // Example: 20,000 iterations store 16,384 as the next capacity hint, and 0 iterations
            // store 1.
            _iterationGuesstimate = iterations.Length.Clip(1, 16384);

            solution.Token.ThrowIfCancellationRequested();
            // Set before any user code runs, right after iterations exist.
            this.HasBegunSolving = true;
            ComputeIterationsCreated?.Invoke(this, iterations);

            Stopwatch stopwatch = Stopwatch.StartNew();
            SolutionData result;


            // Preprocessing
            try
            {
                // Progress is reported as 0 before PreProcess, 1 before the main processing, 99
                // after it, and 100 after PostProcess.
                SetProgressPercentage(0);
                PreProcess(solution);
            }
            catch (Exception e)
            {
                sharedData.AddMessage(Message.Error("Exception in Component.PreProcess().", e.Message));
            }

            // Main processing
            solution.Token.ThrowIfCancellationRequested();
            // The per-iteration Process may raise progress further, between 1 and 99, as
            // iterations are started.
            SetProgressPercentage(1);
            Process(iterations, solution.Token);
            solution.Token.ThrowIfCancellationRequested();
            SetProgressPercentage(99);

            // Postprocessing
            try
            {
                PostProcess(solution);
                solution.Token.ThrowIfCancellationRequested();
                SetProgressPercentage(100);
            }
            catch (Exception e)
            {
                sharedData.AddMessage(Message.Error("Exception in Component.PostProcess().", e.Message));
            }


            // Persist data.
            result = SolutionData.FromData(solution.Id, TimeSpan.Zero, null);
            {
                // The duration passed to FromData is a placeholder; the stopwatch time is assigned
                // just before returning. Custom data and messages collected during the solve are
                // moved into the result.
                result.CustomData.Siphon(sharedData.CustomData);
                result.AddMessages(sharedData.Messages);
            }

            // Ensure empty stencils
            sharedData.EnsureEmptyStencils();

            // Store output data.
            for (int i = 0; i < Parameters.OutputCount; i++)
            {
                // Each output stencil becomes a tree and passes through the PostProcessTree hook
                // before it is reshaped.
                ITree tree = sharedData.Out[i].Stencil.ToTree();
                tree = PostProcessTree(tree, i, solution);

                // Make the tree look like the corresponding input as much as possible.
                int ai = Parameters.AssociatedInput(i);
                // AssociatedInput returns an index outside the input range when there is no
                // association; only a valid index reshapes the output after that input's tree.
                if (ai >= 0 && ai < sharedData.In.Length)
                    tree = Garden.MakeTreeLikeOtherTree(tree, sharedData.In[ai].Tree);

                // Inject tree into solution data.
                Guid outputId = Parameters.Output(i).InstanceId;
                // Output trees are keyed by the output parameter's InstanceId, not by its
                // position.
                result.SetTree(outputId, tree);
            }
            solution.Token.ThrowIfCancellationRequested();

            result.Duration = stopwatch.Elapsed;
            return result;
        }

        /// <summary>
        /// Hook for subclasses to alter an output tree after processing and before it is reshaped
        /// after its associated input; the default returns the tree unchanged.
        /// </summary>
        protected virtual ITree PostProcessTree(ITree tree, int index, Solution solution)
        {
            return tree;
        }

        #endregion

        #region processing

        /// <summary>
        /// Zero instance of a <see cref="Coverage"/> array to avoid needless allocations.
        /// </summary>
        private static readonly Coverage[] _emptyCoverage = new Coverage[0];

        /// <summary>
        /// Creates a set of iterations and carries out matching between input parameters.
        /// </summary>
        /// <param name="shared">Carrier dataset for this component.</param>
        /// <param name="iterationGuesstimate"></param>
        private static Iteration[] CreateIterations(SharedData shared, int iterationGuesstimate)
        {
            // With no inputs a single iteration is made, with empty coverages when there are also
            // no outputs. Only with inputs does real matching between data trees take place.
            if (shared.In.Length == 0)
            {
                if (shared.Out.Length == 0)
                    return CreateIterationsNoInputsNoOutputs(shared);

                return CreateIterationsNoInputs(shared);
            }

            return CreateIterationsWithInputs(shared, iterationGuesstimate);
        }

        /// <summary>
        /// Create iterations when there are no data inputs.
        /// </summary>
        private static Iteration[] CreateIterationsNoInputsNoOutputs(SharedData shared)
        {
            // Create a single iteration object with as much information as possible.
            var iteration = new Iteration(shared, 0, _emptyCoverage, _emptyCoverage);
            // A single iteration with index 0 and the shared empty coverage array on both sides,
            // so no allocation is needed.
            return new[] { iteration };
        }

        /// <summary>
        /// With no inputs, each output receives a stencil rooted at Paths.Zero that matches its
        /// access: an item stencil of size 1, a twig stencil or a tree stencil. Outputs with any
        /// other access keep their stencil unset. One iteration then carries the initial output
        /// coverages.
        /// </summary>
        private static Iteration[] CreateIterationsNoInputs(SharedData shared)
        {
            Coverage[] coveragesOut = InitialOutputCoverages(shared);
            for (int i = 0; i < shared.Out.Length; i++)
            {
                IParameter param = shared.Component.Parameters.Output(i);
                switch (param.Access)
                {
                    default:
                        continue;
                    case Access.Item:
                        shared.Out[i].Stencil = StencilBuilder.ParameterItemStencil(param, Paths.Zero, 1);
                        break;
                    case Access.Twig:
                        shared.Out[i].Stencil = StencilBuilder.ParameterTwigStencil(param, Paths.Zero);
                        break;
                    case Access.Tree:
                        shared.Out[i].Stencil = StencilBuilder.ParameterTreeStencil(param, Paths.Zero);
                        break;
                }
            }

            // Create a single iteration object with as much information as possible.
            var iteration = new Iteration(shared, 0, _emptyCoverage, coveragesOut);
            return new[] { iteration };
        }

        /// <summary>
        /// Create a list of iterations when data inputs have been set up.
        /// </summary>
        private static Iteration[] CreateIterationsWithInputs(SharedData shared, int iterationGuesstimate)
        {
            // Works like an odometer over the input trees. It starts at all-zero coverages,
            // advances every item input that still has items left in its twig, and when none can,
            // advances every non-tree input to its next twig and resets item indices. It stops
            // when neither move is possible. Inputs that run out stay on their last item, so
            // shorter lists repeat their last value. Example: A has 3 items and B has 1, both in
            // one twig, giving (A0,B0), (A1,B0), (A2,B0) and 3 iterations.
            var coveragesIn = InitialInputCoverages(shared);
            var coveragesOut = InitialOutputCoverages(shared);

            // Without tree inputs and without any input data, a single iteration is only
            // possible if every input may be missing.
            if (!shared.HasTreeInputs && !shared.HasInputData)
            {
                foreach (SharedInData input in shared.In)
                {
                    if (input.Requirement != Requirement.MayBeMissing)
                    {
                        shared.EnsureEmptyStencils();
                        return new Iteration[0];
                    }
                }

                shared.EnsureSingleStencils();
                return new[] { new Iteration(shared, 0, coveragesIn, coveragesOut) };
            }

            // Pre-sized from the previous solve's iteration count. The loop after this ends
            // through its break; its i > 0 test would only fail if i wrapped past int.MaxValue.
            var list = new List<Iteration>(iterationGuesstimate);

            // To save memory reallocations, we initialise the datastructures so that they look
            // like the second iteration (that way, we don't need to reallocate for it). To do that
            // we can just run CreateIterationIfValid, which will test for index validity etc.)

            list.Add(CreateIterationIfValid(shared, 0, coveragesIn, coveragesOut));

            // ReSharper disable once LoopVariableIsNeverChangedInsideLoop
            for (int i = 1; i > 0; ++i)
            {
                // Increment the loop. This is better than incrementing a single list of tree
                // pointers over the breadth of the tree. For instance a tree 20 long and 2 wide
                // would take 40 steps each way, except we cover it in 20 steps if the outer loop
                // is less long than the inner loop, i.e. longest list on the outside.
                if (TryIncrementItems(shared, coveragesIn))
                {
                    // This leaves a list item input unchanged. It's assumed that list items are
                    // evaluated far more often than lists, so the added cost of incrementing
                    // two enumerators rather than one is balanced in this case.
                    IncrementItemsGraftTwigsAndTrees(coveragesOut);
                    // Item outputs advance in step with item inputs, while twig and tree outputs
                    // are grafted, so the result of each iteration goes to its own branch.
                    list.Add(CreateIterationIfValid(shared, i, coveragesIn, coveragesOut));
                }
                else if (TryIncrementTwigs(shared, coveragesIn))
                {
                    // Reset item indices for all lists.
                    ZeroOutItemIndices(coveragesIn);

                    // Note that lists (non item access) are not real coverages and are always
                    // equal to twig 0. As such incrementing twigs only affects list items.
                    IncrementTwigsGraftTrees(coveragesOut);
                    // When twigs advance, item and twig outputs move to the next twig, and grafted
                    // tree outputs reset their graft index to 0.
                    list.Add(CreateIterationIfValid(shared, i, coveragesIn, coveragesOut));
                }
                else
                {
                    // No more twigs and no more items.
                    break;
                }
            }

            // Every iteration is kept, including those marked invalid with index -1, so stencils
            // can be built from the full sequence.
            Iteration[] iterations = list.ToArray();

            shared.CreateCoverageStencils(iterations);
            return iterations;
        }

        /// <summary>
        /// One cursor per input, starting at the first twig and item for that input's access level.
        /// </summary>
        private static Coverage[] InitialInputCoverages(SharedData shared)
        {
            Coverage[] coverages = new Coverage[shared.In.Length];
            for (int i = 0; i < coverages.Length; i++)
                coverages[i] = Coverage.CreateFromAccess(shared.In[i].Access);

            return coverages;
        }

        /// <summary>
        /// Output cursors start from their own access level and are then widened to fit the inputs.
        /// With item inputs, twig outputs are grafted and tree outputs become grafted twig-0
        /// cursors. With twig inputs, remaining tree outputs become twig-0 cursors.
        /// </summary>
        private static Coverage[] InitialOutputCoverages(SharedData shared)
        {
            Coverage[] coverages = new Coverage[shared.Out.Length];
            for (int i = 0; i < coverages.Length; i++)
                coverages[i] = Coverage.CreateFromAccess(shared.Out[i].Access);

            if (shared.HasItemInputs)
            {
                for (int i = 0; i < coverages.Length; i++)
                {
                    if (coverages[i].Access == Access.Twig)
                        coverages[i] = coverages[i].Graft();
                    else if (coverages[i].Access == Access.Tree)
                        coverages[i] = Coverage.CreateTwigCoverage(0).Graft();
                }
            }

            if (shared.HasTwigInputs)
                for (int i = 0; i < coverages.Length; i++)
                    if (coverages[i].Access == Access.Tree)
                        coverages[i] = Coverage.CreateTwigCoverage(0);

            return coverages;
        }

        /// <summary>
        /// Advances each item-access input whose current twig exists and whose item index is below
        /// that twig's last leaf. Example: with 4 leaves, index 3 stays put. Returns true if at
        /// least one input moved, which tells the caller to try twigs only when none did.
        /// </summary>
        private static bool TryIncrementItems(SharedData shared, Coverage[] coverages)
        {
            bool act = false;
            for (int k = 0; k < shared.In.Length; ++k)
            {
                Coverage coverage = coverages[k];
                // ReSharper disable once InvertIf
                if (coverage.Access == Access.Item)
                {
                    ITree tree = shared.In[k].Tree;
                    if (coverage.TwigIndex < tree.PathCount && coverage.ItemIndex < tree.Twigs[coverage.TwigIndex].LeafCount - 1)
                    {
                        coverages[k] = coverage.IncrementItem();
                        act = true;
                    }
                }
            }

            return act;
        }

        /// <summary>
        /// Advances every item or twig input whose twig index is below PathCount - 1; tree inputs
        /// never move. Returns true if any input advanced.
        /// </summary>
        private static bool TryIncrementTwigs(SharedData shared, Coverage[] coverages)
        {
            bool act = false;
            for (int k = 0; k < shared.In.Length; ++k)
            {
                Coverage coverage = coverages[k];
                // ReSharper disable once InvertIf
                if (coverage.Access != Access.Tree)
                {
                    ITree tree = shared.In[k].Tree;
                    if (coverage.TwigIndex < tree.PathCount - 1)
                    {
                        coverages[k] = coverage.IncrementTwig();
                        act = true;
                    }
                }
            }

            return act;
        }

        /// <summary>
        /// After a twig step, item inputs go back to item 0 of their current twig. Cursors already
        /// at 0 are skipped so no new coverage is created for them.
        /// </summary>
        private static void ZeroOutItemIndices(Coverage[] coverages)
        {
            // ReSharper disable once ForCanBeConvertedToForeach
            for (int k = 0; k < coverages.Length; ++k)
            {
                Coverage coverage = coverages[k];
                // ReSharper disable once InvertIf
                if (coverage.Access == Access.Item && coverage.ItemIndex != 0)
                {
                    coverages[k] = Coverage.CreateItemCoverage(coverage.TwigIndex, 0);
                }
            }
        }

        /// <summary>
        /// Any access level other than Item, Twig or Tree is rejected with
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static void IncrementItemsGraftTwigsAndTrees(Coverage[] coverages)
        {
            // ReSharper disable once ForCanBeConvertedToForeach
            for (int k = 0; k < coverages.Length; ++k)
            {
                switch (coverages[k].Access)
                {
                    case Access.Item:
                        coverages[k] = coverages[k].IncrementItem();
                        break;
                    case Access.Twig:
                    case Access.Tree:
                        coverages[k] = coverages[k].Graft();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException($"Unknown access level: '{coverages[k].Access}'");
                }
            }
        }

        /// <summary>
        /// Tree cursors are only touched when grafted, and then they are reset to graft 0.
        /// </summary>
        private static void IncrementTwigsGraftTrees(Coverage[] coverages)
        {
            // ReSharper disable once ForCanBeConvertedToForeach
            for (int k = 0; k < coverages.Length; ++k)
            {
                switch (coverages[k].Access)
                {
                    case Access.Item:
                    case Access.Twig:
                        coverages[k] = coverages[k].IncrementTwig();
                        break;
                    case Access.Tree:
                        if (coverages[k].GraftIndex > 0)
                            coverages[k] = coverages[k].Graft(0);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException($"Unknown access level: '{coverages[k].Access}'");
                }
            }
        }

        /// <summary>
        /// Returns an iteration with index -1, which the processors skip, in two cases. One is an
        /// item input at item 0 whose tree is not coincident with its cursor; the other is a twig
        /// input at twig 0 whose tree has no paths. Either case applies only when that input's
        /// requirement is MayBeMissing or MayBeNull. In every other case the given index is used.
        /// </summary>
        private static Iteration CreateIterationIfValid(SharedData shared, int index, Coverage[] coveragesIn, Coverage[] coveragesOut)
        {

            // Check for nulls.
            for (int j = 0; j < coveragesIn.Length; j++)
            {
                Coverage coverage = coveragesIn[j];
                // ReSharper disable once InvertIf
                if (coverage.Access == Access.Item && coverage.ItemIndex == 0 && !shared.In[j].Tree.IsCoincidentWith(coverage))
                {
                    Requirement requirement = shared.In[j].Requirement;
                    if (requirement == Requirement.MayBeMissing || requirement == Requirement.MayBeNull)
                        return new Iteration(shared, -1, coveragesIn, coveragesOut);
                }
            }

            // Check for twigs
            for (int j = 0; j < coveragesIn.Length; j++)
            {
                Coverage coverage = coveragesIn[j];
                if (coverage.Access != Access.Twig) continue;
                if (coverage.TwigIndex != 0) continue;
                if (shared.In[j].Tree.PathCount != 0) continue;

                Requirement requirement = shared.In[j].Requirement;
                if (requirement == Requirement.MayBeMissing || requirement == Requirement.MayBeNull)
                    return new Iteration(shared, -1, coveragesIn, coveragesOut);
            }

            return new Iteration(shared, index, coveragesIn, coveragesOut);
        }

        /// <summary>
        /// An empty array does nothing. A single iteration runs inline on the calling thread, but
        /// only when its index is valid and all required inputs are present. Several iterations go
        /// to a ComputeProcess according to Threading. The cast needs the array to really be an
        /// Iteration[], which holds for arrays made by CreateIterations.
        /// </summary>
        protected virtual void Process(IDataAccess[] iterations, CancellationToken token)
        {
            if (iterations.Length == 0)
                return;

            // Each iteration adds 100 to a total of 100 times the count, so with 4 iterations each
            // one moves progress by 25%.
            long totalProgress = 100L * iterations.Length;
            long partialProgress = 0L;

            if (iterations.Length == 1)
            {
                var single = (Iteration)iterations[0];
                if (single.Index >= 0 && single.HasAllRequiredInputs)
                {
                    SetProgressPercentage(50);
                    Process(single);
                }
                return;
            }

            SetProgressPercentage(1);

            var iterationArray = (Iteration[])iterations;

            var process = new ComputeProcess(this,
                () =>
                {
                    // Interlocked because the callback can run on several worker threads at the
                    // same time.
                    Interlocked.Add(ref partialProgress, 100);
                    SetProgressPercentage(partialProgress, totalProgress);
                }
            );

            // Only these three states dispatch work; any other Threading value leaves the
            // iterations unprocessed.
            switch (Threading)
            {
                case ThreadingState.MultiThreaded:
                    process.Perform(iterationArray, token);
                    break;
                case ThreadingState.SingleThreaded:
                    process.ThreadCount = 1;
                    process.Perform(iterationArray, token);
                    break;
                case ThreadingState.UiSingleThreaded:
                    process.ThreadCount = 1;
                    Logger.Add(Level.Info, "Solving a component on the UI thread.");
                    // Invoke runs the work on the UI thread and waits for it there, with one
                    // thread.
                    Application.Instance.Invoke(() => { process.Perform(iterationArray, token); });
                    break;
            }
        }

        /// <summary>
        /// Adapter that feeds iterations to the component's single-iteration Process through the
        /// ParallelProcess infrastructure.
        /// </summary>
        private sealed class ComputeProcess : ParallelProcess<Iteration>
        {
            private readonly Component _component;
            private readonly System.Action _progress;

            public ComputeProcess(Component component, System.Action progress)
            {
                _progress = progress;
                _component = component;
                _cancelled = false;
            }

            private bool _cancelled;

            /// <summary>
            /// Skips invalid iterations (index -1) and those missing required inputs. Progress is
            /// reported before the work, so it counts started iterations rather than finished ones.
            /// An exception stays on its own iteration as a "Component error" message, and the
            /// other iterations still run.
            /// </summary>
            protected override void Process(Iteration iteration, CancellationToken token)
            {
                if (_cancelled) return;

                if (iteration.Index < 0) return;

                if (!iteration.HasAllRequiredInputs) return;

                _progress();

                try
                {
                    _component.Process(iteration);
                }
                catch (Exception e)
                {
                    iteration.AddError("Component error", e.Message);
                }
            }
        }


        /// <summary>
        /// Code that will be called prior to execution of the script. This code will be called
        /// on the main thread, that is, PreProcess will never be called from a secondary thread.
        /// </summary>
        protected virtual void PreProcess(Solution solution)
        { }

        /// <summary>
        /// Code that will be called after execution of the script. This code will be called
        /// on the main thread, that is, PostProcess will never be called from a secondary thread.
        /// </summary>
        protected virtual void PostProcess(Solution solution)
        { }

        #endregion

        #region user interface

        /// <summary>
        /// Adds components shared user interface panels to the input panel.
        /// </summary>
        /// <param name="panel"></param>
        public override void AppendToInputPanel(InputPanel panel)
        {
            // Shared categories are added in a fixed order: name, state, meta data mixing, bake,
            // and pins for cushions.
            AppendUserNameInput(panel);
            AppendStateInput(panel, true, true);
            AppendMetaMixingInput(panel);
            AppendBakeInput(panel);
            if (this is IPinCushion)
                AppendPinToggles(panel);
        }

        /// <summary>
        /// Appends a 'Meta Data Mixing' category to an input panel.
        /// </summary>
        /// <param name="panel">Input panel to add to.</param>
        protected void AppendMetaMixingInput(InputPanel panel)
        {
            // Builds a bar of four mutually exclusive mixing modes, each shown as on when it is
            // the current behaviour, plus a button that opens the recipe editor without blocking.
            using (panel.BeginCategory("Meta Data Mixing"))
            {
                var noMix = new PushOption(AbstractIcon.FromName("MetaInheritanceNone"),
                    new Nomen("No Mixing", "Do not transfer any meta data from the inputs to the outputs.",
                    "Inheritance", "Meta"), Parameters.MetaMixingBehaviour == MixingBehaviour.None, MixingNone);
                var defaultMix = new PushOption(AbstractIcon.FromName("MetaInheritanceDefault"),
                    new Nomen("Default Mixing", "Transfer meta data from the inputs to the outputs using the default mixing recipe.",
                    "Inheritance", "Meta"), Parameters.MetaMixingBehaviour == MixingBehaviour.Default, MixingDefault);
                var fullMix = new PushOption(AbstractIcon.FromName("MetaInheritanceFull"),
                    new Nomen("Full Mixing", "Transfer all meta data from the inputs to the outputs.",
                    "Inheritance", "Meta"), Parameters.MetaMixingBehaviour == MixingBehaviour.Full, MixingFull);
                var customMix = new PushOption(AbstractIcon.FromName("MetaInheritanceUser"),
                    new Nomen("Custom Mixing", "Transfer meta data from the inputs to the outputs using a custom mixing recipe.",
                    "Inheritance", "Meta"), Parameters.MetaMixingBehaviour == MixingBehaviour.User, MixingUser);
                var mixRules = new PushButton(AbstractIcon.FromName("MetaInheritanceEdit"),
                    new Nomen("Mixing Rules", "Edit the custom meta data mixing recipe.",
                        "Inheritance", "Meta"), () => OnMixingEditClick(false));

                // Editing needs a recipe, or at least the User behaviour, to work on, so the
                // button is disabled otherwise.
                if (Parameters.MetaMixingRecipe == null && Parameters.MetaMixingBehaviour != MixingBehaviour.User)
                {
                    mixRules.Enabled = false;
                }

                Spacer spacer = new Spacer(Nomen.Empty, 5, 5);

                var toolbar = panel.AddBar(false, noMix, defaultMix, fullMix, spacer, customMix, mixRules);
                toolbar.ElementHeight = 26;
            }

            // Each mode handler acts only when its option is switched on; turning an option off
            // does nothing.
            void MixingNone(bool enabled)
            {
                if (enabled)
                    SetupMixing(MixingBehaviour.None);
            }

            void MixingDefault(bool enabled)
            {
                if (enabled)
                    SetupMixing(MixingBehaviour.Default);
            }

            void MixingFull(bool enabled)
            {
                if (enabled)
                    SetupMixing(MixingBehaviour.Full);
            }

            // Choosing Custom with no recipe yet first seeds one from the current behaviour, then
            // sets User and opens the editor as a modal dialog. If an editor is already open, the
            // handler returns before SetupMixing, so the behaviour is left as User without an
            // expire or restart.
            void MixingUser(bool enabled)
            {
                if (enabled)
                {
                    // Ensure a 'proper' mixing rule exists.
                    if (Parameters.MetaMixingRecipe == null)
                    {
                        // This must run before the behaviour becomes User, because
                        // SetupMixingRecipe only seeds from None, Default or Full. Example:
                        // Default gives a default recipe.
                        SetupMixingRecipe();
                        Parameters.MetaMixingBehaviour = MixingBehaviour.User;

                        if (!OnMixingEditClick(true))
                            return;
                    }


                    SetupMixing(MixingBehaviour.User);
                }
            }
        }

        /// <summary>
        /// Does nothing when a recipe exists. Otherwise it seeds an empty, default or full recipe
        /// from the current behaviour; any other behaviour leaves the recipe null.
        /// </summary>
        private void SetupMixingRecipe()
        {
            if (Parameters.MetaMixingRecipe != null)
                return;

            switch (Parameters.MetaMixingBehaviour)
            {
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
        /// Changing the behaviour invalidates the outputs, so the component is expired and, when it
        /// sits in a document, a new solution is started.
        /// </summary>
        private void SetupMixing(MixingBehaviour behaviour)
        {
            Parameters.MetaMixingBehaviour = behaviour;
            Expire();
            Document?.Solution.Start();
        }

        /// <summary>
        /// Opens the mixing editor. It returns false without opening anything when the
        /// "ShowMixingEditor" flag says one is already open. The flag is set here and removed when
        /// the window closes.
        /// </summary>
        private bool OnMixingEditClick(bool modal)
        {
            var showEditor = CustomValues.Get("ShowMixingEditor", false);
            if (showEditor)
            {
                return false;
            }

            CustomValues.Set("ShowMixingEditor", true);

            // Modal uses Dialog.ShowModal, which returns only after the window closes. Otherwise a
            // Form is shown and the method returns at once.
            if (modal)
            {
                Dialog d = new Dialog
                {
                    Title = "Meta data mixing",
                    ShowInTaskbar = false,
                    Content = new MixingCanvas(this).CreateCanvas(),
                    Owner = Editor.ThisOrRhino,
                };
                d.Closing += (_, __) => { CustomValues.Delete("ShowMixingEditor"); };
                d.ShowModal();
            }
            else
            {
                Form f = new Form
                {
                    Title = "Meta data mixing",
                    ShowInTaskbar = false,
                    Content = new MixingCanvas(this).CreateCanvas(),
                    Owner = Editor.ThisOrRhino,
                };
                f.Closing += (_, __) => { CustomValues.Delete("ShowMixingEditor"); };
                f.Show();
            }

            return true;
        }

        /// <summary>
        /// Builds a throw-away document for editing the recipe. Copies of the inputs sit at x=80
        /// and copies of the outputs at x=320, each tagged with MixingType and MixingIndex. Wires
        /// are then drawn from each recipe source to its output. ParseMixingDocument reads these
        /// tags back.
        /// </summary>
        internal Document CreateMixingDocument()
        {
            Document document = Document.NewActiveDocument();
            document.Preview.Enabled = false;

            int inputCount = Parameters.InputCount;
            int outputCount = Parameters.OutputCount;

            // Place parameters in a large document.
            int document_height = 50 * Math.Max(inputCount, outputCount);
            // Heights span 50 units per row of the longer side. Example: 3 inputs and 2 outputs
            // give 150. Each parameter is centred between consecutive entries, so the arrays are
            // read at i and i + 1.
            float[] inputHeights = 0F.ArrayTo(document_height, inputCount);
            float[] outputHeights = 0F.ArrayTo(document_height, outputCount);

            const float xIn = 80F, xOut = 320F, topMargin = 40F;

            for (int i = 0; i < inputCount; i++)
            {
                var original = Parameters.Input(i);
                // When duplication returns null, a generic tree-access parameter with the same
                // Nomen is used instead.
                var param = GrasshopperIO.IO.Duplicate(original) ?? new GenericParameter(original.Nomen, Access.Tree);
                // The copies exist only to be wired, so stored data is dropped and they are
                // allowed to be empty.
                param.PersistentDataWeak = null; // Clear any persistent data.
                param.Requirement = Requirement.MayBeMissing;
                param.CustomValues.Set("MixingType", "Input");
                param.CustomValues.Set("MixingIndex", i);

                float sy = topMargin + (inputHeights[i] + inputHeights[i + 1]) / 2F;
                document.Objects.Add(param, new PointF(xIn, sy));
                // Input copies lose their incoming wires and output copies their outgoing wires,
                // so the only wires left are the recipe wires between the two columns.
                Connections.DisconnectAllInputs(param);
            }

            for (int i = 0; i < outputCount; i++)
            {
                var original = Parameters.Output(i);
                var param = GrasshopperIO.IO.Duplicate(original) ?? new GenericParameter(original.Nomen, Access.Tree);
                param.PersistentDataWeak = null; // Clear any persistent data.
                param.Requirement = Requirement.MayBeMissing;
                param.CustomValues.Set("MixingType", "Output");
                param.CustomValues.Set("MixingIndex", i);

                float sy = topMargin + (outputHeights[i] + outputHeights[i + 1]) / 2F;
                document.Objects.Add(param, new PointF(xOut, sy));
                Connections.DisconnectAllOutputs(param);
            }

            // Without a recipe the document has no wires, and the editor starts from an unwired
            // layout.
            MixingRecipe recipe = Parameters.MetaMixingRecipe;
            if (recipe != null)
            {
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (IParameter p in Parameters.Outputs)
                {
                    // Sources is looked up by each output's InstanceId, and a null result means no
                    // wires for that output.
                    Guid[] sources = recipe.Sources(p.InstanceId);
                    // ReSharper disable once InvertIf
                    if (sources != null)
                        foreach (Guid s in sources)
                            Connections.Connect(document.Objects.FindParameter(s),
                                document.Objects.FindParameter(p.InstanceId));
                }
            }

            return document;
        }

        /// <summary>
        /// Returns null for a missing or empty document. Otherwise it builds a recipe from the
        /// wires into every parameter tagged as an "Output". Include returns the updated recipe, so
        /// the result is reassigned each time.
        /// </summary>
        internal static MixingRecipe ParseMixingDocument(Document doc)
        {
            if (doc == null || doc.Objects.Count == 0) return null;
            MixingRecipe recipe = new MixingRecipe();

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var obj in doc.Objects.Objects)
            {
                // ReSharper disable once InvertIf
                if (obj is IParameter p && p.CustomValues.Get("MixingType", string.Empty) == "Output")
                {
                    foreach (Guid input in p.Connectivity.Inputs)
                        recipe = recipe.Include(input, p.InstanceId);
                }
            }

            return recipe;
        }
        #endregion

        #region preview

        /// <summary>
        /// Parameters that take part in preview. Inputs count only when nothing is wired into them
        /// and they are enabled and visible; outputs count when enabled and visible. Modular
        /// components use their visible parameter sets, and yield nothing when ModularInputs is
        /// null.
        /// </summary>
        private IEnumerable<IParameter> PreviewParameters
        {
            get
            {
                // ugly optimisation near the bottom of the performance totem pole :)
                if (!(this is ModularComponent mc))
                {
                    foreach (var p in Parameters.Inputs)
                    {
                        // A wired input shows the same data its source already previews, so only
                        // unwired inputs, which hold their own data, are drawn.
                        if (p.Inputs.Count != 0) continue;
                        if (p.Activity != ObjectActivity.Enabled) continue;
                        if (p.Preview != ObjectPreview.Visible) continue;

                        yield return p;
                    }

                    foreach (var p in Parameters.Outputs)
                    {
                        if (p.Activity != ObjectActivity.Enabled) continue;
                        if (p.Preview != ObjectPreview.Visible) continue;

                        yield return p;
                    }
                }
                else
                {
                    if (mc.ModularInputs is null)
                    {
                        yield break;
                    }

                    foreach (var p in mc.ModularInputs.VisibleParameters)
                    {
                        if (p.Inputs.Count != 0) continue;
                        if (p.Activity != ObjectActivity.Enabled) continue;
                        if (p.Preview != ObjectPreview.Visible) continue;

                        yield return p;
                    }

                    foreach (var p in mc.ModularOutputs.VisibleParameters)
                    {
                        if (p.Activity != ObjectActivity.Enabled) continue;
                        if (p.Preview != ObjectPreview.Visible) continue;

                        yield return p;
                    }
                }
            }
        }

        /// <summary>
        /// Flags whether this object has anything to draw or not.
        /// Only visible objects are affected by this property.
        /// </summary>
        public override bool PreviewCapable
        {
            // Scans every parameter, whether or not it is previewable, and caches the result until
            // ForgetPreviewCapable is called. True as soon as any parameter can draw.
            get
            {
                if (_previewCapableKnown) return _previewCapable;

                _previewCapable = false;
                foreach (var p in Parameters)
                {
                    if (p.PreviewCapable)
                    {
                        _previewCapable = true;
                        break;
                    }
                }

                _previewCapableKnown = true;
                return _previewCapable;
            }
        }

        /// <summary>
        /// Call when the parameters change so the next read of PreviewCapable scans them again.
        /// </summary>
        internal void ForgetPreviewCapable()
        {
            _previewCapableKnown = false;
        }

        /// <summary>
        /// Return any bounding box containing all visual elements relevant to this object.
        /// This includes 3D geometry but could exclude 2D elements such as menus and text tags.
        /// </summary>
        public override BoundingBox PreviewBounds()
        {
            // Starts empty and grows by the union of each previewed parameter's bounds, so it
            // stays empty when none qualify.
            BoundingBox result = BoundingBox.Empty;
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var param in PreviewParameters)
                result.Union(param.PreviewBounds());

            return result;
        }

        /// <summary>
        /// Draw all wire display involved in previewing this object.
        /// Only objects that are Visible (<see cref="ObjectPreview.Visible"/>) will
        /// have this method called.
        /// </summary>
        /// <param name="pipeline">Display pipeline in use.</param>
        /// <param name="semblances">Object drawing attributes store.</param>
        /// <param name="extents">Axis aligned bounding box objects may expand to include their visual extents.</param>
        public override void PreviewWires(DisplayPipeline pipeline, Semblances semblances, ref BoundingBox extents)
        {
            // The base drawing comes first, then each previewed parameter draws and grows the
            // shared extents.
            base.PreviewWires(pipeline, semblances, ref extents);

            foreach (var param in PreviewParameters)
                param.PreviewWires(pipeline, semblances, ref extents);
        }

        /// <summary>
        /// Draw all curve and surface display involved in previewing this object.
        /// Only objects that are Visible (<see cref="ObjectPreview.Visible"/>) will
        /// have this method called.
        /// </summary>
        /// <param name="pipeline">Display pipeline in use.</param>
        /// <param name="semblances">Object drawing attributes store.</param>
        /// <param name="extents">Axis aligned bounding box objects may expand to include their visual extents.</param>
        public override void PreviewFaces(DisplayPipeline pipeline, Semblances semblances, ref BoundingBox extents)
        {
            // Same order as wires: base faces first, then each previewed parameter.
            base.PreviewFaces(pipeline, semblances, ref extents);

            foreach (var param in PreviewParameters)
                param.PreviewFaces(pipeline, semblances, ref extents);
        }

        #endregion

        #region baking

        /// <summary>
        /// True if any output parameter is bake-aware and reports that it can bake; inputs are not
        /// considered.
        /// </summary>
        public virtual bool BakeCapable
        {
            get
            {
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (IParameter param in Parameters.Outputs)
                {
                    // ReSharper disable once InvertIf
                    if (param is IBakeAware bake && bake.BakeCapable)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Bakes every bake-aware output and collects the returned ids. Returns null rather than an
        /// empty array when nothing was baked.
        /// </summary>
        public string[] BakeShapes(BakeContext context, BakeUpdateMode mode)
        {
            List<string> ids = new List<string>();
            foreach (IParameter param in Parameters.Outputs)
            {
                // ReSharper disable once InvertIf
                if (param is IBakeAware bake)
                {
                    BakeContext ctx = context;
                    // Both branches call WithProcess with the same arguments, so each output bakes
                    // under a context that keeps the process name and carries the output's
                    // InstanceId.
                    if (Guid.TryParse(context.ProcessName, out Guid originId) && (originId == InstanceId))
                        ctx = context.WithProcess(context.ProcessName, param.InstanceId);

                    if (ReferenceEquals(ctx, context))
                        ctx = context.WithProcess(context.ProcessName, param.InstanceId);

                    string[] child_ids = bake.BakeShapes(ctx, mode);
                    if (child_ids != null) ids.AddRange(child_ids);
                }
            }

            return ids.Count == 0 ? null : ids.ToArray();
        }

        #endregion

        #region variable parameters

        /// <summary>
        /// Walks from the runtime type up through base types, stopping before Component. It is true
        /// only if one type in that chain re-implements all three of CanRemoveParameter,
        /// CanCreateParameter and DoCreateParameter. The result is cached.
        /// </summary>
        public bool SupportsVariableParameters
        {
            get
            {
                if (_variableKnown) return _variableState;

                Type t = GetType();
                do
                {
                    _variableState =
                        t.IsReimplemented("CanRemoveParameter")
                        && t.IsReimplemented("CanCreateParameter")
                        && t.IsReimplemented("DoCreateParameter");

                    if (_variableState) break;
                    t = t.BaseType;
                } while (t != typeof(Component) && typeof(Component).IsAssignableFrom(t));
                // Cached even when the result is false, so later reads skip the reflection.
                _variableKnown = true;
                return _variableState;
            }
        }

        /// <summary>
        /// Default is false; overriding this and the two creation members is what enables variable
        /// parameters.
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
        /// Removes only when the index is inside the given side's range; an out-of-range index or
        /// another side is ignored.
        /// </summary>
        public virtual void DoRemoveParameter(Side side, int index)
        {
            if (side == Side.Input && index >= 0 && index < Parameters.InputCount)
                Parameters.RemoveInput(index);
            else if (side == Side.Output && index >= 0 && index < Parameters.OutputCount)
                Parameters.RemoveOutput(index);
        }

        /// <summary>
        /// Empty by default; subclasses that support variable parameters insert their parameter
        /// here.
        /// </summary>
        public virtual void DoCreateParameter(Side side, int index)
        {
        }

        /// <summary>
        /// Called for a variable parameter container as soon as it has finished setting up the parameter
        /// and is about to go live. If you need access to the user options before the component has finished
        /// setting up, you should use this method to perform the required action.
        /// </summary>
        public virtual void VariableParameterMaintenance()
        {
        }

        #endregion

        #region pins

        /// <summary>
        /// Records a pin together with the slot index it occupied, so a detached pin can later be
        /// re-pinned in the same slot.
        /// </summary>
        private readonly struct PinState
        {
            public PinState(IPin pin, int index)
            {
                Pin = pin;
                Index = index;
            }

            public IPin Pin { get; }
            public Guid Type => Pin.PinTypeId;
            public int Index { get; }
        }

        /// <summary>
        /// Appends toggles for pinned components allowed at this position to the input panel.
        /// </summary>
        /// <param name="panel"></param>
        private void AppendPinToggles(InputPanel panel)
        {
            // Toggles need a document for undo, object creation and solution restarts, so nothing
            // is added outside one.
            Document doc = Document;
            if (doc == null) return;

            // Only append toggles if this object is part of a document.
            if (this is IPinCushion cushion)
            {
                // Keyed by pin type id and shared by the Attach and Detach closures for as long as
                // this panel lives. It starts with the pins currently attached.
                Dictionary<Guid, PinState> cache = new Dictionary<Guid, PinState>();
                // Populate cache with currently pinned components
                foreach (IPin pin in Pins.AboveAndBelow)
                {
                    if (Pins.IsPinned(pin, out int pinIndex))
                        cache.Add(pin.PinTypeId, new PinState(pin, pinIndex));
                }

                // Does nothing if a pin of this type is already attached. A cached pin is
                // re-pinned at its old index; otherwise a new pin is created from its proxy and
                // pinned at index 0. The undo record is kept only when pinning succeeds, but the
                // solution is restarted either way.
                void Attach(Guid pinId)
                {
                    // if pin is pinned, nothing to do
                    if (Pins.IsPinned(pinId, out _)) return;

                    ActionList undo = new ActionList();

                    // if we used to have a pin here in the current editing session, re-add it
                    if (cache.TryGetValue(pinId, out PinState pinState))
                    {
                        // The pin's position is recorded before pinning moves it, so undo can
                        // restore it.
                        undo.Add(new PivotAction(pinState.Pin));
                        if (Grasshopper.Parameters.Pins.Pin(pinState.Pin, this, pinState.Index, undo))
                        {
                            doc.Undo.Do(new VerbNoun("Attach", pinState.Pin.Nomen.Name), undo);
                        }
                    }
                    else
                    {
                        // We never had a pin of this type, so we need to create it.
                        IDocumentObject instance = ObjectProxies.FindById(pinId)?.Emit();
                        // Proxies that do not emit an IPin are ignored, and no object is added.
                        if (instance is IPin newPin)
                        {
                            // Placed 50 units above this component's pivot, and the creation is
                            // added to the undo list.
                            doc.Objects.Add(instance, Attributes.Pivot.Move(0F, -50.0F));
                            undo.Add(new CreateObjectAction(instance));

                            if (Grasshopper.Parameters.Pins.Pin(newPin, this, 0, undo))
                            {
                                // Cached only after a successful pin, so a later detach and
                                // re-attach reuses this instance instead of creating another.
                                cache.Add(pinId, new PinState(newPin, 0));
                                doc.Undo.Do(new VerbNoun("Attach", instance.Nomen.Name), undo);
                            }
                        }
                    }

                    doc.Solution.Start();
                }

                // Unpins the attached pin of this type after refreshing its cache entry with its
                // current index, then moves it aside and records undo for the unpin and the move.
                void Detach(Guid pinId)
                {
                    if (Pins.IsPinned(pinId, out int index))
                    {
                        IPin pin = doc.Objects.Find(Pins[index]) as IPin;
                        if (pin == null) return;

                        // Remove before Add, because Dictionary.Add throws when the key is already
                        // present.
                        cache.Remove(pinId);
                        cache.Add(pinId, new PinState(pin, index));

                        ActionList undo = new ActionList();
                        if (Grasshopper.Parameters.Pins.Unpin(pin, undo))
                        {
                            // Unpinning results in the pin being moved out of the way, so we need to
                            // add an undo object for that too.
                            undo.Add(new PivotAction(pin));
                            // Seeded from the pin's id, so the same pin is always pushed by the
                            // same offset: 50 to 69 units in x and -30 to -11 in y, since
                            // Random.Next excludes its upper bound.
                            Random random = new Random(pin.InstanceId.GetHashCode());
                            pin.Attributes.Move(random.Next(50, 70), random.Next(-30, -10));
                            doc.Undo.Do(new VerbNoun("Detach", pin.Nomen.Name), undo);

                            doc.Solution.Start();
                        }
                    }
                }

                var toggles = new List<PushOption>();
                // One toggle per supported pin type that has a registered proxy; unknown type ids
                // are skipped.
                foreach (Guid typeId in cushion.SupportedPins)
                {
                    ObjectProxy pinProxy = ObjectProxies.FindById(typeId);
                    if (pinProxy is null)
                    {
                        continue;
                    }

                    bool pinned = cache.TryGetValue(typeId, out PinState cachedState);
                    // The lower-cased name goes into the tooltip, with an article chosen by
                    // Prose.DefaultArticle.
                    string pinName = pinProxy.Nomen.Name.ToLowerInvariant();

                    Nomen nomen = new Nomen(
                        "Toggle Pin",
                        $"Attach or detach {Prose.DefaultArticle(pinName)} {pinName} pin.",
                        Guid.NewGuid().ToString(),
                        Guid.NewGuid().ToString());
                    // The toggle starts on when a pin of this type is currently cached as pinned.
                    // Switching it on attaches a pin and switching it off detaches it.
                    var toggle = new PushOption(pinProxy.Icon, nomen, pinned, state =>
                    {
                        if (state)
                            Attach(pinProxy.Id);
                        else
                            Detach(pinProxy.Id);
                    })
                    {
                        Optional = true,
                        OnColour = OpenColor.Yellow3
                    };
                    toggles.Add(toggle);
                }

                // No category is added when no supported pin type has a proxy.
                if (toggles.Count == 0) return;

                using (panel.BeginCategory("Pins"))
                {
                    panel.AddBar(false, toggles.ToArray()).ElementHeight = 26;
                }

                // The pin bar is placed below the State category and the category is then renamed
                // to State.
                panel.MoveCategoryBelow("Pins", "State");
                panel.RenameCategory("Pins", "State");
            }
        }

        /// <summary>
        /// The object that helps with managing pinned objects inside this component
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Pins Pins { get; }

        /// <summary>
        /// Remaps the ids held by the pins; components without pins ignore the map.
        /// </summary>
        void IGuidAware.ApplyIdMap(Dictionary<Guid, Guid> map)
        {
            Pins?.ApplyIdMap(map);
        }

        #endregion

        #region experimental

        /// <summary>
        /// When true, constructors of types without a <see cref="DoNotOptimiseConstructorAttribute"/>
        /// skip setting up pins and parameters.
        /// </summary>
        internal static bool _optimiseConstuctor = false;

        #endregion
    }
}
