/*
 * Describes the plugin library to Grasshopper: its name, description, icon, license, version,
 * author details and identifying GUID.
 */
using System;
using Grasshopper.Kernel;
using System.Drawing;
using System.Reflection;

namespace TriangulationComponents
{
    public class TriangulationInfo : GH_AssemblyInfo
    {
        public TriangulationInfo()
        {
        }

        public override string Description => "Provides components for triangulation and point-set analysis";
        public override Bitmap Icon => My.Resources.Resources.TriangulationComponentsLibrary;
        public override GH_LibraryLicense License => GH_LibraryLicense.opensource;
        public override string Name => "Triangulation Components";
        /// <summary>
        /// The version is read from the executing assembly's metadata each time the property is
        /// read, so it always matches the loaded build.
        /// </summary>
        public override string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// A fixed GUID that identifies this library to Grasshopper.
        /// </summary>
        public override Guid Id => new Guid("{49C4CB5E-6C87-439f-9582-32BA2F3C367D}");
        public override string AuthorName => "Robert TelteRa & Associates";
        public override string AuthorContact => "https://discourse.teltera.com/c/grasshopper/";
    }
}
