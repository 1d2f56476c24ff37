using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Represents a base class for code open compiled command in the Rhino editor.
    /// </summary>
    public abstract class CodeOpenCompiledCommand<TEditor>
        : CodeOpenTransformedCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Compiled output is requested through a run context with both flags false, and the opened
        /// copy is titled "compiled_" plus the source title.
        /// </summary>
        protected CodeOpenCompiledCommand()
            : base("compiled_", new RunContext(false, false))
        {
        }
    }
}
