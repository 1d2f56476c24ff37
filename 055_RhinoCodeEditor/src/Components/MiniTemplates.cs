using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components
{
	#region *** MiniTemplates ***

	/// <inheritdoc />
	public class MiniTemplates : EditorTemplates<IEditorTemplates>
	{
		#region *** Initialization ***

		/// <inheritdoc />
		public MiniTemplates()
			: base()
		{ 
		}
		#endregion

		#region *** Methods ***

		/// <inheritdoc />
		protected override void OnTreeExpanded(object sender, Eto.Forms.TreeGridViewItemEventArgs e)
		{
		}

		/// <inheritdoc />
		protected override void OnTreeReduced(object sender, Eto.Forms.TreeGridViewItemEventArgs e)
		{
		}

		#endregion
	}

	#endregion
}
