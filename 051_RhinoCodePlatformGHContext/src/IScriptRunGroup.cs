using Rhino.Runtime.Code;

namespace RhinoCodePlatform.GH.Context
{
    /// <summary>
    /// Represents a run group containing script objects.
    /// </summary>
    public interface IScriptRunGroup
    {
        /// <summary>
        /// Gets the document owning this run group, typed as object, so callers must cast it.
        /// </summary>
        object ScriptDocument { get; }
    }
}
