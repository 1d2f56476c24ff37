/*
 * Renders the canvas, both on screen and into bitmaps. DrawHandler runs on every paint. It
 * advances the zoom animations and folds the resulting fades into a copy of the skin. It then
 * paints in a fixed back-to-front order: background, selection fill, layout, groups, wires,
 * objects, hints, message icons and overlays. LayoutAttributes rebuilds the shared
 * _visibleAttributes list, which DrawWires, DrawObjects and DrawObjectValidation read afterwards,
 * so layout must run before them. DrawToBitmap repeats the same layering offscreen with
 * all-or-nothing fades. The Before/After events let other code add to each layer or replace the
 * background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.SpecialObjects;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Newtonsoft.Json;
using Rhino;

namespace Grasshopper2.UI.Canvas
{
	public sealed partial class Canvas : FlexControl
	{
		/// <summary>
		/// Holds this canvas only while DrawHandler runs and is reset to null in its finally block,
		/// so code called during painting can tell which canvas is drawing; DrawToBitmap does not
		/// set it.
		/// </summary>
		public static Canvas? CurrentlyDrawingCanvas { get; private set; } = null;

		/// <summary>
		/// A handler may set DefaultOverridden to skip the built-in grid and sandbox;
		/// AfterPaintBackground is raised either way.
		/// </summary>
		public event EventHandler<CanvasBackgroundPaintEventArgs>? BeforePaintBackground;
		public event EventHandler<CanvasPaintEventArgs>? AfterPaintBackground;
		public event EventHandler<CanvasPaintEventArgs>? BeforePaintGroups;
		public event EventHandler<CanvasPaintEventArgs>? AfterPaintGroups;
		public event EventHandler<CanvasPaintEventArgs>? BeforePaintWires;
		public event EventHandler<CanvasPaintEventArgs>? AfterPaintWires;
		/// <summary>
		/// The object events are raised only for interactive painting, never during DrawToBitmap.
		/// </summary>
		public event EventHandler<CanvasPaintEventArgs>? BeforePaintObjects;
		public event EventHandler<CanvasPaintEventArgs>? AfterPaintObjects;

		/// <summary>
		/// When true, DrawHandler paints the DrawDebug overlay on top of everything else.
		/// </summary>
		private bool ShowDebugOverlay { get; set; }

		#region Drawing...

		/// <summary>
		/// Create a bitmap view of the contents of this canvas using the current view.
		/// </summary>
		public Bitmap DrawToBitmap()
		{
			// Passes an empty region further down, which means the current VisibleFrame is
			// rendered at thumbnail size with every optional layer enabled.
			return DrawToBitmap(ThumbnailWidth, ThumbnailHeight, true, true, true);
		}
		
		
		///<summary>Create a bitmap view of the contents of this canvas.</summary>
		public Bitmap DrawToBitmap(int width, int height, bool drawBackground, bool drawWires, bool drawMessages)
		{
			return DrawToBitmap(RectangleF.Empty, width, height, drawBackground, drawWires, drawMessages);
		}

		///<summary>Create a bitmap view of the contents of this canvas.</summary>
		public Bitmap DrawToBitmap(RectangleF region, int width, int height, bool drawBackground, bool drawWires, bool drawMessages)
		{
			// An empty region means whatever the control currently shows; otherwise the given
			// canvas rectangle is rendered.
			RectangleF canvasFrame = region.IsEmpty ? VisibleFrame : region;

			var rs = new Bitmap(width, height, PixelFormat.Format32bppRgba);
			using (var ctx = new ControlGraphics(rs, region))
			{
				var skin = Skin;

				try
				{
					// The zoom is the factor that fits the region into the bitmap while keeping
					// its aspect, e.g. a 400x200 region into a 200x200 bitmap gives min(0.5, 1.0)
					// = 0.5; each fade is then fully on or off depending on whether that zoom
					// reaches its threshold, instead of being animated as on screen.
					float zoomLevel = region.IsEmpty ? 1.0f : Math.Min(width / region.Width, height / region.Height);
					float wireFade = zoomLevel >= ZuiWireDetailingThreshold ? 1.0f : 0.0f;
					float parmFade = zoomLevel >= ZuiVariableParameterThreshold ? 1.0f : 0.0f;
					skin = skin.WithFades(new Fades(wireFade, wireFade, wireFade, 1.0f, wireFade, parmFade));
					if (skin.Fades.Form < 1.0f)
					{
						skin.WithShape(skin.Shape.WithCorners(skin.Shape.Corners * skin.Fades.Form));
					}

					//Render background
					if (drawBackground) ctx.Control.Clear(skin.Canvas.Background);
					else ctx.Control.Clear(new Color(1.0f, 1.0f, 1.0f, 0.0f));

					//Render objects
					LayoutAttributes(skin, canvasFrame.AdjustSides(LayoutMargin));
					// Same layer order as the interactive path, but DrawObjects runs
					// non-interactively, so navigation overlays, scroll bars, snap feedback and
					// the object events are left out.
					DrawGroups(skin, ctx);
					if (drawWires) DrawWires(skin, ctx, canvasFrame);
					DrawObjects(skin, ctx, false);
					if (drawMessages) DrawMessageIcons(skin, ctx);
				}
				catch (Exception e)
				{
					// Any exception is logged and echoed to the Rhino command line, and null is
					// returned instead of a partly drawn bitmap, so callers must handle a null
					// result.
					Diagnostics.Logger.Add(e, "Canvas.DrawToBitmap()");
					RhinoApp.WriteLine("Error in canvas painting: " + e.Message);
					return default;
				}
			}

			return rs;
		}

		/// <summary>
		/// Builds an image where each pixel shows what ResolvePick reports at the matching canvas
		/// point: white for nothing, black for inlets and outlets, a colour keyed on instance id
		/// for groups and other objects, and a hash-keyed colour for wires. It costs one pick
		/// resolution per pixel.
		/// </summary>
		public Bitmap DrawPickMap()
		{
			const int scale = 1;
			// The bitmap is sized in physical pixels, the control's logical size times the pixel
			// scale of the screen it is on, e.g. 800x600 on a 2x screen gives 1600x1200.
			float dpi = (float)global::Eto.Forms.Screen.FromRectangle(Map(Bounds, CoordinateSystem.Control, CoordinateSystem.Screen)).LogicalPixelSize;
			var bitmap = new Bitmap((int)(Width * dpi * scale), (int)(Height * dpi * scale), PixelFormat.Format32bppRgba);

			using var bmpData = bitmap.Lock();
			// Opaque white is the result for Pick.None pixels, since that case skips writing.
			bmpData.ClearRectangle(new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Color(1.0f, 1.0f, 1.0f, 1.0f));

			var colour = Colors.Black;

			var warn = new OpenPalette(OpenColor.Family.Yellow, OpenColor.Family.Orange, OpenColor.Family.Red);
			var rel = new OpenPalette(OpenColor.Family.Teal, OpenColor.Family.Cyan);
			var obj = new OpenPalette(OpenColor.Family.Blue, OpenColor.Family.Grape, OpenColor.Family.Violet, OpenColor.Family.Pink);

			var frame = VisibleFrame;
			for (int x = 0; x < bitmap.Width; x++)
				for (int y = 0; y < bitmap.Height; y++)
				{
					// Pixel positions are normalised to 0..1 and mapped onto VisibleFrame, so the
					// whole visible canvas is sampled whatever the bitmap resolution.
					float tx = (float)x / bitmap.Width;
					float ty = (float)y / bitmap.Height;

					var samplePoint = frame.PointAt(tx, ty);
					var selection = ResolvePick(samplePoint, true, true, true, true, false);

					switch (selection.Kind)
					{
						case Pick.None:
							continue;
						case Pick.Inlet:
						case Pick.Outlet:
							bmpData.SetPixel(x, y, colour);
							break;
						case Pick.BackgroundObject:
						case Pick.ForegroundObject:
							var picked = Document?.Objects.Find(selection.ObjectUnderPick);
							if (picked is GroupObject go)
								bmpData.SetPixel(x, y, rel.Colour(go.InstanceId));
							else
								bmpData.SetPixel(x, y, obj.Colour(picked.InstanceId));
							break;
						case Pick.Wire:
							// Wires carry no instance id here, so the hash of their string form
							// chooses the palette colour.
							bmpData.SetPixel(x, y, warn.Colour(selection.WireUnderPick.ToString().GetHashCode()));
							break;
					}
				}

			return bitmap;
		}

		private void DrawHandler(object? sender, ControlDrawEventArgs e)
		{
			CurrentlyDrawingCanvas = this;

			// Reset to false at the start of every paint pass.
			RedrawOnMouseMove = false;

			//Pushes the new animation if it exists
			e.Control.Animate(_darkModeUx);
			// Both dark-mode animations are registered with the drawing context before any layer
			// is painted.
			e.Control.Animate(_darkIconUx);

			//this is the skin we use through the draw process.
			var skin = Skin;

			try
			{
				// Profiling started here is always stopped in the finally block, even when
				// painting throws.
				BeginProfiling();
				// Zoom animations are updated and advanced before the fades are built, so
				// CreateZuiFades sees this frame's zoom state.
				UpdateZuiAnimations();
				AdvanceZuiAnimations(e.Graphics);

				//Update skin fade-levels according to zooming factors
				skin = skin.WithFades(CreateZuiFades());
				if (skin.Fades.Form < 1.0f)
				{
					skin.WithShape(skin.Shape.WithCorners(skin.Shape.Corners * skin.Fades.Form));
				}

				//Render
				DrawBackground(skin, e.Graphics);
				DrawWindowSelectionFill();
				// Must come before groups, wires and objects because it rebuilds
				// _visibleAttributes, which those layers read; the frame is adjusted by
				// LayoutMargin before testing visibility.
				LayoutAttributes(skin, VisibleFrame.AdjustSides(LayoutMargin));
				DrawGroups(skin, e.Graphics);
				DrawWires(skin, e.Graphics, VisibleFrame);
				DrawObjects(skin, e.Graphics, true);
				DrawHint(e.Graphics);
				DrawMessageIcons(skin, e.Graphics);
				DrawWindowSelectionEdge();
				DrawWindowSelectionLabel(e.Graphics);
				DrawDragDropImage(e.Graphics);
				DrawDarkModeAnimation(skin, e.Graphics);
				DrawOnlySelectedTag(skin, e.Graphics);

				var tiles = Tiles;
				// A tile set is created the first time an empty document is painted with
				// ShowTilesWhenEmpty on; once stored in Tiles it is drawn on later passes too.
				if (tiles is null && ShowTilesWhenEmpty && Document.IsEmpty)
				{
					tiles = new TileSet(this);
					Tiles = tiles;
				}
				tiles?.Draw(e.Graphics.ControlContext);
				Tabs?.Draw(e.Graphics.ControlContext, skin);

				if (ShowDebugOverlay)
				{
					DrawDebug(e.Graphics);
				}
				if (Settings.CanvasFrameDiagnostics)
				{
					DrawFrameDiagnostics(e.Graphics);
				}
			}
			catch (Exception ex)
			{
				// The rest of the pass is abandoned, but the finally block still ends profiling
				// and clears CurrentlyDrawingCanvas.
				Diagnostics.Logger.Add(ex, "Canvas.DrawHandler()");
				RhinoApp.WriteLine("Error in canvas painting: " + ex.Message);
				return;
			}
			finally
			{
				EndProfiling();
				CurrentlyDrawingCanvas = null;
			}
		}

		private void UpdateTabs()
		{
			// Tabs exist only when MultiFileUi equals 2; an existing FileTabs instance is reused
			// rather than rebuilt, otherwise tabs are dropped, and the control repaints in both
			// cases.
			if (Settings.MultiFileUi.Value == 2)
			{
				Tabs ??= new FileTabs(this);
			}
			else
			{
				Tabs = null;
			}

			this.InvalidateSafe();
		}

		private void DrawBackground(Skin skin, ControlGraphics graphics)
		{
			// The event arguments are only allocated when a handler is attached.
			if (BeforePaintBackground is not null)
			{
				var e = new CanvasBackgroundPaintEventArgs(this, graphics, skin);
				BeforePaintBackground(this, e);
				if (e.DefaultOverridden)
				{
					AfterPaintBackground?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
					return;
				}
			}
			_gridRendering.Start();

			// Grid painting is timed on its own by _gridRendering.
			skin.Canvas.DrawCanvas(graphics.Content, Projection, VisibleFrame, 1f, 1f);
			_gridRendering.Stop();

			DrawSandBox(graphics.ControlContext, skin.Canvas);
			AfterPaintBackground?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
		}


		/// <summary>
		/// Paints three wavy filled bands rising from the bottom edge as the sandbox animation
		/// level goes from 0 to 1; nothing is drawn at level 0 or below. For example l2 = Height +
		/// 200 - 220*level sits 200 below the bottom at level 0 and 20 above it at level 1.
		/// </summary>
		private void DrawSandBox(Context context, CanvasSkin skin)
		{
			var level = context.Animate(_sandBoxUx);

			if (level <= 0.0f) return;

			float l1 = Height + (LayoutMargin - level * 130.0f);
			float l2 = Height + (200.0f - level * 220.0f);
			float l3 = Height + (300.0f - level * 310.0f);

			// Each band's noise offset follows the canvas origin at a different rate, so the bands
			// shift at different speeds as the view pans; the constant terms move each band to a
			// different part of the noise.
			float of1 = 0.0008f * -Projection.Origin.X;
			float of2 = 0.003f * -Projection.Origin.X + 34.0f;
			float of3 = 0.008f * -Projection.Origin.X - 159.0f;

			int start = -2;
			int end = Width + 2;

			var points = new List<PointF>(end - start);

			void NextSandBoxLayer(float elevation, float offset, float wavelength, float amplitude, Color colour)
			{
				points.Clear();
				// Samples every second pixel from -2 to Width+2 so the wave covers both edges; the
				// two extra points at elevation + 2*amplitude close the polygon below the wave.
				for (int x = start; x <= end; x += 2)
				{
					var X = (float)(x / wavelength + offset);
					var Y = (float)SimplexNoise.Generate(X);
					Y = elevation + amplitude * Y;
					points.Add(new PointF(x, Y));
				}
				points.Add(new PointF(points.Last().X, elevation + 2 * amplitude));
				points.Add(new PointF(points.First().X, elevation + 2 * amplitude));
				context.Graphics.FillPolygon(colour, points.ToArray());
			}

			NextSandBoxLayer(l1, of1, 130, 32, Color.FromRgb(0xea9a1b));
			NextSandBoxLayer(l2, of2, 80, 16, Color.FromRgb(0xf2b446));
			NextSandBoxLayer(l3, of3, 50, 8, Color.FromRgb(0xf7cb66));
		}

		/// <summary>
		/// Lays out every object. Objects above wires are kept in _visibleAttributes when their
		/// pivot lies in the frame or their bounds intersect it; objects below wires are laid out
		/// but never added to the list.
		/// </summary>
		private void LayoutAttributes(Skin skin, RectangleF frame)
		{
			_visibleAttributes.Clear();

			if (Document is null) return;

			foreach (var attribute in Document.Objects.ObjectsAboveWires(false))
			{
				var att = attribute.Attributes;
				att.Layout(skin.Shape);

				if (!frame.Contains(att.Pivot, 0.0f) && !frame.Intersects(att.Bounds)) continue;
				_visibleAttributes.Add(att);
			}

			//save timestamp here
			long timestamp = ((IFlexControl)this).DrawStartTime.Ticks;
			foreach (var attribute in Document.Objects.ObjectsBelowWires(true))
			{
				var att = attribute.Attributes;

				//hack. Groups need the timestamp to which of their contents to shift when dragged
				if (att is GroupAttributes ga)
				{
					ga.Layout(skin.Shape, timestamp);
				}
				else
				{
					att.Layout(skin.Shape);
				}
			}
		}

		private void DrawWires(Skin skin, ControlGraphics graphics, RectangleF frame)
		{
			var doc = Document;

			BeforePaintWires?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));

			if (doc is not null)
			{
				// Timer causal wires are drawn before the ordinary wires, so ordinary wires paint
				// over them.
				foreach (var t in doc.Objects.ForwardsOfT<TimerObject>())
				{
					if (t.Attributes is TimerAttributes ta)
						ta.DrawCausalWires(graphics, skin);
				}
			}

			_wireRendering.Start();

			//Make a wire repo
			if (_wires == null || _wires.Document != doc)
				_wires = new WireRepository(doc);

			//Render wire repo
			_wires?.DrawWires(graphics.ContentContext, skin, frame, frame.AdjustSides(LayoutMargin), _visibleAttributes);
			_wireRendering.Stop();

			AfterPaintWires?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
		}

		private void DrawGroups(Skin skin, ControlGraphics graphics)
		{
			BeforePaintGroups?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));

			// Every group is drawn, not only those in the visible frame.
			foreach (var group in Document.Objects.Groups)
			{
				group.Attributes.Draw(graphics.ContentContext, skin);
			}

			AfterPaintGroups?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
		}

		private void DrawObjects(Skin skin, ControlGraphics graphics, bool interactive)
		{
			if (interactive)
			{
				BeforePaintObjects?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
			}

			DrawObjectValidation(skin, graphics.ContentContext);

			// Label scale is the label animation times the form fade, e.g. 0.8 * 0.5 = 0.4; at
			// 0.01 or below it snaps to 0 and the per-object label animations are cleared.
			float scale = this.Animate(_zuiLabels);
			scale *= skin.Fades.Form;
			if (scale <= 0.01f)
			{
				_identifierAnimation.Clear();   //Let's clear when they're invisible.
				scale = 0.0f;
			}

			//Important settings
			var includeName = Settings.CanvasLabelName;
			var includePlugin = Settings.CanvasLabelPlugin;
			var includeProfiler = Settings.CanvasLabelProfiler;
			var slowObjectsOnly = Settings.CanvasLabelSlowOnly;

			foreach (var att in _visibleAttributes)
			{
				// Each visible attribute is laid out again, then its label is drawn before the
				// object itself.
				att.Layout(skin.Shape);
				DrawObjectLabel(skin, graphics, att, scale, includeName, includePlugin, includeProfiler, slowObjectsOnly);
				att.Draw(graphics.ContentContext, skin);
			}
			// Bitmap rendering stops here.
			if (!interactive) return;

			DrawObjectNavigation(skin, graphics);
			DrawObjectScrollBars(skin, graphics.ContentContext);
			DrawSnappingFeedback(graphics.ContentContext);
			AfterPaintObjects?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
		}

		private void DrawObjectLabel(Skin skin, ControlGraphics graphics, IAttributes att, float scale, bool includeName, bool includePlugin, bool includeProfiler, bool slowObjectsOnly)
		{
			if (scale <= 0.01f) return;

			//Certain attribute types should not have this treatment.
			if (att is PinAttributes pa && pa.StackShape is not PinStackShape.None) return;

			var frame = att.Bounds;
			// The per-object label animation heads to its final state only when the object is
			// wholly inside the visible frame, and back to its initial state otherwise.
			if (VisibleFrame.Contains(frame))
				_identifierAnimation.MoveToFinal(att.Owner.InstanceId);
			else
				_identifierAnimation.MoveToInitial(att.Owner.InstanceId);

			scale *= _identifierAnimation.Animate(att.Owner.InstanceId, graphics);
			if (scale < 0.01f) return;

			Font sans = StandardFonts.Sans(FontSize.Small, FontStyle.Italic);

			// Nothing is drawn when no label line was produced.
			if (!ObjectLabelText(att.Owner, includeName, includePlugin, includeProfiler, slowObjectsOnly, out string line1, out string line2, out string line3)) return;
			TextBalloonF balloon;

			// The balloon is 5% wider than the object, e.g. 105 for a 100-wide object; above the
			// object it is anchored just over the top edge with the lines in reverse order,
			// otherwise just under the bottom edge in normal order.
			var w = 1.05f * frame.Width;
			_textRendering.Start();
			if (Settings.CanvasLabelAbove)
				balloon = TextBalloonF.Create(sans, frame.MiddleTop.Move(0.0f, 1.0f), 1, w, line3, line2, line1);
			else
				balloon = TextBalloonF.Create(sans, frame.MiddleBottom.Move(0.0f, -1.0f), 0, w, line1, line2, line3);
			var shade = skin.Shades[att.Owner];
			// Colours are shifted one role along: the text takes the apex colour, the apex takes
			// the edge colour, and the edge becomes transparent.
			shade = shade.WithText(shade.Apex).WithApex(shade.Edge).WithEdge(Colors.Transparent);
			balloon.Draw(graphics.Content, shade, (float)Math.Round(scale, 3));
			balloon.Dispose();
			_textRendering.Stop();
		}

		/// <summary>
		/// Returns true when at least one requested line was produced; lines not requested come
		/// back as null. A missing plugin falls back to the placeholder's original plugin name or
		/// "unknown plugin". Completed durations format as: negative gives "??? ms", over 60 s
		/// gives minutes (90 s gives "1.5 min"), from 1 s up gives whole seconds rounded up (2.3 s
		/// gives "3 s", exactly 60 s gives "60 s"), otherwise the millisecond component (0.25 s
		/// gives "250 ms").
		/// </summary>
		private bool ObjectLabelText(IDocumentObject obj, bool includeName, bool includePlugin, bool includeProfiler, bool slowObjectsOnly, out string name, out string plugin, out string profiler)
		{
			bool validText = false;

			//IName
			if (includeName)
			{
				name = obj.Nomen.Name;
				validText = true;
			}
			else
				name = null!;
			
			//Plugin-of-origin
			if (includePlugin)
			{
				plugin = PluginServer.FindPluginForObject(obj)?.Name;
				if (plugin is null)
				{
					if (obj is IPlaceholder placeholder)
						plugin = placeholder.OriginalPluginName;
					else
						plugin = "unknown plugin";
				}
				validText = true;
			}
			else
				plugin = null!;

			//Profiler data
			if (includeProfiler && obj.Phase != Phase.Irrelevant)
			{
				switch (obj.Phase)
				{
					case Phase.Completed:
						TimeSpan duration = obj.State.Data.Duration;
						// With slowObjectsOnly, runs of 5 ms or less produce no profiler line and
						// do not make the result true.
						if (slowObjectsOnly && duration.TotalMilliseconds <= 5.0)
							profiler = null!;
						else
						{
							if (duration.Ticks < 0)
							{
								profiler = $"??? ms";
								validText = true;
							}
							else if (duration.TotalSeconds > 60.0)
							{
								profiler = $"{duration.TotalMinutes:0.0} min";
								validText = true;
							}
							else if (duration.TotalSeconds >= 1.0)
							{
								profiler = $"{Math.Ceiling(duration.TotalSeconds)} s";
								validText = true;
							}
							else
							{
								profiler = $"{duration.Milliseconds} ms";
								validText = true;
							}
						}
						break;
					case Phase.Faulted:
						profiler = "Faulted";
						validText = true;
						break;
					case Phase.Cancelled:
						profiler = "Aborted";
						validText = true;
						break;
					default:
						profiler = $"{obj.ProgressPercentage}%";
						validText = true;
						break;
				}
			}
			else
				profiler = null!;

			return validText;
		}

		/// <summary>
		/// For each visible component, draws one pulsing circle at its first input whose hash the
		/// latest solution reports as invalid, and records it in _validationCircles. The radius is
		/// 6 plus the distance from centre to corner, e.g. 100x60 bounds give about 64.3, and the
		/// sine term moves it by up to 1 either way over time.
		/// </summary>
		private void DrawObjectValidation(Skin skin, Context context)
		{
			_validationCircles.Clear();
			var solution = Document.Solution.State.MostRecentlyCompleted;
			if (solution is null) return;
			bool repaint = false;

			if (solution.InvalidParameters > 0)
			{
				float dot = (float)Math.Sin(Math.PI * 2.0 * DateTime.UtcNow.SecondFactor());
				var jump = 3.0f;

				using var pen = new Pen(skin.Messaging.Error, 2.0f * jump);

				foreach (var att in _visibleAttributes)
				{
					if (att.Owner is not Component comp) continue;
					foreach (var param in comp.Parameters.Inputs)
					{
						if (!solution.IsParameterHashValid(param))
						{
							var pivot = att.Bounds.Center;

							float r = 2.0f * jump + att.Bounds.Center.Distance(att.Bounds.PointAt(0, 0));
							var frame = RectangleF.FromCenter(pivot, new SizeF(2 * r + 5, 2 * r + 5));
							// A circle whose box lies outside the view is skipped, and the inner
							// loop still ends for that component.
							if (!VisibleFrame.Intersects(frame)) break;

							repaint = true;
							var circle = new CircleF(pivot, r + dot);
							_validationCircles.Add((circle, param.InstanceId));
							context.Graphics.DrawCircle(pen, circle);
							break;
						}
					}
				}
			}

			// Requests another frame while any circle is shown, which keeps the pulse animating.
			if (repaint) context.Invalidate();
		}

		private void DrawObjectNavigation(Skin skin, ControlGraphics graphics)
		{
			_nnAlive?.Overlay.Draw(graphics);
			// Walks backwards so RemoveAt does not skip entries; completed overlays are dropped
			// and the others drawn.
			for (int i = _nnDying.Count - 1; i >= 0; i--)
			{
				if (_nnDying[i].Overlay.Completed)
					_nnDying.RemoveAt(i);
				else
					_nnDying[i].Overlay.Draw(graphics);
			}
		}

		private void DrawObjectScrollBars(Skin skin, Context context)
		{
			foreach (var scroll in ScrollBars)
			{
				scroll.Draw(context, skin);
			}
			// Faded bars are removed only after being drawn in this pass.
			_vScroll.RemoveAll((s) => s.HasFaded);
			_hScroll.RemoveAll((s) => s.HasFaded);
		}

		/// <summary>
		/// The setters only repaint when the action actually changes, so repeated equal assignments
		/// cause no extra repaints.
		/// </summary>
		public SnappingAction? SnapXAction { get => _snapX; set { if (_snapX != value) { _snapX = value; this.InvalidateSafe(); } } }
		public SnappingAction? SnapYAction { get => _snapY; set { if (_snapY != value) { _snapY = value; this.InvalidateSafe(); } } }

		private void DrawSnappingFeedback(Context context)
		{
			var snapX = SnapXAction;
			var snapY = SnapYAction;
			if (snapX is null && snapY is null) return;

			var settings = SnappingSettings.Current;
			// Nothing is drawn when neither axis has an action or when snapping feedback is turned
			// off.
			if (!settings.Feedback) return;

			snapX?.Draw(context, settings.Colour);
			snapY?.Draw(context, settings.Colour);
		}

		/// <summary>
		/// With exactly two selected objects, orders them left to right by horizontal middle and
		/// draws their connection paths in yellow, joining consecutive objects of each path.
		/// Otherwise it draws in teal an edge from every node to each of its incoming tails.
		/// </summary>
		private void DrawConnectivity(Skin skin, Context context)
		{
			var doc = Document;
			var conn = doc.Objects.Connectivity;

			var lines = new List<LineF>(100);
			var joints = new List<PointF>(100);
			var style = OpenColor.Family.Teal;

			if (doc.Objects.SelectedCount == 2)
			{
				style = OpenColor.Family.Yellow;
				//Find the connection between only those two objects.
				var twin = doc.Objects.SelectedObjects.ToArray();
				if (twin[0].Attributes.Bounds.MiddleX > twin[1].Attributes.Bounds.MiddleX)
					Array.Reverse(twin);
				var connections = conn.FindConnections(twin[0].InstanceId, twin[1].InstanceId);
				foreach (var path in connections)
				{
					IDocumentObject last = null;
					for (int i = 0; i < path.Length; i++)
					{
						var obj = doc.Objects.Find(path[i].Id);
						var att = obj.Attributes;
						var b = att.Bounds;
						joints.Add(b.Center);

						if (i > 0)
						{
							//get the attribute of the last object.
							var oatt = last.Attributes;
							var ob = oatt.Bounds;
							//patch with the two.
							lines.Add(new LineF(ob.Center, b.Center));
						}

						last = obj;
					}
				}
			}
			else
			{
				//Walk through the grid.
				foreach (var node in conn.AllNodes)
				{
					//One edge for every tail connection.
					var att = doc.Objects.Find(node.Id).Attributes;
					var b = att.Bounds;
					joints.Add(b.Center);
					foreach (var tail in node.In)
					{
						var atail = doc.Objects.Find(tail).Attributes;
						var bt = atail.Bounds;
						lines.Add(new LineF(b.Center, bt.Center));
					}
				}
			}

			var fill = OpenColor.Create(style, 9);
			var lite = OpenColor.Create(style, 4);

			// Widths are multiplied by ZoomInverse so strokes keep the same on-screen thickness at
			// any zoom; all dark strokes are drawn before the light ones, so crossings keep their
			// light cores.
			using var pen = new Pen(fill, 4 * context.ZoomInverse);
			using var pan = new Pen(lite, 2 * context.ZoomInverse);
			foreach (var l in lines)
				context.Graphics.DrawLine(pen, l);
			foreach (var l in lines)
				context.Graphics.DrawLine(pan, l);

			foreach (var l in joints)
			{
				context.Graphics.FillCircle(fill, new CircleF(l, context.ZoomInverse * 4));
				context.Graphics.FillCircle(lite, new CircleF(l, context.ZoomInverse * 2));
			}
		}

		private void DrawDragDropImage(ControlGraphics graphics)
		{
			var drop = _dropData;
			if (drop is null) return;//no information on drag position yet
			if (drop.ElvisHasLeftTheBuilding) return;
			var image = drop.Image;
			if (image is null) return;//no image exists

			//Where to put the image
			var pers = drop.ControlCoordinates;
			
			//Center the image on the mouse cursor
			pers.X -= image.Width / 2;
			pers.Y -= image.Height / 2;

			graphics.Control.DrawImage(image, pers);
		}

		#endregion Drawing...
	}
}
