/*
 * Provides base panels for browser-style trees: one with a thin header that sets its tooltip from
 * a Uri, and a tree panel that turns a primary-button press followed by pointer movement into a
 * drag-and-drop. TryGrab records the item and position under a press, OnTreeMouseMove starts the
 * drag once the pointer has moved far enough, and mouse up or a drag attempt clears the grab.
 * WaitMaybeDragAsync lets callers wait briefly to tell a click from a drag. The tip card's owner
 * follows the window the panel is loaded into and is cleared on unload and disposal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public abstract class EditorBrowserPanel<TModel> : EditorHeaderedPanel<TModel>, INotifyPropertyChanged
    where TModel : class, IAspect
{
    public EditorBrowserPanel()
    {
        m_header.Height = Ruler.HeaderHeight;
        m_header.BorderTop = 0;
        m_header.BorderBottom = 1;
    }

    protected void SetTooltip( Uri uri )
    {
        // An absolute file Uri is shown as a normalized path; any other is shown as its unescaped
        // absolute form, so "%20" appears as a space.
        ToolTip = uri.IsAbsoluteUri && uri.IsFile ? uri.ToNormPath() : Uri.UnescapeDataString( uri.AbsoluteUri );
    }

    protected void ClearTooltip()
    {
        ToolTip = null;
    }
}


public abstract class EditorBrowserPanel<TModel, T> : EditorBrowserPanel<TModel>
where TModel : class, IAspect
{
    /// <summary>
    /// Distance the pointer must move from the grab point before a drag starts; shorter moves stay
    /// clicks.
    /// </summary>
    protected const int GRAB_OFFSET = 3;


    protected readonly AutoTokenSource m_dragTokens = new();
    protected readonly Dictionary<Uri, bool> m_expandStates = new();
    protected readonly ControlTree m_tree = new() { RowHeight = Ruler.ItemHeight };
    protected readonly ControlBoardTipCard m_boardCard;

    /// <summary>
    /// Becomes false when a press in the tree includes the alternate button, and true again on the
    /// next press without it.
    /// </summary>
    protected bool m_canPreview = true;
    protected int m_dragDelayMs = 25;

    /// <summary>
    /// Set together with m_grabItem only by TryGrab; null means no drag is pending.
    /// </summary>
    protected PointF? m_grabPosition;
    protected T m_grabItem;


    protected EditorBrowserPanel()
    {
        m_boardCard = new ControlBoardTipCard( null );
        m_boardCard.ThemeBinding.Bind( this, t => t.Theme );

        m_tree.MouseUp += OnTreeMouseUp;
        m_tree.MouseDown += OnTreeMouseDown;
        m_tree.MouseMove += OnTreeMouseMove;

        m_tree.ThemeBinding.Bind( this, c => c.Theme );
        m_container.Content = m_tree;
    }


    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        m_tree.BackgroundColor = Theme.TrayBrowserFieldColor;
    }

    protected virtual void OnModelDataExpanded( object sender, NotifyCollectionChangedEventArgs e )
    {
        m_tree.TryReloadKeepFocus();
    }


    #region Drag and Dragging

    protected virtual void OnTreeMouseMove( object sender, MouseEventArgs e )
    {
        // Example: grabbed at (10,10), pointer now at (11,12), distance is about 2.24, which is
        // below 3, so nothing happens yet.
        if ( m_grabPosition is null || m_grabPosition.Value.Distance( e.Location ) < GRAB_OFFSET )
            return;

        if ( false == m_tree.IsDragDropping )
        {
            if ( TryGetDrag( m_grabItem, out var data ) )
                m_tree.DoDragDrop( data, DragEffects.Move );
        }

        // Cleared whether or not a drag started, so one press yields at most one drag attempt.
        m_grabPosition = null;
        m_grabItem = default;
    }

    protected virtual void OnTreeMouseDown( object sender, MouseEventArgs e )
    {
        m_canPreview = !e.Buttons.HasFlag( MouseButtons.Alternate );
    }

    protected virtual void OnTreeMouseUp( object sender, MouseEventArgs e )
    {
        m_grabPosition = null;
        m_grabItem = default;
    }

    /// <summary>
    /// Subclasses override this to package the item; this default declines, so no drag starts.
    /// </summary>
    protected virtual bool TryGetDrag( T item, out DataObject data )
    {
        data = default;
        return false;
    }

    /// <summary>
    /// Waits m_dragDelayMs (25 ms by default) and returns true only if the token was not cancelled
    /// meanwhile and no drag is running.
    /// </summary>
    protected async Task<bool> WaitMaybeDragAsync()
    {
        var token = m_dragTokens.NextToken();
        await Task.Delay( m_dragDelayMs );

        // Can dismiss return if soon after mousedown drag then mouse up.
        if ( token.IsCancellationRequested )
            return false;

        // Ensure it isn't a drag operation.
        return m_tree.IsDragDropping is false;
    }
    #endregion


    #region Layout Input support

    protected override void OnLoadComplete( EventArgs e )
    {
        base.OnLoadComplete( e );
        // The parent window can only be found once the panel is loaded into its window.
        m_boardCard.Owner = FindParent<Window>();
    }

    protected override void OnUnLoad( EventArgs e )
    {
        m_boardCard.Owner = null;
        base.OnUnLoad( e );
    }

    protected bool TryGrab( MouseEventArgs args )
    {
        m_grabPosition = default;
        m_grabItem = default;

        // The `is MouseButtons.Primary` pattern checks equality, so a press with the primary and
        // another button together grabs nothing.
        if ( args.Buttons is MouseButtons.Primary && m_tree.GetCellAt( args.Location ).Item is T item )
        {
            m_grabPosition = args.Location;
            m_grabItem = item;
            return true;
        }

        return false;
    }
    #endregion

    #region Disposal
    /// <summary>
    /// Handlers are detached and the tree emptied before it is disposed, so it raises no further
    /// events into this panel.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
        if ( disposing )
        {
            m_boardCard.Owner = null;
            m_boardCard.Dispose();
            m_tree.MouseMove -= OnTreeMouseMove;
            m_tree.MouseDown -= OnTreeMouseDown;
            m_tree.MouseUp -= OnTreeMouseUp;
            m_tree.DataStore = default;
            m_tree.ReloadData();
            m_tree.Dispose();
            Content = null;
        }
        base.Dispose( disposing );
    }
    #endregion
}
