using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Console tabs for an <see cref="IMainEditor"/>.
    /// </summary>
    public class MainConsoles : EditorConsoles<IMainEditor>
    {
        /// <summary>
        /// The main editor has no tab style binding, so its tab strip keeps the full tray height.
        /// </summary>
        public MainConsoles() : base()
        {
            Tabs.Height = UI.Ruler.TrayHeight;
        }
    }
}
