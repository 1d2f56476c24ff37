using Rhino.Runtime.Code.Editor.UI;
using RhinoCodeEditor.UI;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
    public class PureTextArea : BaseTextArea
    {
        public PureTextArea()
        {
            // These settings suit code entry: Return and Tab insert text, and no spell-checking or
            // auto-replacement changes the typed source.
            AcceptsReturn = true;
            AcceptsTab = true;
            SpellCheck = false;
            TextReplacements = TextReplacements.None;
            // Border and background are cleared on the underlying WPF TextBox, which assumes the
            // platform is WPF.
#if WINDOWS
            var native = (System.Windows.Controls.TextBox)WpfHelpers.ToNative(this);
            native.BorderBrush = null;
            native.BorderThickness = new System.Windows.Thickness(0);

            native.Background = System.Windows.Media.Brushes.Transparent;
#endif
        }
    }


    public class PureCheckBox : BaseCheckBox
    {
        public PureCheckBox()
        {
            // Mnemonics are off so an ampersand in the label shows as written.
            UseMnemonic = false;
        }
    }

    public class PureListBox : BaseListBox
    {
        public PureListBox()
        {
        }
    }
}
