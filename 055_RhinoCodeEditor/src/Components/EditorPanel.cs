/*
 * A base panel that exposes a tip card and a tip-dot toggle as bindable properties, which notify
 * only on an actual change, and a helper that cancels the enclosing dialog on Escape.
 */
using Eto.Forms;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

public class EditorPanel : BasePanel
{
    protected IEditorTipCard m_tipCardVM;
    protected bool m_showTips = true;

    public BindableBinding<EditorPanel, IEditorTipCard> CardBinding => new( this, Binding.Property( ( EditorPanel s ) => s.Card ) );
    public IEditorTipCard Card
    {
        get { return m_tipCardVM; }
        set
        {
            // A reference comparison, so reassigning the same card raises no notification.
            if ( ReferenceEquals( m_tipCardVM, value ) )
                return;

            m_tipCardVM = value;
            OnPropertyChanged();
        }
    }

    public BindableBinding<EditorPanel, bool> ShowTipDotsBinding => new( this, Binding.Property( ( EditorPanel s ) => s.ShowTipDots ) );
    public bool ShowTipDots
    {
        get { return m_showTips; }
        set
        {
            if ( m_showTips != value )
            {
                m_showTips = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Only the Escape key is handled; the event is marked handled before the nearest BaseDialog
    /// ancestor is cancelled.
    /// </summary>
    protected void MaybeCancelDialog( KeyEventArgs e )
    {
        if ( Keys.Escape == e.Key )
        {
            e.Handled = true;
            FindParent<BaseDialog>().Cancel();
        }
    }
}
