using Eto.Forms;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Use this to wrap a <see cref="MiniConsoles"/> as an <see cref="IMiniEditor"/>.
    /// </summary>
    /// <example>
    /// var m_vm = new MiniEditorBox(_baseEditor_) { <see cref="MiniEditor{TEditor}.Console"/> = new <see cref="MiniConsoles"/>() };
    /// </example>
    public class MiniConsoles : EditorConsoles<IMiniEditor>
    {
        /// <summary>
        /// Console tabs for an IMiniEditor, whose tab strip height follows the model's console tab
        /// style option.
        /// </summary>
        public MiniConsoles() : base()
        {
            // One-way from the model's TabStyleConsole; IconOnly is used when the value is missing
            // or cannot be converted.
            this.BindDataContext(
                Binding.Delegate<MiniConsoles, TabStyle>(null, (ec, t) => ec.OnTabStyleChanged(t), null, null, TabStyle.IconOnly, TabStyle.IconOnly),
                Binding.Property((IMiniEditor m) => m.Options.GeneralOptionsAspect.TabStyleConsole),
                DualBindingMode.OneWay, TabStyle.IconOnly, TabStyle.IconOnly);
        }

        protected void OnTabStyleChanged(TabStyle tabStyle)
        {
            // Text-only tabs use a strip two units shorter than the tray; every other style uses
            // the full tray height.
            if (TabStyle.TextOnly == tabStyle)
            {
                Tabs.Height = UI.Ruler.TrayHeight - 2;
            }
            else
            {
                Tabs.Height = UI.Ruler.TrayHeight;
            }
        }
    }
}
