using System.ComponentModel;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

#if !EAGLE
using IToggleCommand = Rhino.Runtime.Code.Editor.Commands.IToggleCommand;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;
#endif

namespace RhinoCodeEditor.Components
{
	public class EditorHelpPanel : ConsoleTray<IEditorHelpCard>
	{
		protected readonly PureTextArea m_description = new() {
			ReadOnly = true,
			Wrap = false
		};

		public EditorHelpPanel()
		{
			// Bind the texts to something meaningful
			m_description.TextBinding.BindDataContext<IEditorHelpCard>(m => m.Text);
			TitleBinding.BindDataContext<IEditorHelpCard>(m => m.Title);

			m_container.Content = new Panel() {
				Padding = new Padding(Ruler.Spacing, Ruler.Spacing),
				Content = m_description
			};
		}
	}
}
