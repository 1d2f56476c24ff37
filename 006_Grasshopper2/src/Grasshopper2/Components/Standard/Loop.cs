/*
 * Runs a cluster's inner document as a loop. The constructor reads per-parameter settings stored
 * as custom values (input access, output cycle link, output accumulation), takes a repeat count
 * from a pin and from the cluster's own values, and collects the enabled BreakLoop objects.
 * InitialIterations yields the first LoopingIteration objects, one per item or twig step over the
 * inputs. Push queues an iteration and Flush drains the queue, calling Process on each. Process
 * feeds sliced trees into Listen parameters, solves the inner document, checks breakers,
 * accumulates Shout results into LoopingOutput, and then pushes follow-up iterations through
 * Continue, so Flush runs until nothing more is queued. The parameter UI classes read and write
 * the same custom value keys that the constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.SpecialObjects;
using Math = System.Math;

namespace Grasshopper2.Components.Standard;

internal sealed class Loop
{
    public readonly LoopingInput[] Inputs;
    public readonly LoopingOutput[] Outputs;
    public readonly BreakLoop[]? Breaks;
    /// <summary>
    /// FIFO queue filled by Push and drained by Flush, so iterations run in the order they were
    /// accepted.
    /// </summary>
    private readonly Queue<LoopingIteration> Work = new Queue<LoopingIteration>();

    /// <summary>
    /// -1 when the repeat pin supplies no usable value; otherwise the first non-negative integer
    /// found on the pin.
    /// </summary>
    public readonly int ExternalRepeats;
    /// <summary>
    /// Index of the input whose shape also sets a repeat count, or -1; InternalRepeatMethod says
    /// whether its leaves or its paths are counted.
    /// </summary>
    public readonly int InternalRepeatIndex;
    public readonly Access InternalRepeatMethod;

    public Loop(Cluster cluster, IDataAccess da, Parameters.Special.Listen[] mapIn, Parameters.Special.Shout[] mapOut)
    {
      this.IsCyclical = false;
      this.Solution = da.Solution;
      this.Document = cluster.InnerDocument;
      this.Iterations = 0;
      this.ChickenInteger = cluster.LoopChicken;
      this.RepeatingBehaviour = cluster.LoopRepeats;
      // Must run before ResolveRepetition, which reads these three fields together with the input
      // trees.
      HarvestRepeatingLogic(da, cluster, out this.ExternalRepeats, out this.InternalRepeatIndex, out this.InternalRepeatMethod);

      this.Inputs = new LoopingInput[da.CountIn];
      this.Outputs = new LoopingOutput[da.CountOut];

      // Outputs are built before inputs because each input looks up which output cycles back into
      // it.
      for (int i = 0; i < this.Outputs.Length; ++i)
      {
        var custom = (IDocumentObject)cluster.Parameters.Output(i);
        int cycleIndex = custom.CustomValues.Get("LoopCycle", -1);
        // A stored cycle index beyond the input count is treated as no cycle; with 3 inputs, a
        // stored 5 becomes -1.
        if (cycleIndex >= da.CountIn)
        {
          cycleIndex = -1;
        }
        if (cycleIndex >= 0)
        {
          this.IsCyclical = true;
        }

        // Outputs with no stored accumulation default to Layered.
        int accum = custom.CustomValues.Get("LoopAccum", (int)Accumulation.Layered);
        this.Outputs[i] = new LoopingOutput((Accumulation)accum, cycleIndex, mapOut[i]);
      }

      for (int i = 0; i < this.Inputs.Length; ++i)
      {
        this.ThrowOnCancel();
        da.GetITree(i, out var tree);
        var custom = (IDocumentObject)cluster.Parameters.Input(i);
        var access = (Access)custom.CustomValues.Get("LoopAccess", (int)Access.Tree);
        var cycle = -1;

        // Only the first output that names this input becomes its feedback source.
        for (int o = 0; o < this.Outputs.Length; ++o)
        {
          if (this.Outputs[o].Cyclicality == i)
          {
            cycle = o;
            break;
          }
        }

        this.Inputs[i] = new LoopingInput(tree, access, cycle, mapIn[i]);
      }

      // Disabled breakers are skipped, and Breaks stays null when no enabled breaker exists.
      foreach (var breaker in this.Document.Objects.ForwardsOfT<BreakLoop>())
      {
        if (breaker.Activity != ObjectActivity.Enabled) continue;
        if (this.Breaks is null)
        {
          this.Breaks = new[] { breaker };
        }
        else
        {
          this.Breaks = this.Breaks.Append(breaker);
        }
      }

      // Resolved last because it needs both the harvested repeat settings and the filled Inputs
      // array.
      this.Repeats = this.ResolveRepetition();
    }

    /// <summary>
    /// The pin's data must be a Tree&lt;int&gt; to count. The first non-null, non-negative value
    /// wins. For items {-2, 4, 7} both warnings are raised and externalRepeats becomes 4.
    /// </summary>
    private static void HarvestRepeatingLogic(IDataAccess da, Cluster cluster, out int externalRepeats, out int internalIndex, out Access internalMethod)
    {
      externalRepeats = -1;
      internalIndex = -1;
      internalMethod = Access.Tree;

      cluster.Pins.GetPin(LoopRepeatPin.Id, out var pin);
      if (pin is not null && (((IDocumentObject)pin).State?.Data?.Tree() as Tree<int>) is { } pinTree)
      {
        if (pinTree.ItemCount > 1)
        {
          da.AddWarning("Too Many Values", "Only a single repeat value is considered at this time.");
        }

        var allRpt = pinTree.NonNullItems;
        foreach (var rpt in allRpt)
        {
          if (rpt < 0)
          {
            da.AddWarning("Invalid Repeat", "Negative repeating integers will be ignored.");
            continue;
          }

          externalRepeats = rpt;
          break;
        }
      }

      // The internal repeat index is accepted only if it lies inside the cluster's input range;
      // its method defaults to Tree.
      var repeatIndex = cluster.CustomValues.Get("LoopRepeatIndex", -1);
      if (repeatIndex >= 0 && repeatIndex < cluster.Parameters.InputCount)
      {
        internalIndex = repeatIndex;
        internalMethod = (Access)cluster.CustomValues.Get("LoopRepeatMethod", (int)Access.Tree);
      }
    }

    /// <summary>
    /// Called between steps so a cancelled solution stops the loop with an
    /// OperationCanceledException.
    /// </summary>
    public void ThrowOnCancel()
    {
      this.Solution.Token.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Gets the current accumulated trees.
    /// </summary>
    public ITree[] AccumulatedTrees
    {
      get
      {
        // Built fresh on every read by merging each output's accumulator.
        var ret = new ITree[this.Outputs.Length];
        for (int i = 0; i < this.Outputs.Length; ++i)
        {
          ret[i] = this.Outputs[i].AccumulatedTree;
        }

        return ret;
      }
    }

    /// <summary>
    /// Gets the loop's solution.
    /// </summary>
    public Solution Solution { get; }

    /// <summary>
    /// Gets the loop's internal document.
    /// </summary>
    public Document Document { get; }
    
    /// <summary>
    /// Gets the number of iterations that were completed.
    /// </summary>
    public int Iterations { get; private set; }
    
    /// <summary>
    /// True if the loop is considered "proper".
    /// </summary>
    public bool IsProperLoop
    {
      get
      {
        // A loop counts as proper when a repeat count was resolved or when at least one input is
        // sliced by item or twig; all-Tree inputs with no repeats give false.
        if (this.Repeats >= 0) return true;
        foreach (var input in this.Inputs)
        {
          if (input.Access != Access.Tree)
          {
            return true;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Gets the maximum number of iterations that this loop may perform.
    /// </summary>
    public int ChickenInteger { get; }
    
    /// <summary>
    /// Gets whether the loop quit due to chickening.
    /// </summary>
    public bool BukBagawk { get; private set; }
    
    /// <summary>
    /// Gets whether outputs are fed back into inputs.
    /// </summary>
    public bool IsCyclical { get; }
    
    /// <summary>
    /// Gets the current output trees.
    /// </summary>
    public ITree[] CurrentOutputTrees
    {
      get
      {
        var ret = new ITree[this.Outputs.Length];
        for (int i = 0; i < this.Outputs.Length; ++i)
        {
          // An output whose state or data is missing contributes an empty tree, so the array
          // always has one entry per output.
          ITree tree = this.Outputs[i].Shout.State?.Data?.Tree() ?? Garden.ITreeEmpty();
          ret[i] = tree;
        }

        return ret;
      }
    }

    /// <summary>
    /// Breakers are checked in order. Any BreakBefore returns at once. Otherwise any BreakAfter
    /// yields BreakAfter, and with no breakers or no break requests the loop continues.
    /// </summary>
    public LoopContinuation Continuation()
    {
      if (this.Breaks is not null)
      {
        var hadBefore = false;
        foreach (var breaker in this.Breaks)
        {
          var bc = breaker.Continuation;
          switch (bc)
          {
            case LoopContinuation.BreakBefore:
              return LoopContinuation.BreakBefore;
            case LoopContinuation.BreakAfter:
              hadBefore = true;
              break;
          }
        }

        if (hadBefore)
        {
          return LoopContinuation.BreakAfter;
        }
      }

      return LoopContinuation.Continue;
    }
    
    /// <summary>
    /// The cap is checked before counting, so at most ChickenInteger iterations are ever accepted.
    /// With a cap of 3, the fourth Push sets BukBagawk and drops the iteration.
    /// </summary>
    public bool Push(LoopingIteration iteration)
    {
      if (this.Iterations >= this.ChickenInteger)
      {
        this.BukBagawk = true;
        return false;
      }

      ++this.Iterations;
      this.Work.Enqueue(iteration);
      return true;
    }

    /// <summary>
    /// Process can push more work while this runs, so the loop only ends once nothing new was
    /// queued.
    /// </summary>
    public void Flush()
    {
      while (this.Work.Count > 0)
      {
        var work = this.Work.Dequeue();
        work.Process();
      }
    }

    public IEnumerable<LoopingIteration> InitialIterations
    {
      get
      {
        // An explicit repeat count of zero produces no iterations at all.
        if (this.Repeats == 0)
        {
          return [];
        }

        bool cyclical = this.IsCyclical;
        return cyclical ? this.InitialIterationsCyclical() : this.InitialIterationsNonCyclical();
      }
    }

    /// <summary>
    /// Each input keeps its whole tree and gets a coverage from its access. Every combination step
    /// becomes one iteration at index 0, whose path is the step number.
    /// </summary>
    private IEnumerable<LoopingIteration> InitialIterationsNonCyclical()
    {
      var trees = this.Inputs.Convert(input => input.Tree);
      var coverages = new Coverage[this.Inputs.Length];
      for (int i = 0; i < this.Inputs.Length; ++i)
      {
        coverages[i] = Coverage.CreateFromAccess(this.Inputs[i].Access);
      }

      // The int.MaxValue bound only limits the counter; the loop ends when neither items nor twigs
      // can advance.
      for (int item = 0; item < int.MaxValue; ++item)
      {
        yield return new LoopingIteration(this, (Path)item, 0, this.Repeats, trees, coverages);
        if (!Coverage.TryIncrementItems(coverages, trees, null) &&
           !Coverage.TryIncrementTwigs(coverages, trees, null))
        {
          break;
        }
      }
    }

    /// <summary>
    /// Inputs linked to an output are sliced here, one slice per iteration, while unlinked inputs
    /// pass whole. Inside each iteration the roles swap: unlinked inputs are sliced by their
    /// access, and linked inputs, already sliced, use tree coverage.
    /// </summary>
    private IEnumerable<LoopingIteration> InitialIterationsCyclical()
    {
      var trees = this.Inputs.Convert(input => input.Tree);
      var cyclicalCoverages = new Coverage[this.Inputs.Length];
      for (int i = 0; i < this.Inputs.Length; ++i)
      {
        if (this.Inputs[i].Cyclicality >= 0)
        {
          cyclicalCoverages[i] = Coverage.CreateFromAccess(this.Inputs[i].Access);
        }
        else
        {
          cyclicalCoverages[i] = Coverage.CreateTreeCoverage();
        }
      }

      for (int item = 0; item < int.MaxValue; ++item)
      {
        var slices = trees.Duplicate();
        for (int i = 0; i < cyclicalCoverages.Length; ++i)
        {
          // graftItem is true here, unlike the slicing in Process.
          slices[i] = cyclicalCoverages[i].Slice(slices[i], graftItem: true);
        }

        var coverages = new Coverage[slices.Length];
        for (int a = 0; a < coverages.Length; ++a)
        {
          if (this.Inputs[a].Cyclicality < 0)
          {
            coverages[a] = Coverage.CreateFromAccess(this.Inputs[a].Access);
          }
          else
          {
            coverages[a] = Coverage.CreateTreeCoverage();
          }
        }

        yield return new LoopingIteration(this, (Path)item, 0, this.Repeats, slices, coverages);
        if (!Coverage.TryIncrementItems(cyclicalCoverages, trees, null) &&
            !Coverage.TryIncrementTwigs(cyclicalCoverages, trees, null))
        {
          break;
        }
      }
    }

    /// <summary>
    /// The external count is clamped to -1 or more. The internal count is the leaf count for Item
    /// or the path count for Twig, and stays -1 for Tree.
    /// </summary>
    private int ResolveRepetition()
    {
      int ext = Math.Max(-1, this.ExternalRepeats);
      int inInt = -1;
      if (this.InternalRepeatIndex >= 0 && this.InternalRepeatIndex < this.Inputs.Length)
      {
        var tree = this.Inputs[this.InternalRepeatIndex].Tree;
        switch (this.InternalRepeatMethod)
        {
          case Access.Item:
            inInt = tree.LeafCount;
            break;
          case Access.Twig:
            inInt = tree.PathCount;
            break;
        }
      }

      // With both counts present, for example ext 5 and inInt 3: Lower gives 3, Upper gives 5, and
      // Exact gives 5.
      if (ext >= 0 && inInt >= 0)
      {
        switch (this.RepeatingBehaviour)
        {
          case LoopRepeats.Lower:
            return Math.Min(ext, inInt);
          case LoopRepeats.Upper:
            return Math.Max(ext, inInt);
          case LoopRepeats.Exact:
            return ext;
          default:
            break;
        }
      }

      // With at most one count present the larger wins, so ext -1 and inInt 4 give 4, and -1 means
      // no repeat count; an unlisted behaviour value also ends here.
      return Math.Max(ext, inInt);
    }

    public LoopRepeats RepeatingBehaviour;
    /// <summary>
    /// Set once in the constructor; -1 means no fixed count, 0 means no iterations.
    /// </summary>
    public readonly int Repeats;
  }

/// <summary>
/// Per-input loop settings: the incoming tree, how it is sliced, which output feeds it back, and
/// the Listen parameter that receives each slice.
/// </summary>
[DebuggerDisplay("Access:{" + nameof(Access) + "} Depth:{Depth} Cycle:{" + nameof(Cyclicality) + "}")]
  internal sealed class LoopingInput
  {
    public readonly ITree Tree;

    /// <summary>
    /// If this input is cycled with an output, gets the output. Otherwise, -1.
    /// </summary>
    public readonly int Cyclicality;

    /// <summary>
    /// True if expired.
    /// </summary>
    public bool Expire { get; set; }
    
    public readonly Access Access;
    public readonly Parameters.Special.Listen Listen;

    public LoopingInput(ITree tree, Access access, int cyclicality, Parameters.Special.Listen listen)
    {
      // A null tree is replaced by an empty one, so Tree is never null.
      this.Tree = tree ?? Garden.ITreeEmpty();
      this.Access = access;
      this.Cyclicality = cyclicality;
      this.Listen = listen;
      this.Expire = true;
    }
  }

  /// <summary>
  /// One pass of the inner document over one set of input slices. Index counts repeats along a
  /// single Path.
  /// </summary>
  [DebuggerDisplay("Final:{IsFinal} Depth:{Depth}")]
  internal sealed class LoopingIteration
  {
    /// <summary>
    /// Gets the iteration's loop.
    /// </summary>
    public readonly Loop Loop;

    /// <summary>
    /// Gets the path to gather accumulations under.
    /// </summary>
    public readonly Path Path;
    
    /// <summary>
    /// Gets the current index of iteration.
    /// </summary>
    public readonly int Index;

    /// <summary>
    /// Gets the number of loops (or repeats) to do before quitting.
    /// </summary>
    public readonly int Repeats;

    /// <summary>
    /// Gets the working trees.
    /// </summary>
    public readonly ITree[] Trees;
    public readonly Coverage[] Coverages;

    public LoopingIteration(Loop loop, Path path, int index, int repeats, ITree[] trees, Coverage[] coverages)
    {
      this.Loop = loop;
      this.Path = path;
      this.Index = index;
      this.Repeats = repeats;
      this.Trees = trees;
      // The coverages array is stored through Duplicate rather than by direct reference.
      this.Coverages = coverages.Duplicate();
    }

    /// <summary>
    /// Every input gets its slice before the inner document is solved, so the solve sees one
    /// consistent set of values.
    /// </summary>
    public void Process()
    {
      for (int i = 0; i < this.Loop.Inputs.Length; ++i)
      {
        this.Loop.ThrowOnCancel();
        // graftItem is false here; cyclical slices were already grafted when they were made.
        var tree = Coverages[i].Slice(Trees[i], graftItem: false);
        var data = SolutionData.FromData(this.Loop.Solution.Id, TimeSpan.Zero, tree);
        var state = ObjectSolutionState.Initial.Complete(data);
        // The Listen parameter is expired before its state is overridden with the completed slice
        // data.
        this.Loop.Inputs[i].Listen.Expire();
        ActiveObject.OverrideState(this.Loop.Inputs[i].Listen, state);
      }

      // Every LoopIteration object in the inner document gets this iteration's index and is
      // expired before the solve.
      foreach (var obj in this.Loop.Document.Objects.ActiveObjects)
      {
        if (obj is LoopIteration iter)
        {
          iter.Iteration = this.Index;
          iter.Expire();
        }
      }

      var solution = this.Loop.Document.Solution.StartWait(this.Loop.Solution.Source, SolutionMode.Regular);
      // Any phase other than Completed aborts the whole loop with an exception.
      if (solution.Phase != SolutionPhase.Completed)
      {
        throw new Exception($"Loop iteration did not complete successfully: {solution.Phase}");
      }
      this.Loop.ThrowOnCancel();

      // Breakers are read after the solve. BreakBefore discards this iteration's results,
      // BreakAfter keeps them but queues nothing more.
      var continuation = this.Loop.Continuation();
      if (continuation == LoopContinuation.BreakBefore) return;

      var results = this.Loop.CurrentOutputTrees;
      for (int i = 0; i < results.Length; ++i)
      {
        // Results are filed under this iteration's path and index, the same index Layered
        // accumulation uses.
        this.Loop.Outputs[i].Accumulate(results[i], this.Path, this.Index);
      }

      if (continuation == LoopContinuation.BreakAfter) return;

      Continue(results);
    }

    /// <summary>
    /// Non-cyclical loops repeat with unchanged trees and coverages. With Repeats 3, indices 0, 1
    /// and 2 run and index 2 stops, giving three passes per path; with no repeat count there is a
    /// single pass.
    /// </summary>
    private void Continue(ITree[] mostRecentTrees)
    {
      if (!this.Loop.IsCyclical)
      {
        if (this.Repeats < 0) return;
        if (this.Index >= this.Repeats - 1) return;

        var it = new LoopingIteration(this.Loop, this.Path, this.Index + 1, this.Repeats, this.Trees, this.Coverages);
        this.Loop.Push(it);
        return;
      }

      // Records whether this iteration's coverages can still step to another item or twig.
      bool increment = Coverage.TryIncrementItems(this.Coverages, this.Trees, null) ||
                       Coverage.TryIncrementTwigs(this.Coverages, this.Trees, null);
      // Lower stops when coverage is exhausted or the count is reached, Exact only on the count,
      // and Upper only when both hold. Without a count, the loop stops once coverage is exhausted.
      if (this.Repeats >= 0)
      {
        switch (this.Loop.RepeatingBehaviour)
        {
          case LoopRepeats.Lower:
            if (!increment || this.Index >= this.Repeats - 1) return;
            break;
          case LoopRepeats.Exact:
            if (this.Index >= this.Repeats - 1) return;
            break;
          case LoopRepeats.Upper:
            if (!increment && this.Index >= this.Repeats - 1) return;
            break;
        }
      }
      else if (!increment)
      {
        return;
      }

      // Linked inputs are replaced by the latest result of their output, and unlinked inputs keep
      // this iteration's tree.
      var feedback = this.Trees.Duplicate();
      var cyclical = new Coverage[this.Coverages.Length];
      var feedBranching = new bool[this.Coverages.Length];
      for (int i = 0; i < this.Loop.Inputs.Length; ++i)
      {
        int cycle = this.Loop.Inputs[i].Cyclicality;
        if (cycle < 0)
        {
          cyclical[i] = Coverage.CreateTreeCoverage();
          continue;
        }

        feedback[i] = mostRecentTrees[cycle];
        cyclical[i] = Coverage.CreateFromAccess(this.Loop.Inputs[i].Access);
        feedBranching[i] = false;
        
        // check if fed back tree is branching
        switch (this.Loop.Inputs[i].Access)
        {
          case Access.Item:
            feedBranching[i] = feedback[i].LeafCount > 1;
            break;
          case Access.Twig:
            feedBranching[i] = feedback[i].PathCount > 1;
            break;
        }
      }

      var iterations = new List<LoopingIteration>();
      for(int item = 0; item < int.MaxValue; ++item)
      {
        var slices = feedback.Duplicate();
        for (int i = 0; i < slices.Length; ++i)
        {
          if (!feedBranching[i])
            continue;

          slices[i] = cyclical[i].Slice(slices[i], graftItem: true);
        }

        var path = this.Path;
        // The path gains the step number only when some input splits, so path {0} becomes {0;1}
        // for the second slice.
        if (feedBranching.Contains(true))
        {
          path = path.AppendElement(item);
        }

        var iteration = new LoopingIteration(this.Loop, path, this.Index + 1, this.Repeats, slices, this.Coverages);
        iterations.Add(iteration);
        if (!IncrementCyclicalCoverages(cyclical, feedBranching, feedback))
        {
          break;
        }
      }

      // Pushed in reverse order of creation, and each Push still counts against the ChickenInteger
      // cap.
      for (int i = iterations.Count - 1; i >= 0; --i)
      {
        this.Loop.Push(iterations[i]);
      }
    }

    /// <summary>
    /// Items are stepped first on every splitting input, and twigs only when no item could advance.
    /// Returns false when nothing moves, which ends the step loop in Continue; non-splitting inputs
    /// are never touched.
    /// </summary>
    private static bool IncrementCyclicalCoverages(Coverage[] coverages, bool[] branching, ITree[] trees)
    {
      bool result = false;
      for (int i = 0; i < coverages.Length; ++i)
      {
        if (!branching[i]) continue;
        if (!coverages[i].TryIncrementItem(trees[i], out var incr)) continue;
        result = true;
        coverages[i] = incr;
      }

      if (!result)
      {
        for (int i = 0; i < coverages.Length; ++i)
        {
          if (!branching[i]) continue;
          if (!coverages[i].TryIncrementTwig(trees[i], out var incr)) continue;
          result = true;
          coverages[i] = incr;
        }
      }

      return result;
    }
  }

  /// <summary>
  /// Collects one output's result trees across iterations according to its accumulation mode, and
  /// names the input it feeds back into, or -1.
  /// </summary>
  [DebuggerDisplay("Cycle:{" + nameof(Cyclicality) + "} Accumulation:{" + nameof(Accumulation) + "}")]
  internal sealed class LoopingOutput
  {
    public readonly Parameters.Special.Shout Shout;
    public readonly int Cyclicality;
    public readonly List<ITree> Accumulator;
    public readonly Accumulation Accumulation;
    
    public LoopingOutput(Accumulation accumulation, int cyclicality, Parameters.Special.Shout shout)
    {
      this.Shout = shout;
      this.Cyclicality = cyclicality;
      this.Accumulation = accumulation;
      this.Accumulator = new List<ITree>();
    }

    /// <summary>
    /// When a path is given, a single-path tree is moved onto that path, and a multi-path tree
    /// keeps its own paths with the path appended.
    /// </summary>
    public void Accumulate(ITree tree, Path path, int index)
    {
      if (path != null)
      {
        if (tree.PathCount == 1)
        {
          // distribute over existing tree pathing
          tree = tree.WithPaths(new Paths(new[] { path }));
        }
        else
        {
          // append the current path to existing tree pathing
          tree = tree.WithPathSuffix(path);
        }
      }

      // Last drops earlier trees whose paths partially match the new one, List keeps every tree,
      // Layered adds the iteration index as a suffix, and None stores nothing here.
      switch (this.Accumulation)
      {
        case Accumulation.Last:
          // only the last is kept
          // keep jaggedness but remove items overlapping with the tree
          for (int i = this.Accumulator.Count - 1; i >= 0; --i)
          {
            if (this.Accumulator[i].Paths.PartialEquals(tree.Paths))
            {
              this.Accumulator.RemoveAt(i);
            }
          }
          this.Accumulator.Add(tree);
          break;
        case Accumulation.List:
          // all trees are collected alongside each other without index appended
          this.Accumulator.Add(tree);
          break;
        case Accumulation.Layered:
          // all intermediary trees are suffixed with the index
          this.Accumulator.Add(tree.WithPathSuffix(index));
          break;
        case Accumulation.None:
          // only the end result is returned
          break;
      }
    }
    
    /// <summary>
    /// Merged from the accumulator on every read.
    /// </summary>
    public ITree AccumulatedTree => Garden.MergeITrees(this.Accumulator.ToArray());
  }

  /// <summary>
  /// Results built with this constructor always report the Completed phase.
  /// </summary>
  internal sealed class LoopingResults
  {
    public readonly int IterationCount;
    public readonly SolutionPhase State;
    public readonly ITree[] OutputTrees;

    public LoopingResults(int iterations, ITree[] trees)
    {
      this.IterationCount = iterations;
      this.State = SolutionPhase.Completed;
      this.OutputTrees = trees;
    }
  }

  /// <summary>
  /// Editor state for one loop input. Its access uses the same LoopAccess key the Loop constructor
  /// reads.
  /// </summary>
  internal sealed class LoopInputParameterUI : LoopParameterUI
  {
    private Access _access;

    public LoopInputParameterUI(Cluster cluster, int index)
    : base(cluster, index)
    {
      _access = Access.Tree;
      var custom = (IDocumentObject)cluster.Parameters.Input(index);
      int access = custom.CustomValues.Get("LoopAccess", (int)Access.Tree);
      _access = (Access)access;
      UpdateRepeat();
    }

    public override IParameter Parameter => this.Cluster.Parameters.Input(this.Index);

    public Access Access
    {
      get => _access;
      // The custom value is written only when the access actually changes.
      set
      {
        if (value != _access)
        {
          _access = value;
          var custom = (IDocumentObject)this.Parameter;
          custom.CustomValues.Set("LoopAccess", (int)value);
        }
      }
    }
    public Access Repeat { get; private set; }

    /// <summary>
    /// Shows the repeat method only on the input named by LoopRepeatIndex; every other input shows
    /// Tree.
    /// </summary>
    public void UpdateRepeat()
    {
      this.Repeat = Access.Tree;
      var custom = this.Cluster;
      int rpTex = custom.CustomValues.Get("LoopRepeatIndex", -1);
      if (rpTex == this.Index)
      {
        int rpMode = custom.CustomValues.Get("LoopRepeatMethod", (int)Access.Tree);
        this.Repeat = (Access)rpMode;
      }
    }

    /// <summary>
    /// Spans from the top-left of AccessBox to the bottom-right of NameBox.
    /// </summary>
    public global::Eto.Drawing.Rectangle Bounds => global::Eto.Drawing.Rectangle.FromSides(this.AccessBox.Left, this.AccessBox.Top, this.NameBox.Right, this.NameBox.Bottom);

    public bool HoverAccess { get; set; }
    public bool HoverRepeat { get; set; }
    public global::Eto.Drawing.Rectangle NameBox { get; set; }
    public global::Eto.Drawing.Rectangle AccessBox { get; set; }
    public global::Eto.Drawing.Rectangle RepeatBox { get; set; }
  }

  /// <summary>
  /// Editor state for one loop output, stored under the LoopAccum and LoopCycle keys the Loop
  /// constructor reads.
  /// </summary>
  internal sealed class LoopOutputParameterUI : LoopParameterUI
  {
    private Accumulation _accumulation;
    private int _loopingIndex;

    public LoopOutputParameterUI(Cluster cluster, int index)
        : base(cluster, index)
    {
      var parameter = cluster.Parameters.Output(index);
      var custom = (IDocumentObject)parameter;
      int accum = custom.CustomValues.Get("LoopAccum", (int)Accumulation.Layered);
      _accumulation = (Accumulation)accum;
      _loopingIndex = custom.CustomValues.Get("LoopCycle", -1);
      // Applies the same out-of-range clamp the Loop constructor uses, so an index beyond the
      // inputs shows as -1.
      if (_loopingIndex >= cluster.Parameters.InputCount)
      {
        _loopingIndex = -1;
      }
    }

    public override IParameter Parameter => this.Cluster.Parameters.Output(this.Index);

    public Accumulation Accumulation
    {
      get => _accumulation;
      set
      {
        if (value != _accumulation)
        {
          _accumulation = value;
          var custom = (IDocumentObject)this.Parameter;
          custom.CustomValues.Set("LoopAccum", (int)value);
        }
      }
    }

    public int LoopingIndex
    {
      get => _loopingIndex;
      // The new value is stored under LoopCycle only when it differs from the current one.
      set
      {
        if (value != _loopingIndex)
        {
          _loopingIndex = value;
          var custom = (IDocumentObject)this.Parameter;
          custom.CustomValues.Set("LoopCycle", value);
        }
      }
    }

    public bool HoverLooping { get; set; }
    public bool HoverAccumulation { get; set; }

    /// <summary>
    /// Spans from the top-left of NameBox to the bottom-right of LoopingBox.
    /// </summary>
    public global::Eto.Drawing.Rectangle Bounds => global::Eto.Drawing.Rectangle.FromSides(this.NameBox.Left, this.NameBox.Top, this.LoopingBox.Right, this.LoopingBox.Bottom);
    public global::Eto.Drawing.Rectangle NameBox { get; set; }
    public global::Eto.Drawing.Rectangle AccumulationBox { get; set; }
    public global::Eto.Drawing.Rectangle LoopingBox { get; set; }
  }

  /// <summary>
  /// Shared base that ties a UI entry to its cluster and to a parameter index; subclasses decide
  /// whether the index refers to an input or an output.
  /// </summary>
  internal abstract class LoopParameterUI
  {
    protected LoopParameterUI(Cluster cluster, int index)
    {
      this.Cluster = cluster;
      this.Index = index;
    }

    public Cluster Cluster { get; }
    public int Index { get; }

    public abstract IParameter Parameter { get; }
    public bool Hover { get; set; }
  }
