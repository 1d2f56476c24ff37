using Rhino;
using Rhino.Commands;
using Rhino.Input;

using Grasshopper2.Documentation;
using Grasshopper2.Framework;

namespace GrasshopperPlugin
{
	[System.Runtime.InteropServices.Guid("D985FBE5-1D3D-4249-9748-562DFCD7B15C")]
	public class Grasshopper2DocumentationCommand : Grasshopper2AbstractCommand
	{
		/// <returns>The command name as it appears on the Rhino command line</returns>
		public override string EnglishName => "GH2Docs";

		/// <summary>
		/// Loads all scoped plugins when no object proxies are registered yet.
		/// </summary>
		internal static void EnsureComponentsLoaded()
		{
			// An empty proxy list is taken as no components loaded, so the plugins are loaded only
			// once.
			if (ObjectProxies.Count == 0) {
				RhinoApp.WriteLine("Loading Grasshopper 2.0 components for the documentation…");
				PluginServer.LoadAllScopedPlugins();
			}
		}

		protected override Result Run(RhinoDoc doc, RunMode mode)
		{
			EnsureComponentsLoaded();

			if (Docs.Database is null) {
				RhinoApp.WriteLine("The Grasshopper 2.0 documentation data could not be loaded.");

				return Result.Nothing;
			}

			string addressHash = "home";

			if (mode is RunMode.Scripted) {
				// Any result but Success, including empty input, falls back to the home page.
				if (RhinoGet.GetString("Content ID to load.", true, ref addressHash) is not Result.Success) {
					addressHash = "home";
				}
			}

			Docs.ShowNewWindow(addressHash);

			return Result.Success;
		}
	}
}
