using Rhino.Runtime.Code.Execution.Debugging;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Represents a base class for code open traced command in the Rhino editor.
    /// </summary>
    public abstract class CodeOpenTracedCommand<TEditor>
        : CodeOpenTransformedCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Traced output is the text a debug build compiles (with its trace points), and the opened
        /// copy is titled "traced_" plus the source title.
        /// </summary>
        protected CodeOpenTracedCommand()
            : base("traced_", new DebugContext())
        {
        }
    }
}
