/*
 * Provides a panel that accepts drops and passes them to the editor model held in its data
 * context. Entering a drag sets a bindable dragging flag and lets the model update from the drag
 * arguments. Leaving clears the flag, and dropping clears it and asks the model to open what was
 * dropped.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class EditorCodesDrop :  SimplePanel
    {
        #region Fields

        protected bool m_dragging;

        #endregion

        #region Binding

        public BindableBinding<SimplePanel, bool> IsDragDroppingBinding => new BindableBinding<SimplePanel, bool>(this,
            Binding.Property<bool>("IsDragDropping")
            );

        #endregion

        #region Properties

        public bool IsDragDropping
        {
            get { return m_dragging; }
            set
            {
                // Returning on equal values keeps bindings from being notified unless the flag
                // really changes.
                if (m_dragging == value)
                    return;

                m_dragging = value;
                OnPropertyChanged("IsDragDropping");
            }
        }

        #endregion

        #region Constructors

        public EditorCodesDrop()
        {
            // Without this the panel would receive no drag events.
            AllowDrop = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gives null when the data context is not an IMainEditor, and the drag handlers then skip
        /// the model through their null-conditional calls.
        /// </summary>
        protected IMainEditor GetModel() => this.DataContext as IMainEditor;

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();

            this.BackgroundColor = Theme.FieldColor;
        }

        #endregion

        #region Events

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            this.IsDragDropping = true;
            this.GetModel()?.UpdateDragArgs(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            this.IsDragDropping = false;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);

            this.IsDragDropping = false;
            this.GetModel()?.OpenDragArgs(e);
        }

        #endregion
    }
}
