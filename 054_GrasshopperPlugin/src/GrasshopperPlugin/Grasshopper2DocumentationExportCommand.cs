/*
 * Opens the documentation export window after making sure components are loaded, or reports
 * failure and returns Nothing when no documentation database is available.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;

using Grasshopper2.Documentation;
using Grasshopper2.Framework;

namespace GrasshopperPlugin
{
	[System.Runtime.InteropServices.Guid("5E32A886-03E8-426B-8151-1F5D59ED21E3")]
	public class Grasshopper2DocumentationExportCommand : Grasshopper2AbstractCommand
	{
		/// <returns>The command name as it appears on the Rhino command line</returns>
		public override string EnglishName => "GH2DocsExport";

		protected override Result Run(RhinoDoc doc, RunMode mode)
		{
			// Plugins are loaded only when no object proxies are registered yet.
			Grasshopper2DocumentationCommand.EnsureComponentsLoaded();

			if (Docs.Database is null) {
				RhinoApp.WriteLine("The Grasshopper 2.0 documentation data could not be loaded.");

				return Result.Nothing;
			}

			Docs.ShowExportWindow();

			return Result.Success;
		}
	}
}
