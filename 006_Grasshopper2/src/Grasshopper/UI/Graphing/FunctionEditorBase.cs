/*
 * Hosts an interactive editor that plots a list of functions inside a frame the user can pan and
 * zoom, and lets the user select graphs and grips, drag grips with snapping, slide or link scalar
 * parameters, and edit functions through context menus. Mouse and key events drive a small state
 * machine held in _mode: a press arms an "about to" state, the first move with a button held
 * promotes it to the active gesture, and mouse-up or Escape resets it. Hit tests go through
 * ElementAt, which prefers scalars, then vectors, then the nearest graph. Model edits are reported
 * through FunctionsChanged and redraw requests through DisplayChanged, while Draw renders
 * everything in layers from the current frame and gesture state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Snap;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using SelectionMode = Grasshopper.Extensions.SelectionMode;

namespace Grasshopper.UI.Graphing
{
	public sealed class FunctionEditorBase : AbstractResponsive
	{
		/// <summary>
		/// Default frame is a 200 by 100 pixel boundary showing -5 to 5 on both axes.
		/// </summary>
		public FunctionEditorBase()
			: this(new FrameF(new RectangleF(0f, 0f, 200f, 100f), -5.0, 5.0, -5.0, 5.0))
		{
		}

		public FunctionEditorBase(FrameF frame)
		{
			this.AllowCreate = true;
			this.AllowDelete = true;
			this.SnapToGrid = false;
			this.SnapToGrips = false;
			// The frame is normalised on entry, so the stored frame may differ from the one passed
			// in.
			this.Frame = frame.Normalise();
		}

		public event EventHandler<FunctionsChangedEventArgs> FunctionsChanged;

		/// <summary>
		/// Sends the list of all functions together with the ones named as modified; the modified
		/// array may be empty when only the overall state changed.
		/// </summary>
		private void OnFunctionsChanged(params FunctionUi[] modified)
		{
			EventHandler<FunctionsChangedEventArgs> functionsChanged = this.FunctionsChanged;
			if (functionsChanged == null)
			{
				return;
			}
			functionsChanged(this, new FunctionsChangedEventArgs(this._functions, modified));
		}

		public event EventHandler<EventArgs> DisplayChanged;

		internal void OnDisplayChanged()
		{
			EventHandler<EventArgs> displayChanged = this.DisplayChanged;
			if (displayChanged == null)
			{
				return;
			}
			displayChanged(this, EventArgs.Empty);
		}

		public bool AllowCreate { get; set; }

		public bool AllowDelete { get; set; }

		public FrameF Frame { get; set; }

		/// <summary>
		/// Normalises the current frame and then requests a redraw, so every frame change below
		/// goes through here.
		/// </summary>
		private void ZoomToSquare()
		{
			this.Frame = this.Frame.Normalise();
			this.OnDisplayChanged();
		}

		public void SetFrameBoundary(RectangleF boundary)
		{
			this.Frame = this.Frame.WithBoundary(boundary);
			this.ZoomToSquare();
		}

		public void SetFrameLimits(double x0, double x1, double y0, double y1)
		{
			this.Frame = this.Frame.WithLimits(x0, x1, y0, y1);
			this.ZoomToSquare();
		}

		/// <summary>
		/// Averages the two axis scales into one content-per-pixel factor; for example 0.05 on X
		/// and 0.03 on Y gives 0.04, which the hit and snap radii below multiply by pixel counts.
		/// </summary>
		public double UnitsPerPixel
		{
			get
			{
				return 0.5 * this.Frame.X.UnitsPerPixel + 0.5 * this.Frame.Y.UnitsPerPixel;
			}
		}

		/// <summary>
		/// Stores the frame and pointer at the start of a pan or zoom, so each later move is
		/// computed from this original frame rather than accumulating small steps.
		/// </summary>
		private void NavigateStart(PointF point)
		{
			this._nav = new ValueTuple<FrameF, PointF>(this.Frame, point);
		}

		private void NavigatePan(PointF point)
		{
			this.Frame = this._nav.Item1.Pan(this._nav.Item2, point);
			this.ZoomToSquare();
			this.OnDisplayChanged();
		}

		private void NavigateZoom(PointF point)
		{
			this.Frame = this._nav.Item1.Zoom(this._nav.Item2, point);
			this.ZoomToSquare();
			this.OnDisplayChanged();
		}

		/// <summary>
		/// Zooms about the cursor: the anchor is the cursor position and the second point is
		/// shifted by ten times the wheel delta, so one wheel step acts like a ten-pixel zoom drag.
		/// </summary>
		private void ScrollZoom(MouseEventArgs e)
		{
			this.Frame = this.Frame.Zoom(e.Location, e.Location - 10f * e.Delta);
			this.ZoomToSquare();
			this.OnDisplayChanged();
		}

		/// <summary>
		/// Returns a copy, so callers can iterate it while the editor adds or removes functions.
		/// </summary>
		public FunctionUi[] All
		{
			get
			{
				return this._functions.ToArray();
			}
		}

		public int Count
		{
			get
			{
				return this._functions.Count;
			}
		}

		public FunctionUi this[int index]
		{
			get
			{
				return this._functions[index];
			}
		}

		/// <summary>
		/// Linear search by Id; returns null when no function has that Id, which the recursive
		/// reference walks below treat as the end of a chain.
		/// </summary>
		public FunctionUi this[Guid id]
		{
			get
			{
				for (int i = 0; i < this._functions.Count; i++)
				{
					if (this._functions[i].Id == id)
					{
						return this._functions[i];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Subscribes the editor to the function's changes but raises no event; the public
		/// overloads and InsertNewFunction raise FunctionsChanged themselves after calling it.
		/// </summary>
		private void Add(FunctionUi function)
		{
			function.FunctionChanged += this.FunctionChangedHandler;
			this._functions.Add(function);
		}

		public void Add(params FunctionUi[] functions)
		{
			// Each element binds to the private single-function overload, so one FunctionsChanged
			// event covers the whole batch.
			foreach (FunctionUi function in functions)
			{
				this.Add(function);
			}
			this.OnFunctionsChanged(functions);
		}

		/// <summary>
		/// Unknown functions are ignored without an event; otherwise the handler is unsubscribed so
		/// a removed function's later changes no longer reach the editor.
		/// </summary>
		public void Remove(FunctionUi function)
		{
			int index = this._functions.IndexOf(function);
			if (index < 0)
			{
				return;
			}
			function.FunctionChanged -= this.FunctionChangedHandler;
			this._functions.RemoveAt(index);
			this.OnFunctionsChanged(new FunctionUi[] { function });
		}

		public void Clear()
		{
			// Snapshot taken before clearing so the event can report every removed function.
			FunctionUi[] removed = this._functions.ToArray();
			foreach (FunctionUi function in removed)
			{
				function.FunctionChanged -= this.FunctionChangedHandler;
			}
			this._functions.Clear();
			this.OnFunctionsChanged(removed);
		}

		/// <summary>
		/// When any function changes, every function's arguments refresh whatever they take from
		/// it, so scalars that reference the changed function follow its new state before listeners
		/// are told.
		/// </summary>
		private void FunctionChangedHandler(object sender, EventArgs e)
		{
			FunctionUi ui = sender as FunctionUi;
			if (ui != null)
			{
				foreach (FunctionUi foe in this._functions)
				{
					foe.Arguments.UpdateReferents(ui);
				}
			}
			this.OnFunctionsChanged(new FunctionUi[0]);
			this.OnDisplayChanged();
		}

		private void DeselectAllGrips()
		{
			foreach (FunctionUi function in this._functions)
			{
				function.Arguments.DeselectAll();
			}
		}

		private void DeselectAllFunctions()
		{
			foreach (FunctionUi function in this._functions)
			{
				function.Selected = false;
			}
		}

		/// <summary>
		/// True when ui is the target itself or when any referenced scalar chain starting at ui
		/// reaches the target; for example, if A references B and B references C, asking about A
		/// with C's Id gives true.
		/// </summary>
		private bool IsDownstreamReferent(FunctionUi ui, Guid target)
		{
			bool Recurse(FunctionUi u)
			{
				if (u == null)
				{
					return false;
				}
				if (u.Id == target)
				{
					return true;
				}
				foreach (ScalarArgument a in u.Arguments.AllScalars)
				{
					if (a.IsReferenced && Recurse(this[a.ReferentId]))
					{
						return true;
					}
				}
				return false;
			}
			return Recurse(ui);
		}

		/// <summary>
		/// Hit test in pixel coordinates. Scalar and vector grips are only looked for on functions
		/// with grips on, topmost (last in the list) first. If no grip is hit and graphs are
		/// considered, it returns the nearest graph within 15 pixels, or a null function when none
		/// is that close. A non-empty filter skips graphs whose reference chain reaches that Id.
		/// </summary>
		internal ValueTuple<FunctionUi, Argument> ElementAt(PointF point, bool considerGraphs = true, bool considerVectors = true, bool considerScalars = true, Guid filter = default(Guid))
		{
			IEnumerable<FunctionUi> functions = from f in this._functions
			where f.GripsOn
			select f;
			// Reverse is deferred, so both loops below enumerate the grips-on functions from last
			// to first.
			functions = functions.Reverse<FunctionUi>();
			if (considerScalars)
			{
				using (IEnumerator<FunctionUi> enumerator = functions.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						FunctionUi function = enumerator.Current;
						ScalarArgument s = function.Arguments.FindScalar(point);
						if (s != null)
						{
							return new ValueTuple<FunctionUi, Argument>(function, s);
						}
					}
				}
			}
			if (considerVectors)
			{
				foreach (FunctionUi function in functions)
				{
					VectorArgument v = function.Arguments.FindVector(point);
					if (v != null)
					{
						return new ValueTuple<FunctionUi, Argument>(function, v);
					}
				}
			}
			if (considerGraphs)
			{
				// Starts at MaxValue so the first graph in range always wins; the strict
				// comparison keeps the later function on a tie because the loop runs backwards.
				double min = double.MaxValue;
				FunctionUi ui = null;
				for (int ix = this._functions.Count - 1; ix >= 0; ix--)
				{
					FunctionUi f = this._functions[ix];
					if (!(filter != Guid.Empty) || !this.IsDownstreamReferent(f, filter))
					{
						// The 15-pixel tolerance in content units; at 0.04 units per pixel a graph
						// must be within 0.6 units of the pointer.
						double max = this.UnitsPerPixel * 15.0;
						double distance = f.EstimateDistance(this.Frame.ToContent(point), max);
						if (distance < max && distance < min)
						{
							min = distance;
							ui = f;
						}
					}
				}
				return new ValueTuple<FunctionUi, Argument>(ui, null);
			}
			return default(ValueTuple<FunctionUi, Argument>);
		}

		public override Response RespondToMouseDown(MouseEventArgs e)
		{
			if (e.Buttons == MouseButtons.Primary)
			{
				return this.PrimaryMouseDownHandler(e);
			}
			if (e.Buttons == MouseButtons.Alternate)
			{
				return this.AlternateMouseDownHandler(e);
			}
			return Response.Ignored;
		}

		/// <summary>
		/// Records the press in content coordinates and resolves what was hit, with arguments
		/// taking priority over the graph they belong to. A plain press on empty space clears all
		/// grip and function selection.
		/// </summary>
		private Response PrimaryMouseDownHandler(MouseEventArgs e)
		{
			this._pointAtMouseDown = this.Frame.ToContent(e.Location);
			this._elementUnderMouseDown = this.ElementAt(e.Location, true, true, true, default(Guid));
			// Clears the link target left over from an earlier gesture.
			this._elementUnderMouseMove = default(ValueTuple<FunctionUi, PointF>);
			ValueTuple<FunctionUi, Argument> elementUnderMouseDown = this._elementUnderMouseDown;
			Argument item = elementUnderMouseDown.Item2;
			if (item != null)
			{
				if (item.IsVector)
				{
					return this.PrimaryMouseDownHandler(e, (VectorArgument)item);
				}
				if (item.IsScalar)
				{
					return this.PrimaryMouseDownHandler(e, (ScalarArgument)item);
				}
			}
			FunctionUi ui = elementUnderMouseDown.Item1;
			if (ui != null)
			{
				return this.PrimaryMouseDownHandler(e, ui);
			}
			if (e.SelectionMode() == SelectionMode.Promote)
			{
				this.DeselectAllGrips();
				this.DeselectAllFunctions();
			}
			this.OnDisplayChanged();
			return Response.Ignored;
		}

		/// <summary>
		/// A plain press on an unselected grip makes it the only selection, while a press on a
		/// selected grip keeps the current multi-selection so the whole group can be dragged. Only
		/// the plain press arms dragging and captures the mouse; the modifier modes just toggle
		/// selection.
		/// </summary>
		private Response PrimaryMouseDownHandler(MouseEventArgs e, VectorArgument vector)
		{
			switch (e.SelectionMode())
			{
			case SelectionMode.Promote:
				if (!vector.Selected)
				{
					this.DeselectAllGrips();
					this.DeselectAllFunctions();
					vector.Selected = true;
				}
				this.OnDisplayChanged();
				this._mode = FunctionEditorBase.Mode.AboutToDrag;
				return Response.Capture;
			case SelectionMode.Include:
				vector.Selected = true;
				this.OnDisplayChanged();
				return Response.Handled;
			case SelectionMode.Exclude:
				vector.Selected = false;
				this.OnDisplayChanged();
				return Response.Handled;
			case SelectionMode.Inverse:
				vector.Selected = !vector.Selected;
				this.OnDisplayChanged();
				return Response.Handled;
			default:
				return Response.Ignored;
			}
		}

		/// <summary>
		/// A press inside the link area of a referenceable scalar arms linking; otherwise an
		/// unreferenced scalar passes the press to its slider, and scrolling is armed only if the
		/// slider captures it.
		/// </summary>
		private Response PrimaryMouseDownHandler(MouseEventArgs e, ScalarArgument scalar)
		{
			if (((RectangleF)scalar.Layout.LinkBounds).Contains(e.Location, 0f) && scalar.CanBeReferenced)
			{
				this._mode = FunctionEditorBase.Mode.AboutToLink;
				return Response.Capture;
			}
			if (!scalar.IsReferenced && scalar.Layout.Slider.RespondToMouseDown(e) == Response.Capture)
			{
				this._mode = FunctionEditorBase.Mode.AboutToScroll;
				return Response.Capture;
			}
			return Response.Ignored;
		}

		/// <summary>
		/// Same selection rules as for grips, applied to the whole function; pressing a graph never
		/// starts a drag.
		/// </summary>
		private Response PrimaryMouseDownHandler(MouseEventArgs e, FunctionUi ui)
		{
			switch (e.SelectionMode())
			{
			case SelectionMode.Promote:
				this.DeselectAllGrips();
				this.DeselectAllFunctions();
				ui.Selected = true;
				this.OnDisplayChanged();
				return Response.Handled;
			case SelectionMode.Include:
				ui.Selected = true;
				this.OnDisplayChanged();
				return Response.Handled;
			case SelectionMode.Exclude:
				ui.Selected = false;
				this.OnDisplayChanged();
				return Response.Handled;
			case SelectionMode.Inverse:
				ui.Selected = !ui.Selected;
				this.OnDisplayChanged();
				return Response.Handled;
			default:
				return Response.Ignored;
			}
		}

		/// <summary>
		/// Alternate-button presses only arm panning (plain press) or zooming (the exclude
		/// modifier) and return Ignored; the mouse is captured later, on the first move that
		/// promotes the gesture.
		/// </summary>
		private Response AlternateMouseDownHandler(MouseEventArgs e)
		{
			SelectionMode selectionMethod = e.SelectionMode();
			if (selectionMethod == SelectionMode.Promote)
			{
				this.NavigateStart(e.Location);
				this._mode = FunctionEditorBase.Mode.AboutToPan;
				return Response.Ignored;
			}
			if (selectionMethod != SelectionMode.Exclude)
			{
				return Response.Ignored;
			}
			this.NavigateStart(e.Location);
			this._mode = FunctionEditorBase.Mode.AboutToZoom;
			return Response.Ignored;
		}

		/// <summary>
		/// Ends any pending gesture and applies the window to the grips of functions with grips on,
		/// using the selection mode taken from the event's modifiers.
		/// </summary>
		public void WindowSelectionHandler(WindowSelectionEventArgs e)
		{
			this._mode = FunctionEditorBase.Mode.None;
			RectangleF boundary = e.Window.Box;
			Point2d p0 = this.Frame.ToContent(boundary.BottomLeft);
			Point2d p1 = this.Frame.ToContent(boundary.TopRight);
			BoundingBox selection = new BoundingBox(p0.To3d(), p1.To3d());
			// After converting to content space the corners may be in any order, so the box is
			// made valid before it is used for containment.
			selection.MakeValid();
			using (List<FunctionUi>.Enumerator enumerator = this._functions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FunctionUi function = enumerator.Current;
					if (function.GripsOn)
					{
						function.Arguments.WindowSelect(selection, e.SelectionMode());
					}
				}
			}
			this.OnDisplayChanged();
		}

		/// <summary>
		/// A move with no button held ends any pending or active gesture and releases the capture;
		/// otherwise the move goes to the handler for the current gesture, where both the armed and
		/// the active state go to the same handler.
		/// </summary>
		public override Response RespondToMouseMove(MouseEventArgs e)
		{
			if (e.Buttons == MouseButtons.None)
			{
				if (this._mode == FunctionEditorBase.Mode.None)
				{
					return Response.Ignored;
				}
				this._mode = FunctionEditorBase.Mode.None;
				return Response.Release;
			}
			else
			{
				switch (this._mode)
				{
				case FunctionEditorBase.Mode.None:
					return Response.Ignored;
				case FunctionEditorBase.Mode.AboutToLink:
				case FunctionEditorBase.Mode.Linking:
					return this.MouseMoveLinkHandler(e);
				case FunctionEditorBase.Mode.AboutToScroll:
				case FunctionEditorBase.Mode.Scrolling:
					return this.MouseMoveScrollHandler(e);
				case FunctionEditorBase.Mode.AboutToDrag:
				case FunctionEditorBase.Mode.Dragging:
					return this.MouseMoveDragHandler(e);
				case FunctionEditorBase.Mode.AboutToPan:
				case FunctionEditorBase.Mode.Panning:
					return this.MouseMovePanHandler(e);
				case FunctionEditorBase.Mode.AboutToZoom:
				case FunctionEditorBase.Mode.Zooming:
					return this.MouseMoveZoomHandler(e);
				}
				return Response.Ignored;
			}
		}

		/// <summary>
		/// The first move of a slider gesture saves the scalar's state before the slider changes
		/// it.
		/// </summary>
		private Response MouseMoveScrollHandler(MouseEventArgs e)
		{
			ScalarArgument sargument = this._elementUnderMouseDown.Item2 as ScalarArgument;
			if (this._mode == FunctionEditorBase.Mode.AboutToScroll)
			{
				sargument.UpdateSavedState();
				this._mode = FunctionEditorBase.Mode.Scrolling;
			}
			sargument.Layout.Slider.RespondToMouseMove(e);
			return Response.Handled;
		}

		/// <summary>
		/// On the first move every function's argument state is saved, which is what Escape reverts
		/// to. The pointer offset since the press, in content units, is added to the grabbed grip's
		/// state, that point is snapped, and the offset is recomputed from the snapped point. That
		/// snapped offset moves every selected grip on all grips-on functions. For example, with
		/// the grip at (2, 3) and the pointer moved by (0.4, 0.2), the query is (2.4, 3.2); if it
		/// snaps to (2.5, 3.0), the offset applied is (0.5, 0.0).
		/// </summary>
		private Response MouseMoveDragHandler(MouseEventArgs e)
		{
			VectorArgument vargument = this._elementUnderMouseDown.Item2 as VectorArgument;
			if (this._mode == FunctionEditorBase.Mode.AboutToDrag)
			{
				foreach (FunctionUi function in this._functions)
				{
					function.Arguments.UpdateSavedStates();
				}
				this._mode = FunctionEditorBase.Mode.Dragging;
			}
			Vector2d delta = this.Frame.ToContent(e.Location) - this._pointAtMouseDown;
			Point2d query = vargument.State + delta;
			double x;
			double y;
			string text;
			this.CreateSnapSpace().Snap(query.X, query.Y, out x, out y, out text);
			// The snap point and its description are kept for DrawSnapLabel.
			this._snapPoint = new Point2d(x, y);
			this._snapText = text;
			delta = this._snapPoint - vargument.State;
			List<FunctionUi> modified = new List<FunctionUi>();
			foreach (FunctionUi function in this._functions)
			{
				if (function.GripsOn)
				{
					function.Arguments.AdjustVectors(delta);
				}
			}
			this.OnFunctionsChanged(modified.ToArray());
			return Response.Handled;
		}

		/// <summary>
		/// Looks only for graphs, leaving out any whose reference chain leads back to the function
		/// being linked, and stores the candidate with the pointer position for DrawLinkingWire.
		/// </summary>
		private Response MouseMoveLinkHandler(MouseEventArgs e)
		{
			if (this._mode == FunctionEditorBase.Mode.AboutToLink)
			{
				this._mode = FunctionEditorBase.Mode.Linking;
			}
			ValueTuple<FunctionUi, Argument> f = this.ElementAt(e.Location, true, false, false, this._elementUnderMouseDown.Item1.Id);
			this._elementUnderMouseMove = new ValueTuple<FunctionUi, PointF>(f.Item1, e.Location);
			return Response.Handled;
		}

		/// <summary>
		/// Only the move that promotes the armed zoom returns Capture; later moves return Handled.
		/// </summary>
		private Response MouseMoveZoomHandler(MouseEventArgs e)
		{
			Response response = Response.Handled;
			if (this._mode == FunctionEditorBase.Mode.AboutToZoom)
			{
				this._mode = FunctionEditorBase.Mode.Zooming;
				response = Response.Capture;
			}
			this.NavigateZoom(e.Location);
			return response;
		}

		private Response MouseMovePanHandler(MouseEventArgs e)
		{
			Response response = Response.Handled;
			if (this._mode == FunctionEditorBase.Mode.AboutToPan)
			{
				this._mode = FunctionEditorBase.Mode.Panning;
				response = Response.Capture;
			}
			this.NavigatePan(e.Location);
			return response;
		}

		/// <summary>
		/// Armed pan and zoom fall into the default case and return Ignored because they never
		/// captured the mouse; every other gesture releases. Each path clears the press state.
		/// </summary>
		public override Response RespondToMouseUp(MouseEventArgs e)
		{
			switch (this._mode)
			{
			case FunctionEditorBase.Mode.Panning:
			case FunctionEditorBase.Mode.Zooming:
			case FunctionEditorBase.Mode.Dragging:
			case FunctionEditorBase.Mode.Scrolling:
			case FunctionEditorBase.Mode.AboutToDrag:
			case FunctionEditorBase.Mode.AboutToScroll:
			case FunctionEditorBase.Mode.AboutToLink:
				this._mode = FunctionEditorBase.Mode.None;
				this._elementUnderMouseDown = default(ValueTuple<FunctionUi, Argument>);
				return Response.Release;
			case FunctionEditorBase.Mode.Linking:
			{
				Response response = this.MouseUpLinkHandler(e);
				this._mode = FunctionEditorBase.Mode.None;
				this._elementUnderMouseDown = default(ValueTuple<FunctionUi, Argument>);
				return response;
			}
			default:
				this._mode = FunctionEditorBase.Mode.None;
				this._elementUnderMouseDown = default(ValueTuple<FunctionUi, Argument>);
				return Response.Ignored;
			}
		}

		/// <summary>
		/// Both stored elements are cleared before any checks, so a link gesture cannot be
		/// completed twice. On success the scalar at the argument's index references the target,
		/// and the target is ranked Obscure, which the menu describes as dashed and left out of the
		/// output.
		/// </summary>
		private Response MouseUpLinkHandler(MouseEventArgs e)
		{
			ValueTuple<FunctionUi, Argument> mouseDown = this._elementUnderMouseDown;
			FunctionUi source = mouseDown.Item1;
			Argument argument = mouseDown.Item2;
			FunctionUi target = this._elementUnderMouseMove.Item1;
			this._elementUnderMouseDown = default(ValueTuple<FunctionUi, Argument>);
			this._elementUnderMouseMove = default(ValueTuple<FunctionUi, PointF>);
			if (source == null)
			{
				return Response.Release;
			}
			if (target == null)
			{
				return Response.Release;
			}
			source.Arguments.AdjustReferent(argument.Index, target);
			target.Rank = Rank.Obscure;
			return Response.Release;
		}

		/// <summary>
		/// Double-clicking a grip or scalar does nothing, double-clicking a graph toggles its
		/// grips, and double-clicking empty space turns the grips off on all functions.
		/// </summary>
		public override Response RespondToMouseDoubleClick(MouseEventArgs e)
		{
			if (e.Buttons == MouseButtons.Primary)
			{
				this._pointAtMouseDown = this.Frame.ToContent(e.Location);
				ValueTuple<FunctionUi, Argument> elementUnderMouseDown = this.ElementAt(e.Location, true, true, true, default(Guid));
				FunctionUi ui = elementUnderMouseDown.Item1;
				Argument item = elementUnderMouseDown.Item2;
				if (item != null)
				{
					return Response.Handled;
				}
				if (ui != null)
				{
					ui.GripsOn = !ui.GripsOn;
					this.OnDisplayChanged();
					return Response.Handled;
				}
				foreach (FunctionUi fun in this._functions)
				{
					fun.GripsOn = false;
				}
				this.OnDisplayChanged();
				return Response.Handled;
			}
			return Response.Ignored;
		}

		public override Response RespondToMouseWheel(MouseEventArgs e)
		{
			this.ScrollZoom(e);
			return Response.Handled;
		}

		/// <summary>
		/// While a slider gesture is pending or active, all keys go to that slider; if the pressed
		/// element is not a scalar, the key is swallowed.
		/// </summary>
		public override Response RespondToKeyDown(KeyEventArgs e)
		{
			ScalarArgument sargument;
			if (this._mode == FunctionEditorBase.Mode.AboutToScroll || this._mode == FunctionEditorBase.Mode.Scrolling)
			{
				if (!this._elementUnderMouseDown.Item2.AsScalar(out sargument))
				{
					return Response.Handled;
				}
				return sargument.Layout.Slider.RespondToKeyDown(e);
			}
			else
			{
				switch (e.Key)
				{
				case Keys.Escape:
					return this.EscapeKeyDownHandler();
				case Keys.Delete:
				case Keys.Backspace:
					return this.DeleteKeyDownHandler();
				default:
					return Response.Ignored;
				}
			}
		}

		/// <summary>
		/// Escape before the first drag move just cancels; during a drag it restores the states
		/// saved on the first move for all grips-on functions; otherwise it clears every function
		/// and grip selection.
		/// </summary>
		private Response EscapeKeyDownHandler()
		{
			if (this._mode == FunctionEditorBase.Mode.AboutToDrag)
			{
				this._mode = FunctionEditorBase.Mode.None;
				return Response.Handled;
			}
			if (this._mode == FunctionEditorBase.Mode.Dragging)
			{
				this._mode = FunctionEditorBase.Mode.None;
				List<FunctionUi> modified = new List<FunctionUi>();
				foreach (FunctionUi function in this._functions)
				{
					if (function.GripsOn)
					{
						function.Arguments.RevertToSavedStates();
					}
				}
				this.OnFunctionsChanged(modified.ToArray());
				return Response.Handled;
			}
			foreach (FunctionUi function in this._functions)
			{
				function.Selected = false;
				function.Arguments.DeselectAll();
			}
			this.OnDisplayChanged();
			return Response.Handled;
		}

		private Response DeleteKeyDownHandler()
		{
			this._mode = FunctionEditorBase.Mode.None;
			this.DeleteSelection();
			return Response.Handled;
		}

		/// <summary>
		/// Iterates a snapshot, because Remove changes the list. A selected function is removed as
		/// a whole (only if AllowDelete); otherwise only its selected grips are removed, and only
		/// when its grips are on.
		/// </summary>
		public void DeleteSelection()
		{
			FunctionUi[] functions = this._functions.ToArray();
			List<FunctionUi> cradle = new List<FunctionUi>();
			foreach (FunctionUi function in functions)
			{
				if (function.Selected && this.AllowDelete)
				{
					cradle.Add(function);
					this.Remove(function);
				}
				else if (function.GripsOn && function.TryRemoveVectors(function.Arguments.AllSelectedVectors.ToArray<VectorArgument>()))
				{
					cradle.Add(function);
				}
			}
			// Functions deleted as a whole were already reported by Remove; this event reports
			// them again together with the functions that lost grips.
			this.OnFunctionsChanged(cradle.ToArray());
		}

		/// <summary>
		/// Chooses the menu by what lies under the pointer: snapping options over empty space, the
		/// scalar menu over a scalar, and otherwise the standard items followed by the function's
		/// own items for that point and argument.
		/// </summary>
		public void PopulateMenu(PointF location, ContextMenu menu)
		{
			// The alternate press that opened this menu also armed panning, so that pending pan is
			// dropped here.
			if (this._mode == FunctionEditorBase.Mode.AboutToPan)
			{
				this._mode = FunctionEditorBase.Mode.None;
			}
			this._pointAtMouseDown = this.Frame.ToContent(location);
			ValueTuple<FunctionUi, Argument> elementUnderMouseDown = this.ElementAt(location, true, true, true, default(Guid));
			FunctionUi function = elementUnderMouseDown.Item1;
			Argument argument = elementUnderMouseDown.Item2;
			if (function == null)
			{
				this.PopulateSnappingMenu(menu);
				return;
			}
			ScalarArgument scalar = argument as ScalarArgument;
			if (scalar != null)
			{
				this.PopulateScalarMenu(menu, function, scalar);
				return;
			}
			this.PopulateStandardFunctionMenu(menu, function);
			function.PopulateMenu(menu, this._pointAtMouseDown, argument);
		}

		private void PopulateSnappingMenu(ContextMenu menu)
		{
			if (this._mode == FunctionEditorBase.Mode.AboutToPan)
			{
				this._mode = FunctionEditorBase.Mode.None;
			}
			menu.AddItem(Cmd.CreateCheck("Snap to Grid", "Snap to the visible grid while dragging.", this.SnapToGrid, delegate(object s, EventArgs args)
			{
				this.SnapToGrid = !this.SnapToGrid;
			}));
			menu.AddItem(Cmd.CreateCheck("Snap to Grips", "Snap to unselected grips while dragging.", this.SnapToGrips, delegate(object s, EventArgs args)
			{
				this.SnapToGrips = !this.SnapToGrips;
			}));
		}

		/// <summary>
		/// A referenced scalar offers to go back to a plain value by assigning its current number.
		/// Referenceable scalars then list every function as a check item, ticked for the current
		/// referent and enabled only where CanReference allows it.
		/// </summary>
		private void PopulateScalarMenu(ContextMenu menu, FunctionUi ui, ScalarArgument scalar)
		{
			if (scalar.IsReferenced)
			{
				menu.AddItem(Cmd.Create("Dereference", "Dereference this parameter from the '" + scalar.ReferentName + "' function and revert it to a scalar slider.", delegate(object sender, EventArgs e)
				{
					scalar.TryAssignValue(scalar.Number.Value);
				}));
			}
			else
			{
				menu.AddItem(Cmd.Create("Adjust Domain…", "Modify the domain of this scalar.", delegate(object sender, EventArgs e)
				{
					RhinoApp.WriteLine("Adjust domain.");
				}));
			}
			if (scalar.CanBeReferenced)
			{
				menu.AddSeparator();
				using (List<FunctionUi>.Enumerator enumerator = this._functions.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						// Declared inside the loop, so each menu delegate captures its own target.
						FunctionUi target = enumerator.Current;
						menu.AddItem(Cmd.CreateCheck(target.Nomen.Name, "Reference the '" + target.Nomen.Name + "' function.", scalar.ReferentId == target.Id, delegate(object sender, EventArgs e)
						{
							scalar.TryAssignValue(target.Function, target.Id);
						})).Enabled = this.CanReference(ui, target);
					}
				}
			}
		}

		/// <summary>
		/// A function cannot reference itself, or any function whose referenceable scalars already
		/// lead back to the source through their referent chain. For example, if A references B,
		/// then B may not reference A, because walking A's scalars reaches B's Id.
		/// </summary>
		private bool CanReference(FunctionUi source, FunctionUi target)
		{
			bool IsCyclicalReference(FunctionUi ui)
			{
				if (ui == null)
				{
					return false;
				}
				foreach (ScalarArgument scalar in ui.Arguments.AllScalars)
				{
					if (scalar.CanBeReferenced)
					{
						Guid refId = scalar.ReferentId;
						if (refId == source.Id)
						{
							return true;
						}
						// A scalar with no matching referent finds null, which ends that branch of
						// the walk.
						FunctionUi refUi = this._functions.Find((FunctionUi x) => x.Id == refId);
						if (IsCyclicalReference(refUi))
						{
							return true;
						}
					}
				}
				return false;
			}
			return source != target && !IsCyclicalReference(target);
		}

		/// <summary>
		/// Resolves the Id to a type and returns false when it cannot be resolved.
		/// </summary>
		public bool InsertNewFunction(Guid id)
		{
			Type type = GrasshopperIO.IO.ResolveType(id);
			return type != null && this.InsertNewFunction(type);
		}

		/// <summary>
		/// Only types deriving from Function are accepted; the instance is made with
		/// Activator.CreateInstance, so the type needs a public parameterless constructor. It fails
		/// when the instance provides no Ui. New functions get a distinct colour, start with grips
		/// on, and are announced with one FunctionsChanged event.
		/// </summary>
		public bool InsertNewFunction(Type type)
		{
			if (type == null)
			{
				return false;
			}
			if (!type.IsKindOf(typeof(Grasshopper.Types.Functions.Function)))
			{
				return false;
			}
			Grasshopper.Types.Functions.Function function = Activator.CreateInstance(type) as Grasshopper.Types.Functions.Function;
			FunctionUi ui = (function != null) ? function.Ui : null;
			if (ui == null)
			{
				return false;
			}
			ui.Colour = this.NextFunctionColour();
			ui.GripsOn = true;
			this.Add(ui);
			this.OnFunctionsChanged(new FunctionUi[] { ui });
			return true;
		}

		/// <summary>
		/// The first function gets Indigo8. Until all twelve palette colours are used, it picks the
		/// palette entry least like the colours already taken. Beyond that it draws random
		/// candidates and keeps the one farthest from its nearest existing colour.
		/// </summary>
		private Color NextFunctionColour()
		{
			if (this._functions.Count == 0)
			{
				return OpenColor.Indigo8;
			}
			if (this._functions.Count < FunctionEditorBase._openPalette.Length)
			{
				return FunctionEditorBase._openPalette.PickLeastAlike(this._functions.ConvertAll<Color>((FunctionUi f) => f.Colour));
			}
			// The fixed seed gives the same candidates on each call, so the chosen colour depends
			// only on the colours already in use.
			Random randomly = new Random(2);
			Color maximalColour = Colors.Black;
			double maximalLoneliness = 0.0;
			int ix = 0;
			// At least 10 candidates, or three per function: with 12 functions, 36 are tried.
			while ((double)ix < Math.Max(10.0, (double)this._functions.Count * 3.0))
			{
				Color estimate = randomly.NextColour(false);
				// Each candidate's score is its smallest distance to any existing colour, starting
				// from a cap of 10; if no candidate scores above zero, black is returned.
				double minimalDistance = 10.0;
				foreach (FunctionUi other in this._functions)
				{
					minimalDistance = Math.Min(minimalDistance, Maths.Distance(Maths.ColourMetric.Sinusoidal, estimate, other.Colour));
				}
				if (minimalDistance > maximalLoneliness)
				{
					maximalColour = estimate;
					maximalLoneliness = minimalDistance;
				}
				ix++;
			}
			return maximalColour;
		}

		/// <summary>
		/// Insert Grip appears only when the function reports that a grip can be inserted near the
		/// press point, and the point it suggests is stored in the command's tag. The three rank
		/// items act as radio options by setting a fixed rank.
		/// </summary>
		private void PopulateStandardFunctionMenu(ContextMenu menu, FunctionUi ui)
		{
			if (this._mode == FunctionEditorBase.Mode.AboutToPan)
			{
				this._mode = FunctionEditorBase.Mode.None;
			}
			menu.AddSeparator();
			Point2d insertionPoint;
			if (ui.CanInsertVector(this._pointAtMouseDown, out insertionPoint))
			{
				menu.AddItem(new Command(new EventHandler<EventArgs>(this.InsertGripHandler))
				{
					MenuText = "Insert Grip",
					ToolTip = "Insert a grip at this approximate location.",
					Tag = new FunctionEditorBase.InsertData(ui, insertionPoint)
				});
				menu.AddSeparator();
			}
			menu.AddItem(Cmd.CreateCheck("Important", "Important functions are drawn extra thick.", ui.Rank == Rank.Important, delegate(object sender, EventArgs args)
			{
				ui.Rank = Rank.Important;
			}));
			menu.AddItem(Cmd.CreateCheck("Normal", "Normal functions are drawn with regular width.", ui.Rank == Rank.Normal, delegate(object sender, EventArgs args)
			{
				ui.Rank = Rank.Normal;
			}));
			menu.AddItem(Cmd.CreateCheck("Subsidiary", "Subsidiary functions are drawn dashed and are not included in the output.", ui.Rank == Rank.Obscure, delegate(object sender, EventArgs args)
			{
				ui.Rank = Rank.Obscure;
			}));
			menu.AddItem(new Command(new EventHandler<EventArgs>(this.ChangeColourHandler))
			{
				MenuText = "Colour…",
				ToolTip = "Modify the display colour of this function.",
				Tag = ui
			});
			menu.AddSeparator();
		}

		/// <summary>
		/// The command's tag carries the function; a picked colour is applied and only a redraw is
		/// requested, not a FunctionsChanged event.
		/// </summary>
		private void ChangeColourHandler(object sender, EventArgs e)
		{
			Command command = sender as Command;
			if (command != null)
			{
				FunctionUi ui = command.Tag as FunctionUi;
				if (ui != null)
				{
					ColourPickerControl.Show(ui.Colour, PickerLayout.Default, delegate(Color c)
					{
						ui.Colour = c;
						this.OnDisplayChanged();
					});
				}
			}
		}

		/// <summary>
		/// FunctionsChanged is raised only when the insertion succeeds, while the redraw happens
		/// either way.
		/// </summary>
		private void InsertGripHandler(object sender, EventArgs e)
		{
			Command command = sender as Command;
			if (command != null && command.Tag is FunctionEditorBase.InsertData)
			{
				FunctionEditorBase.InsertData data = (FunctionEditorBase.InsertData)command.Tag;
				if (data.Ui.TryInsertVector(data.Xy))
				{
					this.OnFunctionsChanged(new FunctionUi[] { data.Ui });
				}
				this.OnDisplayChanged();
			}
		}

		/// <summary>
		/// Setting the same value again does nothing; a real change raises SnappingContextChanged.
		/// </summary>
		public bool SnapToGrid
		{
			get
			{
				return this._snapToGrid;
			}
			set
			{
				if (value == this._snapToGrid)
				{
					return;
				}
				this._snapToGrid = value;
				EventHandler<EventArgs> snappingContextChanged = this.SnappingContextChanged;
				if (snappingContextChanged == null)
				{
					return;
				}
				snappingContextChanged(this, EventArgs.Empty);
			}
		}

		public bool SnapToGrips
		{
			get
			{
				return this._snapToGrip;
			}
			set
			{
				if (value == this._snapToGrip)
				{
					return;
				}
				this._snapToGrip = value;
				EventHandler<EventArgs> snappingContextChanged = this.SnappingContextChanged;
				if (snappingContextChanged == null)
				{
					return;
				}
				snappingContextChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler<EventArgs> SnappingContextChanged;

		/// <summary>
		/// Builds snap targets from the unselected grips of grips-on functions, each catching
		/// within 10 pixels converted to content units. Selected grips are left out because they
		/// move with the drag.
		/// </summary>
		private SnapSpace CreateGripSnapSpace()
		{
			List<SnapPoint> list = new List<SnapPoint>();
			double radius = 10.0 * this.UnitsPerPixel;
			foreach (FunctionUi function in this._functions)
			{
				if (function.GripsOn)
				{
					foreach (VectorArgument grip in function.Arguments.AllVectors)
					{
						if (!grip.Selected)
						{
							double x = grip.State.X;
							double y = grip.State.Y;
							string description = this.DescribeGrip(grip, function);
							list.Add(new SnapPoint(x, y, radius, description));
						}
					}
				}
			}
			return SnapSpace.Create(list);
		}

		/// <summary>
		/// Chooses a power-of-ten snap step near the content size of one visible grid cell. For
		/// example, if the spacing were 20 pixels on a 200 pixel boundary, that gives 10 cells; a
		/// range of -5 to 5 then gives 1 unit per cell, log10 rounds to 0 and the step is 1, while
		/// a range of 0 to 3 gives 0.3, which rounds to -1 for a step of 0.1. The grid is anchored
		/// at the origin.
		/// </summary>
		private SnapSpace CreateGridSnapSpace()
		{
			float spacing = LineStyle.Default.Spacing;
			double width = (double)this.Frame.Boundary.Width / (double)spacing;
			double height = (double)this.Frame.Boundary.Height / (double)spacing;
			double minX = (this.Frame.X.Max - this.Frame.X.Min) / width;
			double minY = (this.Frame.Y.Max - this.Frame.Y.Min) / height;
			minX = Math.Abs(minX);
			minY = Math.Abs(minY);
			minX = Math.Round(Math.Log10(minX));
			minY = Math.Round(Math.Log10(minY));
			width = Math.Pow(10.0, minX);
			height = Math.Pow(10.0, minY);
			return SnapSpace.CreateOrthogonal(0.0, 0.0, width, height);
		}

		/// <summary>
		/// Depending on the two snap flags, returns the merged grip and grid space, the grid space
		/// alone, the grip space alone, or an empty space.
		/// </summary>
		public SnapSpace CreateSnapSpace()
		{
			return Maths.DoubleIf<SnapSpace>(this.SnapToGrid, this.SnapToGrips, () => this.CreateGripSnapSpace().Merge(this.CreateGridSnapSpace()), () => this.CreateGridSnapSpace(), () => this.CreateGripSnapSpace(), () => SnapSpace.Empty);
		}

		/// <summary>
		/// When asked to include the function, finds the first function that contains the grip so
		/// its name can be used as a prefix; if none contains it, the bare grip name is returned.
		/// </summary>
		internal string DescribeGrip(VectorArgument grip, bool includeFunction)
		{
			if (includeFunction)
			{
				foreach (FunctionUi fun in this._functions)
				{
					if (fun.Arguments.Contains(grip))
					{
						return this.DescribeGrip(grip, fun);
					}
				}
			}
			return this.DescribeGrip(grip, null);
		}

		/// <summary>
		/// Uses the grip's name, or its index in brackets when it has no name, prefixed by the
		/// function name when one is given; an unnamed grip at index 2 on a function named Sine
		/// gives "Sine.[2]".
		/// </summary>
		internal string DescribeGrip(VectorArgument grip, FunctionUi ui)
		{
			string name = (grip.Nomen != null) ? grip.Nomen.Name : null;
			if (string.IsNullOrEmpty(name))
			{
				name = string.Format("[{0}]", grip.Index);
			}
			if (ui == null)
			{
				return name;
			}
			return ui.Nomen.Name + "." + name;
		}

		public void Draw(Context context)
		{
			this.Draw(context, null, null);
		}

		/// <summary>
		/// Nothing is drawn for an empty boundary. Layers are drawn from back to front: grid,
		/// selection fill, graphs in three passes so selected graphs come last and sit on top, then
		/// grip decorations, grip shapes, scalar shapes, the snap label, the link wire and finally
		/// the selection edge.
		/// </summary>
		public void Draw(Context context, Action WindowSelectionFill, Action WindowSelectionEdge)
		{
			if (this.Frame.Boundary.IsEmpty)
			{
				return;
			}
			this.DrawGrid(context);
			if (WindowSelectionFill != null)
			{
				WindowSelectionFill();
			}
			FunctionGraphics graphics = new FunctionGraphics(context, this.Frame)
			{
				UIs = this._functions
			};
			this.DrawGraphs(graphics, (FunctionUi ui) => !ui.Selected && !ui.GripsOn);
			this.DrawGraphs(graphics, (FunctionUi ui) => !ui.Selected && ui.GripsOn);
			this.DrawGraphs(graphics, (FunctionUi ui) => ui.Selected);
			this.DrawFlourishes(graphics);
			this.DrawGripShapes(graphics);
			this.DrawScalarShapes(graphics);
			this.DrawSnapLabel(graphics);
			this.DrawLinkingWire(graphics);
			if (WindowSelectionEdge != null)
			{
				WindowSelectionEdge();
			}
		}

		/// <summary>
		/// Places the grid origin at content (0, 0) and sets its cell size from the pixel size of
		/// one content unit on each axis, combined into one square cell through Maths.Mid.
		/// </summary>
		private void DrawGrid(Context context)
		{
			OrthoGrid grid = OrthoGrid.Default;
			grid = grid.WithAxisColours(Colors.DimGray, Colors.DimGray);
			PointF cen = this.Frame.ToBoundary(new Point2d(0.0, 0.0));
			PointF size = this.Frame.ToBoundary(new Point2d(1.0, 1.0));
			float unit = Maths.Mid(new float[]
			{
				Math.Abs(size.X - cen.X),
				Math.Abs(size.Y - cen.Y)
			});
			grid.Setup(this.Frame.Boundary, cen, new SizeF(unit, unit));
			grid.Draw(context, GridElements.All);
		}

		/// <summary>
		/// Hints are drawn before the graph, so the graph lies over its own hints.
		/// </summary>
		private void DrawGraphs(FunctionGraphics graphics, Func<FunctionUi, bool> filter)
		{
			foreach (FunctionUi ui in this._functions)
			{
				if (filter(ui))
				{
					ui.SetupDrawing(graphics, true);
					if (ui.GripsOn)
					{
						ui.DrawHints(graphics);
					}
					ui.DrawGraph(graphics);
				}
			}
		}

		private void DrawFlourishes(FunctionGraphics graphics)
		{
			foreach (FunctionUi ui in this._functions)
			{
				if (ui.GripsOn)
				{
					ui.DrawGripFlourishes(graphics);
				}
			}
		}

		private void DrawGripShapes(FunctionGraphics graphics)
		{
			foreach (FunctionUi ui in this._functions)
			{
				if (ui.GripsOn)
				{
					ui.DrawGripShapes(graphics);
				}
			}
		}

		private void DrawScalarShapes(FunctionGraphics graphics)
		{
			foreach (FunctionUi ui in this._functions)
			{
				if (ui.GripsOn)
				{
					ui.DrawScalarShapes(graphics);
				}
			}
		}

		/// <summary>
		/// Shown only while dragging and only when the last snap produced a description, raised 4
		/// pixels above the snapped point.
		/// </summary>
		private void DrawSnapLabel(FunctionGraphics graphics)
		{
			if (this._mode != FunctionEditorBase.Mode.Dragging)
			{
				return;
			}
			string text = this._snapText;
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			PointF p = this.Frame.ToBoundary(this._snapPoint);
			p.Y -= 4f;
			graphics.Context.Graphics.DrawBalloonLabel(p, text, null, new Shade(Colors.White), null, 1f);
		}

		/// <summary>
		/// The wire starts at the centre of the pressed scalar's link area. Without a target graph
		/// it goes to the pointer in dim grey; with one it ends on the graph's projection of the
		/// pointer, searched within 30 pixels on the X scale, in that graph's colour.
		/// </summary>
		private void DrawLinkingWire(FunctionGraphics graphics)
		{
			if (this._mode != FunctionEditorBase.Mode.Linking)
			{
				return;
			}
			Eto.Drawing.Point centre = ((ScalarArgument)this._elementUnderMouseDown.Item2).Layout.LinkBounds.Center;
			PointF boundary = this._elementUnderMouseMove.Item2;
			if (this._elementUnderMouseMove.Item1 == null)
			{
				graphics.DrawReferentWire(centre, boundary, Colors.DimGray, true);
				return;
			}
			Point2d projection = this._elementUnderMouseMove.Item1.EstimateProjection(this.Frame.ToContent(boundary), this.Frame.X.UnitsPerPixel * 30.0);
			boundary = this.Frame.ToBoundary(projection);
			graphics.DrawReferentWire(centre, boundary, this._elementUnderMouseMove.Item1.Colour, false);
		}

		/// <summary>
		/// Frame and pointer captured by NavigateStart; pan and zoom always start from this pair.
		/// </summary>
		private ValueTuple<FrameF, PointF> _nav;

		private static readonly Color[] _openPalette = new Color[]
		{
			OpenColor.Red8,
			OpenColor.Pink8,
			OpenColor.Grape8,
			OpenColor.Violet8,
			OpenColor.Indigo8,
			OpenColor.Blue8,
			OpenColor.Cyan8,
			OpenColor.Teal8,
			OpenColor.Green8,
			OpenColor.Lime8,
			OpenColor.Yellow9,
			OpenColor.Orange8
		};

		/// <summary>
		/// Draw order and hit-test priority both follow this list: later functions are drawn over
		/// earlier ones and are hit first.
		/// </summary>
		private readonly List<FunctionUi> _functions = new List<FunctionUi>();

		private FunctionEditorBase.Mode _mode;

		/// <summary>
		/// Press position in content coordinates; drags measure their offset from here and new
		/// grips are inserted near it.
		/// </summary>
		private Point2d _pointAtMouseDown;

		/// <summary>
		/// Function and argument under the press; the argument is null when only a graph was hit.
		/// </summary>
		private ValueTuple<FunctionUi, Argument> _elementUnderMouseDown;

		/// <summary>
		/// Candidate link target and current pointer position while linking.
		/// </summary>
		private ValueTuple<FunctionUi, PointF> _elementUnderMouseMove;

		private bool _snapToGrid;

		private bool _snapToGrip;

		/// <summary>
		/// Last snapped drag position and its description, written during drags and read by
		/// DrawSnapLabel.
		/// </summary>
		private Point2d _snapPoint;

		private string _snapText;

		/// <summary>
		/// Each gesture has an armed state set on press and an active state entered on the first
		/// move with a button held.
		/// </summary>
		private enum Mode
		{
			None,
			AboutToPan,
			Panning,
			AboutToZoom,
			Zooming,
			AboutToDrag,
			Dragging,
			AboutToLink,
			Linking,
			AboutToScroll,
			Scrolling
		}

		/// <summary>
		/// Carries the function and the content-space point for an Insert Grip menu command.
		/// </summary>
		private struct InsertData
		{
			public InsertData(FunctionUi ui, Point2d xy)
			{
				this.Ui = ui;
				this.Xy = xy;
			}

			public readonly FunctionUi Ui;

			public readonly Point2d Xy;
		}
	}
}
