/*
 * Builds nested Eto panels that mirror a tree of toolbar data nodes. Each ToolbarPanel takes a
 * DataNodeViewModel as its DataContext. EnumerableControlLayout panels create, rebind or remove
 * one child control per child view model inside a PixelLayout. Zones hold band rows, rows hold
 * cells, cells hold toolbar items, and items hold MacroIcon controls that turn mouse buttons and
 * modifiers into move, copy, click and edit calls. Child rebuilds, layout and event wiring wait
 * for the first show; earlier context changes only mark a panel out of date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Toolbars.IO;
using Rhino.Toolbars.IO.Structures;
using Rhino.Toolbars.Models;

namespace Rhino.Toolbars
{
  /// <summary>
  /// A cell in a band row. Its layout step only checks that the model's node is BandContainerData,
  /// read without copying, and positions nothing.
  /// </summary>
  internal class BandCellControl : DropZone<ToolbarItemControl>
  {
    protected override bool InitialiseLayout()
    {
      if (Model == null) return false;
      if (!Model.TryGetData<BandContainerData>(out var bandData, false, false)) return false;
      return true;
    }

    protected override void ShowFocusZones()
    {
    }
  }

  /// <summary>
  /// A band row that spreads its cells evenly along the axis of the container holding the row.
  /// </summary>
  internal class BandRowControl : DropZone<BandCellControl>
  {
    protected override bool InitialiseLayout()
    {
      if (Model == null) return false;
      if (!Model.TryGetData<BandContainerData>(out var bandData, false, false)) return false;
      // The direction comes from two levels up: the cell data's parent must be a BandRow, and that
      // row's parent decides the axis.
      if (!(bandData.Parent is BandRow row)) return false;

      var isHorizontalBand = false;

      // A row under HorizontalContainerData lays cells left to right, and one under
      // VerticalContainerData lays them top to bottom. Any other parent fails the layout.
      if (row.Parent is HorizontalContainerData)
      {
        isHorizontalBand = true;
      }
      else if (row.Parent is VerticalContainerData)
      {
        isHorizontalBand = false;
      }
      else
      {
        return false;
      }

      var all = Pixel.Children.ToList();
      if (all.Count == 0) return true;
      // Integer division: a width of 303 with 4 cells gives a step of 75. Cells sit at x 0, 75,
      // 150 and 225, and the 3 leftover pixels stay empty.
      var divide = isHorizontalBand ? Width / all.Count : Height / all.Count;
      for (var i = 0; i < all.Count; i++)
      {
        var c = all[i];
        var location = isHorizontalBand ? new Point(divide * i, 0) : new Point(0, divide * i);
        Pixel.Move(c, location);
      }

      return true;
    }

    protected override void ShowFocusZones()
    {
    }

    public override string ToString()
    {
      return $"Band : {Children.Count()}";
    }
  }

  /// <summary>
  /// Base for panels that accept drags. Focus zones appear on drag enter once the panel has been
  /// shown. On drag leave, every HighlightedDroppableZone child is removed from the pixel layout.
  /// </summary>
  internal abstract class DropZone<TControl> : EnumerableControlLayout<TControl>
    where TControl : Control, new()
  {
    protected abstract void ShowFocusZones();

    protected override void OnDragEnter(DragEventArgs e)
    {
      base.OnDragEnter(e);
      if (HasBeenShown == false) return;

      ShowFocusZones();
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
      base.OnDragLeave(e);
      RemoveFocusZones();
    }

    void RemoveFocusZones()
    {
      if (HasBeenShown == false) return;

      // The array snapshot lets the loop remove controls without changing the collection it is
      // reading.
      var focusers = Pixel.Children.OfType<HighlightedDroppableZone>().ToArray();

      foreach (var focuserView in focusers)
      {
        Pixel.Remove(focuserView);
      }
    }
  }

  /// <summary>
  /// Lines its toolbar items up in one row, each a Width/count step to the right of the last.
  /// </summary>
  internal sealed class FloatingDropZone : DropZone<ToolbarItemControl>
  {
    protected override void ShowFocusZones()
    {
      if (HasBeenShown == false) return;
    }

    protected override bool InitialiseLayout()
    {
      // The base check fails until the panel has been shown and has a DataNodeViewModel, so
      // nothing moves before then.
      if (base.InitialiseLayout() == false) return false;

      var all = Pixel.Children.ToList();
      if (all.Count == 0) return true;
      var divide = Width / all.Count;
      for (var i = 0; i < all.Count; i++)
      {
        var c = all[i];
        var location = new Point(divide * i, 0);
        Pixel.Move(c, location);
      }

      return true;
    }
  }

  /// <summary>
  /// Ab sets the alpha byte, so the blue fill is partly transparent (120 of 255) inside an opaque
  /// blue outline of the clip rectangle.
  /// </summary>
  public class HighlightedDroppableZone : Drawable
  {
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      var baseColour = Colors.Blue;
      baseColour.Ab = 120;
      e.Graphics.Clear(baseColour);
      e.Graphics.DrawRectangle(Colors.Blue, e.ClipRectangle);
    }
  }

  /// <summary>
  /// Stacks its band rows top to bottom, dividing Height evenly among them.
  /// </summary>
  internal sealed class HorizontalDropZone : DropZone<BandRowControl>
  {
    protected override void ShowFocusZones()
    {
      if (HasBeenShown == false) return;
    }

    protected override bool InitialiseLayout()
    {
      if (base.InitialiseLayout() == false) return false;

      var all = Pixel.Children.ToList();
      if (all.Count == 0) return true;
      var divide = Height / all.Count;
      for (var i = 0; i < all.Count; i++)
      {
        var c = all[i];
        var location = new Point(0, divide * i);
        Pixel.Move(c, location);
      }

      return true;
    }

    public override string ToString()
    {
      return "HorizontalDropZone : " + ID;
    }
  }

  /// <summary>
  /// A toolbar button: an image with a hover overlay in a pixel layout, plus mouse handlers that
  /// map button and modifier combinations onto a MacroIconViewModel.
  /// </summary>
  internal class MacroIcon : ToolbarPanel
  {
    PixelLayout Layout { get; set; } = new PixelLayout();

    ImageView ImageView { get; set; } = new ImageView();

    HoverDraw Hover { get; set; } = new HoverDraw { Visible = false };

    protected override bool InitialiseLayout()
    {
      // Unlike the base version, this needs no model, only that the panel has been shown.
      if (HasBeenShown == false) return false;
      if (Layout == null) return false;

      Padding = 2;
      Content = Layout;

      Layout.Add(ImageView, Point.Empty);
      Layout.Add(Hover, Point.Empty);

      return true;
    }

    protected override bool DeRegisterEvents()
    {
      Layout.MouseEnter -= HoverVisible;
      Layout.MouseLeave -= HoverHidden;
      MouseDown -= MouseDownHandler;
      MouseUp -= MouseUpHandler;
      return true;
    }

    protected override bool RegisterEvents()
    {
      Layout.MouseEnter += HoverVisible;
      Layout.MouseLeave += HoverHidden;
      MouseDown += MouseDownHandler;
      MouseUp += MouseUpHandler;
      return true;
    }

    void MouseDownHandler(object sender, MouseEventArgs e)
    {
      if (!TryGetModel<MacroIconViewModel>(out var macroModel)) return;

      void DoNothing()
      {
      }

      // Modifiers must match exactly, so Shift together with another modifier falls through to
      // DoNothing.
      Action action = e.Modifiers switch
      {
        Keys.Shift when e.Buttons == MouseButtons.Primary => () => macroModel?.BeginMove(),
        Keys.Application when e.Buttons == MouseButtons.Primary => () => macroModel?.BeginCopy(),
        _ => DoNothing,
      };

      action.Invoke();
    }

    void MouseUpHandler(object sender, MouseEventArgs e)
    {
      if (!TryGetModel<MacroIconViewModel>(out var macroModel)) return;

      void DoNothing()
      {
      }

      // Pairs with MouseDownHandler: a Shift press and release run BeginMove, then EndMove. If
      // Shift is let go before the button, the release arrives as Keys.None and runs ClickLeft
      // instead of EndMove.
      Action action = e.Modifiers switch
      {
        Keys.None when e.Buttons == MouseButtons.Primary => () => macroModel?.ClickLeft(),
        Keys.None when e.Buttons == MouseButtons.Alternate => () => macroModel?.ClickRight(),

        Keys.Shift when e.Buttons == MouseButtons.Primary => () => macroModel?.EndMove(),
        Keys.Shift when e.Buttons == MouseButtons.Alternate => () => macroModel?.Edit(),

        Keys.Application when e.Buttons == MouseButtons.Primary => () => macroModel?.EndCopy(),
        Keys.Application | Keys.Shift when e.Buttons == MouseButtons.Primary => () => macroModel?.Edit(),
        _ => DoNothing,
      };

      action.Invoke();
    }

    void HoverVisible(object sender, MouseEventArgs e)
    {
      Hover.Visible = true;
    }

    void HoverHidden(object sender, MouseEventArgs e)
    {
      Hover.Visible = false;
    }

    /// <summary>
    /// The layout, image and overlay all take the panel's full size, because the image and overlay
    /// both sit at the layout origin.
    /// </summary>
    protected override bool RecalculateSizings()
    {
      if (HasBeenShown == false) return false;
      Layout.Width = Width;
      Layout.Height = Height;
      ImageView.Width = Width;
      ImageView.Height = Height;
      Hover.Width = Width;
      Hover.Height = Height;
      return true;
    }

    private class HoverDraw : Drawable
    {
      /// <summary>
      /// The fourth argument is alpha, so the border is opaque grey and the fill is translucent
      /// grey.
      /// </summary>
      static Color Border { get; } = Color.FromArgb(120, 120, 120, 255);
      static Color Fill { get; } = Color.FromArgb(120, 120, 120, 120);
      protected override void OnPaint(PaintEventArgs e)
      {
        base.OnPaint(e);
        var area = Rectangle.Truncate(Bounds);
        area.Inset(1);
        e.Graphics.FillRectangle(Fill, area);
        e.Graphics.DrawRectangle(Border, area);
      }
    }
  }

  /// <summary>
  /// A view model tree mirroring a toolbar node tree. The constructor builds one child view model
  /// per child node. A model replaced through ReplaceContext is detached and disabled.
  /// </summary>
  internal class DataNodeViewModel
  {
    public bool Enabled { get; protected set; } = true;

    public IToolbarNode Data { get; }

    /// <summary>
    /// This is Guid.Empty when there is no node, and ReplaceContext refuses such a model.
    /// </summary>
    public Guid Id => Data?.Id ?? Guid.Empty;

    public DataNodeViewModel Parent { get; private set; }

    public IReadOnlyCollection<DataNodeViewModel> Children => InternalChildren ?? new List<DataNodeViewModel>();

    List<DataNodeViewModel> InternalChildren { get; }

    public DataNodeViewModel(IToolbarNode data)
    {
      Data = data;
      InternalChildren = new List<DataNodeViewModel>();

      // data must not be null, because its Children are read. Each child gets the subclass chosen
      // by NodeToModel, with this model as Parent.
      foreach (var child in data.Children)
      {
        var childModel = NodeToModel(child);
        childModel.Parent = this;
        InternalChildren.Add(childModel);
      }
    }

    /// <summary>
    /// Fails on a disabled model or when the node is not a TData. With copy true, the caller gets
    /// ReturnCopy(recursive); with copy false, it gets the live node this model holds.
    /// </summary>
    public bool TryGetData<TData>(out TData data, bool copy = true, bool recursive = true)
      where TData : IToolbarNode
    {
      data = default;
      if (Enabled == false) return false;

      IToolbarNode found = Data;
      TData cast;
      if (found is TData tDataFound)
      {
        cast = tDataFound;
      }
      else
      {
        return false;
      }

      if (copy)
      {
        data = (TData)cast.ReturnCopy(recursive);
      }
      else
      {
        data = cast;
      }

      return data != null;
    }

    /// <summary>
    /// Puts newModel into the parent's child list at the slot whose Id equals newModel's Id.
    /// Example: old model A at index 2 plus a new model with Id A replaces index 2. An Id missing
    /// among the siblings returns false and changes nothing.
    /// </summary>
    public static bool ReplaceContext(Control host, DataNodeViewModel newModel)
    {
      if (newModel == null) return false;
      if (newModel.Id == Guid.Empty) return false;

      if (!(host?.DataContext is DataNodeViewModel oldModel))
        return false;

      if (oldModel?.Parent == null)
        return false;

      var foundIndex = oldModel.Parent.InternalChildren.FindIndex(vm => vm.Id == newModel.Id);

      if (foundIndex == -1) return false;

      oldModel.Parent.InternalChildren[foundIndex] = newModel;
      // The old model is cut loose and disabled, so its TryGetData and RaiseDataChanged stop
      // working. Setting the host's DataContext makes a ToolbarPanel host rebuild its children.
      oldModel.Parent = null;
      oldModel.InternalChildren.Clear();
      host.DataContext = newModel;
      oldModel.Enabled = false;
      return true;
    }

    protected void RaiseDataChanged(IToolbarNode newNodeData)
    {
      if (Enabled == false) return;
      DataChanged?.Invoke(this, newNodeData);
    }

    public event EventHandler<IToolbarNode> DataChanged;

    public static DataNodeViewModel NodeToModel(IToolbarNode node)
    {
      return node switch
      {
        WorkspaceData data => new WorkspaceDataViewModel(data),
        ToolbarMacro macro => new MacroIconViewModel(macro),
        _ => new DataNodeViewModel(node),
      };
    }
  }

  /// <summary>
  /// Keeps one TControl child in a PixelLayout for each child view model of its model.
  /// </summary>
  internal abstract class EnumerableControlLayout<TControl> : ToolbarPanel
    where TControl : Control, new()
  {
    protected PixelLayout Pixel { get; }

    public EnumerableControlLayout()
    {
      Content = Pixel = new PixelLayout();
    }

    /// <summary>
    /// Reconciles children by position, not by Id. Example: with 5 controls and 3 models, controls
    /// 3 and 4 are removed and 0 to 2 are rebound. With 2 controls and 4 models, 0 and 1 are
    /// rebound and two new controls are added.
    /// </summary>
    protected override bool RecalculateControls()
    {
      if (HasBeenShown == false) return false;

      OutOfDate = false;

      var expectedModels = Model?.Children ?? Array.Empty<DataNodeViewModel>();

      // Only TControl children count, so highlight zones in the same layout are left alone.
      var currentControls = Pixel.Children
        .OfType<TControl>()
        .ToList();

      var expected = expectedModels.ToList();

      for (var currentRemaining = expected.Count; currentRemaining < currentControls.Count; currentRemaining++)
      {
        Pixel.Remove(currentControls[currentRemaining]);
      }

      for (var index = 0; index < Math.Min(currentControls.Count, expected.Count); index++)
      {
        var expectedModel = expected[index];
        // Rebinding fires the child's own data context change, so nested ToolbarPanel children
        // rebuild too.
        currentControls[index].DataContext = expectedModel;
      }

      for (var remaining = currentControls.Count; remaining < expected.Count; remaining++)
      {
        var expectedModel = expected[remaining];
        // New controls start at the origin. The subclasses' InitialiseLayout spreads them out, but
        // it runs only once, on first show.
        Pixel.Add(new TControl { DataContext = expectedModel }, Point.Empty);
      }

      return true;
    }

    protected override bool RecalculateSizings()
    {
      base.RecalculateSizings();
      Pixel.Width = Width;
      Pixel.Height = Height;
      return true;
    }
  }

  /// <summary>
  /// Holds MacroIcon children and lays out only when the model's node is a ToolbarItem, read
  /// without copying.
  /// </summary>
  internal class ToolbarItemControl : DropZone<MacroIcon>
  {
    protected override bool InitialiseLayout()
    {
      if (Model == null) return false;
      if (!Model.TryGetData<ToolbarItem>(out var itemData, false, false)) return false;
      return true;
    }

    protected override void ShowFocusZones()
    {
    }
  }

  /// <summary>
  /// Base panel for the toolbar view. It binds to a DataNodeViewModel through DataContext and
  /// defers layout and event wiring until first shown.
  /// </summary>
  internal abstract class ToolbarPanel : Panel
  {
    protected bool OutOfDate { get; set; }

    protected bool HasBeenShown { get; set; }

    protected DataNodeViewModel Model => DataContext as DataNodeViewModel;

    protected bool TryGetModel<TModel>(out TModel model)
      where TModel : DataNodeViewModel
    {
      model = Model as TModel;
      return model != null;
    }

    protected ToolbarPanel()
    {
      // Each panel gets a background colour from FromElementId, seeded by a number from the shared
      // ToolRandom.
      var rand = ToolRandom.Next();
      BackgroundColor = Color.FromElementId(rand, 255);
    }

    /// <summary>
    /// Runs once. It performs any control rebuild deferred because RecalculateControls does nothing
    /// before the panel is shown, then builds the layout and attaches events.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      if (HasBeenShown) return;

      HasBeenShown = true;

      if (OutOfDate)
      {
        RecalculateControls();
      }

      InitialiseLayout();

      // Deregistering first keeps a subclass's handlers from being attached twice.
      DeRegisterEvents();
      RegisterEvents();
    }

    protected virtual bool InitialiseLayout()
    {
      if (HasBeenShown == false) return false;
      return Model != null;
    }

    protected virtual bool DeRegisterEvents()
    {
      return false;
    }

    protected virtual bool RegisterEvents()
    {
      return false;
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);
      // Every context change marks the panel out of date and tries a rebuild.
      // EnumerableControlLayout refuses before the first show, which leaves OutOfDate set for
      // OnShown to act on.
      OutOfDate = true;
      RecalculateControls();
      RecalculateSizings();
    }

    protected virtual bool RecalculateControls()
    {
      return false;
    }

    protected virtual bool RecalculateSizings()
    {
      return false;
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      RecalculateSizings();
    }

    static Random ToolRandom { get; } = new Random();
  }

  /// <summary>
  /// Places its band rows left to right, dividing Width evenly among them.
  /// </summary>
  internal sealed class VerticalDropZone : DropZone<BandRowControl>
  {
    protected override void ShowFocusZones()
    {
      if (HasBeenShown == false) return;
    }

    protected override bool InitialiseLayout()
    {
      if (base.InitialiseLayout() == false) return false;

      var all = Pixel.Children.ToList();
      if (all.Count == 0) return true;
      var divide = Width / all.Count;
      for (var i = 0; i < all.Count; i++)
      {
        var c = all[i];
        var location = new Point(divide * i, 0);
        Pixel.Move(c, location);
      }

      return true;
    }

    public override string ToString()
    {
      return "VerticalDropZone : " + ID;
    }
  }
}
