/*
 * A group box that holds the same tip-card view model and tip-dot flag as the editor dialog. Each
 * is a property that raises a change notification only when the value actually changes, and each
 * has a binding factory. Unlike the dialog, setting Card here passes it to no child control.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components
{
    public class EditorGroupBox: BaseGroupBox
    {
        protected IEditorTipCard m_tipCardVM;
        protected bool m_showTips = true;

        public BindableBinding<EditorGroupBox, IEditorTipCard> CardBinding => new BindableBinding<EditorGroupBox, IEditorTipCard>(
            this, Binding.Property<IEditorTipCard>(nameof(Card)));

        public IEditorTipCard Card
        {
            get => m_tipCardVM;
            set
            {
                // A reference comparison, so reassigning the same view model raises nothing.
                if (ReferenceEquals(m_tipCardVM, value))
                    return;
                m_tipCardVM = value;
                OnPropertyChanged();
            }
        }

        public BindableBinding<EditorGroupBox, bool> ShowTipDotsBinding => new BindableBinding<EditorGroupBox, bool>(
            this, Binding.Property<bool>(nameof(ShowTipDots)));

        public bool ShowTipDots
        {
            get => m_showTips;
            set
            {
                if (m_showTips != value)
                {
                    m_showTips = value;
                    OnPropertyChanged();
                }
            }
        }
    }

}
