/*
 * Supplies the canvas's mouse cursors, its right-click menus and its per-frame render timings.
 * Cursor images load lazily from embedded resources and are cached in static fields, and the
 * private CursorMode setter picks one of them for the control. UpdateCursorModeFromModifiers reads
 * the modifier keys. With Alt alone it hit-tests the document and passes the pick to
 * UpdateEditCursorModeFromPick, which asks an editable, unwired parameter for a value control and
 * caches it by instance id until TakeCachedValueControl hands it out or ClearValueControlCache
 * disposes it. BeginProfiling and EndProfiling bracket a frame and fold stopwatch times into
 * smoothed averages, while the Populate methods fill the wire menu and the empty-canvas menu with
 * its display, view and dependency groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.Canvas
{
  public sealed partial class Canvas : FlexControl
	{
		#region cursor

    /// <summary>
    /// Gets the cursor for question mode.
    /// </summary>
    public static Cursor CursorQuestion
    {
      // Builds the cursor on first read and stores it in _cursorQuestion, so later reads return
      // the same instance. If loading or conversion throws, the error is logged and the crosshair
      // is stored instead, so the failure is not retried on every read.
      get
      {
        Cursor cursor = _cursorQuestion;
        if (cursor is null)
        {
          try
          {
            Bitmap bmp = Bitmap.FromResource("Grasshopper.Resources.Icons.Cursors.QuestionCursor.png", typeof(Canvas).Assembly);
            cursor = bmp.ToCursor(32, new PointF(16, 10));
          }
          catch (Exception e)
          {
            Diagnostics.Logger.Add(e, "Canvas.CursorQuestion");
            cursor = Cursors.Crosshair;
          }

          _cursorQuestion = cursor;
        }

        return cursor;
      }
    }

    /// <summary>
    /// Gets the cursor for wire closeup views of parameter inlets.
    /// </summary>
    public static Cursor CursorWireIn
    {
      // Uses the same lazy caching as CursorQuestion but has no fallback. A loading failure
      // propagates to the caller, and because nothing is stored, the next read tries again.
      get
      {
        Cursor cursor = _cursorWireIn;
        if (cursor is null)
        {
          Bitmap bmp = Bitmap.FromResource("Grasshopper.Resources.Icons.Cursors.WireInCursor.png", typeof(Canvas).Assembly);
          cursor = bmp.ToCursor(32, new PointF(16, 16));
          _cursorWireIn = cursor;
        }

        return cursor;
      }
    }

    /// <summary>
    /// Gets the cursor for wire closeup views of parameter outlets.
    /// </summary>
    public static Cursor CursorWireOut
    {
      // Mirrors CursorWireIn for outlets. It loads a different image with the same size and point
      // arguments.
      get
      {
        Cursor cursor = _cursorWireOut;
        if (cursor is null)
        {
          Bitmap bmp = Bitmap.FromResource("Grasshopper.Resources.Icons.Cursors.WireOutCursor.png", typeof(Canvas).Assembly);
          cursor = bmp.ToCursor(32, new PointF(16, 16));
          _cursorWireOut = cursor;
        }

        return cursor;
      }
    }

    /// <summary>
    /// Gets the cursor for when the user is holding Alt but hasn’t hit a target yet.
    /// </summary>
    public static Cursor CursorEditArmed
    {
      // Built and cached like the other cursors. It passes the same point, (15, 10), as
      // CursorEditActive.
      get
      {
        Cursor cursor = _cursorEditArmed;
        if (cursor is null)
        {
          Bitmap bmp = Bitmap.FromResource("Grasshopper.Resources.Icons.Cursors.EditArmedCursor.png", typeof(Canvas).Assembly);
          cursor = bmp.ToCursor(32, new PointF(15, 10));
          _cursorEditArmed = cursor;
        }

        return cursor;
      }
    }

    /// <summary>
    /// Gets the cursor for when the user is using a control on the canvas.
    /// </summary>
    public static Cursor CursorEditActive
    {
      get
      {
        Cursor cursor = _cursorEditActive;
        if (cursor is null)
        {
          Bitmap bmp = Bitmap.FromResource("Grasshopper.Resources.Icons.Cursors.EditActiveCursor.png", typeof(Canvas).Assembly);
          cursor = bmp.ToCursor(32, new PointF(15, 10));
          _cursorEditActive = cursor;
        }

        return cursor;
      }
    }

    /// <summary>
    /// Holds the current pointer mode. The private setter also assigns the control's Cursor, so the
    /// mode and the visible cursor change together.
    /// </summary>
    public CursorMode CursorMode
    {
			get
			{
				return _cursorMode;
			}

			private set
			{
				// Returning early on repeated assignments of the same mode avoids reassigning
				// Cursor and flushing the value-control cache each time.
				if (_cursorMode == value)
					return;

				_cursorMode = value;

				// Cached value controls are kept only while the mode is EditArmed or EditActive.
				// Switching to any other mode disposes them and empties the cache.
				if (value != CursorMode.EditArmed && value != CursorMode.EditActive)
					ClearValueControlCache();

        // Modes without a dedicated case, including Normal, get the default cursor.
        switch (value)
        {
          case CursorMode.Question:
            Cursor = CursorQuestion;
            break;

          case CursorMode.EditArmed:
            Cursor = CursorEditArmed;
            break;

          case CursorMode.EditActive:
            Cursor = CursorEditActive;
            break;

          default:
            Cursor = Cursors.Default;
            break;
        }
      }
    }
		/// <summary>
		/// Derive cursor from pressed modifiers only (no target search).
		/// </summary>
		private void UpdateCursorModeFromModifiers(Keys modifiers, PointF location)
		{
			// The modifier set is compared for equality, not tested for a contained flag.
			// Shift+Alt gives Question, but Shift+Alt+Ctrl matches neither this test nor the Alt
			// test and falls to Normal.
			if (modifiers == (Keys.Shift | Keys.Alt))
			{
				CursorMode = CursorMode.Question;
				return;
			}

			if (modifiers == Keys.Alt)
			{
				// The pick probe runs only when entering Alt editing. While the mode is already
				// EditArmed or EditActive, this method changes nothing as the mouse moves.
				if (CursorMode != CursorMode.EditArmed && CursorMode != CursorMode.EditActive)
				{
					// Arming first means the cursor changes even when the pick finds nothing
					// editable. The refinement below may then promote the mode to EditActive.
					CursorMode = CursorMode.EditArmed;

					// Resolve the object under the mouse and see if it supports editing
					Doc.SelectionResult pick = Document.Objects.ResolvePick(location, true, true, true, true);
					UpdateEditCursorModeFromPick(pick);
				}
			}
			else
			{
				CursorMode = CursorMode.Normal;
			}
		}

		/// <summary>
		/// Refine the Alt cursor based on UI-only hit-test (non-mutating probe).
		/// Shows EditActive when an editable target under the mouse provides a value control.
		/// </summary>
		private void UpdateEditCursorModeFromPick(Doc.SelectionResult pick)
		{
			// An absent or non-editable target, as decided by FindEditableParameter, leaves the
			// mode armed without creating any control.
			AbstractParameter p = FindEditableParameter(pick);
			if (p is null)
			{
				// Alt is held but no editable target
				CursorMode = CursorMode.EditArmed;
				return;
			}

			// Pre-flight: ask parameter to provide a UI-only control
			global::Eto.Forms.Control ctrl;
			// The cache is keyed by InstanceId, so a parameter's CreateValueControl runs at most
			// once until the cache is cleared. A null result is stored too, so a parameter that
			// offered no control or threw is not asked again. For example, hovering the same
			// parameter twice creates one control and shows EditActive both times.
			if (!_editControlCache.TryGetValue(p.InstanceId, out ctrl))
			{
				// Exceptions from the parameter's factory are swallowed and treated the same as
				// returning no control, so the cursor probe never fails the mouse event.
				try { ctrl = p.CreateValueControl(); }
				catch { ctrl = null; }

				_editControlCache[p.InstanceId] = ctrl;
			}

			// The cursor becomes EditActive only if a real control exists; a cached null keeps it
			// armed.
			CursorMode = ctrl is not null ? CursorMode.EditActive : CursorMode.EditArmed;
		}

		/// <summary>
		/// Disposes every cached control, skipping the null entries recorded for parameters that
		/// offered none, then empties the map. Controls already removed by TakeCachedValueControl
		/// are not in the map, so they are not disposed here.
		/// </summary>
		private void ClearValueControlCache()
		{
			foreach (global::Eto.Forms.Control ctrl in _editControlCache.Values)
				ctrl?.Dispose();

			_editControlCache.Clear();
		}

		/// <summary>
		/// Transfers the cached control for param to the caller and removes it from the cache, so a
		/// later ClearValueControlCache will not dispose it. It returns null for a null param, an
		/// uncached param, or a cached null entry.
		/// </summary>
		private global::Eto.Forms.Control TakeCachedValueControl(AbstractParameter param)
		{
			if (param is null)
				return null;

			global::Eto.Forms.Control ctrl;
			if (!_editControlCache.TryGetValue(param.InstanceId, out ctrl))
				return null;

			_editControlCache.Remove(param.InstanceId);
			return ctrl;
		}

		/// <summary>
		/// Maps a pick to a parameter that can be edited by hand: an inlet pick or an object pick
		/// whose object is an AbstractParameter.
		/// </summary>
		private AbstractParameter FindEditableParameter(Doc.SelectionResult pick)
		{
			Document doc = Document;
			if (doc is null)
				return null;

			AbstractParameter param;
			// Inlet picks resolve through FindParameter with the inlet id, and object picks
			// resolve through Find with the object id. Any other pick kind, such as a wire or
			// empty canvas, yields null.
			switch (pick.Kind)
			{
				case Pick.Inlet:
					param = doc.Objects.FindParameter(pick.InletUnderPick) as AbstractParameter;
					break;

				case Pick.ForegroundObject:
				case Pick.BackgroundObject:
					param = doc.Objects.Find(pick.ObjectUnderPick) as AbstractParameter;
					break;

				default:
					return null;
			}
			if (param is null)
				return null;

			// only unbound Input params
			Parameters.Kind kind = param.Kind;
			// Only the Input and Floating kinds pass this test; any other kind returns null.
			if (kind != Parameters.Kind.Input && kind != Parameters.Kind.Floating)
				return null;

			// Even a single incoming wire disqualifies the parameter.
			if (param.Inputs.Count > 0)
				return null; // has wires → cannot edit

			return param;
		}

		#endregion

		#region [internal] profiling

    /// <summary>
    /// Starts a frame measurement. Every stopwatch is reset to zero, but only _fullRendering is
    /// started here; the stage stopwatches are left stopped at zero.
    /// </summary>
    private void BeginProfiling()
    {
      _fullRendering.Stop();
      _fullRendering.Reset();
      _fullRendering.Start();

      _gridRendering.Stop();
      _gridRendering.Reset();

      _wireRendering.Stop();
      _wireRendering.Reset();

      _textRendering.Stop();
      _textRendering.Reset();

      _iconRendering.Stop();
      _iconRendering.Reset();

      _capsRendering.Stop();
      _capsRendering.Reset();

      _layoutProcess.Stop();
      _layoutProcess.Reset();
    }

    /// <summary>
    /// Stops all stopwatches and folds each elapsed time into an exponential moving average that
    /// keeps 80% of the old value and takes 20% of the new one.
    /// </summary>
    private void EndProfiling()
    {
      _fullRendering.Stop();
      _gridRendering.Stop();
      _wireRendering.Stop();
      _textRendering.Stop();
      _iconRendering.Stop();
      _capsRendering.Stop();
      _layoutProcess.Stop();

      // Eh, this is rough, but we'll work with it?

      if (FullFrameDuration.Ticks == 0)
        FullFrameDuration = _fullRendering.Elapsed;
      else
        FullFrameDuration = TimeSpan.FromMilliseconds(0.8 * FullFrameDuration.TotalMilliseconds + 0.2 * _fullRendering.Elapsed.TotalMilliseconds);


      // A zero average means there is no sample yet, so the first frame seeds the average directly
      // instead of being blended with zero. For example, a previous average of 10 ms and a new
      // frame of 20 ms give 0.8·10 + 0.2·20 = 12 ms. A stage that measures exactly zero keeps
      // re-seeding.
      if (GridDuration.Ticks == 0)
        GridDuration = _gridRendering.Elapsed;
      else
        GridDuration = TimeSpan.FromMilliseconds(0.8 * GridDuration.TotalMilliseconds + 0.2 * _gridRendering.Elapsed.TotalMilliseconds);

      if (GridDuration.Ticks == 0)
        GridDuration = _gridRendering.Elapsed;
      else
        GridDuration = TimeSpan.FromMilliseconds(0.8 * GridDuration.TotalMilliseconds + 0.2 * _gridRendering.Elapsed.TotalMilliseconds);

      if (WireDuration.Ticks == 0)
        WireDuration = _wireRendering.Elapsed;
      else
        WireDuration = TimeSpan.FromMilliseconds(0.8 * WireDuration.TotalMilliseconds + 0.2 * _wireRendering.Elapsed.TotalMilliseconds);

      if (TextDuration.Ticks == 0)
        TextDuration = _textRendering.Elapsed;
      else
        TextDuration = TimeSpan.FromMilliseconds(0.8 * TextDuration.TotalMilliseconds + 0.2 * _textRendering.Elapsed.TotalMilliseconds);

      if (IconDuration.Ticks == 0)
        IconDuration = _iconRendering.Elapsed;
      else
        IconDuration = TimeSpan.FromMilliseconds(0.8 * IconDuration.TotalMilliseconds + 0.2 * _iconRendering.Elapsed.TotalMilliseconds);

      // ShapeDuration is fed from the _capsRendering stopwatch.
      if (ShapeDuration.Ticks == 0)
        ShapeDuration = _capsRendering.Elapsed;
      else
        ShapeDuration = TimeSpan.FromMilliseconds(0.8 * ShapeDuration.TotalMilliseconds + 0.2 * _capsRendering.Elapsed.TotalMilliseconds);

      if (LayoutDuration.Ticks == 0)
        LayoutDuration = _layoutProcess.Elapsed;
      else
        LayoutDuration = TimeSpan.FromMilliseconds(0.8 * LayoutDuration.TotalMilliseconds + 0.2 * _layoutProcess.Elapsed.TotalMilliseconds);
    }

    /// <summary>
    /// Gets the averaged duration of grid rendering.
    /// </summary>
    public TimeSpan GridDuration { get; private set; }

    /// <summary>
    /// Gets the averaged duration of wire rendering.
    /// </summary>
    public TimeSpan WireDuration { get; private set; }

    /// <summary>
    /// Gets the averaged duration of text rendering.
    /// </summary>
    public TimeSpan TextDuration { get; private set; }

    /// <summary>
    /// Gets the averaged duration of icon rendering.
    /// </summary>
    public TimeSpan IconDuration { get; private set; }

    /// <summary>
    /// Gets the averaged duration of shape rendering.
    /// </summary>
    public TimeSpan ShapeDuration { get; private set; }

    /// <summary>
    /// Gets the averaged duration of the layout process.
    /// </summary>
    public TimeSpan LayoutDuration { get; private set; }

    /// <summary>
    /// Gets the averaged duration of the full rendering pass.
    /// </summary>
    public TimeSpan FullFrameDuration { get; private set; }

    #endregion

		#region pointer actions

		/// <summary>
		/// Adds wire commands only when the right-click landed on a wire that has a non-empty entry
		/// in the wire repository. Any other pick, a missing document or a missing repository
		/// leaves the menu untouched.
		/// </summary>
		private void PopulateWireConnectionMenu(PopulateContextMenuEventArgs e, Doc.SelectionResult pick)
		{
			if (pick.Kind != Pick.Wire)
				return;

			Document doc = Document;
			if (doc is null)
				return;

			WireRepository wires = _wires;
			if (wires is null)
				return;

			WireRepository.WireData wire = wires[pick.WireUnderPick];
			if (wire.IsEmpty)
				return;

			// The location is captured once, so the insert commands below place new objects where
			// the menu was opened, not where the mouse is when an item is clicked.
			PointF location = pick.Point.Value;

			// The endpoint is resolved when the item is clicked, using the wire data captured
			// here. Both navigate items are disabled when panning is not allowed.
			e.Menu.AddItem(Cmd.Create("Navigate To Start", "Zoom in on the start of this wire.", (_, __) =>
			{
				RectangleF rect;
				if (ResolveStartingEndpoint(wire, out rect))
					Navigate(rect, (0.0f, Math.Max(1.0f, Projection.Zoom)), Animation.Duration.Normal);
			})).Enabled = AllowPan;

			e.Menu.AddItem(Cmd.Create("Navigate To End", "Zoom in on the end of this wire.", (_, __) =>
			{
				RectangleF rect;
				if (ResolveEndingEndpoint(wire, out rect))
					Navigate(rect, (0.0f, Math.Max(1.0f, Projection.Zoom)), Animation.Duration.Normal);

			})).Enabled = AllowPan;

			e.Menu.AddSeparator();

			e.Menu.AddItem(Cmd.Create("Inspect", "Inspect the data flowing through this wire.", (_, __) =>
			{
				Console.WriteLine("Inspect");
			}));

			e.Menu.AddSeparator();

			// The three insert commands act on the clicked wire's pair at the captured location
			// and require permission to make objects.
			e.Menu.AddItem(Cmd.Create("Insert Relay", "Insert a relay into the wire at this location.", (_, __) =>
			{
				doc.Methods.InsertRelay(wire.Pair, location);
			})).Enabled = AllowedActions.AllowMakeObject;

			e.Menu.AddItem(Cmd.Create("Insert Panel", "Insert a data panel into the wire at this location.", (_, __) =>
			{
				doc.Methods.InsertPanel(wire.Pair, location);
			})).Enabled = AllowedActions.AllowMakeObject;

			e.Menu.AddItem(Cmd.Create("Split Wire", "Insert a shout+listen pair into the wire at this location.", (_, __) =>
			{
				doc.Methods.InsertListenAndShout(wire.Pair, location);
			})).Enabled = AllowedActions.AllowMakeObject;

			// Cross Wires uses the two selected wires only when exactly two are selected.
			// Otherwise both ends stay default, whose source and target compare equal, and the
			// check below disables the item.
			WireEnds w0, w1;
			w0 = w1 = default;
			if (doc.Objects.SelectedWireCount == 2)
			{
				WireEnds[] w = doc.Objects.SelectedWires.ToArray();
				w0 = w[0];
				w1 = w[1];
			}

			MenuItem m_wireXO = e.Menu.AddItem(Cmd.Create("Cross Wires", "Cross the selected wires by swapping their end-points.", (_, __) =>
			{
				doc.Methods.WireCrossover(w0, w1);
			}));

			// The item stays enabled only when wire edits are allowed, the right-clicked wire is
			// one of the selection, neither wire loops to itself and the two share no source and
			// no target. For example, wires A→B and C→D pass, while A→B and A→D fail because they
			// share source A.
			if (!AllowedActions.AllowModifyWire)
				m_wireXO.Enabled = false;
			else if (!doc.Objects.IsWireSelected(wire.Pair))
				m_wireXO.Enabled = false;
			else if (w0.Source == w0.Target || w1.Source == w1.Target || w0.Source == w1.Source || w0.Target == w1.Target)
				m_wireXO.Enabled = false;
		}

		/// <summary>
		/// Gets the bounds of the wire's source parameter, or a small box at the start of a wire
		/// without a source.
		/// </summary>
		private static bool ResolveStartingEndpoint(WireRepository.WireData wire, out RectangleF rect)
		{
			// Prefers the bounds of the source parameter's attributes. A wire without a source
			// object falls back to a 20×20 box centred on the shape's start point. It returns
			// false when neither yields a non-empty rectangle, in which case the menu click does
			// nothing.
			rect = RectangleF.Empty;
			if (wire.Source?.Attributes is { } attributes)
				rect = attributes.Bounds;
			else if (wire.Shape is not null)
				rect = RectangleF.FromCenter(wire.Shape.Source, new SizeF(20, 20));
			return !rect.IsEmpty;
		}

		/// <summary>
		/// Gets the bounds of the wire's target parameter, or a small box at the end of a wire
		/// without a target.
		/// </summary>
		private static bool ResolveEndingEndpoint(WireRepository.WireData wire, out RectangleF rect)
		{
			// Mirrors ResolveStartingEndpoint, using the target parameter's bounds or the shape's
			// end point.
			rect = RectangleF.Empty;
			if (wire.Target?.Attributes is { } attributes)
				rect = attributes.Bounds;
			else if (wire.Shape is not null)
				rect = RectangleF.FromCenter(wire.Shape.Target, new SizeF(20, 20));
			return !rect.IsEmpty;
		}

		/// <summary>
		/// Builds the menu for a click on empty canvas. Object creation and search come first, then
		/// the display, view and dependency groups divided by separators, and last two items that
		/// run Rhino commands.
		/// </summary>
		private void PopulateCanvasMenu(Doc.Document doc, PopulateContextMenuEventArgs e)

		{
			e.Menu.AddItem(Cmd.Create("Create Object…", "Create a new object.", (_, __) =>
			{
				ShowInstantiationPopup(true, null);
			})).Enabled = AllowedActions.AllowMakeObject;

			e.Menu.AddItem(Cmd.Create("Find Objects…", "Find objects using custom filters.", (_, __) =>
			{
				ShowSearchPopup();
			}));

			e.Menu.AddSeparator();

			PopulateDisplayMenu(doc, e);

			e.Menu.AddSeparator();

			PopulateViewMenu(doc, e);

			e.Menu.AddSeparator();

			PopulateDependencyMenu(doc, e);

			e.Menu.AddSeparator();

			e.Menu.AddItem(Cmd.Create("Preferences…", "Show the Grasshopper preferences.", (_, __) =>
			{
				// RunMenuScript runs the text as a Rhino command, so this item and the next one
				// act only if those commands exist.
				Rhino.RhinoApp.RunMenuScript("G2Settings");
			}));

			e.Menu.AddItem(Cmd.Create("Documentation…", "Show the Grasshopper documentation browser.", (_, __) =>
			{
				Rhino.RhinoApp.RunMenuScript("GH2Docs");
			}));
		}

		private void PopulateDisplayMenu(Doc.Document doc, PopulateContextMenuEventArgs e)
		{
			MenuItem m_hide = e.Menu.AddItem(Cmd.Create("Hide Selected", "Hide the 3D display of all selected objects.", (_, __) =>
			{
				doc.Methods.HideSelected();
			}));

			MenuItem m_show = e.Menu.AddItem(Cmd.Create("Show Selected", "Show the 3D display of all selected objects. Note that individually hidden inputs or outputs remain hidden.", (_, __) =>
			{
				doc.Methods.ShowSelected();
			}));

			// Hide Selected and Show Selected act on the whole selection, so both are disabled
			// when nothing is selected.
			int selected = doc.Objects.SelectedCount;
			m_hide.Enabled = selected > 0;
			m_show.Enabled = selected > 0;

			SubMenuItem m_more = new()
			{
				Text = "Display Control",
				ToolTip = "Access the more exotic display modifiers.",
			};

			e.Menu.Items.Add(m_more);

			MenuItem itemHideInputs = m_more.Items.Add(Cmd.Create("Hide Inputs", "Hide the 3D display of the inputs of all selected components.", (_, __) =>
			{
				doc.Methods.HideSelectedInputs();
			}));

			MenuItem itemShowInputs = m_more.Items.Add(Cmd.Create("Show Inputs", "Hide the 3D display of the inputs of all selected components.", (_, __) =>
			{
				doc.Methods.ShowSelectedInputs();
			}));

			MenuItem itemHideOutputs = m_more.Items.Add(Cmd.Create("Hide Outputs", "Hide the 3D display of the outputs of all selected components.", (_, __) =>
			{
				doc.Methods.HideSelectedOutputs();
			}));

			MenuItem itemShowOutputs = m_more.Items.Add(Cmd.Create("Show Outputs", "Hide the 3D display of the outputs of all selected components.", (_, __) =>
			{
				doc.Methods.ShowSelectedOutputs();
			}));

			// Counts inputs and outputs across selected components only; selected standalone
			// parameters add nothing. For example, two components with 3 and 0 inputs total 3 and
			// enable Hide Inputs and Show Inputs, while a selection of loose parameters disables
			// all four items.
			int inputParameterCount = 0;
			int outputParameterCount = 0;
			foreach (IDocumentObject obj in doc.Objects.SelectedObjects)
			{
				if (obj is Components.Component comp)
				{
					inputParameterCount += comp.Parameters.InputCount;
					outputParameterCount += comp.Parameters.OutputCount;
				}
			}

			itemHideInputs.Enabled = inputParameterCount > 0;
			itemShowInputs.Enabled = inputParameterCount > 0;
			itemHideOutputs.Enabled = outputParameterCount > 0;
			itemShowOutputs.Enabled = outputParameterCount > 0;

			m_more.Items.AddSeparator();
			m_more.Items.Add(Cmd.Create("Clear Colour Override", "Clear the display colour overrides of all selected parameters.", (_, __) =>
			{
				// Passing a null colour removes the override instead of setting one.
				doc.Methods.SetColourOverrideSelected(null);
			}));

			// The swatch images come from one 1×1 bitmap whose pixel is set to each family's
			// colour as that item is added. Only items returned as ButtonMenuItem receive an
			// image.
			Bitmap bmp = new(1, 1, PixelFormat.Format32bppRgba);
			foreach ((OpenColor.Family family, Color colour) in DocumentObject.StandardColourOverrides)
			{
				if (m_more.Items.Add(Cmd.Create($"{family} Override", $"Assign {family} display colour overrides to all selected parameters.", (_, __) =>
				{
					// The deconstructed colour is a fresh variable on each iteration, so each
					// item's click applies its own colour.
					doc.Methods.SetColourOverrideSelected(colour);
				})) is ButtonMenuItem itemFamily)
				{
					bmp.SetPixel(0, 0, colour);
					itemFamily.Image = bmp;
				}
			}
		}

		private void PopulateViewMenu(Doc.Document doc, PopulateContextMenuEventArgs e)
		{
			e.Menu.AddItem(Cmd.Create("Zoom Extents", "Zoom to see all objects on the canvas.", (_, __) =>
			{
				if (doc is null)
					return;

				// The extents are adjusted by 20 on each side before navigating. Nothing is
				// selected or changed in the document.
				RectangleF extents = doc.Objects.AttributeBounds;
				extents = extents.AdjustSides(20);
				Navigate(extents, (0.01f, Math.Max(1.0f, Projection.Zoom)), Animation.Duration.Normal);
			}));

			e.Menu.AddItem(Cmd.Create("Zoom Selection", "Zoom to see all selected objects.", (_, __) =>
			{
				if (doc is null)
					return;

				// The union starts empty and is seeded with the first rectangle, so the zero-sized
				// rectangle at the origin is never pulled into the box.
				RectangleF selection = RectangleF.Empty;
				foreach (IAttributes attributes in doc.Objects.AllAttributes)
				{
					if (attributes.Owner.Selected)
					{
						if (selection.IsEmpty)
							selection = attributes.Bounds;
						else
							selection.Union(attributes.Bounds);
					}
				}

				// Each selected wire adds the bounds of its curve, rebuilt from the source outlet
				// to the target inlet. Wires whose ends lack parameter attributes are skipped.
				foreach (WireEnds wire in doc.Objects.SelectedWires)
				{
					IParameter src = doc.Objects.FindParameter(wire.Source);
					IParameter tgt = doc.Objects.FindParameter(wire.Target);
					IParameterAttributes ps = src.Attributes as IParameterAttributes;
					IParameterAttributes pt = tgt.Attributes as IParameterAttributes;
					if (ps is not null && pt is not null)
					{
						WireShape eks = WireShape.Create(ps.Outlet, pt.Inlet);

						if (selection.IsEmpty)
							selection = eks.Bounds;
						else
							selection.Union(eks.Bounds);
					}
				}

				selection = selection.AdjustSides(20);
				Navigate(selection, (0.01f, Math.Max(1.0f, Projection.Zoom)), Animation.Duration.Normal);
			}));

			SubMenuItem items = new()
			{
				Text = "Named Views",
			};

			items.Items.Add(Cmd.Create("Add From Projection…", "Create a named view based on the current canvas projection.", (_, __) =>
			{
				// The suggested name is the current time. This view stores the visible frame,
				// while Add From Selection stores the selected objects' instance ids; both use an
				// empty category.
				if (Rhino.UI.Dialogs.ShowEditBox("View Name", "Specify a new name.", DateTime.Now.ToLongTimeString(), false, out string viewName))
					doc.NamedViews.Add(new NamedView(string.Empty, viewName, VisibleFrame));
			}));

			items.Items.Add(Cmd.Create("Add From Selection…", "Create a named view based on the currently selected objects.", (_, __) =>
			{
				if (Rhino.UI.Dialogs.ShowEditBox("View Name", "Specify a new name.", DateTime.Now.ToLongTimeString(), false, out string viewName))
					doc.NamedViews.Add(new NamedView(string.Empty, viewName, doc.Objects.SelectedObjects.ToArray().Convert(o => o.InstanceId)));
			}))
			.Enabled = doc.Objects.SelectedCount > 0;

			if (doc is not null && doc.NamedViews.Count > 0)
			{
				items.Items.AddSeparator();

				// Views arrive in order, and a category label is added each time the category
				// changes, compared without regard to case. Because the tracker starts empty,
				// views with an empty category that come before any other get no heading.
				string category = string.Empty;
				foreach (NamedView view in doc.NamedViews.OrderedViews)
				{
					if (!string.Equals(category, view.Category, StringComparison.OrdinalIgnoreCase))
					{
						category = view.Category;
						items.Items.AddLabel(category);
					}

					// The captured view is resolved against the document when the item is clicked.
					// If it cannot be resolved, nothing happens.
					items.Items.Add(Cmd.Create(view.Name, $"Restore the '{view.Name}' named view.", delegate
					{
						if (view.ResolveRectangle(doc, out RectangleF rect))
							Navigate(rect, (0.001f, LayoutMargin), Animation.Duration.Normal);
					}));
				}
			}

			e.Menu.Items.Add(items);
		}

		private void PopulateDependencyMenu(Doc.Document doc, PopulateContextMenuEventArgs e)
		{
			// The mouse location is mapped from control to content coordinates when the menu is
			// built, so the new dependency is placed at the clicked spot in canvas space.
			PointF location = Map(e.MouseEvent.Location, CoordinateSystem.Control, CoordinateSystem.Content);

			e.Menu.AddItem(Cmd.Create("Add Dependency…", "Add a new dependency to another file.", delegate
			{
				doc?.Methods.AddDependency(location);
			}))
			.Enabled = AllowedActions.AllowMakeObject;

			SubMenuItem items = new()
			{
				Text = "Dependencies",
			};

			bool anyDependencies = false;
			// Lists only active Listen objects that have a current dependency. Each gets one item
			// named by its display name, and the tooltip shows the dependency's file name without
			// its folder.
			if (doc is not null)
			{
				foreach (IDocumentObject obj in doc.Objects.ActiveObjects)
				{
					if (obj is Parameters.Special.Listen listen)
					{
						if (listen.CurrentDependency is not null)
						{
							string name = listen.DisplayName;
							string file = System.IO.Path.GetFileName(listen.CurrentDependencyPath);

							// The padded bounds are captured now. Clicking the item deselects
							// everything, selects only this listener and navigates to it.
							RectangleF bounds = listen.Attributes.Bounds.AdjustSides(20);

							anyDependencies = true;
							items.Items.Add(Cmd.Create(name, $"Navigate to '{name}' which depends on '{file}'.", (_, __) =>
							{
								doc?.Methods.DeselectAll();
								obj.Selection = Doc.ObjectSelection.Selected;
								Navigate(bounds, (1.0f, Math.Max(Projection.Zoom, 2.0f)), Animation.Duration.Normal);
							}))
							.Enabled = AllowPan;
						}
					}
				}
			}

			// With no dependencies the submenu shows a placeholder label, and the Dependency Graph
			// item below is disabled as well.
			if (!anyDependencies)
			{
				items.Items.AddLabel("No Dependencies", "This document contains no file dependencies.");
			}

			e.Menu.Items.Add(items);

			e.Menu.AddItem(Cmd.Create("Dependency Graph…", "Show a graph of the document dependencies.", delegate
			{
				doc?.Methods.ShowDependencyGraph();
			}))
			.Enabled = anyDependencies;
		}
		#endregion
	}
}
