using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using System.Collections.Generic;

namespace RhinoCodePlatform.Projects
{
    /// <summary>
    /// Abstract base for the PriviZa project server; it supplies the identity, the two storage
    /// formats and the project factory, while the platform is left to subclasses.
    /// </summary>
    public abstract class BasePriviZaProjectServer : ProjectServer
    {
        public const string COMMAND_RESULT_PARAM = "commandResult";

        public override ProjectServerIdentity Id { get; } = new ProjectServerIdentity("PriviZa Project", "teltera.priviza.project");
        public static StorageExtensionFilter RHCStorageFilter { get; } = new StorageExtensionFilter("RhinoScriptSyntax Project (*.rhc)", isDefault: true, "rhc");
        public static StorageExtensionFilter RHProjStorageFilter { get; } = new StorageExtensionFilter("ScriptEditor Project (*.rhproj)", "rhproj");

        /// <summary>
        /// The .rhproj filter is listed first, though the .rhc filter is the one flagged as
        /// default.
        /// </summary>
        public override IEnumerable<IStorageFilter> StorageFilters { get; } = new IStorageFilter[]
        {
            RHProjStorageFilter,
            RHCStorageFilter
        };

        public override Rhino.Runtime.Code.Platform.IPlatform Platform
        {
            // This always throws, so any subclass that is used at runtime must override Platform.
            get { throw new ProjectException("Platform is not loaded"); }
        }

        protected BasePriviZaProjectServer() { }

        public override IProject CreateProject()
        {
            return new PriviZaProject();
        }
    }
}
