/*
 * Flags for how an item is added in the editor; unless changed, it is added to the recent list and
 * placed after the active item, neither locked nor read-only.
 */
namespace RhinoCodeEditor.Editor {
    internal sealed class AddOptions
    {
        public bool AddAsLocked { get; set; }
        public bool AddAsReadOnly { get; set; }
        public bool AddToRecent { get; set; } = true;
        public bool AddAfterActive { get; set; } = true;
        public AddOptions() {}
        public static RhinoCodeEditor.Editor.AddOptions Default { get; } = new RhinoCodeEditor.Editor.AddOptions();
    }
} // end of namespace RhinoCodeEditor.Editor
