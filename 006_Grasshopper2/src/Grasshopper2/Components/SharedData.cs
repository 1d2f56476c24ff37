/*
 * Collects everything one component needs for a solve in one solution, so that parallel iterations
 * can share inputs, outputs, progress and messages. The constructor stores the solution and the
 * extended call stack, takes the mixing table if any of its rows is non-empty, and then computes
 * every input and pin parameter into trees. Each output slot is guided by the most complex input.
 * The Has… properties summarise the access kinds. The stencil methods fill each output's Stencil
 * with the paths and item counts it will receive. AddProgress and AddMessage are the members that
 * concurrent iterations write to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;

namespace Grasshopper2.Components
{
  /// <summary>
  /// Container class used by SolveComponents to preprocess data and 
  /// share results during multi-threaded solve step.
  /// </summary>
  internal sealed class SharedData
  {
    internal readonly Component Component;
    /// <summary>
    /// Stays null unless the mixing behaviour is not Default and at least one row of the meta
    /// mixing table is non-empty.
    /// </summary>
    internal readonly int[][] Mixing;

    public readonly Solution Solution;
    public readonly CallStack CallStack;

    public SharedInData[] In;
    public SharedInData[] Pins;
    public SharedOutData[] Out;

    private long _progress;
    private List<Message> _messages;

    internal SharedData(Solution solution, CallStack callstack, Component component)
    {
      // A solution whose Id is None is rejected before any state is stored.
      if (solution.Id == SolutionId.None) { throw new ArgumentException("Solution may not be unset."); }

      Solution = solution;
      CallStack = callstack + component;
      CustomData = new FleetingCustomData();
      this.Component = component;
      Mixing = null;
      if (component.Parameters.MetaMixingBehaviour != MixingBehaviour.Default)
      {
        int[][] table = component.Parameters.MetaMixingTable;
        if (!table.IsNullOrEmpty())
        {
          for (int i = 0; i < table.Length; i++)
            if (!table[i].IsNullOrEmpty())
            {
              Mixing = table;
              break;
            }
        }
      }
      // Must run last, because it reads Solution, CallStack and Component, which are assigned
      // above.
      ComputeParameters();
    }

    private void ComputeParameters()
    {
      Component.Parameters.GetInputStates(out IParameter[] inputParams, out Access[] inputAAccesses);
      In = new SharedInData[inputParams.Length];
      for (int i = 0; i < inputParams.Length; i++)
      {
        // A null computed tree becomes an empty tree, since SharedInData throws on a null tree.
        ITree tree = inputParams[i].Compute(Solution, CallStack).Tree() ?? Garden.ITreeEmpty();
        In[i] = new SharedInData(inputAAccesses[i], inputParams[i].Requirement, tree, Guid.Empty);
        // In the two validating modes, each input parameter is also hashed into the solution.
        if (Solution.Mode == SolutionMode.Validating || Solution.Mode == SolutionMode.ValidatingSafe)
        {
          Solution.HashParameter(inputParams[i]);
        }
      }
      Component.Parameters.GetPinStates(out IParameter[] pins);
      Pins = new SharedInData[pins.Length];
      for (int i = 0; i < pins.Length; i++)
      {
        ITree tree = pins[i].Compute(Solution, CallStack).Tree() ?? Garden.ITreeEmpty();
        // Pins are always treated as item access that may be missing, and they carry their pin
        // type id, whereas regular inputs use Guid.Empty.
        Pins[i] = new SharedInData(Access.Item, Requirement.MayBeMissing, tree, ((IPin)pins[i]).PinTypeId);
      }

      Component.Parameters.GetOutputStates(out IParameter[] outputParams, out Access[] outputAccesses);
      // Read only after In is filled, because MostComplexInput inspects In. Every output gets this
      // same guide index, which is -1 when there are no inputs.
      int mostComplexInput = MostComplexInput;
      Out = new SharedOutData[outputParams.Length];
      for (int i = 0; i < outputParams.Length; i++)
      {
        Out[i] = new SharedOutData(outputAccesses[i], mostComplexInput);
      }
    }
    public bool HasItemInputs
    {
      get
      {
        // Any pin counts as an item input, which is also why HasOnlyTreeInputs returns false when
        // pins exist.
        if (Pins.Length > 0)
          return true;
        for (int i = 0; i < In.Length; i++)
          if (In[i].Access == Access.Item)
            return true;
        return false;
      }
    }
    public bool HasItemOutputs
    {
      get
      {
        for (int i = 0; i < Out.Length; i++)
          if (Out[i].Access == Access.Item)
            return true;
        return false;
      }
    }
    public bool HasTwigInputs
    {
      get
      {
        for (int i = 0; i < In.Length; i++)
          if (In[i].Access == Access.Twig)
            return true;
        return false;
      }
    }
    public bool HasTwigOutputs
    {
      get
      {
        for (int i = 0; i < Out.Length; i++)
          if (Out[i].Access == Access.Twig)
            return true;
        return false;
      }
    }
    public bool HasTreeInputs
    {
      get
      {
        for (int i = 0; i < In.Length; i++)
          if (In[i].Access == Access.Tree)
            return true;
        return false;
      }
    }
    public bool HasOnlyTreeInputs
    {
      get
      {
        if (Pins.Length > 0)
          return false;
        for (int i = 0; i < In.Length; i++)
          if (In[i].Access != Access.Tree)
            return false;
        return true;
      }
    }
    public bool HasTreeOutputs
    {
      get
      {
        for (int i = 0; i < Out.Length; i++)
          if (Out[i].Access == Access.Tree)
            return true;
        return false;
      }
    }
    /// <summary>
    /// True as soon as any input or pin tree has at least one path, even if that path holds no
    /// items.
    /// </summary>
    public bool HasInputData
    {
      get
      {
        for (int i = 0; i < In.Length; i++)
          if (In[i].Tree.PathCount > 0)
            return true;
        for (int i = 0; i < Pins.Length; i++)
          if (Pins[i].Tree.PathCount > 0)
            return true;
        return false;
      }
    }

    public FleetingCustomData CustomData { get; }

    /// <summary>
    /// Serves as the denominator for progress, at 100 units per iteration.
    /// </summary>
    public int Iterations { get; internal set; }

    internal void AddProgress(int delta)
    {
      if (delta <= 0)
        return;
      // Interlocked.Add lets concurrent iterations accumulate progress without a lock. With
      // Iterations = 4, the total is 400, so a progress of 200 reports half. When Iterations is 0,
      // Math.Max keeps the total at 100.
      long progress = Interlocked.Add(ref _progress, delta);
      Component.SetProgressPercentage(progress, 100L * Math.Max(1, Iterations));
    }
    #region stencil stuff

    /// <summary>
    /// Fills only those outputs whose stencil is still null, giving them no paths and, for item
    /// access, no item counts.
    /// </summary>
    public void EnsureEmptyStencils()
    {
      for (int i = 0; i < Out.Length; i++)
      {
        if (Out[i].Stencil is null)
        {
          IParameter param = Component.Parameters.Output(i);
          IStencil stencil = null;
          switch (param.Access)
          {
            case Access.Item: stencil = StencilBuilder.ParameterItemStencil(param, Paths.Empty, Array.Empty<int>()); break;
            case Access.Twig: stencil = StencilBuilder.ParameterTwigStencil(param, Paths.Empty); break;
            case Access.Tree: stencil = StencilBuilder.ParameterTreeStencil(param, Paths.Empty); break;
          }
          Out[i].Stencil = stencil;
        }
      }
    }
    /// <summary>
    /// Fills only null stencils, giving a single Paths.Zero path that holds one item for item
    /// access.
    /// </summary>
    public void EnsureSingleStencils()
    {
      for (int i = 0; i < Out.Length; i++)
      {
        if (Out[i].Stencil is null)
        {
          IParameter param = Component.Parameters.Output(i);
          IStencil stencil = null;
          switch (param.Access)
          {
            case Access.Item: stencil = StencilBuilder.ParameterItemStencil(param, Paths.Zero, new[] { 1 }); break;
            case Access.Twig: stencil = StencilBuilder.ParameterTwigStencil(param, Paths.Zero); break;
            case Access.Tree: stencil = StencilBuilder.ParameterTreeStencil(param, Paths.Zero); break;
          }
          Out[i].Stencil = stencil;
        }
      }
    }

    /// <summary>
    /// For each output, walks all iterations and maps each coverage to a path in that output's
    /// guide input tree. A non-negative graft index is appended to the path. An iteration with a
    /// negative Index only ensures that its path exists, while every other iteration increments the
    /// count for its path. The aggregated paths, and for item access the per-path lengths, then
    /// build the stencil.
    /// </summary>
    public void CreateCoverageStencils(Iteration[] iterations)
    {
      for (int outIndex = 0; outIndex < Out.Length; outIndex++)
      {
        ITree guideTree = In[Out[outIndex].Guide].Tree;
        var aggregator = new StencilAggregator();
        for (int i = 0; i < iterations.Length; i++)
        {
          // i & 0x3FFF is zero once every 16384 iterations, so cancellation is checked
          // periodically rather than on each step.
          if ((i & 0x3FFF) == 0)
            Solution.Token.ThrowIfCancellationRequested();

          Iteration iteration = iterations[i];
          Coverage coverage = iteration.CoverageOut(outIndex);
          // A negative twig index is clipped to 0 before it is used to look up the guide path.
          int guideIndex = coverage.TwigIndex.Clip(0, int.MaxValue);
          Path path = guideTree.Paths[guideIndex, PathsIndexing.Implied];

          if (coverage.GraftIndex >= 0)
          {
            path += coverage.GraftIndex;
          }

          if (iteration.Index < 0)
          {
            aggregator.Ensure(path);
          }
          else
          {
            aggregator.Increment(path);
          }
        }

        IParameter param = Component.Parameters.Output(outIndex);
        IStencil stencil = null;
        switch (param.Access)
        {
          case Access.Item: stencil = StencilBuilder.ParameterItemStencil(param, aggregator.Paths, aggregator.Lengths.ToArray()); break;
          case Access.Twig: stencil = StencilBuilder.ParameterTwigStencil(param, aggregator.Paths); break;
          case Access.Tree: stencil = StencilBuilder.ParameterTreeStencil(param, aggregator.Paths); break;
        }
        Out[outIndex].Stencil = stencil;
      }
    }
    #endregion

    #region data access

    /// <summary>
    /// Returns -1 for no inputs and 0 for a single input. Otherwise it prefers the longest non-tree
    /// input, then the tree input with the deepest path, and falls back to 0.
    /// </summary>
    public int MostComplexInput
    {
      get
      {
        if (In.Length == 0)
          return -1;
        if (In.Length == 1)
          return 0;
        if (FindLongestInput(out int index, out int _))
          return index;
        if (FindMostComplexTreeInput(out index, out int _))
          return index;
        if (In.Length > 0)
          return 0;
        throw new InvalidOperationException("SharedData.MostComplexInput reached an invalid line.");
      }
    }

    /// <summary>
    /// Among non-tree inputs, the one with the most paths wins. Ties are broken by the longest
    /// twig, and on a full tie the earlier index is kept. For example, A has 3 paths with a longest
    /// twig of 5, and B has 3 paths with a longest twig of 7, so B is chosen.
    /// </summary>
    private bool FindLongestInput(out int index, out int pathCount)
    {
      index = -1;
      pathCount = -1;
      int longestLength = -1;
      for (int i = 0; i < In.Length; i++)
      {
        if (In[i].Access == Access.Tree)
          continue;

        ITree tree = In[i].Tree;
        if (tree.PathCount > pathCount)
        {
          index = i;
          pathCount = tree.PathCount;
          longestLength = tree.Twigs.LongestLength;
        }
        else if (tree.PathCount == pathCount)
        {
          int length = tree.Twigs.LongestLength;
          if (length > longestLength)
          {
            index = i;
            pathCount = tree.PathCount;
            longestLength = length;
          }
        }
      }
      return index >= 0;
    }
    /// <summary>
    /// Considers only tree inputs that have at least one path, and picks the one whose longest path
    /// has the most elements. On a tie, the earlier index is kept.
    /// </summary>
    private bool FindMostComplexTreeInput(out int index, out int pathLength)
    {
      index = -1;
      pathLength = -1;
      for (int i = 0; i < In.Length; i++)
      {
        if (In[i].Access != Access.Tree)
          continue;

        ITree tree = In[i].Tree;
        if (tree.PathCount == 0)
          continue;

        int length = tree.Paths.Longest.Length;
        if (length > pathLength)
        {
          index = i;
          pathLength = length;
        }
      }
      return index >= 0;
    }
    public Messages Messages
    {
      get
      {
        // Returns Messages.Empty when nothing has been added. Otherwise it returns a new array
        // copied from the list.
        List<Message> messages = _messages;
        if (messages is null || messages.Count == 0)
          return Messages.Empty;
        return new Messages(_messages.ToArray());
      }
    }

    public void AddMessage(Message message)
    {
      // Locking on the Solution instance serialises adds from parallel iterations. The list is
      // created lazily on the first message.
      lock (Solution)
      {
        if (_messages is null)
          _messages = new List<Message>();
        _messages.Add(message);
      }
    }
    #endregion
  }
  /// <summary>
  /// Holds one computed input or pin tree together with its access, requirement and pin id. Whether
  /// the tree has meta is evaluated once in the constructor.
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
  /// Guide indexes into SharedData.In. Stencil is left null until one of the stencil methods
  /// assigns it.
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
}
