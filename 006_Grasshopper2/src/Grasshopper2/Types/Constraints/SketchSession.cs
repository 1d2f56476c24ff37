using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Collections;
using Grasshopper2.Types.Constraints.Consol;

namespace Grasshopper2.Types.Constraints {

  /// <summary>
  /// A geometry editor's document story, shared by every chrome on top of the core: the
  /// canvas, the panel around it, whatever comes next. Mutations become sketch snapshots
  /// on one timeline, solved as they land — or explicitly left unsolved, so a flagged
  /// failure survives for the verdict instead of dying in the solver. Scratch work
  /// (previews, open gestures) happens against one undo frame and lands as whole frames.
  /// Deliberately UI-free.
  /// </summary>
  internal sealed class SketchSession {

    private UndoList<Sketch> _history;
    private SolveResult _solve;
    private Sketch _editOrigin;
    // the verdict on the current sketch, solved once per sketch
    private SolveResult _verdict;
    private Sketch _judged;
    // conflicts and their roots, remembered per sketch
    private HashSet<ID> _conflicts;
    private HashSet<int> _conflictRoots;
    private Sketch _conflictsOf;
    // the analysis, remembered per sketch
    private Analysis _analysis;
    private Sketch _analysed;

    // one set of options for preview, commit and verdict alike.
    public SolveOptions Options { get; } = SolveOptions.Default;

    public SketchSession(Sketch sketch) {
      // A null sketch starts an empty document instead of a null timeline.
      _history = new UndoList<Sketch>(sketch ?? Sketch.Empty);
    }

    public event EventHandler Changed;
    public event EventHandler Previewed;

    public Sketch Current => _history.Current;

    /// <summary>A new document: fresh timeline, nothing to undo.</summary>
    public void Reset(Sketch sketch) {
      // Drops any open edit, so a later EndEdit returns false rather than restoring into the new
      // document.
      _editOrigin = null;
      _history = new UndoList<Sketch>(sketch ?? Sketch.Empty);
      _solve = null;
    }

    public bool CanUndo => _history.CanUndo;
    public bool CanRedo => _history.CanRedo;

    public void Undo() {
      if (!_history.PerformUndo()) { return; }
      _solve = null;
      OnChanged();
    }

    public void Redo() {
      if (!_history.PerformRedo()) { return; }
      _solve = null;
      OnChanged();
    }

    /// <summary>Take a change: solve the candidate, and keep whatever the solver made.</summary>
    public void Commit(Sketch next) {
      _solve = Solver.Solve(next, Options);
      // The solver's output, not the candidate, becomes current, so the timeline holds the solved
      // geometry and _solve matches it by reference.
      _history.Current = _solve.Sketch;
      OnChanged();
    }

    /// <summary>Take a change as typed: a flagged failure is a system worth seeing, not a vertex to snap back.</summary>
    public void CommitUnsolved(Sketch next) {
      // _solve stays from an earlier state; Verdict notices the mismatch by reference and solves
      // this sketch afresh.
      _history.Current = next;
      OnChanged();
    }

    /// <summary>
    /// One timeline entry for scratch work done since <paramref name="origin"/>; nothing
    /// is recorded when the current sketch is still the origin.
    /// </summary>
    public bool Record(Sketch origin) {
      var current = _history.Current;
      if (ReferenceEquals(origin, current)) { return false; }
      // Quietly putting the origin back first makes the next assignment record one step from
      // origin to current, skipping the previews in between.
      _history.SetCurrentQuietly(origin);
      _history.Current = current;
      OnChanged();
      return true;
    }

    private void OnChanged() {
      Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Scratch work with its answer in hand — what a gesture's points or an option widget's resize already computed.</summary>
    public void Preview(SolveResult solve) {
      _solve = solve;
      // Quiet so previews never land on the undo timeline; only Record or Commit make a step.
      _history.SetCurrentQuietly(solve.Sketch);
      Previewed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Scratch work, solved as it lands: what a per-point gesture does between commits.</summary>
    public void PreviewSolved(Sketch sketch) {
      Preview(Solver.Solve(sketch, Options));
    }

    /// <summary>Scratch work laid in word for word, without solving.</summary>
    public void PreviewUnsolved(Sketch sketch) {
      _solve = null;
      _history.SetCurrentQuietly(sketch);
      Previewed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The sketch an open edit started from, or the current sketch when none is open.</summary>
    public Sketch EditOrigin => _editOrigin ?? _history.Current;

    public void BeginEdit() {
      _editOrigin = _history.Current;
    }

    // keeping records the edit as one step; discarding quietly restores where it began.
    public bool EndEdit(bool keep) {
      var origin = _editOrigin;
      if (origin == null) { return false; }
      _editOrigin = null;
      if (!keep) {
        // Returning to the origin quietly leaves no step, and Previewed, not Changed, is raised
        // since the timeline did not move.
        _history.SetCurrentQuietly(origin);
        _solve = null;
        Previewed?.Invoke(this, EventArgs.Empty);
        return false;
      }
      return Record(origin);
    }

    /// <summary>
    /// The structural verdict on the current sketch: what the last solve said about it while
    /// they still match, and a fresh solve of the current sketch when they don't — so a redo,
    /// an undo or a scene change never leaves a verdict standing for a sketch that isn't it.
    /// Judged once per sketch; the paint asks on every frame.
    /// </summary>
    public SolveResult Verdict {
      get {
        var current = _history.Current;
        // Reference equality: an equal but separate sketch still gets its own solve.
        if (_solve != null && ReferenceEquals(_solve.Sketch, current)) { return _solve; }
        if (!ReferenceEquals(_judged, current)) {
          _verdict = Solver.Solve(current, Options);
          _judged = current;
        }
        return _verdict;
      }
    }

    public bool Failed => !Verdict.Converged;

    /// <summary>
    /// The constraints whose residual at the settled sketch exceeds both the tolerance scaled
    /// by the sketch's size and a twentieth of the worst residual, by identity. Empty when the
    /// verdict converged.
    /// </summary>
    public HashSet<ID> Conflicts {
      get {
        FindConflicts();
        return _conflicts;
      }
    }

    /// <summary>The conflicts' slots, by their roots.</summary>
    public HashSet<int> ConflictRoots {
      get {
        FindConflicts();
        return _conflictRoots;
      }
    }

    private void FindConflicts() {
      var current = _history.Current;
      if (ReferenceEquals(_conflictsOf, current)) { return; }
      _conflictsOf = current;
      _conflicts = new HashSet<ID>();
      _conflictRoots = new HashSet<int>();
      // A converged verdict leaves both sets empty, but still caches them for this sketch.
      if (!Failed) { return; }
      var settled = Verdict.Sketch;
      var residuals = current.Constraints.Select(constraint => (Constraint: constraint, Residual: Solver.Residual(settled, constraint))).ToArray();
      var worst = residuals.Length == 0 ? 0d : residuals.Max(pair => pair.Residual);
      // Example: tolerance 1e-6, length 100 and worst residual 2 give a threshold of max(1e-4,
      // 0.1) = 0.1, so only residuals above 0.1 count as conflicts.
      var living = Math.Max(Options.Tolerance * current.CharacteristicLength, 0.05 * worst);
      foreach (var pair in residuals) {
        var constraint = pair.Constraint;
        if (pair.Residual > living) {
          _conflicts.Add(constraint.Id);
          // Slots go in by root, so a conflict marks every point merged with the ones it touches.
          _conflictRoots.UnionWith(constraint.Slots.Select(current.Root));
        }
      }
    }

    /// <summary>What the sketch says about itself beyond the solve, analysed once per current sketch.</summary>
    public Analysis CurrentAnalysis {
      get {
        if (!ReferenceEquals(_analysed, _history.Current)) {
          _analysis = Analysis.Of(_history.Current, Options);
          _analysed = _history.Current;
        }
        return _analysis;
      }
    }

    /// <summary>The current sketch's remaining freedom, as its analysis counts it.</summary>
    public int Freedom => CurrentAnalysis.Freedom;
  }
}
