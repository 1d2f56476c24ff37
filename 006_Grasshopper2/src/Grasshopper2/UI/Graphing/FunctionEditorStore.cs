using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.UI.Slider;
using GrasshopperIO;

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  /// Provide a bridge between the <see cref="FunctionEditorBase"/>'s collection of
  /// <see cref="FunctionUi"/> and a UI element that needs to display them in a tree-like manner.
  /// </summary>
  public sealed class FunctionEditorStore : ITreeGridStore<ITreeGridItem>
  {
    #region Constants
    #region Fields
    /// <summary>
    /// The grid whose content will be fed.
    /// </summary>
    private readonly TreeGridView _view;
    /// <summary>
    /// The feeding <see cref="FunctionEditorBase"/>.
    /// </summary>
    private readonly FunctionEditorBase _editor;
    /// <summary>
    /// The internal list of items.
    /// </summary>
    private readonly List<FunctionGridItem> _list;
    #endregion
    #endregion

    #region Constructors
    /// <summary>
    /// Instantiate a new store for the supplied <paramref name="editor"/>. The grid has already
    /// been configured to house <see cref="FunctionGridItem"/> and the correct cell bindings but
    /// no reload is necessary.
    /// </summary>
    /// <param name="editor">The editor being linked to.</param>
    /// <param name="view">The grid view.</param>
    /// <exception cref="ArgumentNullException"><paramref name="editor"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="view"/> is null.</exception>
    internal FunctionEditorStore(FunctionEditorBase editor, TreeGridView view)
    {
      _view = view ?? throw new ArgumentNullException(nameof(view));
      _editor = editor ?? throw new ArgumentNullException(nameof(editor));
      // The store subscribes to the editor and never unsubscribes, so it stays reachable for as
      // long as the editor lives.
      editor.DisplayChanged += EditorDisplayChangedHandler;
      editor.FunctionsChanged += EditorFunctionChangedHandler;
      _list = new List<FunctionGridItem>();
      for (var index = 0; index < editor.Count; index++)
        _list.Add(new FunctionGridItem(editor[index], this));
    }
    #endregion

    #region Event handlers
    /// <summary>
    /// Invoked when display of an item changes.
    /// </summary>
    private void EditorDisplayChangedHandler(object sender, EventArgs e)
    {
      // Sync grip expansion state back into the grid.
      foreach (var item in _list)
      {
        // Only items whose expansion differs from the grips state are reloaded; reloading every
        // row would reset the grid's layout for no reason.
        if (item.Expanded == item.Ui.GripsOn)
          continue;

        item.Expanded = item.Ui.GripsOn;
        _view.ReloadItem(item);
      }
      // A full invalidate is still needed, because display changes such as colours do not alter
      // expansion.
      _view.Invalidate();
    }

    /// <summary>
    /// Invoked when the Functions have changed somehow.
    /// </summary>
    private void EditorFunctionChangedHandler(object sender, FunctionsChangedEventArgs e)
    {
      bool reloadAll = false;
      // The walk runs backwards so RemoveAt does not shift indices that are still to be visited.
      for (var index = _list.Count - 1; index >= 0; index--)
      {
        if (e.All.Contains(_list[index].Ui))
          continue;
        _list.RemoveAt(index);
        reloadAll = true;
      }
      foreach (var proxy in e.All)
      {
        // Matching is by reference, so an equal but distinct FunctionUi counts as new.
        if (_list.Find(item => proxy == item.Ui) == null)
        {
          _list.Add(new FunctionGridItem(proxy, this));
          reloadAll = true;
        }
      }

      // Adding or removing rows changes the tree shape and needs a full reload; otherwise only a
      // redraw is required.
      if (reloadAll)
        _view.ReloadData();
      else
        _view.InvalidateSafe();
    }
    #endregion

    #region Interface ITreeGridStore<ITreedGridItem>
    /// <inheritdoc />
    int IDataStore<ITreeGridItem>.Count => _list.Count;
    /// <inheritdoc />
    ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => _list[index];
    #endregion

    #region Methods
    /// <summary>
    /// Cause the feeding <see cref="TreeGridView"/> to invalidate (redraw without layout).
    /// </summary>
    internal void InvalidateView()
    {
      _view.Invalidate();
    }

    /// <summary>
    /// Cause the feeding <see cref="TreeGridView"/> to reload a single item.
    /// </summary>
    internal void UpdateItem(ITreeGridItem item)
    {
      _view.ReloadItem(item);
    }
    #endregion
  }
}
