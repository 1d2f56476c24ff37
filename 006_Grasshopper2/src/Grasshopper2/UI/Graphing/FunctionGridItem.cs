using System;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Slider;

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  /// Abstract base for displaying the contents of a <see cref="FunctionUi"/>.
  /// </summary>
  internal abstract class AbstractItem : TreeGridItem
  {
    protected AbstractItem(FunctionUi ui)
    {
      Ui = ui ?? throw new ArgumentNullException(nameof(ui));
    }
    internal FunctionUi Ui { get; }
  }

  /// <summary>
  /// Provide an item for displaying a <see cref="FunctionUi"/> and its contents.
  /// </summary>
  internal sealed class FunctionGridItem : AbstractItem
  {
    #region Constants
    #region Fields
    /// <summary>
    /// The store to which this item belongs.
    /// </summary>
    private readonly FunctionEditorStore _store;
    #endregion
    #endregion

    #region Constructors
    /// <summary>
    /// Instantiate a new display item backed by a <see cref="FunctionUi"/>.
    /// </summary>
    /// <param name="ui">The <see cref="FunctionUi"/> with which display is concerned.</param>
    /// <param name="store">The creating store.</param>
    /// <exception cref="ArgumentNullException"><paramref name="ui"/> is null.</exception>
    public FunctionGridItem(FunctionUi ui, FunctionEditorStore store)
      : base(ui)
    {
      _store = store;
      // The item places itself last in Values so cell bindings can reach the item from a row.
      Values = ["Function", ui.Nomen.Name, this];
      // Children reflect the arguments as they are now; the argument event handlers rebuild them
      // when arguments are added or removed.
      Children.AddRange(CreateChildren(ui));
      Expanded = ui.GripsOn;

      // These subscriptions tie the item to the FunctionUi's arguments and are never removed.
      ui.Arguments.ArgumentsAdded += ArgumentsAddedHandler;
      ui.Arguments.ArgumentsRemoved += ArgumentsRemovedHandler;
      ui.Arguments.ArgumentsChanged += ArgumentChangedHandler;
    }
    #endregion

    #region Methods
    private static IEnumerable<ITreeGridItem> CreateChildren(FunctionUi ui)
    {
      // The first scalar's slider is the root of a bundle; every later scalar slider is associated
      // with it.
      Grasshopper2.UI.Slider.Slider root = null;
      foreach (var scalar in ui.Arguments.AllScalars)
      {
        var scalarArgumentItem = new ScalarArgumentItem(ui, scalar);
        if (root == null)
          root = scalarArgumentItem.Slider;
        else
          root.Bundle.Associate(scalarArgumentItem.Slider);
        yield return scalarArgumentItem;
      }
      foreach (var vector in ui.Arguments.AllVectors)
      {
        // Only top-level vectors are yielded here; the sentinel int.MinValue marks a vector with
        // no parent, and nested vectors are added by VectorArgumentItem.
        if (vector.Parent == int.MinValue)
          yield return new VectorArgumentItem(ui, vector);
      }
    }
    #endregion

    #region Event handlers
    /// <summary>
    /// Called when <see cref="Argument"/>s have been removed.
    /// </summary>
    private void ArgumentsRemovedHandler(object _, ArgumentEventArgs __)
    {
      // The rebuild is a full one, so slider bundles and per-child expansion are created afresh.
      Children.Clear();
      Children.AddRange(CreateChildren(Ui));

      _store.UpdateItem(this);
    }

    /// <summary>
    /// Called when <see cref="Argument"/>s have been added.
    /// </summary>
    private void ArgumentsAddedHandler(object _, ArgumentEventArgs __)
    {
      Children.Clear();
      Children.AddRange(CreateChildren(Ui));

      _store.UpdateItem(this);
    }

    /// <summary>
    /// Called when <see cref="Argument"/> has changed.
    /// </summary>
    private void ArgumentChangedHandler(object _, ArgumentEventArgs e)
    {
      foreach (var item in Children)
      {
        if (item is VectorArgumentItem vectorItem)
        {
          // Only vector names are refreshed here; scalar rows are just redrawn by the invalidate
          // below.
          var vector = e.Collection.FindVector(vectorItem.Argument.Index);
          vectorItem.Values[1] = vector.Nomen.Name;
        }
      }

      _store.InvalidateView();
    }
    #endregion
  }

  /// <summary>
  /// Provide an item for displaying the extent of a scalar <see cref="Argument"/>.
  /// </summary>
  internal sealed class ScalarArgumentItem : AbstractItem
  {
    #region Constructors
    public ScalarArgumentItem(FunctionUi ui, ScalarArgument arg)
      : base(ui)
    {
      Argument = arg;
      Values = ["Scalar", arg.Nomen.Name, this];
      Slider = new Grasshopper2.UI.Slider.Slider(arg.Number);
      Slider.SliderValueChanged += SliderValueChangedHandler;
    }
    #endregion

    #region Properties
    public Grasshopper2.UI.Slider.Slider Slider { get; }
    public ScalarArgument Argument { get; }
    #endregion

    #region Event handlers
    private void SliderValueChangedHandler(object sender, SliderEventArgs e)
    {
      // The slider may hold several values; their average is what is written to the argument.
      var average = e.Slider.Values.Average;
      Argument.TryAssignValue(average);
    }
    #endregion
  }

  /// <summary>
  /// Provide an item for displaying the extent of a vector <see cref="Argument"/>.
  /// </summary>
  internal sealed class VectorArgumentItem : AbstractItem
  {
    #region Constructors
    public VectorArgumentItem(FunctionUi ui, VectorArgument arg)
      : base(ui)
    {
      Argument = arg;
      Values = ["Vector", arg.Nomen.Name, this];
      // Children are found by scanning every vector for this index as its parent, so nesting can
      // go to any depth.
      foreach (var subArg in ui.Arguments.AllVectors)
      {
        if (subArg.Parent == arg.Index)
          Children.Add(new VectorArgumentItem(ui, subArg));
      }
      Expanded = true;
    }
    #endregion

    #region Properties
    public VectorArgument Argument { get; }
    #endregion
  }
}
