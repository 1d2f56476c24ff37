/*
 * Presents a function editor's functions as the data store of an Eto tree grid, with one top-level
 * row per function and scalar and vector argument rows beneath it. The store subscribes to the
 * editor's display and function-change events. It keeps its row list in step with the editor's
 * current set of functions and keeps each row's expansion matched to that function's GripsOn flag.
 * Rows hold a reference to the store and call back into it to ask the view to reload or repaint
 * them. Each row's Values array holds a kind label, a name and the row itself, which the grid
 * columns read by index.
 */
using Grasshopper.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TreeGridView = Eto.Forms.TreeGridView;

namespace Grasshopper.UI.Graphing;

/// <summary>
/// The grid reads top-level rows only through Count and the indexer; deeper rows come from each
/// item's own Children collection.
/// </summary>
public sealed class FunctionEditorStore : Eto.Forms.ITreeGridStore<Eto.Forms.ITreeGridItem>
{
  private readonly TreeGridView _view;
  private readonly FunctionEditorBase _editor;
  private readonly List<FunctionGridItem> _list;

  internal FunctionEditorStore(FunctionEditorBase editor, TreeGridView view)
  {
    _view = view ?? throw new ArgumentNullException(nameof(view));
    _editor = editor ?? throw new ArgumentNullException(nameof(editor));

    editor.DisplayChanged += EditorDisplayChangedHandler;
    editor.FunctionsChanged += EditorFunctionChangedHandler;

    _list = new List<FunctionGridItem>();
    // Initial rows follow the editor's own index order.
    for (int i = 0; i < editor.Count; ++i)
      _list.Add(new FunctionGridItem(editor[i], this));
  }

  private void EditorDisplayChangedHandler(object sender, EventArgs e)
  {
    foreach (FunctionGridItem item in _list)
    {
      // Only rows whose expansion disagrees with GripsOn are reloaded, but the view is repainted
      // afterwards in every case.
      if (item.Expanded == item.Ui.GripsOn)
        continue;

      item.Expanded = item.Ui.GripsOn;
      _view.ReloadItem(item);
    }
    _view.Invalidate();
  }

  private void EditorFunctionChangedHandler(object sender, FunctionsChangedEventArgs e)
  {
    bool redraw = false;
    // Walks backwards so RemoveAt never shifts an index not yet visited; drops every row whose
    // function is absent from e.All.
    for (int i = _list.Count - 1; i >= 0; --i)
    {
      if (e.All.Contains(_list[i].Ui))
        continue;

      _list.RemoveAt(i);
      redraw = true;
    }

    // New functions are appended, so surviving rows keep their old order: with rows [A, B] and All
    // [B, C], A is removed and C added, giving [B, C].
    foreach (var ui in e.All)
      if (_list.Find(item => ui == item.Ui) == null)
      { _list.Add(new FunctionGridItem(ui, this)); redraw = true; }

    // Any added or removed row needs a full reload; otherwise a repaint is enough to show changed
    // names or values.
    if (redraw)
      _view.ReloadData();
    else
      _view.InvalidateSafe();
  }

  int Eto.Forms.IDataStore<Eto.Forms.ITreeGridItem>.Count
  {
    get { return _list.Count; }
  }
  Eto.Forms.ITreeGridItem Eto.Forms.IDataStore<Eto.Forms.ITreeGridItem>.this[int index]
  {
    get { return _list[index]; }
  }

  internal void InvalidateView()
  {
    _view.Invalidate();
  }

  internal void UpdateItem(Eto.Forms.ITreeGridItem item)
  {
    _view.ReloadItem(item);
  }
}

#region AbstractItem

/// <summary>
/// Shared base that ties every row, at any depth, to the FunctionUi it belongs to.
/// </summary>
internal abstract class AbstractItem : Eto.Forms.TreeGridItem
{
  protected AbstractItem(FunctionUi ui)
  {
    Ui = ui ?? throw new ArgumentNullException(nameof(ui));
  }

  internal FunctionUi Ui { get; }
}

#endregion

#region FunctionGridItem

internal sealed class FunctionGridItem : AbstractItem
{
  private readonly FunctionEditorStore _store;

  public FunctionGridItem(FunctionUi ui, FunctionEditorStore store)
    : base(ui)
  {
    _store = store;

    // Index 0 feeds the Hierarchy column and index 1 the Name column; index 2 is the row itself.
    Values = new object[] { "Function", ui.Nomen.Name, this };
    Children.AddRange(CreateChildren(ui));
    Expanded = ui.GripsOn;

    ui.Arguments.ArgumentsAdded += ArgumentsAddedHandler;
    ui.Arguments.ArgumentsRemoved += ArgumentsRemovedHandler;
    ui.Arguments.ArgumentsChanged += ArgumentChangedHandler;
  }

  /// <summary>
  /// Lazy iterator, so slider bundling happens as Children.AddRange enumerates it. The first
  /// scalar's slider becomes the root and each later slider is associated with its bundle. Every
  /// call makes new items and sliders.
  /// </summary>
  private static IEnumerable<Eto.Forms.ITreeGridItem> CreateChildren(FunctionUi ui)
  {
    Slider.Slider root = null;
    foreach (var s in ui.Arguments.AllScalars)
    {
      var item = new ScalarArgumentItem(ui, s);
      if (root == null)
        root = item.Slider;
      else
        root.Bundle.Associate(item.Slider);

      yield return item;
    }

    foreach (var v in ui.Arguments.AllVectors)
      if (v.Parent == int.MinValue)
        yield return new VectorArgumentItem(ui, v);
  }

  private void ArgumentsRemovedHandler(object sender, ArgumentEventArgs e)
  {
    // Rebuilds every child row, with new sliders, rather than patching the list.
    Children.Clear();
    Children.AddRange(CreateChildren(Ui));
    _store.UpdateItem(this);
  }

  private void ArgumentsAddedHandler(object sender, ArgumentEventArgs e)
  {
    Children.Clear();
    Children.AddRange(CreateChildren(Ui));
    _store.UpdateItem(this);
  }

  private void ArgumentChangedHandler(object sender, ArgumentEventArgs e)
  {
    // Only direct vector children are renamed, looked up by index in the event's collection;
    // scalar rows keep their names and nested vector rows are not visited.
    foreach (var item in Children)
    {
      if (item is not VectorArgumentItem vai)
        continue;

      var arg = e.Collection.FindVector(vai.Argument.Index);
      vai.Values[1] = arg.Nomen.Name;
    }

    _store.InvalidateView();
  }
}

#endregion

#region ScalarArgumentItem

internal sealed class ScalarArgumentItem : AbstractItem
{
  public ScalarArgumentItem(FunctionUi ui, ScalarArgument arg)
    : base(ui)
  {
    Argument = arg;
    Values = new object[] { "Scalar", arg.Nomen.Name, this };

    Slider = new Slider.Slider(arg.Number);
    Slider.SliderValueChanged += SliderValueChangedHandler;
  }

  public Slider.Slider Slider { get; }
  public ScalarArgument Argument { get; }

  private void SliderValueChangedHandler(object sender, Slider.SliderEventArgs e)
  {
    // The slider's average value is offered to the argument; the result of TryAssignValue is
    // ignored.
    decimal value = e.Slider.Values.Average;
    Argument.TryAssignValue(value);
  }
}

#endregion

#region VectorArgumentItem

internal sealed class VectorArgumentItem : AbstractItem
{
  public VectorArgumentItem(FunctionUi ui, VectorArgument arg)
    : base(ui)
  {
    Argument = arg;
    Values = new object[] { "Vector", arg.Nomen.Name, this };

    // Each vector whose Parent equals this argument's Index gets a row, which in turn collects its
    // own children, building the whole subtree.
    foreach (var childArg in ui.Arguments.AllVectors)
      if (childArg.Parent == arg.Index)
        Children.Add(new VectorArgumentItem(ui, childArg));

    Expanded = true;
  }

  public VectorArgument Argument { get; }
}

#endregion

#region Event Args

/// <summary>
/// Carries the full current set of functions and the modified subset, both materialised to arrays
/// when constructed.
/// </summary>
public sealed class FunctionsChangedEventArgs : EventArgs
{
  private readonly FunctionUi[] _modified;
  private readonly FunctionUi[] _complete;

  public FunctionsChangedEventArgs(IEnumerable<FunctionUi> complete, IEnumerable<FunctionUi> modified)
  {
    _complete = complete.ToArray();
    _modified = modified.ToArray();
  }

  public FunctionUi[] All => _complete.Duplicate();
  public FunctionUi[] Modified => _modified.Duplicate();
}

#endregion
