/*
 * An abstract options dialog with protected OK, Cancel and restore-defaults buttons. Subclasses
 * implement the asynchronous steps that apply and reset the options against an RCE.
 */
using Eto.Forms;
using RhinoCodeEditor.Properties;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Dialogs;

abstract class BaseOptionsDialog : BaseRCEDialog
{
    protected readonly Button m_okbutton;
    protected readonly Button m_cancelbutton;
    protected readonly Button m_restoreDefaultsbutton;

    protected abstract Task UpdateOptions(RCE rce);
    protected abstract Task ResetOptions(RCE rce);
}
