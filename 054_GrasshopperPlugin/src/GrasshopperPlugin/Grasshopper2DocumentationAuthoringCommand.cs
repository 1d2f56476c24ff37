/*
 * Sets the documentation authoring state. An interactive run shows the projects form. A scripted
 * run prompts for a folder path, pre-filled with the current folder. A typed path is stored;
 * pressing Enter clears the folder to null. Any other prompt result gives Cancel, and other run
 * modes return Nothing.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Geometry;

using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Documentation;
using Grasshopper2.UI;
using G2DocEditor = Grasshopper2.DocumentationEditor;
using Grasshopper2;

namespace GrasshopperPlugin
{
	[System.Runtime.InteropServices.Guid("729d4231-3492-45ab-b7d7-1d6175957c70")]
	public class Grasshopper2DocumentationAuthoringCommand : Grasshopper2AbstractCommand
	{
		/// <returns>The command name as it appears on the Rhino command line</returns>
		public override string EnglishName => "GH2DocsAuthoring";

		protected override Result Run(RhinoDoc doc, RunMode mode)
		{
			Result rc;

			switch (mode) {
				case RunMode.Interactive: {
					G2DocEditor.ProjectsForm.ShowFor(null);

					rc = Result.Success;

					break;
				}
				case RunMode.Scripted: {
					string currentPath = Folders.DocumentationAuthoringFolder;

					// RhinoGet.GetString returns Result.Nothing when the user presses Enter
					// without text, which is the case that clears the folder.
					switch (RhinoGet.GetString("Specify a documentation work-in-progress folder", true, ref currentPath)) {
						case Result.Success:
							Folders.DocumentationAuthoringFolder = currentPath;

							rc = Result.Success;

							break;
						case Result.Nothing:
							Folders.DocumentationAuthoringFolder = null;

							rc = Result.Success;

							break;
						default:
							rc = Result.Cancel;

							break;
					}

					break;
				}
				default: {
					rc = Result.Nothing;

					break;
				}
			}

			return rc;
		}
	}
}
