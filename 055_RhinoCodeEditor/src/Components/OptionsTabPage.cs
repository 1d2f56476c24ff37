/*
 * Wraps an arbitrary control as a tab page by making that control its content.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
	public class OptionsTabPage : BaseTabPage
	{
		public OptionsTabPage(Control control)
		{
			Content = control;
		}
	}
}
