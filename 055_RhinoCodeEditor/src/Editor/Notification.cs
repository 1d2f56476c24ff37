/*
 * A message shown to the user with a kind, Info by default, and an auto-dismiss flag. Each public
 * construction gets a new Guid, and equality and hashing use only that Id, so two notifications
 * with the same text and kind are still different. Empty uses the private constructor and keeps
 * Guid.Empty, so it equals only itself.
 */
namespace RhinoCodeEditor.Editor {
    internal class Notification : global::System.IEquatable<RhinoCodeEditor.Editor.Notification>
    {
        /// <summary>
        /// Stays Guid.Empty only for the Empty instance.
        /// </summary>
        public global::System.Guid Id { get; } = global::System.Guid.Empty;
        public string Message { get; protected set; } = string.Empty;
        public Rhino.Runtime.Code.Editor.Models.MessageKind NotificationKind { get; protected set; }
        /// <summary>
        /// Defaults to true; error notifications pass false so they stay until dismissed.
        /// </summary>
        public bool AutoDismiss { get; protected set; } = true;
        public static RhinoCodeEditor.Editor.Notification Empty { get; } = new RhinoCodeEditor.Editor.Notification();
        private Notification() {}

        public Notification(string message, Rhino.Runtime.Code.Editor.Models.MessageKind kind = Rhino.Runtime.Code.Editor.Models.MessageKind.Info, bool autoDismiss = true)
        {
            Id = global::System.Guid.NewGuid();
            Message = message;
            NotificationKind = kind;
            AutoDismiss = autoDismiss;
        }

        public static bool operator !=(RhinoCodeEditor.Editor.Notification left, RhinoCodeEditor.Editor.Notification right) => !(left == right);

        public static bool operator ==(RhinoCodeEditor.Editor.Notification left, RhinoCodeEditor.Editor.Notification right)
        {
            if (left is null)
                return right is null;
            return left.Equals(right);
        }

        public bool Equals(RhinoCodeEditor.Editor.Notification other)
        {
            if (other is null)
                return false;
            return Id.Equals(other.Id);
        }

        public override bool Equals(object obj) => Equals(obj as RhinoCodeEditor.Editor.Notification);
        public override int GetHashCode() => Id.GetHashCode();
    }
} // end of namespace RhinoCodeEditor.Editor
