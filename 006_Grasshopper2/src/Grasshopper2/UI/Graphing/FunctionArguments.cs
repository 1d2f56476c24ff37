/*
 * Keeps the argument grips of a graphed function in an index-keyed table and turns changes to
 * single arguments into collection-level events that carry the affected indices. AddVector,
 * AddScalar and AddReferent all go through Add, which subscribes the collection to the argument's
 * ArgumentChanged before storing it and raising ArgumentsAdded. Selection and the drag in
 * AdjustVectors act on vector arguments only. A drag moves the chosen vectors and then passes the
 * same offset down to their child vectors through Parent indices. Delete and Clear detach handlers
 * before wiping entries and report the removed indices afterwards, and SuspendEvents silences all
 * three collection events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper2.Collections;

using GrasshopperIO;

using Rhino.Geometry;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;

namespace Grasshopper2.UI.Graphing;

[IoId("00000000-f527-49d9-8caf-a632c5555bfb")]
public sealed class FunctionArguments : IStorable
{
  private readonly IndexTable<Argument> _args = new(0, 0);

  /// <summary>
  /// Turns a change on one argument into an ArgumentsChanged event that carries only that
  /// argument's Index. The sender is cast straight to Argument, so this handler is only subscribed
  /// to arguments.
  /// </summary>
  private void ArgumentChangedHandler(object? sender, EventArgs e)
  {
    OnArgumentsChanged(((Argument)sender!).Index);
  }

  /// <summary>
  /// Subscribes every argument currently in the table. Each call must be balanced by
  /// RemoveAllHandlers, or every argument fires the handler twice; the I/O constructor and Delete
  /// keep that pairing.
  /// </summary>
  private void AddAllHandlers()
  {
    foreach (var p in _args.All)
      p.ArgumentChanged += ArgumentChangedHandler;
  }

  /// <summary>
  /// Unsubscribes every current argument. It runs before entries are wiped, so wiped arguments no
  /// longer report into this collection.
  /// </summary>
  private void RemoveAllHandlers()
  {
    foreach (var p in _args.All)
      p.ArgumentChanged -= ArgumentChangedHandler;
  }

  public FunctionArguments() { }

  // I/O

  public FunctionArguments(IReader reader)
  {
    // Reads the same keys that Store writes. Handlers are attached only after the table is
    // restored, so that changes to the restored arguments reach ArgumentsChanged.
    Visible = reader.Boolean("Visible");
    _args.Restore(reader.FindReader("args"), null);

    AddAllHandlers();
  }

  /// <summary>
  /// Only Visible and the argument table are written; event subscriptions and SuspendEvents are not
  /// stored.
  /// </summary>
  public void Store(IWriter writer)
  {
    writer.Boolean("Visible", Visible);

    _args.Store(writer.CreateWriter("args"), null);

  }


  /// <summary>
  /// The count of all arguments.
  /// </summary>
  public int Count => _args.Count;

  /// <summary>
  /// The number of vector arguments.
  /// </summary>
  public int VectorCount
  {
    // Recounted by a full pass over the table on every read. ScalarCount works the same way.
    get
    {
      int count = 0;
      foreach (var argument in _args.All)
      {
        if (argument.IsVector)
          count++;
      }
      return count;
    }
  }

  /// <summary>
  /// The number of scalar arguments.
  /// </summary>
  public int ScalarCount
  {
    get
    {
      int count = 0;
      foreach (var argument in _args.All)
      {
        if (argument.IsScalar)
          count++;
      }
      return count;
    }
  }

  /// <summary>
  /// The rectilinear bounds over the entire function.
  /// </summary>
  /// <param name="x0"></param>
  /// <param name="x1"></param>
  /// <param name="y0"></param>
  /// <param name="y1"></param>
  /// <returns></returns>
  public bool VectorBounds(out double x0, out double x1, out double y0, out double y1)
  {
    // Min starts at MaxValue and max at MinValue, so the first vector overwrites both. With no
    // vectors x0 stays above x1, the result is false and the outputs keep those sentinels.
    // Example: vectors at (1,2) and (3,-1) give x 1..3, y -1..2 and true.
    x0 = double.MaxValue;
    x1 = double.MinValue;

    y0 = double.MaxValue;
    y1 = double.MinValue;

    foreach (var vector in AllVectors)
    {
      x0 = Math.Min(x0, vector.Location.X);
      x1 = Math.Max(x1, vector.Location.X);

      y0 = Math.Min(y0, vector.Location.Y);
      y1 = Math.Max(y1, vector.Location.Y);
    }

    return x0 <= x1;
  }

  /// <summary>
  /// Gets or sets whether the arguments are visible. This value is stored with the collection.
  /// </summary>
  public bool Visible { get; set; }

  #region data retrieval

  /// <summary>
  /// Gets the argument at this index. This method is entirely neutral to <see cref="Visible"/>. The user
  /// must manually map visible indices to their full index.
  /// </summary>
  /// <param name="index"></param>
  /// <returns></returns>
  public Argument this[int index] => _args[index];

  /// <summary>
  /// Linear search by Id that returns null when no argument has that Id.
  /// </summary>
  public Argument? this[Guid id]
  {
    get
    {
      foreach (var p in _args.All)
      {
        if (p.Id == id)
          return p;
      }

      return null;
    }
  }

  public IEnumerable<Argument> All => _args.All;

  /// <summary>
  /// A deferred iterator filtered through AsVector, so each enumeration reads the table as it is at
  /// that moment.
  /// </summary>
  public IEnumerable<VectorArgument> AllVectors
  {
    get
    {
      foreach (var p in _args.All)
      {
        if (p.AsVector(out var v))
          yield return v;
      }
    }
  }

  public IEnumerable<VectorArgument> AllSelectedVectors
  {
    get
    {
      foreach (var p in _args.All)
      {
        if (p.AsVector(out var v) && v.Selected)
          yield return v;
      }
    }
  }

  public IEnumerable<ScalarArgument> AllScalars
  {
    get
    {
      foreach (var p in _args.All)
      {
        if (p.AsScalar(out var v))
          yield return v;
      }
    }
  }
  #endregion

  #region events

  /// <summary>
  /// If set, then no events will be fired.
  /// </summary>
  internal bool SuspendEvents { get; set; }

  public event EventHandler<ArgumentEventArgs>? ArgumentsChanged;
  /// <summary>
  /// All three On* methods return early while SuspendEvents is set, and changes made during
  /// suspension are not reported later. The params array is handed to listeners as
  /// ArgumentEventArgs.Arguments.
  /// </summary>
  public void OnArgumentsChanged(params int[] parameters)
  {
    if (SuspendEvents)
      return;

    ArgumentsChanged?.Invoke(this, new ArgumentEventArgs(this, parameters));
  }

  public event EventHandler<ArgumentEventArgs>? ArgumentsRemoved;
  public void OnArgumentsRemoved(params int[] parameters)
  {
    if (SuspendEvents)
      return;

    ArgumentsRemoved?.Invoke(this, new ArgumentEventArgs(this, parameters));
  }

  public event EventHandler<ArgumentEventArgs>? ArgumentsAdded;
  public void OnArgumentsAdded(params int[] parameters)
  {
    if (SuspendEvents)
      return;

    ArgumentsAdded?.Invoke(this, new ArgumentEventArgs(this, parameters));
  }

  #endregion

  #region selection

  /// <summary>
  /// Touches only vector arguments; scalar arguments are not affected by selection.
  /// </summary>
  public void SelectAll()
  {
    foreach (var parameter in AllVectors)
      parameter.Selected = true;
  }

  public void DeselectAll()
  {
    foreach (var parameter in AllVectors)
      parameter.Selected = false;
  }

  /// <summary>
  /// The window test uses only the X and Y of the box's Min and Max and includes points on the
  /// edges. Include selects inside points, Exclude deselects them, Promote sets every vector to
  /// match containment (so outside vectors are deselected), and Inverse toggles inside vectors
  /// only.
  /// </summary>
  public void WindowSelect(BoundingBox window, SelectionMode mode)
  {
    bool IsInWindow(Point2d p)
    {
      if (p.X < window.Min.X) return false;
      if (p.X > window.Max.X) return false;

      if (p.Y < window.Min.Y) return false;
      if (p.Y > window.Max.Y) return false;

      return true;
    }

    foreach (var vector in AllVectors)
    {
      switch (mode)
      {
        case SelectionMode.Include:
          {
            if (IsInWindow(vector.Location))
              vector.Selected = true;
            break;
          }

        case SelectionMode.Exclude:
          {
            if (IsInWindow(vector.Location))
              vector.Selected = false;
            break;
          }

        case SelectionMode.Promote:
          {
            vector.Selected = IsInWindow(vector.Location);
            break;
          }

        case SelectionMode.Inverse:
          {
            if (IsInWindow(vector.Location))
              vector.Selected = !vector.Selected;
            break;
          }
      }
    }
  }

  /// <summary>
  /// Uses the same four modes as WindowSelect with a circle test that includes points on the
  /// circle. Example: centre (0,0) and radius 5 include the point (3,4), which lies at distance
  /// exactly 5.
  /// </summary>
  public void PickSelect(CircleF region, SelectionMode mode)
  {
    bool IsInCircle(Point2d p)
    {
      return p.DistanceTo(region.Centre.To2d()) <= region.Radius;
    }

    foreach (var vector in AllVectors)
    {
      switch (mode)
      {
        case SelectionMode.Include:
          {
            if (IsInCircle(vector.Location))
              vector.Selected = true;
            break;
          }

        case SelectionMode.Exclude:
          {
            if (IsInCircle(vector.Location))
              vector.Selected = false;
            break;
          }

        case SelectionMode.Promote:
          {
            vector.Selected = IsInCircle(vector.Location);
            break;
          }

        case SelectionMode.Inverse:
          {
            if (IsInCircle(vector.Location))
              vector.Selected = !vector.Selected;
            break;
          }
      }
    }
  }

  #endregion

  #region hit tests

  /// <summary>
  /// Returns the argument at this index, but only if it is a vector.
  /// </summary>
  /// <param name="index"></param>
  /// <returns></returns>
  public VectorArgument? FindVector(int index)
  {
    // Returns null both when the entry is null and when it is a scalar; FindScalar(int) mirrors
    // this for scalars.
    var argument = _args[index];
    if (argument is null)
      return null;

    if (argument.AsVector(out var vector))
      return vector;

    return null;
  }

  public ScalarArgument? FindScalar(int index)
  {
    var argument = _args[index];
    if (argument is null)
      return null;

    if (argument.AsScalar(out var scalar))
      return scalar;

    return null;
  }

  /// <summary>
  /// Finds a vector under this native location.
  /// </summary>
  /// <param name="point"></param>
  /// <returns></returns>
  public VectorArgument? FindVector(PointF point)
  {
    // Returns the first vector in table order whose display Bounds contain the point, not the
    // nearest one.
    foreach (var p in AllVectors)
    {
      if (p.Bounds.Contains(point, 0.0f))
        return p;
    }
    return null;
  }

  public ScalarArgument? FindScalar(PointF point)
  {
    foreach (var p in AllScalars)
    {
      if (p.Bounds.Contains(point, 0.0f))
        return p;

      // A scalar also matches within 10 display units of the centre of its link bounds. Scalars
      // are tested in order, so an earlier scalar's link can win over a later scalar whose own
      // bounds contain the point.
      if (point.Distance(p.Layout.LinkBounds.Center) < 10.0f)
        return p;
    }
    return null;
  }

  /// <summary>
  /// Finds a vector within this radius. If there are multiple vectors the closets is returned.
  /// </summary>
  /// <param name="point"></param>
  /// <param name="radius"></param>
  /// <returns></returns>
  public VectorArgument? VectorAt(Point2d point, double radius)
  {
    // Works in graph coordinates. The radius test includes the edge, and the strict comparison
    // lets the earlier vector win a tie. The result is null when no vector lies within the radius.
    VectorArgument? closest = null;
    double distance = double.MaxValue;

    foreach (var parameter in AllVectors)
    {
      var value = parameter.Location.DistanceTo(point);
      if (value <= radius && value < distance)
      {
        distance = value;
        closest = parameter;
      }
    }

    return closest;
  }

  public int LowestUnusedIndex()
  {
    return _args.LowestPositiveUnusedIndex;
  }

  public bool Contains(int index)
  {
    return _args.Contains(index);
  }

  /// <summary>
  /// Matches by Id, not by reference, so a different instance that carries the same Id counts as
  /// contained.
  /// </summary>
  public bool Contains(Argument parameter)
  {
    foreach (var p in _args.All)
    {
      if (p.Id == parameter.Id)
        return true;
    }
    return false;
  }

  #endregion

  #region crud

  /// <summary>
  /// Adds a vector argument without a parent.
  /// </summary>
  /// <param name="index"></param>
  /// <param name="nomen"></param>
  /// <param name="initial"></param>
  public VectorArgument AddVector(int index, Nomen nomen, Point2d initial)
  {
    // int.MinValue equals Argument.UnsetIndex, which marks the vector as having no parent;
    // AdjustVectors never cascades into such vectors.
    return AddVector(index, int.MinValue, nomen, initial, GripShape.OpenDisc, GripFlourish.None);
  }

  /// <summary>
  /// Adds a vector whose position is linked to another argument.
  /// </summary>
  /// <param name="index"></param>
  /// <param name="parentIndex"></param>
  /// <param name="nomen"></param>
  /// <param name="initial"></param>
  /// <param name="shape"></param>
  /// <param name="flourish"></param>
  /// <returns></returns>
  public VectorArgument AddVector(int index, int parentIndex, Nomen nomen, Point2d initial, GripShape shape = GripShape.OpenDisc, GripFlourish flourish = GripFlourish.None)
  {
    // The Argument constructor throws ArgumentException when index equals UnsetIndex or equals
    // parentIndex, so such calls fail before anything is added or raised.
    var p = new VectorArgument(index, parentIndex, nomen, initial, shape, flourish);
    return Add(p);
  }

  /// <summary>
  /// Adds a scalar argument which does not reference a function.
  /// </summary>
  /// <param name="index"></param>
  /// <param name="parentIndex"></param>
  /// <param name="nomen"></param>
  /// <param name="initial"></param>
  /// <returns></returns>
  public ScalarArgument AddScalar(int index, int parentIndex, Nomen nomen, UiNumber initial)
  {
    // A plain scalar is a referent scalar whose referent is null.
    return AddReferent(index, parentIndex, nomen, initial, null);
  }

  /// <summary>
  /// States that this number will come from the provided function.
  /// </summary>
  /// <param name="index"></param>
  /// <param name="parentIndex"></param>
  /// <param name="nomen"></param>
  /// <param name="initial"></param>
  /// <param name="referent"></param>
  /// <returns></returns>
  public ScalarArgument AddReferent(int index, int parentIndex, Nomen nomen, UiNumber initial, Function? referent)
  {
    var p = new ScalarArgument(index, parentIndex, nomen, initial, referent);
    return Add(p);
  }

  /// <summary>
  /// Subscribes first, then stores the argument under its own Index, then raises ArgumentsAdded
  /// with that single index.
  /// </summary>
  private T Add<T>(T p) where T : Argument
  {
    p.ArgumentChanged += ArgumentChangedHandler;

    _args.Set(p.Index, p);

    OnArgumentsAdded(p.Index);

    return p;
  }

  /// <summary>
  /// Detaches every handler, wipes the index (and, if requested, its descendant vectors), trims the
  /// table and reattaches handlers to the survivors. It then raises one ArgumentsRemoved event; the
  /// requested index is always in that event.
  /// </summary>
  public void Delete(int index, bool includeChildren)
  {
    RemoveAllHandlers();

    var array = new HashSet<int>() { index };

    if (includeChildren)
      DeleteChildren(index, array);

    _args.Wipe(index);

    _args.TrimExcess();

    AddAllHandlers();

    OnArgumentsRemoved(array.ToArray());
  }

  /// <summary>
  /// Collects the direct children before wiping, so the table is not changed while AllVectors is
  /// being enumerated. It recurses depth first, and only vectors count as children. Example: if 2
  /// has parent 1 and 3 has parent 2, Delete(1, true) wipes 3, then 2, then 1 and reports {1,2,3}.
  /// </summary>
  private void DeleteChildren(int index, HashSet<int> array)
  {
    var children = new List<int>();

    foreach (var vector in AllVectors)
    {
      if (vector.Parent == index)
        children.Add(vector.Index);
    }

    foreach (var child in children)
    {
      DeleteChildren(child, array);
    }

    foreach (var child in children)
    {
      _args.Wipe(child);
      array.Add(child);
    }
  }

  public void Clear()
  {
    // The indices are captured before the wipe, because afterwards the table holds nothing to read
    // them from.
    var indices = _args.All.ToArray().Convert(p => p.Index);

    RemoveAllHandlers();

    _args.WipeAll();

    OnArgumentsRemoved(indices);
  }

  #endregion

  #region evaluation

  /// <summary>
  /// Dispatches on the argument's kind; UpdateSavedStates below walks the table the same way.
  /// </summary>
  public void RevertToSavedStates()
  {
    foreach (var parameter in _args.All)
    {
      if (parameter.AsVector(out var vector))
      {
        vector.RevertToSavedState();
      }
      else if (parameter.AsScalar(out var scalar))
      {
        scalar.RevertToSavedState();
      }
    }
  }

  public void UpdateSavedStates()
  {
    foreach (var parameter in _args.All)
    {
      if (parameter.AsVector(out var vector))
      {
        vector.UpdateSavedState();
      }
      else if (parameter.AsScalar(out var scalar))
      {
        scalar.UpdateSavedState();
      }
    }
  }

  /// <summary>
  /// Update all scalars which are tied to this function.
  /// </summary>
  /// <param name="ui"></param>
  public void UpdateReferents(FunctionUi ui)
  {
    // Only scalars whose ReferentId equals ui.Id are reassigned. A single event lists the scalars
    // whose TryAssignValue returned true, and none is raised if no value changed.
    var indices = new List<int>();
    foreach (var parameter in AllScalars)
    {
      if (parameter.ReferentId != ui.Id)
        continue;

      if (parameter.TryAssignValue(ui.Function, ui.Id))
        indices.Add(parameter.Index);
    }
    if (indices.Count > 0)
      OnArgumentsChanged(indices.ToArray());
  }

  /// <summary>
  /// Places a new function in this parameter.
  /// </summary>
  public void AdjustReferent(int index, FunctionUi source)
  {
    AdjustReferent(index, source.Function, source.Id);
  }

  /// <summary>
  /// Returns silently when the index holds no scalar or the assignment is rejected, so an event
  /// means a value actually changed. AdjustScalar below follows the same rule.
  /// </summary>
  public void AdjustReferent(int index, Function? function, Guid source)
  {
    var scalar = FindScalar(index);
    if (scalar is null)
      return;

    if (!scalar.TryAssignValue(function, source))
      return;

    OnArgumentsChanged(index);
  }

  /// <summary>
  /// Assigns this value to the parameter.
  /// </summary>
  public void AdjustScalar(int index, double value)
  {
    var scalar = FindScalar(index);
    if (scalar is null)
      return;

    if (!scalar.TryAssignValue(value))
      return;

    OnArgumentsChanged(scalar.Index);
  }

  /// <summary>
  /// Adjust all of the user parameters
  /// </summary>
  /// <param name="dxdy"></param>
  public void AdjustVectors(Vector2d dxdy)
  {
    // Move only the selected ones.
    var indices = new List<int>();
    // The selected vectors become the filter for the overload below.
    foreach (var p in AllVectors)
    {
      if (p.Selected)
        indices.Add(p.Index);
    }

    AdjustVectors(dxdy, indices.ToArray());
  }

  /// <summary>
  /// Each filtered vector's drag is limited by its own Motion, and updated records the offset
  /// actually applied to each index. Children later receive their parent's offset as it is, without
  /// their own Motion constraint.
  /// </summary>
  public void AdjustVectors(Vector2d dxdy, int[] filter)
  {
    var indices = new HashSet<int>();
    var updated = new Dictionary<int, Vector2d>();

    foreach (var parameter in AllVectors)
    {
      if (filter.Contains(parameter.Index))
      {
        var offset = Constrain(parameter.Motion, dxdy);
        if (parameter.TryAssignValue(parameter.State + offset))
        {
          indices.Add(parameter.Index);
          updated[parameter.Index] = offset;
        }
      }
    }

    // No event is raised when no vector accepted the move.
    if (indices.Count == 0)
      return;

    // Move the children.
    bool more = true;
    // Repeats passes until one moves nothing. Each pass shifts any unmoved vector whose parent has
    // moved, so deeper descendants move whatever their table order is, and each vector moves at
    // most once. Example: if C (parent B) comes before B (parent A) in the table, the first pass
    // moves B and the second moves C.
    while (more)
    {
      more = false;

      foreach (var p in AllVectors)
      {
        if (p.Parent == Argument.UnsetIndex || indices.Contains(p.Index))
          continue;

        if (!updated.TryGetValue(p.Parent, out var shift))
          continue;

        if (p.TryAssignValue(p.State + shift))
        {
          indices.Add(p.Index);
          updated[p.Index] = shift;
          more = true; // keep on rolling
        }
      }
    }

    // Listeners receive the moved indices in ascending order.
    var results = indices.ToArray();
    Array.Sort(results);

    OnArgumentsChanged(results);
  }

  /// <summary>
  /// Horizontal keeps only X and Vertical keeps only Y; any other motion passes the offset through
  /// unchanged. Example: (3,4) under Horizontal becomes (3,0).
  /// </summary>
  private static Vector2d Constrain(GripMotion motion, Vector2d dxdy)
  {
    switch (motion)
    {
      case GripMotion.Horizontal:
        return new Vector2d(dxdy.X, 0.0);

      case GripMotion.Vertical:
        return new Vector2d(0.0, dxdy.Y);

      default:
        return dxdy;
    }
  }

  #endregion
}
