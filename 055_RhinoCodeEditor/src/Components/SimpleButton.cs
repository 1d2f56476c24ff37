/*
 * Button with mnemonics off, so ampersands show as written.
 */
using RhinoCodeEditor.UI;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
    public class SimpleButton : BaseButton
    {
        public SimpleButton()
        {
            UseMnemonic = false;
        }
    }
}
