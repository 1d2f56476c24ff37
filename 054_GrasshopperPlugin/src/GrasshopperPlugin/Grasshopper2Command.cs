/*
 * Registers the GH2 command, which starts the Grasshopper 2 editor with settings that come either
 * from a scripted option prompt or, for interactive runs, from fixed defaults. In scripted mode a
 * loop rebuilds a GetOption prompt until the user presses Enter, opens a file through the Open
 * option, cancels or exits Rhino. The editor, banner and load toggles are saved to Settings, while
 * the solver toggle and the chosen layout last only for this run. Run then may disable solutions
 * and passes the flags to G2RunLogic, which loads plugins and shows or reuses the editor; finally
 * it opens the chosen file if that file exists.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.IO;
using System.Linq;
using Eto.Forms;

using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.Framework;
using Grasshopper2.Extensions;
using Grasshopper2.Doc;

namespace GrasshopperPlugin
{
	[System.Runtime.InteropServices.Guid("87ea768d-0433-4ed5-ae1e-44442006c3ad")]
	public class Grasshopper2Command : Grasshopper2AbstractCommand
	{
		public override string EnglishName => "GH2";

		protected override Result Run(RhinoDoc doc, RunMode mode) {
			bool showBanner = this.Settings.GetBool("ShowBanner", true);
			bool showEditor = this.Settings.GetBool("ShowEditor", true);
			bool solverEnabled = true;
			// LoadLevel is stored as an integer, and any nonzero value means plugins are loaded;
			// toggling writes back 3 or 0.
			bool loadPlugins = this.Settings.GetInteger("LoadLevel", 3) != 0;
			string layout = null;
			string openPath = null;

			if (mode == RunMode.Scripted) {
				string[] layouts = Editor.DefinedLayouts.ToArray();
				int layoutIndex = Array.IndexOf(layouts, Editor.InitialLayout);

				if (layoutIndex < 0) {
					// When the initial layout is not among the defined layouts, the prompt starts
					// at the second defined layout.
					layoutIndex = 1;
				}

				bool going = true;

				while (going) {
					var go = new GetOption();

					go.SetCommandPrompt("Grasshopper loading settings");
					go.AddOption("Editor", showEditor ? "Yes" : "No");
					go.AddOption("Solver", solverEnabled ? "Enabled" : "Disabled");
					go.AddOption("Banner", showBanner ? "Yes" : "No");
					go.AddOption("Layout", layouts[layoutIndex]);
					go.AddOption("Load", loadPlugins ? "AllPlugins" : "Nothing");
					go.AddOption("Open");
					go.AcceptNothing(true);

					switch (go.Get()) {
						case GetResult.Option:
							// OptionIndex is 1-based and follows the order of the AddOption calls,
							// so Editor is 1 and Open is 6.
							switch (go.OptionIndex()) {
								case 1:
									showEditor = !showEditor;
									this.Settings.SetBool("ShowEditor", showEditor);
									break;
								case 2:
									solverEnabled = !solverEnabled;
									break;
								case 3:
									showBanner = !showBanner;
									this.Settings.SetBool("ShowBanner", showBanner);
									break;
								case 4:
									// Cycles with wraparound: with 3 layouts, index 2 becomes 0.
									// layout is set only here, so unless Layout is clicked,
									// G2RunLogic receives null.
									layoutIndex = (layoutIndex + 1) % layouts.Length;
									layout = layouts[layoutIndex];
									break;
								case 5:
									loadPlugins = !loadPlugins;
									this.Settings.SetInteger("LoadLevel", loadPlugins ? 3 : 0);
									break;
								case 6:
									// The loop ends only after a successful pick; a cancelled
									// browse shows the prompt again.
									if (RunOpenOption(doc, mode, out openPath) == Result.Success) {
										going = false;
									}
									break;
							}
							break;
						case GetResult.NoResult:
						// Pressing Enter keeps the current choices and continues to start the
						// editor.
						case GetResult.Nothing:
							going = false;
							break;
						case GetResult.Cancel:
							return Result.Cancel;
						case GetResult.ExitRhino:
							return Result.ExitRhino;
					}
				}
			}
			else {
				// Interactive runs ignore the saved settings and use these fixed defaults.
				showBanner = true;
				showEditor = true;
				solverEnabled = true;
				loadPlugins = true;
			}

			if (!solverEnabled) {
				// Solutions are only ever switched off here, never back on.
				SolutionServer.EnableSolutions = false;
			}

			G2RunLogic(showBanner, loadPlugins, showEditor, layout);

			// File.Exists returns false for null, so nothing is opened when no file was chosen.
			if (File.Exists(openPath)) {
				Editor.Instance?.Documents.TryOpenDocument(openPath, OpenDocumentOptions.Default);
			}

			return Result.Success;
		}

		/// <summary>
		/// If no editor exists yet, this enables viewport updates on completed solutions, may show
		/// the banner, loads plugins and shows the editor with the requested visibility and layout.
		/// If an editor exists, it loads plugins and shows it again only when showEditor is true,
		/// ignoring the layout. In both cases a GotFocus handler is then attached to bring the form
		/// to the front.
		/// </summary>
		internal static void G2RunLogic(bool showBanner, bool loadPlugins, bool showEditor, string layoutOverride) {
			Editor form = Editor.Instance;

			if (form is null) {
				SolutionServer._triggerViewportUpdatesOnCompletedSolution = true;

				if (showBanner) {
					new Banner(true, null).Show();
				}

				loadAll();

				Editor.ShowEditor(showEditor, layoutOverride);
			}
			else if (showEditor) {
				loadAll();

				Editor.ShowEditor(true, (string)null);
			}

			form = Editor.Instance;

			if (form is not null) {
				form.GotFocus += performBroughtToFront;
			}

			// Local Functions

			void performBroughtToFront(object sender, EventArgs e) => form.BringToFront();
			void loadAll() {
				if (loadPlugins) {
					PluginServer.LoadAllScopedPlugins();
				}
			}
		}

		/// <summary>
		/// Returns Success with a path from the Browse dialog, or Cancel if the dialog yields null.
		/// A typed string, or any other result, returns the getter's CommandResult, and filePath
		/// stays null unless a string was read.
		/// </summary>
		private static Result RunOpenOption(RhinoDoc doc, RunMode mode, out string filePath) {
			using (var getString = new GetString()) {
				filePath = null;

				getString.SetCommandPrompt("Grasshopper Document");
				getString.AcceptNothing(false);
				getString.AddOption("Browse");

				switch (getString.Get()) {
					case GetResult.Option:
						filePath = DocumentIO.ShowOpenDialog(null, null, null);

						return filePath is null ? Result.Cancel : Result.Success;
					case GetResult.String:
						filePath = getString.StringResult();
						break;
				}

				return getString.CommandResult();
			}
		}
	}
}
