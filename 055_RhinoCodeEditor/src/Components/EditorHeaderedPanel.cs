/*
 * Adds a tip card and a tip-dot toggle to a headered panel as bindable properties, and exposes the
 * DataContext typed as the model. Both properties raise change notifications only on a real
 * change. EditorTreeHeaderedPanel fills the container with a themed tree and detaches its data and
 * content on disposal.
 */
using System.Collections.Specialized;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public abstract class EditorHeaderedPanel<TModel> : HeaderedPanel
    where TModel : class, IAspect
{
    protected IEditorTipCard m_tipCardVM;
    protected bool m_showTips = true;

    public BindableBinding<EditorHeaderedPanel<TModel>, IEditorTipCard> CardBinding => new( this, Binding.Property( ( EditorHeaderedPanel<TModel> s ) => s.Card ) );
    public IEditorTipCard Card
    {
        get { return m_tipCardVM; }
        set
        {
            // This compares references, so assigning the same card object again raises no
            // notification even if its contents changed.
            if ( ReferenceEquals( m_tipCardVM, value ) )
                return;

            m_tipCardVM = value;
            OnPropertyChanged();
        }
    }

    public BindableBinding<EditorHeaderedPanel<TModel>, bool> ShowTipDotsBinding => new( this, Binding.Property( ( EditorHeaderedPanel<TModel> s ) => s.ShowTipDots ) );
    public bool ShowTipDots
    {
        get { return m_showTips; }
        set
        {
            // Notifies only on an actual change, so bindings that set it two-way do not loop.
            if ( m_showTips != value )
            {
                m_showTips = value;
                OnPropertyChanged();
            }
        }
    }


    /// <summary>
    /// Returns null when no DataContext is set or it is not a TModel.
    /// </summary>
    protected TModel GetModel() =>
        DataContext as TModel;
}

public abstract class EditorTreeHeaderedPanel<TModel> : EditorHeaderedPanel<TModel>
    where TModel : class, IAspect
{
    protected readonly ControlTree m_tree = new() { RowHeight = Ruler.ItemHeight };

    public EditorTreeHeaderedPanel()
    {
        m_header.Height = Ruler.HeaderHeight;
        m_header.BorderTop = 0;
        m_header.BorderBottom = 0;

        m_tree.ThemeBinding.Bind( this, c => c.Theme );
        m_container.Content = m_tree;
    }

    protected void OnModelDataExpanded( object sender, NotifyCollectionChangedEventArgs e )
    {
        m_tree.TryReloadKeepFocus();
    }

    protected override void Dispose( bool disposing )
    {
        if ( disposing )
        {
            // Data store and container content are cleared before the base disposal runs.
            m_tree.DataStore = null;
            m_container.Content = null;
        }
        base.Dispose( disposing );
    }
}
