/*
 * A parameter that holds a set of editable one-dimensional functions and exposes every non-obscure
 * one as persistent data. Each function is tinted and placed on a single path. EditorLock guards
 * the editor whenever functions are read, replaced or stored. Animation saves snapshots as
 * FunctionsState, pairs the functions of two states by id or type, and blends their editable
 * points. Undo works as a pair: BeginFunctionEdit takes a snapshot before an edit and
 * CommitFunctionEdit records it. The nested undo action swaps that snapshot with the current
 * functions, so undo and redo are the same operation.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Animation;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Rhino.Geometry;
using Color = Eto.Drawing.Color;
using Colors = Eto.Drawing.Colors;
using RectangleF = Eto.Drawing.RectangleF;
using Action = Grasshopper2.Undo.Action;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Manages a collection of <see cref="Function"/> objects, and allows the modification of those functions using
  /// an 'editor' dialog (see <see cref="FunctionEditorForm"/>).
  /// </summary>
  [IoId("00000000-ADA7-428B-904A-82C8025DA5FA"), Author("JaneD")]
  public sealed class FunctionEditorObject : Parameter<Function>, ISolutionPriority, IAnimatableObject
  {
    /// <summary>
    /// Set only while Animate runs, so that rebuilding persistent data does not schedule a solution
    /// expiry on every frame.
    /// </summary>
    private bool _animating;
    /// <summary>
    /// Holds the snapshot taken at the first BeginFunctionEdit until CommitFunctionEdit records it.
    /// </summary>
    private FunctionEditorFunctionsAction _pendingFunctionUndo;

    internal readonly object EditorLock = new object();

    public FunctionEditorObject()
      : this("func", null)
    {
    }

    /// <summary>
    /// Initialises a new instance of the <see cref="FunctionEditorObject"/> class.
    /// </summary>
    public FunctionEditorObject(string userName, Function function)
      : base(new Nomen("Function Editor", "An editor for functions in the form $f:X→Y$, with both $X$ and $Y$ being normal numbers.", "Params", "Input", 20, Rank.Obscure, null), Access.Item)
    {
      UserName = userName;
      // A missing function is replaced with a cosine function, so a new object always has one
      // curve.
      if (function is null) function = new CosineFunction();

      Editor = new FunctionEditorBase
      {
        ShowGrips = false,
      };
      // New objects start with a frame from -2 to +2 on both axes.
      Editor.SetFrameLimits(-2, +2, -2, +2, false);
      Editor.Add(function.Ui);
      AssignFunctionsToPersistentData();
    }

    protected override IAttributes CreateAttributes() => new FunctionEditorAttributes(this);

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
    }

    /// <summary>
    /// The underlying engine
    /// </summary>
    public FunctionEditorBase Editor { get; }

    internal void AssignFunctionsToPersistentData()
    {
      lock (EditorLock)
      {
        var data = Tree<Function>.Empty;
        for (var i = 0; i < Editor.Count; ++i)
        {
          var function = Editor[i];
          // Obscure functions stay in the editor but are left out of the output data.
          if (function.Rank == Rank.Obscure) continue;

          var tint = function.TintFor(Colors.White);
          var meta = MetaData.Empty.Add(StandardNames.Display.GraphTint, tint);
          var pear = Garden.Pear(function.Function, meta);
          // Every visible function goes onto the same path, Path.Zero, in editor order.
          data = data.Add(Path.Zero, pear);
        }

        PersistentData = data;
      }

      // During animation the caller expires only the display, so the solution is not queued here.
      if (_animating) return;
      Document?.Solution.DelayedExpire(this);
    }

    // State snapshot: a deep copy of every function's ui:
    private FunctionsState CurrentState()
    {
      return new FunctionsState(CloneFunctions());
    }

    #region IAnimatableObject

    bool IAnimatableObject.CanAnimate => Editor.Count > 0;

    /// <summary>
    /// Returns zero frames.
    /// </summary>
    long IAnimatableObject.SuggestedFrameCount(IObjectState start, IObjectState end) => 0;

    IObjectState IAnimatableObject.GetCurrentState(out IObjectState lowest, out IObjectState highest)
    {
      var state = CurrentState();
      // One snapshot serves as the current, lowest and highest state.
      lowest = state;
      highest = state;
      return state;
    }

    IObjectState IAnimatableObject.Animate(IObjectState start, IObjectState end, long currentFrame, long totalFrames)
    {
      // Any other kind of state leaves the editor untouched and reports its current state.
      if (!(start is FunctionsState from) || !(end is FunctionsState to)) return CurrentState();

      var earlier = 0.0;
      // The blend parameter runs from 0 on the first frame to 1 on the last. For example, frame 5
      // of 11 gives 5/10 = 0.5. A total of one frame or fewer stays at 0.
      if (totalFrames > 1) earlier = ((double)currentFrame / (totalFrames - 1)).Clip(0, 1);
      // The final frame clones the end state exactly, so its properties other than points also
      // match the target.
      var blended = earlier >= 1 ? Clone(to.Functions) : Blend(from.Functions, to.Functions, earlier);

      _animating = true;
      try
      {
        lock (EditorLock)
        {
          Editor.ReplaceAll(blended);
          AssignFunctionsToPersistentData();
        }
        // Only the display is expired here, as _animating suppressed the solution expiry.
        ExpireDisplay();
      }
      finally
      {
        _animating = false;
      }

      return CurrentState();
    }

    // A deep copy of a set of functions, suitable to clone back into an editor without leaking the originals:
    private static FunctionUi[] Clone(FunctionUi[] functions)
    {
      var clone = new FunctionUi[functions.Length];
      for (var i = 0; i < functions.Length; ++i)
      {
        var copy = IO.Duplicate(functions[i]);
        // Copies are deselected so that a restored or blended state never brings back selection.
        copy.Selected = false;
        clone[i] = copy;
      }
      return clone;
    }

    // Linearly blend the editable points (arguments) of paired functions. Everything else is taken from the
    // first set of functions; only points change between states.
    internal static FunctionUi[] Blend(FunctionUi[] first, FunctionUi[] last, double parameter)
    {
      // Non-point properties and any unpaired function come from the first set unchanged.
      var target = Clone(first);
      var paired = Pair(first, last);

      for (var i = 0; i < target.Length; ++i)
      {
        var source = paired[i];
        if (source is null) continue;

        var arguments = target[i].Arguments;
        // Events are suspended while the points are assigned, and the function is notified once
        // afterwards through OnFunctionChanged.
        arguments.SuspendEvents = true;
        try
        {
          foreach (var vector in arguments.AllVectors)
          {
            var other = source.Arguments.FindVector(vector.Index);
            if (other is null) continue;

            var A = vector.Location;
            var B = other.Location;
            // Points are matched by index and interpolated linearly. For example, A=(0,0), B=(2,4)
            // and t=0.25 give (0.5,1).
            vector.TryAssignValue(new Point2d(A.X + ((B.X - A.X) * parameter), A.Y + ((B.Y - A.Y) * parameter)));
          }

          // Scalars are skipped once either side is driven by a reference, as their stored values would be
          // blended invalidly.
          foreach (var scalar in arguments.AllScalars)
          {
            if (scalar.IsReferenced) continue;

            var other = source.Arguments.FindScalar(scalar.Index);
            if (other is null || other.IsReferenced) continue;

            var A = scalar.Number.Value;
            var B = other.Number.Value;
            scalar.TryAssignValue(A + ((B - A) * (decimal)parameter));
          }
        }
        finally
        {
          arguments.SuspendEvents = false;
        }
        target[i].OnFunctionChanged();
      }

      // Referencing scalars must re-read their sources:
      foreach (var function in target)
      foreach (var other in target) other.Arguments.UpdateReferents(function);

      return target;
    }

    // Pair each function of the first state with one in the last: primarily by id, falling back to the same type:
    internal static FunctionUi[] Pair(FunctionUi[] first, FunctionUi[] last)
    {
      var result = new FunctionUi[first.Length];
      var used = new bool[last.Length];

      // The first pass matches by Id. Each function in the last set is used at most once, and
      // first-set order decides ties.
      for (var i = 0; i < first.Length; ++i)
      for (var j = 0; j < last.Length; ++j)
      {
        if (used[j] || last[j].Id != first[i].Id) continue;

        result[i] = last[j];
        used[j] = true;
        break;
      }

      // The second pass gives functions still unmatched the first unused function of the same
      // runtime type. Those left over stay null.
      for (var i = 0; i < first.Length; ++i)
      {
        if (result[i] != null) continue;

        for (var j = 0; j < last.Length; ++j)
        {
          if (used[j] || last[j].GetType() != first[i].GetType()) continue;

          result[i] = last[j];
          used[j] = true;
          break;
        }
      }

      return result;
    }
    #endregion

    #region Function editing for undo/redo (handled as part of the editing session)

    // Schedules an undo entry for the end of the current editing session (folds interactive edit sequences):
    internal void BeginFunctionEdit()
    {
      // Repeated calls keep the earliest snapshot, so a run of edits before one commit folds into
      // a single undo step.
      _pendingFunctionUndo = _pendingFunctionUndo ?? new FunctionEditorFunctionsAction(this);
    }

    internal void CommitFunctionEdit()
    {
      var action = _pendingFunctionUndo;
      // Cleared before recording. Without a prior Begin, nothing is recorded.
      _pendingFunctionUndo = null;
      if (action != null) AddUndoRecord(new VerbNoun("Edit", "Edit Functions"), action);
    }

    // A deep copy of the editable functions, one per function, for undo snapshots:
    internal FunctionUi[] CloneFunctions()
    {
      // Unlike Clone, these duplicates keep their Selected state.
      lock (EditorLock) return Editor.All.Convert(IO.Duplicate);
    }

    internal void RestoreFunctions(FunctionUi[] functions)
    {
      lock (EditorLock)
      {
        Editor.Clear();
        var copies = new FunctionUi[functions.Length];
        for (var i = 0; i < functions.Length; ++i)
        {
          // Duplicating leaves the snapshot array untouched by later editing, so an undo action
          // can restore the same snapshot again.
          var copy = IO.Duplicate(functions[i]);
          copy.Selected = false;
          copies[i] = copy;
        }
        Editor.Add(copies);
      }

      // Called outside the block, and the method takes EditorLock itself.
      AssignFunctionsToPersistentData();
    }
    #endregion

    #region IO

    public FunctionEditorObject(IReader reader)
      : base(reader)
    {
      // The stored frame is normalised and also sets the frame limits.
      var frame = reader.EtoFrameF((Name)"Frame").Normalise();

      Editor = new FunctionEditorBase(frame)
      {
        ShowGrips = false
      };
      Editor.SetFrameLimits(frame.X.Min, frame.X.Max, frame.Y.Min, frame.Y.Max, true);

      var constraintsReader = reader.FindReader((Name)"Constraints");
      // Constraints are optional in stored data, and the editor's own value stays when they are
      // absent.
      if (constraintsReader != null) Editor.Constraints = new GraphConstraints(constraintsReader);

      // Null entries from unreadable functions are dropped.
      Editor.Add(reader.StorableArray<FunctionUi>((Name)"Functions").RemoveAll(f => f is null));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // Frame, constraints and functions are written under one lock, so they describe the same
      // editor state.
      lock (EditorLock)
      {
        writer.EtoFrameF((Name)"Frame", Editor.Frame);

        var subWriter = writer.CreateWriter((Name)"Constraints");
        Editor.Constraints.Store(subWriter);

        writer.StorableArray((Name)"Functions", Editor.All);
      }
    }
    #endregion

    /// <summary>
    /// A stored animation state: a snapshot of every editable function.
    /// </summary>
    [IoId("c348a515-486c-46a5-bb59-c34c208f73a6")]
    internal sealed class FunctionsState : IObjectState
    {
      public FunctionsState(FunctionUi[] functions)
      {
        Functions = functions ?? throw new ArgumentNullException(nameof(functions));
      }

      public FunctionsState(IReader reader)
      {
        Functions = reader.StorableArray<FunctionUi>((Name)"Functions").RemoveAll(f => f is null);
      }

      public void Store(IWriter writer)
      {
        writer.StorableArray((Name)"Functions", Functions);
      }

      public FunctionUi[] Functions { get; }

      // Names of the visible functions only:
      public string[] Names
      {
        get
        {
          var names = new List<string>();
          foreach (var function in Functions)
          {
            if (function.Rank != Rank.Obscure) names.Add(function.UserName);
          }
          return names.ToArray();
        }
      }

      public override string ToString() => string.Join(", ", Names);

      /// <summary>
      /// Trailing names are dropped one by one and replaced with an ellipsis until the text fits.
      /// For example, "a, b, c" becomes "a, b, …", then "a, …", then "…". If even that is too wide,
      /// a count of names is shown.
      /// </summary>
      public void Display(Context context, RectangleF bounds, Color background)
      {
        var graphics = context.Graphics;
        var font = StandardFonts.Sans();
        var colour = background.Contrast();

        var names = Names;
        var available = bounds.Width - 6;
        var text = string.Join(", ", names);
        var count = names.Length;
        while (count > 0 && graphics.MeasureString(font, text).Width > available)
        {
          text = string.Join(", ", names, 0, count - 1) + (count > 1 ? ", …" : "…");
          --count;
        }
        if (graphics.MeasureString(font, text).Width > available)
          text = names.Length == 1 ? "1 function" : $"{names.Length} functions";

        graphics.DrawAnchoredText(font, colour, text, TextAnchor.CentreMiddle, bounds.Centre());
      }
    }

    [IoId("00000000-1808-4ace-ad26-a6484b0b11eb"), UiName("Editor Functions")]
    internal sealed class FunctionEditorFunctionsAction : ObjectAction<FunctionEditorObject>
    {
      private FunctionUi[] _functions;

      public FunctionEditorFunctionsAction(FunctionEditorObject owner)
        : base(owner.InstanceId, Effects.ExpireLayout | Effects.ExpireSolution)
      {
        // Taking the snapshot at construction records the functions as they were before the edit
        // that follows.
        _functions = owner.CloneFunctions();
      }

      public FunctionEditorFunctionsAction(IReader reader)
        : base(reader)
      {
        _functions = reader.StorableArray<FunctionUi>((Name)"Functions").RemoveAll(f => f is null);
      }

      public override void Store(IWriter writer)
      {
        base.Store(writer);
        writer.StorableArray((Name)"Functions", _functions);
      }

      protected override void PerformUndoInternalT(Document doc, FunctionEditorObject obj)
      {
        // Swap stored snapshot with current
        var old = obj.CloneFunctions();
        obj.RestoreFunctions(_functions);
        _functions = old;
      }

      protected override void PerformRedoInternalT(Document doc, FunctionEditorObject obj) => PerformUndoInternalT(doc, obj);

      public override bool Extends(Action action)
      {
        // Another action of this type with an equal Id is treated as an extension of this one.
        if (action is FunctionEditorFunctionsAction other && Id == other.Id) return true;
        return false;
      }
    }
  }
}
