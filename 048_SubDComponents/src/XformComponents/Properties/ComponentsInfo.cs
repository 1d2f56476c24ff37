/*
 * Registers the assembly with Grasshopper through overridden library properties; every value is
 * fixed except the version, which is read from the executing assembly each time it is requested.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

namespace XformComponents.Properties
{
    public class ComponentsInfo : GH_AssemblyInfo
    {
        /// <summary>
        /// Identifies the library to Grasshopper, so it has to stay the same from build to build.
        /// </summary>
        public override Guid Id => new Guid("{AC1AF2EC-B5E5-4188-92C2-7ECCCE783090}");

        public override Bitmap Icon => Resources.TransformComponentsLibrary;

        public override string Name => "Transform Components";

        public override string Description =>
            "Provides components for transformation and deformation operations";

        public override string AuthorName => "Sample Design Studio";

        public override string AuthorContact => "https://support.example/";

        public override GH_LibraryLicense License => GH_LibraryLicense.opensource;

        public override string Version =>
            System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
