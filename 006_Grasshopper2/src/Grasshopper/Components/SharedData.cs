/*
 * Builds the per-solve view of a component that its iterations read from: computed input trees,
 * per-output guide and stencil slots, and a shared message list. The constructor adds the
 * component to the call stack and keeps any custom mixing table. It then reads the input and
 * output parameter states, appends pins when the component offers them, and computes every input's
 * tree against the solution. Each output is guided by the input with the most complex structure.
 * That input's tree later supplies the paths when coverage stencils are built from the iterations.
 * Messages are added under a lock on the solution, and stencils are filled by one of the three
 * stencil methods.
 */
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using System;
using System.Collections.Generic;

namespace Grasshopper.Components
{
    /// <summary>
    /// Caches computed data at the top level of the component solution.
    /// </summary>
    internal sealed class SharedData
    {
        /// <summary>
        /// Custom mixing table from the component's parameters. It stays null when the behaviour is
        /// TwigRules or when the table has no non-empty row.
        /// </summary>
        internal readonly int[][] Mixing;

        internal readonly Component Component;

        public readonly Solution Solution;
        public readonly CallStack CallStack;

        /// <summary>
        /// Ordered sequence of input parameters.
        /// </summary>
        public SharedInData[] In;
        /// <summary>
        /// Ordered sequence of output parameters.
        /// </summary>
        public SharedOutData[] Out;

        List<Message> _messages;

        /// <summary>
        /// Initializes a new instance of the SharedData class.
        /// </summary>
        internal SharedData(Solution solution, CallStack callstack, Component component)
        {
            // A solution with an unset id is rejected before any state is assigned.
            if (solution.Id == SolutionId.None)
                throw new ArgumentException("Solution may not be unset.");

            Solution = solution;
            // The stored call stack already includes this component, and every input is computed
            // against this extended stack.
            CallStack = callstack + component;
            CustomData = new FleetingCustomData();
            Component = component;
            Mixing = null;

            // The table is adopted whole only if at least one row is non-empty. For example,
            // {null, {}} leaves Mixing null, while {{}, {0,1}} stores the full table, empty first
            // row included.
            if (component.Parameters.MetaMixingBehaviour != Parameters.MixingBehaviour.TwigRules)
            {
                int[][] mixingTable = component.Parameters.MetaMixingTable;
                if (!mixingTable.IsNullOrEmpty())
                {
                    for (int i = 0; i < mixingTable.Length; i++)
                    {
                        if (!mixingTable[i].IsNullOrEmpty())
                        {
                            Mixing = mixingTable;
                            break;
                        }
                    }
                }
            }

            // Runs last because it reads Solution, CallStack and Component, which are assigned
            // above.
            ComputeParameters();
        }

        void ComputeParameters()
        {
            Component.Parameters.GetInputStates(out var inputs, out var access);
            Component.Parameters.GetOutputStates(out var outputs, out var types);

            // Pins are appended after the regular inputs, so any pin entries occupy the final
            // indices of In and of the access array.
            AddPins(ref inputs, ref access);

            SolutionData[] data = new SolutionData[inputs.Length];
            for (int i = 0; i < inputs.Length; i++)
            {
                data[i] = inputs[i].Compute(Solution, CallStack);
            }

            In = new SharedInData[inputs.Length];
            for (int i = 0; i < In.Length; i++)
            {
                // A null tree is replaced by an empty one, so SharedInData always receives a tree
                // and its constructor never throws here.
                ITree tree = data[i].Tree() ?? Garden.ITreeEmpty();
                if (inputs[i] is IPin pin)
                {
                    // Pins are always treated as optional and keep their pin type id. Parameter
                    // inputs get Guid.Empty instead.
                    In[i] = new SharedInData(access[i], Requirement.MayBeMissing, tree, pin.PinTypeId);
                }
                else
                {
                    IParameter parameter = inputs[i];

                    // Applies only to unwired parameters with persistent data whose computed tree
                    // has the same path and leaf counts as that data and carries meta. In that
                    // case the Rhino id meta entry is removed from the tree.
                    if (parameter.Inputs.Count == 0
                        && parameter.PersistentDataWeak != null
                        && parameter.PersistentDataWeak.PathCount == tree.PathCount
                        && parameter.PersistentDataWeak.LeafCount == tree.LeafCount
                        && tree.MetaCount > 0)
                    {
                        tree = Garden.RemoveMeta(tree, Meta.StandardNames.Rhino.Id);
                    }

                    In[i] = new SharedInData(access[i], inputs[i].Requirement, tree, Guid.Empty);
                }
            }

            // Must come after In is filled, since MostComplexInput scans In. Every output gets the
            // same guide index, which is -1 when there are no inputs.
            int mostComplexInput = MostComplexInput;

            Out = new SharedOutData[outputs.Length];
            for (int i = 0; i < Out.Length; i++)
            {
                Out[i] = new SharedOutData(types[i], mostComplexInput);
            }
        }

        void AddPins(ref IParameter[] inputs, ref Access[] access)
        {
            if (Component is IPinCushion cushion)
            {
                cushion.Pins.GetPins(out var pins);

                if (pins.IsNullOrEmpty())
                    return;

                inputs = inputs.Append(pins);
                access = access.Append(pins.Convert(p => p.Access));
            }
        }

        /// <summary>
        /// These flags are linear scans over the access values. With no inputs or outputs each Has
        /// flag is false, except HasOnlyTreeInputs.
        /// </summary>
        public bool HasItemInputs
        {
            get
            {
                for (int i = 0; i < In.Length; i++)
                {
                    if (In[i].Access == Parameters.Access.Item)
                        return true;
                }

                return false;
            }
        }
        public bool HasItemOutputs
        {
            get
            {
                for (int i = 0; i < Out.Length; i++)
                {
                    if (Out[i].Access == Parameters.Access.Item)
                        return true;
                }

                return false;
            }
        }
        public bool HasTwigInputs
        {
            get
            {
                for (int i = 0; i < In.Length; i++)
                {
                    if (In[i].Access == Parameters.Access.Twig)
                        return true;
                }

                return false;
            }
        }
        public bool HasTwigOutputs
        {
            get
            {
                for (int i = 0; i < Out.Length; i++)
                {
                    if (Out[i].Access == Parameters.Access.Twig)
                        return true;
                }

                return false;
            }
        }
        public bool HasTreeInputs
        {
            get
            {
                for (int i = 0; i < In.Length; i++)
                {
                    if (In[i].Access == Parameters.Access.Tree)
                        return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Returns true for an empty input list, because no entry fails the check.
        /// </summary>
        public bool HasOnlyTreeInputs
        {
            get
            {
                for (int i = 0; i < In.Length; i++)
                {
                    if (In[i].Access != Parameters.Access.Tree)
                        return false;
                }

                return true;
            }
        }
        public bool HasTreeOutputs
        {
            get
            {
                for (int i = 0; i < Out.Length; i++)
                {
                    if (Out[i].Access == Parameters.Access.Tree)
                        return true;
                }

                return false;
            }
        }
        /// <summary>
        /// True as soon as any input tree has at least one path, even if that path holds no items.
        /// </summary>
        public bool HasInputData
        {
            get
            {
                for (int i = 0; i < In.Length; i++)
                {
                    if (In[i].Tree.PathCount > 0)
                        return true;
                }

                return false;
            }
        }

        public FleetingCustomData CustomData { get; }

        /// <summary>
        /// Fills only outputs that have no stencil yet, giving them no paths and, for item access,
        /// no item counts. Stencils that are already set are kept.
        /// </summary>
        public void EnsureEmptyStencils()
        {
            for (int i = 0; i < Out.Length; i++)
            {
                if (Out[i].Stencil == null)
                {
                    IParameter parameter = Component.Parameters.Output(i);

                    IStencil stencil = null;
                    switch (parameter.Access)
                    {
                        case Parameters.Access.Item:
                            stencil = StencilBuilder.ParameterItemStencil(parameter, Paths.Empty, new int[] { });
                            break;
                        case Parameters.Access.Twig:
                            stencil = StencilBuilder.ParameterTwigStencil(parameter, Paths.Empty);
                            break;
                        case Parameters.Access.Tree:
                            stencil = StencilBuilder.ParameterTreeStencil(parameter, Paths.Empty);
                            break;
                    }

                    Out[i].Stencil = stencil;
                }
            }
        }
        /// <summary>
        /// Like the empty variant, but each missing stencil gets the single Paths.Zero path. Item
        /// outputs get a count of one item there.
        /// </summary>
        public void EnsureSingleStencils()
        {
            for (int i = 0; i < Out.Length; i++)
            {
                if (Out[i].Stencil == null)
                {
                    IParameter parameter = Component.Parameters.Output(i);

                    IStencil stencil = null;
                    switch (parameter.Access)
                    {
                        case Parameters.Access.Item:
                            stencil = StencilBuilder.ParameterItemStencil(parameter, Paths.Zero, new int[] { 1 });
                            break;
                        case Parameters.Access.Twig:
                            stencil = StencilBuilder.ParameterTwigStencil(parameter, Paths.Zero);
                            break;
                        case Parameters.Access.Tree:
                            stencil = StencilBuilder.ParameterTreeStencil(parameter, Paths.Zero);
                            break;
                    }

                    Out[i].Stencil = stencil;
                }
            }
        }
        /// <summary>
        /// For every output, collects the paths its iterations covered, using the guide input's
        /// tree to turn twig indices into paths. Any existing stencil is overwritten.
        /// </summary>
        public void CreateCoverageStencils(Iteration[] iterations)
        {
            for (int o = 0; o < Out.Length; o++)
            {
                ITree guide = In[Out[o].Guide].Tree;

                StencilAggregator aggregator = new StencilAggregator();

                for (int i = 0; i < iterations.Length; i++)
                {
                    Iteration iter = iterations[i];

                    Coverage cov = iter.CoverageOut(o);

                    // A negative twig index is clipped to 0, so the lookup uses the guide's first
                    // path.
                    int t = cov.TwigIndex.Clip(0, int.MaxValue);

                    Path path = guide.Paths[t, PathsIndexing.Implied];

                    // A non-negative graft index extends the guide path with one more element.
                    if (cov.GraftIndex >= 0)
                    {
                        path = path + cov.GraftIndex;
                    }

                    // Iterations with a negative index only make sure the path is present. Others
                    // increment that path's count, and these counts become the item lengths below.
                    if (iter.Index < 0)
                    {
                        aggregator.Ensure(path);
                    }
                    else
                    {
                        aggregator.Increment(path);
                    }
                }

                IParameter parameter = Component.Parameters.Output(o);

                IStencil stencil = null;
                switch (parameter.Access)
                {
                    case Parameters.Access.Item:
                        // The aggregator's paths and per-path counts define the shape of the item
                        // output. Twig and tree outputs use the paths only.
                        stencil = StencilBuilder.ParameterItemStencil(parameter, aggregator.Paths, aggregator.Lengths.ToArray());
                        break;
                    case Parameters.Access.Twig:
                        stencil = StencilBuilder.ParameterTwigStencil(parameter, aggregator.Paths);
                        break;
                    case Parameters.Access.Tree:
                        stencil = StencilBuilder.ParameterTreeStencil(parameter, aggregator.Paths);
                        break;
                }

                Out[o].Stencil = stencil;
            }
        }

        /// <summary>
        /// Zero-based index of the input parameter that has the
        /// most complex datatree structure.
        /// </summary>
        public int MostComplexInput
        {
            // Returns -1 with no inputs and 0 with exactly one. Otherwise it prefers the best
            // non-tree input, then the tree input with the longest path, and falls back to 0 when
            // neither search finds a candidate.
            get
            {
                if (In.Length == 0)
                    return -1;     // Should really signal error here.
                if (In.Length == 1)
                    return 0;

                if (FindLongestInput(out int index, out _))
                    return index;

                if (FindMostComplexTreeInput(out index, out _))
                    return index;

                if (In.Length > 0)
                    return 0;

                throw new InvalidOperationException("SharedData.MostComplexInput reached an invalid line.");
            }
        }

        /// <summary>
        /// Considers only inputs whose access is not Tree. The most paths wins, ties go to the
        /// longer longest twig, and a full tie keeps the earlier index. Example: A has 2 paths and
        /// a longest twig of 5, B has 2 paths and a longest twig of 7, so B wins. Because pathCount
        /// starts at -1, the first non-tree input is always taken even with zero paths, so this
        /// fails only when every input is tree access.
        /// </summary>
        bool FindLongestInput(out int index, out int pathCount)
        {
            index = -1;
            pathCount = -1;

            int longest = -1;
            for (int i = 0; i < In.Length; i++)
            {
                if (In[i].Access == Parameters.Access.Tree) continue;

                ITree tree = In[i].Tree;
                if (tree.PathCount > pathCount)
                {
                    index = i;
                    pathCount = tree.PathCount;
                    longest = tree.Twigs.LongestLength;
                }
                else if (tree.PathCount == pathCount)
                {
                    int l = tree.Twigs.LongestLength;
                    if (l > longest)
                    {
                        index = i;
                        pathCount = tree.PathCount;
                        longest = l;
                    }
                }
            }

            return index >= 0;
        }

        /// <summary>
        /// Considers only tree-access inputs that have at least one path. It picks the one whose
        /// longest path is longest, and the first wins on ties.
        /// </summary>
        bool FindMostComplexTreeInput(out int index, out int pathLength)
        {
            index = -1;
            pathLength = -1;

            for (int i = 0; i < In.Length; i++)
            {
                if (In[i].Access != Parameters.Access.Tree)
                    continue;

                ITree tree = In[i].Tree;
                if (tree.PathCount == 0)
                    continue;

                int l = tree.Paths.Longest.Length;
                if (l > pathLength)
                {
                    index = i;
                    pathLength = l;
                }
            }

            return index >= 0;
        }

        /// <summary>
        /// Returns a fresh array copy, or Messages.Empty when nothing was added. This read does not
        /// take the lock.
        /// </summary>
        public Messages Messages
        {
            get
            {
                List<Message> messages = _messages;
                if (messages == null || messages.Count == 0)
                    return Messages.Empty;
                return new Messages(_messages.ToArray());
            }
        }

        /// <summary>
        /// Locks on the Solution object, so every holder of the same solution shares one lock. The
        /// list is created lazily on the first message.
        /// </summary>
        public void AddMessage(Message message)
        {
            lock (Solution)
            {
                if (_messages == null)
                    _messages = new List<Message>();

                _messages.Add(message);
            }
        }
    }

    /// <summary>
    /// Immutable snapshot of one input for a solve. A null tree is rejected, and whether the tree
    /// carries meta is cached once at construction.
    /// </summary>
    internal sealed class SharedInData
    {
        public readonly Access Access;
        public readonly Requirement Requirement;
        public readonly ITree Tree;
        public readonly Guid PinId;
        public readonly bool TreeHasMeta;

        public SharedInData(Access access, Requirement requirement, ITree tree, Guid pinId)
        {
            PinId = pinId;
            Access = access;
            Requirement = requirement;
            Tree = tree ?? throw new ArgumentNullException(nameof(tree));
            TreeHasMeta = Tree.MetaCount > 0;
        }
    }

    /// <summary>
    /// Guide indexes into SharedData.In. Stencil is the one mutable field, assigned by SharedData's
    /// stencil methods.
    /// </summary>
    internal sealed class SharedOutData
    {
        public readonly Access Access;
        public readonly int Guide;
        public IStencil Stencil;

        public SharedOutData(Access access, int guide)
        {
            Access = access;
            Guide = guide;
        }
    }

    /// <summary>
    /// Carries a separate Details string alongside the exception message.
    /// </summary>
    class VerificationException : Exception
    {
        public string Details { get; }

        public VerificationException(string text, string details) : base(text)
        {
            Details = details;
        }
    }
}
