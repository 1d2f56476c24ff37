/*
 * An error notification that also carries a CodeReference for the failed run. The message,
 * context, kind and exception go to the base class, so it likewise stays until dismissed.
 */
namespace RhinoCodeEditor.Editor {
    internal sealed class RunErrorNotification : RhinoCodeEditor.Editor.ErrorNotification
    {
        /// <summary>
        /// Starts as CodeReference.Empty and is always replaced by the constructor.
        /// </summary>
        public Rhino.Runtime.Code.Execution.CodeReference Reference { get; } = Rhino.Runtime.Code.Execution.CodeReference.Empty;

        public RunErrorNotification(string message, Rhino.Runtime.Code.Execution.ContextIdentity contextId, Rhino.Runtime.Code.Execution.CodeReference reference, Rhino.Runtime.Code.Editor.Models.MessageKind kind, global::System.Exception exception)
            : base(message, contextId, kind, exception)
        {
            Reference = reference;
        }
    }
} // end of namespace RhinoCodeEditor.Editor
