/*
 * A resizable dialog with a minimum size of 450 by 550 whose content is a themed PackageListPanel.
 * Its title follows the IEditorEnvirons model in its DataContext, and the second constructor
 * assigns that model.
 */
using RhinoCodeEditor.Aspects;
using Eto.Forms;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using Eto.Drawing;
namespace RhinoCodeEditor.Components
{
    public class EditorEnvironsDialog: EditorDialog
    {
        public EditorEnvironsDialog(Window owner): base(owner)
        {
            var packageListPanel = new PackageListPanel();
            packageListPanel.ThemeBinding.Bind(this, (c) => c.Theme);

            MinimumSize = new Size(450, 550);
            Resizable = true;
            TitleBinding.BindDataContext((IEditorEnvirons m) => m.Title);
            Content = packageListPanel;
        }

        public EditorEnvironsDialog(Window owner, IEditorEnvirons model): this(owner)
        {
            DataContext = model;
        }

        /// <summary>
        /// Returns null when the DataContext is not an IEditorEnvirons.
        /// </summary>
        protected IEditorEnvirons GetModel() => DataContext as IEditorEnvirons;
    }
}
