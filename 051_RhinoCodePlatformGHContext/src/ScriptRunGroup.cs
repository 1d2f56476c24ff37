using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.GH.Context
{
    /// <summary>
    /// Additional information about the <see cref="RunGroup"/> but specific to Grasshopper Component Script
    /// </summary>
    public static class ScriptRunGroup
    {
        /// <summary>
        /// The name for the current Grasshopper Script Document
        /// </summary>
        public const string DOCUMENT_PARAM_NAME = "ghdoc";

        /// <summary>
        /// The name for the current Grasshopper Script Environ (Component Script)
        /// </summary>
        public const string ENVIRON_PARAM_NAME = "ghenv";

        /// <summary>
        /// The run context variable for the current script instance
        /// </summary>
        public const string SCRIPTINSTANCE_VAR = "__gh_scriptinstance__";

        /// <summary>
        /// The run context variable for the current environ.
        /// </summary>
        /// <remarks>
        /// Used for legacy purposes.
        /// </remarks>
        public const string COMPONENT_VAR = "__gh_component__";

        /// <summary>
        /// The run context variable for the current data access component
        /// </summary>
        public const string DATA_VAR = "__gh_dataAccess__";

        /// <summary>
        /// Returns false both for a group that is not an IScriptRunGroup and for one whose
        /// ScriptDocument is null; scriptDoc is null in the first case.
        /// </summary>
        public static bool TryGetScriptDocument(RunGroup runGroup, out object scriptDoc)
        {
            if (runGroup is not IScriptRunGroup scriptGroup)
            {
                scriptDoc = null;
                return false;
            }

            scriptDoc = scriptGroup.ScriptDocument;
            return scriptDoc is not null;
        }
    }
}
