/*
 * Holds the arguments of a graphed function in a table keyed by each argument's index, and turns
 * edits into collection-level events. Adding an argument subscribes the collection to that
 * argument's own change event, so a single argument's change is re-raised as ArgumentsChanged with
 * its index. Deletion detaches and reattaches these handlers around the wipe. Selection, hit
 * testing and dragging work on vector arguments, while scalar arguments can follow another
 * function through a referent. All three events are dropped while SuspendEvents is set, and the
 * Visible flag is stored and restored together with the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Collections;
using Grasshopper.Extensions;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Collections;

using Eto.Forms;
using Eto.Drawing;
using Grasshopper.Types.Functions;

namespace Grasshopper.UI.Graphing
{
    #region class: FunctionArguments
    //==========================================================================================================
    //
    //  class: FunctionArguments
    //  
    //==========================================================================================================
    [IoId("00000000-f527-49d9-8caf-a632c5555bfb")]
    public sealed class FunctionArguments :
        IStorable
    {
        #region Fields/Props:

        /// <summary>
        /// Sparse table in which each argument occupies the slot of its own Index. FindVector and
        /// FindScalar treat a null slot as not found.
        /// </summary>
        readonly IndexTable<Argument> _args = new IndexTable<Argument>(initial:0, min:0);

        #endregion //Fields/Props:

        #region Serial:

        public FunctionArguments()
        {

        }

        public FunctionArguments(IReader reader)
        {
            this.Visible = reader.Boolean("Visible");
            // Restored arguments carry no subscription from this collection. AddAllHandlers must
            // therefore run after the restore, or their changes would never surface as
            // ArgumentsChanged.
            this._args.Restore(reader.FindReader("args"), restore: null);
            AddAllHandlers();
        }

        public void Store(IWriter writer)
        {
            writer.Boolean("Visible", this.Visible);
            this._args.Store(writer.CreateWriter("args"), store: null);
        }

        #endregion // Serial

        #region Event Handlers:

#pragma warning disable S1144 // Unused private types or members should be removed
        /// <summary>
        /// Re-raises one argument's change as a collection event carrying only that argument's
        /// index. The sender must be an Argument, or the cast throws.
        /// </summary>
        private void ArgumentChangedHandler(object sender, EventArgs e)
        {
            OnArgumentsChanged(((Argument)sender).Index);
        }
#pragma warning restore S1144 // Unused private types or members should be removed

        private void AddAllHandlers()
        {
            foreach (var arg in this._args.All)
                arg.ArgumentChanged += ArgumentChangedHandler;
        }

        private void RemoveAllHandlers()
        {
            foreach (var arg in this._args.All)
                arg.ArgumentChanged -= ArgumentChangedHandler;
        }


        #endregion// Event Handlers:

        #region Properties:
        public int Count => this._args.Count;

        /// <summary>
        /// Walks the whole table on every read, as does ScalarCount.
        /// </summary>
        public int VectorCount
        {
            get
            {
                var result = 0;
                foreach (var arg in this._args.All)
                    if (arg.IsVector)
                        result++;
                return result;
            }
        }

        public int ScalarCount
        {
            get
            {
                var result = 0;
                foreach (var arg in this._args.All)
                    if (arg.IsScalar)
                        result++;
                return result;
            }
        }

        /// <summary>
        /// Starts from inverted extremes so that the first vector sets all four values. With no
        /// vectors, x0 stays above x1, the method returns false, and the outputs are left at
        /// double.MaxValue and double.MinValue.
        /// </summary>
        public bool VectorBounds(out double x0, out double x1, out double y0, out double y1)
        {
            x0 = double.MaxValue;
            x1 = double.MinValue;

            y0 = double.MaxValue;
            y1 = double.MinValue;

            foreach (var vector in this.AllVectors)
            {
                x0 = Math.Min(x0, vector.Location.X);
                x1 = Math.Max(x1, vector.Location.X);

                y0 = Math.Min(y0, vector.Location.Y);
                y1 = Math.Max(y1, vector.Location.Y);
            }

            return x0 <= x1;
        }

        public bool Visible { get; set; }

        public Argument this[int index] => this._args[index];

        /// <summary>
        /// Linear search by Guid. Returns null when no argument has that id.
        /// </summary>
        public Argument this[Guid id]
        {
            get
            {
                foreach (var arg in this._args.All)
                    if (arg.Id == id)
                        return arg;
                return null;
            }
        }

        public IEnumerable<Argument> All => this._args.All;

        /// <summary>
        /// Lazily filters the table by type, so each enumeration sees the table's contents at that
        /// time.
        /// </summary>
        public IEnumerable<VectorArgument> AllVectors
        {
            get
            {
                foreach (var arg in this._args.All)
                    if(arg.AsVector(out var vector))
                        yield return vector;
            }
        }
        
        public IEnumerable<VectorArgument> AllSelectedVectors
        {
            get
            {
                foreach (var arg in this._args.All)
                    if (arg.AsVector(out var vector) && vector.Selected)
                        yield return vector;
            }
        }
        
        public IEnumerable<ScalarArgument> AllScalars
        {
            get
            {
                foreach (var arg in this._args.All)
                    if (arg.AsScalar(out var scalar))
                        yield return scalar;
            }
        }

        #region suspendEvents

        /// <summary>
        /// While true, the three On... methods return without raising anything. Events are
        /// discarded rather than queued, so nothing fires later for changes made during suspension.
        /// </summary>
        internal bool SuspendEvents { get; set; }

        #endregion

        #endregion // Properties:

        #region Events

        #region ArgumentsChanged

        public event EventHandler<ArgumentEventArgs> ArgumentsChanged;

        /// <summary>
        /// Indices are passed through in the caller's order; AdjustVectors sorts them before
        /// calling.
        /// </summary>
        internal void OnArgumentsChanged(params int[] parameters)
        {
            if (SuspendEvents)
                return;

            this.ArgumentsChanged?.Invoke(this, new ArgumentEventArgs(this, parameters));
        }
        
        #endregion // ArgumentsChanged
        
        #region ArgumentsRemoved

        public event EventHandler<ArgumentEventArgs> ArgumentsRemoved;

        internal void OnArgumentsRemoved(params int[] parameters)
        {
            if (SuspendEvents)
                return;

            this.ArgumentsRemoved?.Invoke(this, new ArgumentEventArgs(this, parameters));
        }
        #endregion // ArgumentsRemoved

        #region ArgumentAdded

        public event EventHandler<ArgumentEventArgs> ArgumentsAdded;

        internal void OnArgumentsAdded(params int[] parameters)
        {
            if (SuspendEvents)
                return;

            this.ArgumentsAdded?.Invoke(this, new ArgumentEventArgs(this, parameters));
        }
        #endregion // ArgumentAdded
        #endregion // Events

        #region Methods:
        public void SelectAll()
        {
            foreach (var vector in this.AllVectors)
                vector.Selected = true;
        }

        public void DeselectAll()
        {
            foreach (var vector in this.AllVectors)
                vector.Selected = false;
        }


        /// <summary>
        /// Window edges count as inside. Include only adds and Exclude only removes. Promote
        /// replaces the selection with the points inside, and Inverse toggles only the points
        /// inside. Except under Promote, points outside the window keep their state.
        /// </summary>
        public void WindowSelect(BoundingBox window, SelectionMode mode)
        {
            bool IsInWindow(Point2d p)
            {
                if (p.X < window.Min.X)
                    return false;

                if (p.X > window.Max.X)
                    return false;

                if (p.Y < window.Min.Y)
                    return false;

                if (p.Y > window.Max.Y)
                    return false;

                return true;
            }

            foreach (var vector in this.AllVectors)
            {
                switch (mode)
                {
                    case SelectionMode.Include:
                        if (IsInWindow(vector.Location))
                            vector.Selected = true;
                        break;

                    case SelectionMode.Exclude:
                        if (IsInWindow(vector.Location))
                            vector.Selected = false;
                        break;

                    case SelectionMode.Promote:
                        vector.Selected = IsInWindow(vector.Location);
                        break;

                    case SelectionMode.Inverse:
                        if(IsInWindow(vector.Location))
                            vector.Selected = !vector.Selected;
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same modes as WindowSelect. A point is inside when its distance to the centre
        /// is at most the radius, so points on the circle are picked.
        /// </summary>
        public void PickSelect(CircleF region, SelectionMode mode)
        {
            bool IsInCircle(Point2d p)
            {
                return p.DistanceTo(region.Centre.To2d()) <= region.Radius;
            }

            foreach (var vector in this.AllVectors)
            {
                switch (mode)
                {
                    case SelectionMode.Include:
                        if (IsInCircle(vector.Location))
                            vector.Selected = true;
                        break;

                    case SelectionMode.Exclude:
                        if (IsInCircle(vector.Location))
                            vector.Selected = false;
                        break;

                    case SelectionMode.Promote:
                        vector.Selected = IsInCircle(vector.Location);
                        break;

                    case SelectionMode.Inverse:
                        if (IsInCircle(vector.Location))
                            vector.Selected = !vector.Selected;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns null both for an empty slot and for a slot holding a scalar.
        /// </summary>
        public VectorArgument FindVector(int index)
        {
            var arg = this._args[index];
            if (arg == null)
                return null;
            if (arg.AsVector(out var vector))
                return vector;
            return null;
        }

        public ScalarArgument FindScalar(int index)
        {
            var arg = this._args[index];
            if (arg == null)
                return null;
            if (arg.AsScalar(out var scalar))
                return scalar;
            return null;
        }

        /// <summary>
        /// Returns the first vector in enumeration order whose drawn bounds contain the point, so
        /// overlapping grips resolve to the earlier one.
        /// </summary>
        public VectorArgument FindVector(PointF point)
        {
            foreach (var vector in this.AllVectors)
                if (vector.Bounds.Contains(point, 0f))
                    return vector;
            return null;
        }


        /// <summary>
        /// A scalar is hit either inside its bounds or within 10 units of the centre of its link
        /// bounds.
        /// </summary>
        public ScalarArgument FindScalar(PointF point)
        {
            foreach (var scalar in this.AllScalars)
            {
                if (scalar.Bounds.Contains(point, 0f))
                    return scalar;
                if (point.Distance(scalar.Layout.LinkBounds.Center) < 10)
                    return scalar;
            }
            return null;
        }

        /// <summary>
        /// Picks the nearest vector within the radius; the strict comparison keeps the first one
        /// found on an exact tie. Example: with radius 1 and vectors at distances 0.5 and 0.3, the
        /// one at 0.3 wins; if the only vector is at 1.2, null is returned.
        /// </summary>
        public VectorArgument VectorAt(Point2d point, double radius)
        {
            VectorArgument result = null;
            var dMin = double.MaxValue;
            foreach (var p in this.AllVectors)
            {
                var d = p.Location.DistanceTo(point);
                if (d <= radius && d < dMin)
                {
                    dMin = d;
                    result = p;
                }
            }

            return result;
        }

        public int LowestUnusedIndex() => this._args.LowestPositiveUnusedIndex;

        public bool Contains(int index) => this._args.Contains(index);

        public bool Contains(Argument parameter)
        {
            foreach (var arg in this._args.All)
                if (arg.Id == parameter.Id)
                    return true;
            return false;
        }

        /// <summary>
        /// Passes int.MinValue, the unset index, as the parent. The vector therefore never moves
        /// along with others in AdjustVectors.
        /// </summary>
        public VectorArgument AddVector(int index, Nomen nomen, Point2d initial)
        {
            return AddVector(index, int.MinValue, nomen, initial, GripShape.OpenDisc, GripFlourish.None);
        }

        public VectorArgument AddVector(int index, int parentIndex, Nomen nomen, Point2d initial, GripShape shape = GripShape.OpenDisc, GripFlourish flourish = GripFlourish.None)
        {
            return Add( new VectorArgument(index, parentIndex, nomen, initial, shape, flourish));
        }


        /// <summary>
        /// A plain scalar is one with a null referent.
        /// </summary>
        public ScalarArgument AddScalar(int index, int parentIndex, Nomen nomen, UiNumber initial)
        {
            return AddReferent(index, parentIndex, nomen, initial, null);
        }

        public ScalarArgument AddReferent(int index, int parentIndex, Nomen nomen, UiNumber initial, Function referent)
        {
            return Add(new ScalarArgument(index, parentIndex, nomen, initial, referent));
        }

        /// <summary>
        /// The handler is attached before ArgumentsAdded fires, so changes made by listeners of
        /// that event are already reported.
        /// </summary>
        private T Add<T>(T p) where T:Argument
        {
            p.ArgumentChanged += ArgumentChangedHandler;
            this._args.Set(p.Index, p);
            OnArgumentsAdded(p.Index);
            return p;
        }

        /// <summary>
        /// Handlers are detached from every argument and reattached only to those still in the
        /// table, so wiped arguments stop reporting to this collection. The index and any removed
        /// descendants are reported together in one ArgumentsRemoved event.
        /// </summary>
        public void Delete(int index, bool includeChildren)
        {
            RemoveAllHandlers();

            var array = new HashSet<int>() { index };

            if(includeChildren)
                DeleteChildren(index, array);

            this._args.Wipe(index);

            this._args.TrimExcess();

            AddAllHandlers();

            OnArgumentsRemoved(array.ToArray());
        }

        /// <summary>
        /// Only vector arguments count as children. Each child is recursed into before it is wiped,
        /// which gathers every descendant. Example: deleting 1, where vector 2 has parent 1 and
        /// vector 5 has parent 2, wipes 5 and then 2, and reports indices 1, 2 and 5.
        /// </summary>
        private void DeleteChildren(int index, HashSet<int> array)
        {
            var list = new List<int>();
            foreach(var vector in AllVectors)
            {
                if (vector.Parent == index)
                    list.Add(vector.Index);
            }

            foreach(var child in list)
                DeleteChildren(child, array);

            foreach (var child in list)
            {
                this._args.Wipe(child);
                array.Add(child);
            }
        }

        public void Clear()
        {
            // Indices are captured before the wipe, because the table is empty afterwards.
            var indices = this._args.All.ToArray().Convert(p => p.Index);
            RemoveAllHandlers();
            this._args.WipeAll();
            OnArgumentsRemoved(indices);
        }

        /// <summary>
        /// Dispatches each argument to its kind's saved-state method; arguments of neither kind are
        /// skipped.
        /// </summary>
        public void RevertToSavedStates()
        {
            foreach (var p in this._args.All)
            {
                if (p.AsVector(out var vector))
                    vector.RevertToSavedState();
                else if (p.AsScalar(out var scalar))
                    scalar.RevertToSavedState();
            }
        }

        public void UpdateSavedStates()
        {
            foreach (var p in this._args.All)
            {
                if (p.AsVector(out var vector))
                    vector.UpdateSavedState();
                else if (p.AsScalar(out var scalar))
                    scalar.UpdateSavedState();
            }
        }

        /// <summary>
        /// Updates every scalar bound to this FunctionUi's id. It raises one ArgumentsChanged for
        /// those that accepted the new function, or no event if none did.
        /// </summary>
        public void UpdateReferents(FunctionUi ui)
        {
            var list = new List<int>();
            foreach (var scalar in AllScalars)
            {
                if (scalar.ReferentId == ui.Id)
                {
                    if (scalar.TryAssignValue(ui.Function, ui.Id))
                        list.Add(scalar.Index);
                }
            }

            if (list.Count > 0)
                OnArgumentsChanged(list.ToArray());
        }

        public void AdjustReferent(int index, FunctionUi source)
        {
            AdjustReferent(index, source.Function, source.Id);   
        }

        /// <summary>
        /// Does nothing and raises no event when the index holds no scalar or when the assignment
        /// is rejected.
        /// </summary>
        public void AdjustReferent(int index, Function function, Guid source)
        {
            var scalar = FindScalar(index);
            if (scalar == null)
                return;

            if (!scalar.TryAssignValue(function, source))
                return;

            OnArgumentsChanged(index);
        }

        
        /// <summary>
        /// Reports the change only when TryAssignValue accepts the value.
        /// </summary>
        public void AdjustScalar(int index, double value)
        {
            var scalar = FindScalar(index);
            if (scalar == null)
                return;

            if (!scalar.TryAssignValue(value))
                return;

            OnArgumentsChanged(scalar.Index);
        }
        
        /// <summary>
        /// Moves the current selection. Descendants of selected vectors follow through the filtered
        /// overload.
        /// </summary>
        public void AdjustVectors(Vector2d dxdy)
        {
            var list = new List<int>();
            foreach (var vector in AllVectors)
                if (vector.Selected)
                    list.Add(vector.Index);
            AdjustVectors(dxdy, list.ToArray());
        }

        /// <summary>
        /// Moves the listed vectors, then makes repeated passes over all vectors until nothing new
        /// moves. A vector whose parent has moved moves too, however deep the chain and whatever
        /// the table order. Example: A is moved, B is a child of A and C a child of B; if C is
        /// enumerated before B, the first pass moves only B and the second moves C.
        /// </summary>
        public void AdjustVectors(Vector2d dxdy, int[] filter)
        {
            var list = new HashSet<int>();
            foreach(var vector in AllVectors)
            {
                if (filter.Contains(vector.Index))
                {
                    if (vector.TryAssignValue(vector.State + dxdy))
                        list.Add(vector.Index);
                }
            }

            // If nothing in the filter accepted the move, no children move and no event is raised.
            if (list.Count == 0)
                return;

            var shouldLoopAgain = true;

            while(shouldLoopAgain)
            {
                shouldLoopAgain = false;
                foreach (var vector in AllVectors)
                {
                    // Unparented vectors are skipped. The membership check stops a vector from
                    // moving twice, which is also what ends the loop. A child whose assignment
                    // fails is never added, so its own children stay in place.
                    if (vector.Parent != int.MinValue && !list.Contains(vector.Index) && list.Contains(vector.Parent))
                    {
                        if(vector.TryAssignValue(vector.State + dxdy))
                        {
                            list.Add(vector.Index);
                            shouldLoopAgain = true;
                        }
                    }
                }
            }

            // Listeners receive the moved indices in ascending order.
            var array = list.ToArray();
            Array.Sort(array);
            OnArgumentsChanged(array);
        }

        #endregion // Methods:
    }
    #endregion // FunctionArguments
}
