/*
 * An error notification that stays until dismissed and records the execution context and the
 * exception behind it. One constructor fixes the kind to Error; the other takes the kind from the
 * caller.
 */
namespace RhinoCodeEditor.Editor {
    internal class ErrorNotification : RhinoCodeEditor.Editor.Notification
    {
        public global::System.Exception Exception { get; }
        public Rhino.Runtime.Code.Execution.ContextIdentity Context { get; } = Rhino.Runtime.Code.Execution.ContextIdentity.Empty;

        public ErrorNotification(string message, Rhino.Runtime.Code.Execution.ContextIdentity contextId, global::System.Exception exception)
            : base(message, Rhino.Runtime.Code.Editor.Models.MessageKind.Error, false)
        {
            Context = contextId;
            Exception = exception;
        }

        public ErrorNotification(string message, Rhino.Runtime.Code.Execution.ContextIdentity contextId, Rhino.Runtime.Code.Editor.Models.MessageKind kind, global::System.Exception exception)
            : base(message, kind, false)
        {
            Context = contextId;
            Exception = exception;
        }
    }
} // end of namespace RhinoCodeEditor.Editor
