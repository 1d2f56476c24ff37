/*
 * Hosts a wrapping PureTextArea inside the padded base control and binds the inner control's Text,
 * Font and Enabled to the wrapper's own properties of the same names.
 */
using System.Timers;

using Rhino.Runtime.Code.Editor.Commands;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Components
{
	public class PaddedTextArea : PaddedTextControl<PureTextArea>
	{
		public PureTextArea InnerTextBox => m_textCtrl;
		public PaddedTextArea() : base(new PureTextArea())
		{
			m_textCtrl.Wrap = true;
			m_textCtrl.TextBinding.Bind(this, p => p.Text);
			m_textCtrl.FontBinding.Bind(this, p => p.Font);
			m_textCtrl.EnabledBinding.Bind(this, p => p.Enabled);
		}
	}
}
