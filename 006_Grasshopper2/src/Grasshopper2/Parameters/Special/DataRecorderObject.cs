/*
 * Stores every tree that passes through the parameter across successive solutions and outputs all
 * of them joined into one tree. _buckets maps each path key to its twigs in arrival order. _frames
 * is a FIFO of the keys each solution added, which lets the oldest frame be removed once
 * FrameLimit is exceeded. ProcessResult ingests, trims and rebuilds the output under a lock on
 * _buckets, and the output tree is cached until _cacheDirty is set. Store writes each frame back
 * as a separate tree; the reader constructor replays those trees in order, so the record survives
 * a save and reload.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Math = System.Math;

namespace Grasshopper2.Parameters.Special
{
  [IoId("00000000-62b3-40f5-97de-a84f8b08329b")]
  [Author("JaneD")]
  public sealed class DataRecorderObject : Parameter
  {
    /// <summary>
    /// Each list is ordered oldest first. RemoveExcessFrames and ConvertFramesToTrees rely on this
    /// order so that the nth frame holding a path matches the nth twig in that path's bucket.
    /// </summary>
    private readonly SortedDictionary<Path, List<ITwig>> _buckets = new SortedDictionary<Path, List<ITwig>>();
    private readonly Queue<Path[]> _frames = new Queue<Path[]>();
    private bool _paused;
    private bool _mergeTrees;
    private int _frameLimit;
    private ITree? _cachedTree;
    private bool _cacheDirty = true;
    private int _iteration;
    /// <summary>
    /// When set, the next ProcessResult ingests nothing; it is cleared on every solve.
    /// </summary>
    private bool _skipNext;

    public DataRecorderObject() : base(new Nomen("Data Recorder", "Record all data flowing through this object.", "Params", "Util", 1, Rank.Obscure), Access.Tree)
    {
      Requirement = Requirement.MayBeMissing;
      LoadPropertiesFromCustomValues();
    }
    
    public DataRecorderObject(IReader reader) : base(reader)
    {
      // Settings must load before the frames are replayed, because IngestTree reads _mergeTrees
      // when it builds keys.
      LoadPropertiesFromCustomValues();

      _iteration = reader.Integer32("_iteration");

      int count = reader.Integer32("TreeCount");
      for (int i = 0; i < count; i++)
      {
        var subReader = reader.FindReader(new Name("tree", i));
        // Frames are replayed with negative indices, e.g. -3, -2, -1 for three stored trees. Empty
        // frames were not written by Store, so they find no reader and IngestTree adds no frame
        // for them.
        if (subReader is null) IngestTree(null, i - count);
        else                   IngestTree(Garden.ReadITree(subReader), i - count);
      }
    }

    public override void Store(IWriter writer)
    {            
      base.Store(writer);

      // Take a snapshot of the recorded data under the lock to avoid racing with concurrent solutions, the
      // serialization below writes it to the file outside the lock so writers are not blocked on disk I/O.
      int iteration;
      ITree[] trees;
      lock (_buckets)
      {
        iteration = _iteration;
        trees     = ConvertFramesToTrees();
      }

      writer.Integer32("_iteration", iteration);

      writer.Integer32("TreeCount", trees.Length);
      // Each tree is written under its own index, so skipping empty trees leaves gaps that the
      // reader constructor tolerates.
      for (int i = 0; i < trees.Length; i++)
        if (trees[i] is { PathCount: > 0 } tree)
          Garden.WriteITree(writer.CreateWriter(new Name("tree", i)), tree);
    }

    protected override IAttributes CreateAttributes() => new DataRecorderAttributes(this);

    public override ITypeAssistant? TypeAssistantWeak => null;
    
    private void LoadPropertiesFromCustomValues()
    {
      // Defaults: a new recorder starts paused and merging, with a limit of 1000 frames.
      _paused     = CustomValues.Get(nameof(Paused),     true);
      _mergeTrees = CustomValues.Get(nameof(MergeTrees), true);
      _frameLimit = CustomValues.Get(nameof(FrameLimit), 1000); // Default is a very generous 1000.
    }

    public bool Paused
    {
      get => _paused;
      set
      {
        if (_paused == value) return;
        _paused = value;
        // Each setter mirrors its value into CustomValues, which is where the constructors read
        // settings back from.
        CustomValues.Set(nameof(Paused), _paused);
      }
    }

    /// <summary>
    /// Merge subsequent trees into their union or offset paths to uniquely map to the primary iteration. 
    /// </summary>
    public bool MergeTrees
    {
      get => _mergeTrees;
      set
      {
        if (_mergeTrees == value) return;
        _mergeTrees = value;
        CustomValues.Set(nameof(MergeTrees), value);
      }
    }

    /// <summary>
    /// Maximum number of recorded frames.
    /// </summary>
    public int FrameLimit
    {
      get => _frameLimit;
      set
      {
        // Negative limits are stored as 0, and RemoveExcessFrames treats 0 as no limit.
        value = Math.Max(0, value);
        if (_frameLimit == value) return;
        _frameLimit = value;
        CustomValues.Set(nameof(FrameLimit), value);
      }
    }

    /// <summary>
    /// If true, there is recorded data.
    /// </summary>
    public bool IsEmpty => _buckets.Count > 0;

    internal int FrameCount => _frames.Count;

    internal void Statistics(out int frames, out int twigs, out int items)
    {
      frames = _frames.Count;
      twigs  = _buckets.Count;
      items  = 0;
      lock (_buckets)
      {
        foreach (List<ITwig> twigs2 in _buckets.Values)
        foreach (ITwig twig in twigs2)
          if (twig is not null)
            items += twig.ItemCount;
      }
    }

    /// <summary>
    /// Get valence in the shape of "&lt;current&gt;/&lt;limit&gt;", can be placed in the attributes bounds.
    /// </summary>
    public string Valence => _frames.Count + "/" + FrameLimit;

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, true);
      AppendRecorderOptions(panel);
      AppendBakeInput(panel);
    }

    private void AppendRecorderOptions(InputPanel panel)
    {
      using var _ = panel.BeginCategory("Recorder");

      var mergeToggle = new RadioToggle(null,
        new Nomen("Merge", "Merge subsequent trees by combining their paths. If unset, each tree is offset by an integer prefix."),
        MergeTrees, state =>
        {
          if (MergeTrees == state) return;
          // The undo record is added before the flip. _skipNext keeps the re-solve this triggers
          // from recording the unchanged input as a new frame.
          AddUndoRecord(new VerbNoun("Toggle", "Merge"), new PropertyAction(this, nameof(MergeTrees), Effects.ExpireSolution));
          MergeTrees = !MergeTrees;
          _skipNext = true;
          _cacheDirty = true;
          Document!.Solution.DelayedExpire(this);
        });

      var limitField = new TextField(null,
        new Nomen("Frame Limit", "Set the maximum number of recorded frames."), FrameLimit.ToString());

      limitField.TextChanged += (_, text) =>
      {
        // Text that does not parse is ignored and leaves the limit unchanged. Parsed values are
        // clipped, so "-5" becomes 0 and turns trimming off.
        if (!Int32.TryParse(text, out int limit)) return;
        limit = limit.Clip(0, 1_000_000);
        if (limit == FrameLimit) return;
        AddUndoRecord(new VerbNoun("Change", "Limit"), new PropertyAction(this, nameof(FrameLimit), Effects.ExpireSolution));
        FrameLimit = limit;
        _skipNext = true;
        _cacheDirty = true;
        Document!.Solution.DelayedExpire(this);
      };

      panel.AddBar(false, mergeToggle, Spacer.Default(), limitField);
    }

    /// <summary>
    /// Wipe the recorded data record.
    /// </summary>
    public void ClearRecordedData()
    {
      lock (_buckets)
      {
        _buckets.Clear();
        _frames.Clear();
        _cachedTree = null;
        _cacheDirty = true;
        _iteration  = 0;
        // Suppress ingest on the next solve, otherwise the still-flowing input tree would silently rebuild the bucket.
        _skipNext   = true;
      }
    }

    protected override void ExpireAllRecipients()
    {
      // Paused recorders do not propagate expiration downstream.
      if (Paused) return;
      base.ExpireAllRecipients();
    }

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // Cancellation is checked before taking the lock and again before publishing, so a cancelled
      // solve leaves the output untouched.
      solution.Token.ThrowIfCancellationRequested();

      // The first solution after a setting change or ClearRecordedData should not contribute a frame.
      ITree? tree    = _skipNext ? null : intermediateResult.Tree();
      _skipNext      = false;

      ITree output;
      lock (_buckets)
      {
        if (!_paused)
        {
          // The iteration counter advances only when a frame was actually added, so skipped or
          // empty solves do not use up an index.
          if (IngestTree(tree, _iteration))
            Interlocked.Increment(ref _iteration);

          // Trimming also covers a limit lowered since the last solve.
          RemoveExcessFrames();
        }

        // Built even while paused, so downstream objects still see everything recorded so far.
        output = BuildOutputTree();
      }

      solution.Token.ThrowIfCancellationRequested();
      intermediateResult.SetTree(output);
      return intermediateResult;
    }

    private bool IngestTree(ITree? tree, int frameIndex)
    {
      // A null or path-less tree adds no frame. A tree whose twigs are all null or empty still
      // adds a frame with no keys.
      if (tree is null || tree.PathCount == 0) return false;

      bool merge = _mergeTrees;
      var  fp    = new List<Path>(tree.PathCount);

      for (int i = 0; i < tree.PathCount; i++)
      {
        var twig = tree.Twigs[i];
        if (twig is null || twig.LeafCount == 0) continue;

        Path path = tree.Paths[i];

        // With merging, the same path from different frames piles into one bucket. Without it,
        // each key gets frameIndex as an integer prefix, so every frame keeps its own paths.
        Path key = merge ? path : frameIndex + path;
        if (!_buckets.TryGetValue(key, out List<ITwig>? bucket))
        {
          bucket = new List<ITwig>();
          _buckets.Add(key, bucket);
        }

        bucket.Add(twig);

        fp.Add(key);
      }

      // The keys are kept in the tree's path order; ConvertFramesToTrees sorts a copy later.
      _frames.Enqueue(fp.ToArray());
      _cacheDirty = true;
      return true;
    }

    private void RemoveExcessFrames()
    {
      if (_frameLimit <= 0) return;

      // Because each bucket is oldest first, removing index 0 for every key of the dequeued frame
      // removes exactly that frame's twigs. Empty buckets are dropped so they produce no output
      // paths.
      while (_frames.Count > _frameLimit)
      {
        Path[] frame = _frames.Dequeue();

        foreach (Path p in frame)
          if (_buckets.TryGetValue(p, out var bucket))
          {
            bucket.RemoveAt(0);
            if (bucket.Count == 0)
              _buckets.Remove(p);
          }

        _cacheDirty = true;
      }
    }

    private ITree BuildOutputTree()
    {
      // Returns the cached tree unchanged until an ingest, trim, clear or setting change marks it
      // dirty.
      if (!_cacheDirty && _cachedTree is not null) return _cachedTree;

      if (_buckets.Count == 0)
      {
        _cachedTree = Garden.ITreeEmpty();
        _cacheDirty = false;
        return _cachedTree;
      }
      
      var paths  = new Path[_buckets.Count];
      var twigs = new ITwig[_buckets.Count];
      int j = 0;
      // SortedDictionary enumerates keys in ascending order, which is what FromSortedUnchecked
      // expects.
      foreach (var kv in _buckets)
      {
        paths[j] = kv.Key;

        // A bucket with one twig is reused as is; longer buckets are joined in arrival order.
        if (kv.Value.Count == 1)
          twigs[j]  = kv.Value[0];
        else // Concatenate them
          twigs[j] = Garden.ConcatenateITwigs(kv.Value);

        j++;
      }

      _cachedTree = Garden.ITreeFromITwigs(Paths.FromSortedUnchecked(paths), twigs);
      _cacheDirty = false;
      return _cachedTree;
    }

    /// <summary>
    /// Take FIFO frame list and convert to corresponding trees.
    /// </summary>
    private ITree[] ConvertFramesToTrees()
    {
      int frameCount = _frames.Count;
      var trees      = new ITree[frameCount];
      if (frameCount == 0) return trees;

      // One read position per path: a frame that contains p takes the next twig from p's bucket
      // that no earlier frame has taken.
      var cursors    = new Dictionary<Path, int>(_buckets.Count);
      int j = 0;
      foreach (Path[] psDirty in _frames)
      {
        if (psDirty.Length == 0)
        {
          trees[j++] = Garden.ITreeEmpty();
          continue;
        }

        // We cannot assume this is sorted.
        var ps = new Path[psDirty.Length];
        // Sorting a copy leaves the arrays held in _frames untouched.
        Array.Copy(psDirty, ps, psDirty.Length);
        Array.Sort(ps);

        var twigs = new ITwig[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
          var   p     = ps[i];
          int   index = cursors.TryGetValue(p, out int k) ? k : 0;
          twigs[i]  = _buckets[p][index];
          cursors[p] = index + 1;
        }

        trees[j++] = Garden.ITreeFromITwigs(Paths.FromSortedUnchecked(ps), twigs);
      }

      return trees;
    }
  }
}
