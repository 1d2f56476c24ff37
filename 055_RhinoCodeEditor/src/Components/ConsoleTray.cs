/*
 * Abstract base for console panels that show a context identity in the header's right tray: a
 * marker dot flags a new context, and a label shows the context name. Each public property raises
 * a change notification only when its value actually changes. The header controls bind to this
 * panel's own properties, so subclasses and callers only set those properties. ConsoleTreeTray
 * hosts a themed tree in the body. It routes the tree's selection events to an overridable hook
 * and detaches the tree again on dispose.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Collections.Specialized;

namespace RhinoCodeEditor.Components;

public abstract class ConsoleTray<TModel> : HeaderedPanel where TModel : class
{
    #region Properties
    protected bool m_devMode;
    public BindableBinding<ConsoleTray<TModel>, bool> DeveloperModeBinding
        => new(this, Binding.Property<bool>(nameof(DeveloperMode)));
    public bool DeveloperMode
    {
        get => m_devMode;
        set
        {
            if (m_devMode != value)
            {
                m_devMode = value;
                OnPropertyChanged(nameof(DeveloperMode));
            }
        }
    }

    protected IEditorTipCard m_tipCardVM;
    public BindableBinding<ConsoleTray<TModel>, IEditorTipCard> CardBinding
        => new(this, Binding.Property<IEditorTipCard>(nameof(Card)));
    public IEditorTipCard Card
    {
        get => m_tipCardVM;
        set
        {
            if (m_tipCardVM == value) return;
            m_tipCardVM = value;
            OnPropertyChanged(nameof(Card));
        }
    }

    public BindableBinding<ConsoleTray<TModel>, ContextIdentity> ContextIdBinding
        => new(this, Binding.Property<ContextIdentity>(nameof(ContextId)));
    public ContextIdentity ContextId
    {
        get => m_contextId;
        set
        {
            // Null is stored as ContextIdentity.Empty, so clearing the context never leaves the
            // field null for the label converter to read.
            var cId = value ?? ContextIdentity.Empty;
            if (m_contextId != cId)
            {
                // The field must be assigned before the notification is raised, because the label
                // converter reads the field instead of its argument.
                m_contextId = cId;
                OnPropertyChanged(nameof(ContextId));
            }
        }
    }

    protected bool m_showContextId;
    public BindableBinding<ConsoleTray<TModel>, bool> ShowContextIdBinding
        => new(this, Binding.Property<bool>(nameof(ShowContextId)));
    public bool ShowContextId
    {
        get => m_showContextId;
        set
        {
            if (m_showContextId != value)
            {
                m_showContextId = value;
                OnPropertyChanged(nameof(ShowContextId));
            }
        }
    }

    protected bool m_newContextId;
    public BindableBinding<ConsoleTray<TModel>, bool> HasNewContextBinding
        => new(this, Binding.Property<bool>(nameof(HasNewContext)));
    public bool HasNewContext
    {
        get => m_newContextId;
        set
        {
            if (m_newContextId != value)
            {
                m_newContextId = value;
                OnPropertyChanged(nameof(HasNewContext));
            }
        }
    }
    #endregion


    protected readonly ControlBoardLabel m_contextLabel = new()
    {
        TextAlignment = Eto.Forms.TextAlignment.Right
    };
    protected readonly MarkerDot m_contextMarker = new(MessageKind.Information);
    protected ContextIdentity m_contextId = ContextIdentity.Empty;


    /// <summary>
    /// Shares the header with its right tray: the marker and label are appended after the tray's
    /// left padding is widened.
    /// </summary>
    public ConsoleTray() : base()
    {
        // The header is half a grab bar shorter than the standard header height and has no top or
        // bottom border lines.
        m_header.Height = Ruler.HeaderHeight - Ruler.GrabBarWidth / 2;
        m_header.BorderTop = 0;
        m_header.BorderBottom = 0;

        // The marker dot shows its modified state whenever HasNewContext is true.
        m_contextMarker.IsModifiedBinding.Bind(this, c => c.HasNewContext);
        m_contextMarker.ThemeBinding.Bind(this, c => c.Theme);

        m_contextLabel.VisibleBinding.Bind(this, c => c.ShowContextId);
        m_contextLabel.ThemeBinding.Bind(this, c => c.Theme);
        // Only the identity-to-text direction is given; the null argument supplies no conversion
        // from label text back to an identity.
        m_contextLabel.TextBinding
            .Convert<ContextIdentity>(
                null,
                (cid) =>
                {
                    // The converter ignores cid and reads m_contextId, which already holds the new
                    // value when the ContextId notification fires.
                    return m_contextId.Name;
                })
            .Bind(this, c => c.ContextId);

        var pad = m_header.RightTray.Padding;
        // Only the left padding is replaced with Ruler.Padding; the top, right and bottom values
        // are carried over from the current padding.
        m_header.RightTray.Padding = new(Ruler.Padding, pad.Top, pad.Right, pad.Bottom);
        m_header.RightTray.AddToTray(m_contextMarker, false);
        m_header.RightTray.AddToTray(m_contextLabel, false);
    }
    /// <summary>
    /// Returns null when the DataContext is unset or is not a TModel.
    /// </summary>
    protected TModel GetModel() => DataContext as TModel;

    protected virtual void OnDeveloperModeChanged()
    {
    }
}

/// <summary>
/// Console tray whose body is a ControlTree; subclasses override OnSelectedChanged(EventArgs) to
/// react to tree selection.
/// </summary>
public abstract class ConsoleTreeTray<TModel> : ConsoleTray<TModel> where TModel : class
{
    protected readonly ControlTree m_tree = new() { RowHeight = Ruler.ItemHeight };

    protected ConsoleTreeTray() : base()
    {
        m_tree.SelectionChanged += OnSelectedChanged;
        m_tree.ThemeBinding.Bind(this, c => c.Theme);

        m_container.Content = m_tree;
    }

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        // Runs after the base theme update so the console field color replaces whatever background
        // the base applied.
        BackgroundColor = Theme.TrayConsoleFieldColor;
    }

    #region Event handling
    protected virtual void OnSelectedChanged(EventArgs e)
    {
    }
    /// <summary>
    /// Adapts the tree's event signature to the single-argument virtual hook.
    /// </summary>
    protected void OnSelectedChanged(object sender, EventArgs e) => OnSelectedChanged(e);
    #endregion

    #region Vistor handling

    /// <summary>
    /// Meant as a handler for a collection-changed event; it reloads the tree but keeps the focused
    /// item.
    /// </summary>
    protected void OnModelDataExpanded(object sender, NotifyCollectionChangedEventArgs e)
    {
        m_tree.TryReloadKeepFocus();
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Detach the handler and drop the data store before base disposal, so the tree no
            // longer calls back into this panel or holds its items.
            m_tree.SelectionChanged -= OnSelectedChanged;
            m_tree.DataStore = null;

            m_container.Content = null;
        }
        base.Dispose(disposing);
    }
}
