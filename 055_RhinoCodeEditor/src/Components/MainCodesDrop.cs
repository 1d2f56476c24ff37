/*
 * Panel that accepts drag and drop over either a single drop control or a tabs control stacked
 * above a contexts control, and reports drags to the IMainEditor in its data context. Drag enter
 * sets IsDragDropping and passes the arguments to UpdateDragArgs. Drag leave clears the flag, and
 * a drop clears it and hands the arguments to OpenDragArgs. When the data context is not an
 * IMainEditor, drags only toggle the flag.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class MainCodesDrop : SimplePanel
    {
        protected readonly Control m_tabs;
        protected readonly Control m_contexts;
        protected readonly Control m_drop;

        /// <summary>
        /// Backs IsDragDropping; true from drag enter until the drag leaves or drops.
        /// </summary>
        protected bool m_dragging;

        public BindableBinding<SimplePanel, bool> IsDragDroppingBinding
        {
            get
            {
                return new BindableBinding<SimplePanel, bool>
                    (this, Binding.Property<bool>(nameof(IsDragDropping)));
            }
        }

        public bool IsDragDropping
        {
            get { return m_dragging; }
            set
            {
                // The change event fires only on a real change.
                if (m_dragging != value)
                {
                    m_dragging = value;
                    OnPropertyChanged(nameof(IsDragDropping));
                }
            }
        }

        public MainCodesDrop(Control drop)
        {
            m_drop = drop;

            AllowDrop = true;
            Content = m_drop;
        }

        public MainCodesDrop(Control tabs, Control contexts)
        {
            m_tabs = tabs;
            m_contexts = contexts;

            AllowDrop = true;
            // Tabs take the first table row and contexts the second.
            Content = new TableLayout()
            {
                Rows =
                {
                    tabs,
                    contexts
                }
            };
        }

        protected IMainEditor GetModel()
        {
            return DataContext as IMainEditor;
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();

            BackgroundColor = Theme.FieldColor;
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            IsDragDropping = true;

            // Without a model the call is skipped, but the flag is still raised.
            GetModel()?.UpdateDragArgs(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            IsDragDropping = false;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            IsDragDropping = false;

            GetModel()?.OpenDragArgs(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Content is detached before the parts are disposed; the null checks cover
                // whichever fields the constructor that ran did not set.
                Content = null;

                m_drop?.Dispose();
                m_tabs?.Dispose();
                m_contexts?.Dispose();
            };

            base.Dispose(disposing);
        }
    }
}
