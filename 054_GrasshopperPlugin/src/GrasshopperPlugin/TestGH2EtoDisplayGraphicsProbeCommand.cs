/*
 * A toggle command that adds or removes a display conduit drawing 2D test tiles in screen space.
 * The tiles show how drawing behaves before, during and after an Eto graphics wrapper, made
 * through a non-public Rhino.UI factory found by reflection, wraps the pipeline. The first run
 * checks that the factory exists, enables the conduit and prints the build times of the plugin and
 * Rhino.UI. It also reports whether a non-public WithoutProjection method exists. The next run
 * disables the conduit, disposes its cached bitmaps and clears the static field.
 */
using System;
using System.Drawing.Drawing2D;
using System.Reflection;
using Eto.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace GrasshopperPlugin
{
	[System.Runtime.InteropServices.Guid("2C7E5B90-1A84-4E17-9D62-3B5F0E9A7C11")]
	[CommandStyle(Style.ScriptRunner)]
	public class TestGH2EtoDisplayGraphicsProbeCommand : Command
	{
		/// <summary>
		/// A static field keeps the conduit between command runs; null means the probe is off.
		/// </summary>
		private static ProbeConduit _conduit;

		public override string EnglishName => "TestGH2EtoDisplayGraphicsProbe";

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			if (_conduit is null) {
				// Factory is null when reflection found no matching method, and the command then
				// fails without enabling anything.
				if (ProbeConduit.Factory is null) {
					RhinoApp.WriteLine("Could not find the internal Rhino.UI.EtoExtensions.CreateEtoGraphics(DisplayPipeline) method.");
					return Result.Failure;
				}
				_conduit = new ProbeConduit { Enabled = true };
				ReportLoadedBinaries();
				RhinoApp.WriteLine("Screen space probe is ON. Lanes: A top-left before, B top-right pushed,");
				RhinoApp.WriteLine("C bottom-left pushed+popped per call, D bottom-right after dispose.");
			}
			else {
				_conduit.Enabled = false;
				_conduit.Release();
				_conduit = null;
				RhinoApp.WriteLine("Screen space probe is OFF.");
			}
			// Redrawing makes the conduit appear or disappear at once.
			doc.Views.Redraw();
			return Result.Success;
		}

		/// <summary>
		/// Reports where and when the plugin and Rhino.UI were built, and whether
		/// the loaded Rhino.UI holds the screen space fix.
		/// </summary>
		internal static void ReportLoadedBinaries()
		{
			Report(typeof(TestGH2EtoDisplayGraphicsProbeCommand).Assembly, "Grasshopper2 plugin");
			Assembly rhinoUi = typeof(EtoExtensions).Assembly;
			Report(rhinoUi, "Rhino.UI");
			const string fixedClass = "Rhino.UI.EtoDisplayPipelineGraphics";
			// The null-conditional call makes a missing class and a missing method both count as
			// absent.
			bool fixedPresent = rhinoUi.GetType(fixedClass)?.GetMethod("WithoutProjection",
				BindingFlags.Instance | BindingFlags.NonPublic) is not null;
			RhinoApp.WriteLine(fixedPresent
				? "  Rhino.UI screen space fix (WithoutProjection): PRESENT"
				: "  Rhino.UI screen space fix (WithoutProjection): MISSING - Rhino.UI is stale");
		}

		private static void Report(Assembly assembly, string label)
		{
			try {
				string path = assembly.Location;
				// An empty Location is reported as unknown; file access errors fall through to the
				// catch below.
				string stamp = string.IsNullOrEmpty(path) ? "unknown" : System.IO.File.GetLastWriteTime(path).ToString("yyyy-MM-dd HH:mm:ss");
				RhinoApp.WriteLine($"  {label}: built {stamp}");
				RhinoApp.WriteLine($"    {path}");
			}
			catch (Exception ex) {
				RhinoApp.WriteLine($"  {label}: could not be inspected - {ex.Message}");
			}
		}

		/// <summary>
		/// Draws four lanes of 2D tiles (lime rectangle, magenta line, black text,
		/// transparent bitmap, opaque bitmap) before, while and after an Eto graphics
		/// wrapper around the display pipeline is alive.
		/// </summary>
		private sealed class ProbeConduit : DisplayConduit
		{
			/// <summary>
			/// Looks up a static non-public CreateEtoGraphics overload that takes exactly one
			/// DisplayPipeline; the field is null if no such method exists.
			/// </summary>
			public static readonly MethodInfo Factory = typeof(EtoExtensions).GetMethod(
				"CreateEtoGraphics", BindingFlags.Static | BindingFlags.NonPublic, null,
				new[] { typeof(DisplayPipeline) }, null);

			private enum PopMode { None, PerCall }

			/// <summary>
			/// Tile geometry used by Tile: x = 8 + column × 198, y = 24 + row × 240 + tile × 46,
			/// size 190 × 40.
			/// </summary>
			private const float Margin = 8f;
			private const float TileW = 190f;
			private const float TileH = 46f;
			private const float LaneH = 240f;
			private const int TilesPerLane = 5;
			private const string FaceName = "Arial";
			private DisplayBitmap _transparent;
			private DisplayBitmap _opaque;

			protected override void PostDrawObjects(DrawEventArgs e)
			{
				DisplayPipeline dp = e.Display;
				try {
					// The white backdrop of 400 × 534 covers both columns (8 + 198 + 190 = 396)
					// and both rows (24 + 240 + 4 × 46 + 40 = 488); the orange square marks the
					// corner.
					dp.Draw2dRectangle(new System.Drawing.Rectangle(0, 0, 400, 534), System.Drawing.Color.Black, 1, System.Drawing.Color.White);
					dp.Draw2dRectangle(new System.Drawing.Rectangle(6, 6, 14, 14), System.Drawing.Color.Black, 1, System.Drawing.Color.Orange);
					// Lane A, top-left, is drawn before any Eto wrapper exists.
					Lane(dp, 0, 0, PopMode.None);
					// Invoke wraps exceptions in TargetInvocationException, which the catch below
					// unwraps. The using block disposes the wrapper before lane D. A null result
					// returns early and skips lane D.
					using (Graphics etoGraphics = (Graphics)Factory.Invoke(null, new object[] { e.Display })) {
						if (etoGraphics is null) {
							return;
						}
						// Lane B, top-right, is drawn while the wrapper is alive. Lane C,
						// bottom-left, pops the projection around each tile. The steel-blue bar at
						// y 505 is drawn through the wrapper itself, below lane C's last tile,
						// which ends at 488.
						Lane(dp, 1, 0, PopMode.None);
						Lane(dp, 0, 1, PopMode.PerCall);
						etoGraphics.FillRectangle(Colors.SteelBlue, new RectangleF(8, 505, 80, 22));
					}
					// Lane D, bottom-right, is drawn after the wrapper is disposed.
					Lane(dp, 1, 1, PopMode.None);
				}
				catch (TargetInvocationException invocationException) {
					RhinoApp.WriteLine($"TestGH2EtoPipelineProbe failed: {invocationException.InnerException?.Message ?? invocationException.Message}");
					// Disabling the conduit after a failure stops it from being called again on
					// later redraws.
					Enabled = false;
				}
				catch (Exception exception) {
					RhinoApp.WriteLine($"TestGH2EtoPipelineProbe failed: {exception.Message}");
					Enabled = false;
				}
			}

			/// <summary>
			/// Each lane draws five tiles in a fixed order: rectangle, diagonal line, text,
			/// transparent bitmap and opaque bitmap.
			/// </summary>
			private void Lane(DisplayPipeline dp, int column, int row, PopMode pop)
			{
				Run(dp, column, row, 0, pop, tile => {
					dp.Draw2dRectangle(new System.Drawing.Rectangle((int)tile.X, (int)tile.Y, (int)tile.Width, (int)tile.Height),
						System.Drawing.Color.Black, 2, System.Drawing.Color.Lime);
				});
				Run(dp, column, row, 1, pop, tile => {
					dp.Draw2dLine(
						new System.Drawing.PointF(tile.Left, tile.Top),
						new System.Drawing.PointF(tile.Right, tile.Bottom),
						System.Drawing.Color.Magenta, 4f);
				});
				Run(dp, column, row, 2, pop, tile => {
					dp.Draw2dText("Abg", System.Drawing.Color.Black, new Point2d(tile.X, tile.Y + tile.Height * 0.5), false, 24, FaceName);
				});
				Run(dp, column, row, 3, pop, tile => {
					dp.DrawBitmap(Transparent(), (int)tile.X, (int)tile.Y);
				});
				Run(dp, column, row, 4, pop, tile => {
					dp.DrawBitmap(Opaque(), (int)tile.X, (int)tile.Y);
				});
			}

			/// <summary>
			/// In PerCall mode the projection is popped before drawing and pushed back in a finally
			/// block, so the pipeline's projection stack is restored even if the draw throws. A
			/// failing tile is logged and does not stop the other tiles.
			/// </summary>
			private void Run(DisplayPipeline dp, int column, int row, int tile, PopMode pop, Action<RectangleF> draw)
			{
				RectangleF area = Tile(column, row, tile);
				try {
					if (pop == PopMode.PerCall) {
						dp.PopProjection();
						try {
							draw(area);
						}
						finally {
							dp.Push2dProjection();
						}
					}
					else {
						draw(area);
					}
				}
				catch (Exception exception) {
					RhinoApp.WriteLine($"TestGH2EtoPipelineProbe lane {column},{row} tile {tile} threw: {exception.Message}");
				}
			}

			/// <summary>
			/// Example: column 1, row 1, tile 4 gives x = 8 + 198 = 206 and y = 24 + 240 + 184 =
			/// 448.
			/// </summary>
			private static RectangleF Tile(int column, int row, int tile)
			{
				return new RectangleF(
					Margin + column * (TileW + 8f),
					24f + row * LaneH + tile * TileH,
					TileW, TileH - 6f);
			}

			/// <summary>
			/// Each bitmap is created on first use and reused every frame until Release clears it.
			/// </summary>
			private DisplayBitmap Transparent() => _transparent ?? (_transparent = new DisplayBitmap(MakeBitmap(false)));
			private DisplayBitmap Opaque() => _opaque ?? (_opaque = new DisplayBitmap(MakeBitmap(true)));

			/// <summary>Ellipse near the edges, so a cropped (not downscaled) bitmap is visibly crippled.</summary>
			private static System.Drawing.Bitmap MakeBitmap(bool opaque)
			{
				// The 186 × 40 bitmap fits inside a 190 × 40 tile, and the ellipse is inset 3
				// pixels from its edges; only the background, white or transparent, differs
				// between the two.
				var bitmap = new System.Drawing.Bitmap(186, 40, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				using var g = System.Drawing.Graphics.FromImage(bitmap);
				g.Clear(opaque ? System.Drawing.Color.White : System.Drawing.Color.Transparent);
				g.SmoothingMode = SmoothingMode.AntiAlias;
				using var brush = new System.Drawing.SolidBrush(System.Drawing.Color.Crimson);
				g.FillEllipse(brush, 3, 3, 180, 34);
				return bitmap;
			}

			/// <summary>
			/// Disposes both display bitmaps and nulls the fields, so a later draw would create
			/// them again.
			/// </summary>
			public void Release()
			{
				_transparent?.Dispose();
				_transparent = null;
				_opaque?.Dispose();
				_opaque = null;
			}
		}
	}
}
