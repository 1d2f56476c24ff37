/*
 * Problems tray that lists diagnostics as a flat tree under one root. Set stores the full list,
 * and Reset rebuilds the root's children from the entries that match the given DiagnoseOptions, so
 * filtering never drops the stored list. UpdateStyle takes the error, warning and info icons from
 * the active theme and passes them to every item. Selecting an item raises SelectionChanged with
 * that item. A right click selects the item under the pointer and opens a menu that copies the
 * messages of the selected items to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Debugger;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.UI;
using LH=Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Panels.Consoles;

internal sealed class DiagnosticsTray : BaseConsoleTray
{
    public event EventHandler<DiagnosticsTraySelectionChangedArgs> SelectionChanged;

    /// <summary>
    /// Counts only the diagnostics shown after filtering, not every stored one.
    /// </summary>
    public int Count => _root.Children.Count;
    
    #region Controls

    /// <summary>
    /// Null until UpdateStyle finds them in the theme; items built before then are handed null
    /// icons.
    /// </summary>
    private Icon _errorIcon;
    private Icon _warningIcon;
    private Icon _infoIcon;
    
    private readonly TreeGridItem _root = new();
    private readonly ControlTree _treeControl = new() { RowHeight = Theme.ItemHeight };
    private readonly List<Diagnostic> _diagnostics = [];
    private readonly GridColumn _itemsColumn = new()
    {
        DataCell = new ImageTextCell(0, 1),
        AutoSize = true,
        Resizable = false,
        Editable = false,
    };
    
    private readonly ContextMenu _ctxMenu = new();
    private readonly ButtonMenuItem _copyMessageMenu = new ButtonMenuItem() { Text = LH.LocalizeString("Copy Message", 683) };

    #endregion

    public DiagnosticsTray(ICommands cmds, CodeEditorLaunchOptions options) : base(LH.LocalizeString("Problems", 413), options)
    {
        m_header.LeftTray.InsertSeparatorToTray(0, true);
        m_header.LeftTray.InsertToTray(0, cmds.Find<ToggleWarningsCommand>().CreateButton(), false);
        m_header.LeftTray.InsertToTray(0, cmds.Find<ToggleInfosCommand>().CreateButton(), false);

        _treeControl.Columns.Add(_itemsColumn);
        _treeControl.DataStore = _root;
        _treeControl.SelectionChanged += OnTreeSelectionChanged;
        _ctxMenu.Items.Add(_copyMessageMenu);
        _copyMessageMenu.Click += OnCopySelectedValue;
        
        m_container.Content = _treeControl;
    }

    public void BeginDiagnoseProgress()
    {
        BeginRefresh();
    }
    
    public void EndDiagnoseProgress()
    {
        EndRefresh();
    }
    
    public void Set(IEnumerable<Diagnostic> diagnostics, DiagnoseOptions options)
    {
        _diagnostics.Clear();
        _diagnostics.AddRange(diagnostics);

        Reset(options);
    }

    private void Reset(DiagnoseOptions options)
    {
        // The tree stays disabled while its root is rebuilt and reloaded. EndRefresh removes the
        // busy message once results have arrived.
        _treeControl.Enabled = false;
        
        EndRefresh();
        RefreshDiagnostics(options);
        
        _treeControl.ReloadData();
        _treeControl.Enabled = true;
    }

    private void RefreshDiagnostics(DiagnoseOptions options)
    {
        // Each call starts from an empty root, so the shown items reflect only the latest options.
        _root.Children.Clear();
        
        foreach (var d in _diagnostics.Where(d => d.Matches(options)))
        {
            var item = new DiagnosticsTrayItem(d);
            item.SetIcon(_errorIcon, _warningIcon, _infoIcon);
            _root.Children.Add(item);
        }
    }

    #region Style

    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);
        
        // Each icon is replaced only when the theme provides it; otherwise the previous one is
        // kept.
        if (ThemeRegistry.ActiveTheme.TryGetIcon(DiagnosticSeverity.Error, out Icon icon, IconStyle.Highlighted, IconSize.Compact))
            _errorIcon = icon;

        if (ThemeRegistry.ActiveTheme.TryGetIcon(DiagnosticSeverity.Warning, out icon, IconStyle.Highlighted, IconSize.Compact))
            _warningIcon = icon;
            
        if (ThemeRegistry.ActiveTheme.TryGetIcon(DiagnosticSeverity.Info, out icon, IconStyle.Highlighted, IconSize.Compact))
            _infoIcon = icon;
        
        // Existing items get the new icons here; items made later get them in RefreshDiagnostics.
        foreach (var child in _root.Children.OfType<DiagnosticsTrayItem>())
        {
            child.SetIcon(_errorIcon, _warningIcon, _infoIcon);
        }
        
        _treeControl.UpdateTheme();
    }

    #endregion

    #region Interactions

    public override void ClearView()
    {
        _diagnostics.Clear();
        _root.Children.Clear();
        _treeControl.ReloadData();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);

        if (e.Buttons.HasFlag(MouseButtons.Alternate))
        {
            // The mouse location is in tray coordinates; subtracting the container's location
            // converts it to the tree's coordinates for GetCellAt.
            var pt = e.Location - m_container.Location;

            // A right click on empty space keeps the current selection but still opens the menu.
            if (_treeControl.GetCellAt(pt)?.Item is DiagnosticsTrayItem item)
                _treeControl.SelectedItem = item;
                
            _ctxMenu.Show();
        }
    }
    
    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        // Stretches the only column to the tray's full width.
        _itemsColumn.Width = this.Size.Width;
    }

    private void OnTreeSelectionChanged(object sender, EventArgs e)
    {
        if (_treeControl.SelectedItem is DiagnosticsTrayItem item)
            SelectionChanged?.Invoke(this, new DiagnosticsTraySelectionChangedArgs(item));
    }

    private void OnCopySelectedValue(object sender, EventArgs e)
    {
        var v = new System.Text.StringBuilder();
        // Writes one line per selected item; with nothing selected, the clipboard gets an empty
        // string.
        foreach (var item in _treeControl.SelectedItems.OfType<DiagnosticsTrayItem>())
        {
            v.AppendLine(item.Diagnostic.Message);
        }

        Clipboard.Instance.Text = v.ToString();
    }
    
    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _copyMessageMenu.Click -= OnCopySelectedValue;
        }
        base.Dispose(disposing);
    }
}
