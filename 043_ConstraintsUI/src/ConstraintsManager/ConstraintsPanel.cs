/*
 * Shows a Rhino dockable panel with a tree of constraint items on top and, below a vertical
 * splitter, the editing panels of whatever items are selected. The panel finds its document
 * through a runtime serial number that every IPanel callback stores, and it looks up the
 * document's ConstraintsManagerViewModel again on each access. PanelShown attaches the tree and
 * button handlers and binds the tree to the view model's collection; PanelHidden and PanelClosing
 * detach them. A selection change rebuilds the lower pane and the toolbar state. Toolbar buttons
 * either run Rhino commands by name or ask the view model to swap or delete items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using ConstraintsUI;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.Controls;
using RhinoCommon.ViewportIcons;
using Utils = ConstraintsUI.Utils;
namespace ConstraintsUI.ConstraintsManager
{
  /// <summary>
  /// The Guid attribute gives the panel class a fixed type identifier, which Rhino uses to tell
  /// registered panels apart, so changing it makes this a different panel.
  /// </summary>
  [System.Runtime.InteropServices.Guid("4A985C3A-AD29-4F8D-927F-6629DD8D355A")]
  public class ConstraintsPanel : Panel, IPanel
  {
    /// <summary>
    /// Pixel size passed to every SvgImageFromResource call, both in the constructor and each time
    /// RefreshButtonRow swaps the hot and gray images.
    /// </summary>
    const int buttonImageSize = 16;
    /// <summary>
    /// Runtime serial of the document the panel currently shows. It is overwritten by each IPanel
    /// callback and stays 0 until the first one.
    /// </summary>
    uint docSerialNumber;
    /// <summary>
    /// The upper tree of constraint items. Its DataStore is replaced by RefreshDataStore, and its
    /// selection drives the lower pane.
    /// </summary>
    TreeGridView constraintsView = new TreeGridView();
    /// <summary>
    /// Lower pane. RefreshSelection replaces its Content as a whole on every selection change.
    /// </summary>
    Panel constraintUiHolder = new Panel();
    RhinoButtonRow buttonRow = new RhinoButtonRow();
    /// <summary>
    /// deleteButton and enableDisableIcons get their images only in RefreshButtonRow, and
    /// enableDisableIcons also gets its tooltip there.
    /// </summary>
    ImageButton createSketchButton = new ImageButton(), sketchAddObjectsButton = new ImageButton(), addConstraintButton = new ImageButton(),
      deleteButton = new ImageButton(), upButton = new ImageButton(), downButton = new ImageButton(), enableDisableIcons = new ImageButton();
    /// <summary>
    /// Tracks whether EnableUiEvents has subscribed the handlers. Repeated show or hide calls then
    /// neither add a handler twice nor remove one that was never added.
    /// </summary>
    bool eventWatchersAttached = false;

    /// <summary>
    /// Resolved on each access rather than cached, so it follows the stored serial. It can be null
    /// when no document matches, which ViewModel guards with ?.
    /// </summary>
    RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(docSerialNumber);
    /// <summary>
    /// The view model belongs to the document through an extension method. Callers other than
    /// RefreshSelection use it without a null check.
    /// </summary>
    ConstraintsManagerViewModel ViewModel => Document?.GetConstraintsViewModel();

    /// <summary>
    /// Ids of the selected items, built from SelectedItems into a new list on each get.
    /// </summary>
    public IEnumerable<Guid> SelectedConstraints
    {
      get
      {
        List<Guid> nodes = new List<Guid>();
        foreach (var item in SelectedItems)
        {
          nodes.Add(item.Id);
        }
        return nodes;
      }
    }

    /// <summary>
    /// Selected tree nodes that are ConstraintsManagerItemBase, in a new list on every get.
    /// Repeated Count() or Single() calls on it re-read the tree selection each time.
    /// </summary>
    internal IEnumerable<ConstraintsManagerItemBase> SelectedItems
    {
      get
      {
        List<ConstraintsManagerItemBase> nodes = new List<ConstraintsManagerItemBase>();
        foreach (var node in constraintsView.SelectedItems)
        {
          var n = node as ConstraintsManagerItemBase;
          if (n != null)
            nodes.Add(n);
        }
        return nodes;
      }
    }

    /// <summary>
    /// Single focused item. The setter accepts any item and passes it straight to the grid.
    /// </summary>
    internal ConstraintsManagerItemBase SelectedItem
    {
      get => constraintsView.SelectedItem as ConstraintsManagerItemBase;
      set => constraintsView.SelectedItem = value;
    }

    /// <summary>
    /// Editing panels created by the last RefreshSelection, one per selected item whose constraint
    /// produced a panel. CellDoubleClick searches this list, so only constraints currently shown
    /// below can open their widget.
    /// </summary>
    internal List<ConstraintsSDK.ConstraintPanel> SelectedConstraintPanel { get; private set; } = new();

    /// <summary>
    /// Builds the controls and layout only. The interactive handlers are attached later by
    /// PanelShown through EnableUiEvents.
    /// </summary>
    public ConstraintsPanel()
    {
      constraintsView.AllowMultipleSelection = true;
      constraintsView.ShowHeader = false;

      // The name column edits in place, and its two-way binding writes the edited text back to the
      // item's Name.
      var column1 = new GridColumn
      {
        DataCell = new ImageTextCell() { TextBinding = Binding.Delegate((ConstraintsManagerItemBase c) => c.Name, (c, s) => c.Name = s), ImageBinding = Binding.Delegate<ConstraintsManagerItemBase, Image>(c => c.Image) },
        Editable = true,
        Sortable = false,
        AutoSize = true,
      };
      // Second column draws each item's dimension with the custom ConstraintsDimensionCell.
      var column2 = new GridColumn
      {
        DataCell = new ConstraintsDimensionCell(),
        AutoSize = true,
      };

      constraintsView.Columns.Add(column1);
      constraintsView.Columns.Add(column2);

      constraintsView.Border = BorderType.None;

      // CellFormatting and SizeChanged are subscribed once here and stay attached while the panel
      // is hidden, unlike the handlers managed by EnableUiEvents.
      constraintsView.CellFormatting += ConstraintsView_CellFormatting;

      // The up and down images set here are replaced at once by the RefreshButtonRow call below,
      // which picks hot or gray per state.
      createSketchButton.Image = Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_SketchConstraintsSvg, buttonImageSize);
      sketchAddObjectsButton.Image = Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_ConstraintsSketchAddObjectSvg, buttonImageSize);
      addConstraintButton.Image = Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_ConstraintsAddNewSvg, buttonImageSize);
      upButton.Image = Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_namedItemUpHotSvg, buttonImageSize);
      downButton.Image = Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_namedItemDownHotSvg, buttonImageSize);
      // With an empty selection this disables delete, up and down, shows their gray images, and
      // sets the icon toggle from the current setting.
      RefreshButtonRow(SelectedItems);
      createSketchButton.ToolTip = "Create constraint sketch";
      sketchAddObjectsButton.ToolTip = "Add objects to constraint sketch";
      addConstraintButton.ToolTip = "Add constraint";
      deleteButton.ToolTip = "Delete";
      buttonRow.AddButton(createSketchButton);
      buttonRow.AddButton(sketchAddObjectsButton);
      buttonRow.AddButton(addConstraintButton);
      buttonRow.AddButton(deleteButton);
      buttonRow.AddButton(upButton);
      buttonRow.AddButton(downButton);
      buttonRow.AddButton(enableDisableIcons);

      // Vertical splitter: Panel1 holds the button row above the tree, which takes the spare
      // height. Panel2 holds the editing pane, and each side keeps at least 100 pixels.
      Content = new Splitter
      {
        Panel1 = new Panel
        {
          Content = new TableLayout
          {
            Padding = new Padding(2),
            Rows =
            {
              new TableRow(new TableCell[] { new TableLayout { Rows = { new TableRow(buttonRow, null) { ScaleHeight = false } } } }) { ScaleHeight = false },
              new TableRow { Cells = { constraintsView }, ScaleHeight = true },
            }
          },
        },
        Panel1MinimumSize = 100,
        Panel2 = new Panel
        {
          Content = new TableLayout {
            Padding = new Padding(2),
            Spacing = new Size(5, 5),
            Rows =
            {
                new TableRow(new TableCell[] { constraintUiHolder })
            }
          }
        },
        Panel2MinimumSize = 100,
        Orientation = Orientation.Vertical,
        SplitterWidth = RhinoLayout.SplitterWidth,
      };

      // Keeps the name column at least half the panel width whenever the panel resizes.
      SizeChanged += ConstraintsPanel_SizeChanged;
    }

    /// <summary>
    /// For example, a panel 300 pixels wide gives the first column a MinWidth of 150. The Count
    /// check guards against a grid with no columns.
    /// </summary>
    private void ConstraintsPanel_SizeChanged(object sender, EventArgs e)
    {
      if (constraintsView.Columns.Count > 0)
      {
        constraintsView.Columns[0].MinWidth = Width / 2;
      }
    }

    /// <summary>
    /// Tints the name cell of each item whose Id is in the view model's ConstraintsForSelection.
    /// The selected row is skipped so that the grid's own selection highlight stays visible.
    /// </summary>
    private void ConstraintsView_CellFormatting(object sender, GridCellFormatEventArgs e)
    {
      if (e.Column.DataCell is ImageTextCell)
      {
        var item = e.Item as ConstraintsManagerItemBase;
        if (item != null)
        {
          if(ViewModel.ConstraintsForSelection.Contains(item.Id))
          {
            if (e.Row != constraintsView.SelectedRow)
              e.BackgroundColor = Color.FromArgb(220, 227, 250, 255);
          }
        }
      }
    }

    #region IPanel Overrides

    /// <summary>
    /// Only detaches the handlers. The tree keeps its DataStore until the next PanelShown rebinds
    /// it.
    /// </summary>
    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
      docSerialNumber = documentSerialNumber;
      EnableUiEvents(false);
    }

    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
      docSerialNumber = documentSerialNumber;
      EnableUiEvents(false);
    }

    /// <summary>
    /// Handlers are attached before Build, so the view is bound and the buttons are refreshed with
    /// listeners already in place.
    /// </summary>
    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
      docSerialNumber = documentSerialNumber;
      EnableUiEvents(true);
      Build();
    }

    #endregion

    #region Helper functions

    /// <summary>
    /// Rebinds the tree to the current document's collection, then sets the button states for
    /// whatever selection the grid reports.
    /// </summary>
    void Build()
    {
      RefreshDataStore(ViewModel.ConstraintsCollection);
      RefreshButtonRow(SelectedItems);
    }

    /// <summary>
    /// Assigning the DataStore replaces the whole tree content, so callers can rebind when the view
    /// model's collection is swapped.
    /// </summary>
    public void RefreshDataStore(TreeGridItemCollection collection)
    {
      constraintsView.DataStore = collection;
    }

    /// <summary>
    /// Idempotent: each branch acts only when the flag says the opposite state is current, then
    /// flips the flag.
    /// </summary>
    public void EnableUiEvents(bool enable)
    {
      if (enable)
      {
        if (!eventWatchersAttached)
        {
          constraintsView.SelectedItemsChanged += ConstraintsView_SelectedItemsChanged;
          constraintsView.CellDoubleClick += ConstraintsView_CellDoubleClick;
          constraintsView.KeyDown += ConstraintsView_KeyDown;
          addConstraintButton.Click += AddConstraintButton_Click;
          createSketchButton.Click += CreateSketchButton_Click;
          deleteButton.Click += DeleteButton_Click;
          sketchAddObjectsButton.Click += SketchAddObjectsButton_Click;
          upButton.Click += UpButton_Click;
          downButton.Click += DownButton_Click;
          enableDisableIcons.Click += EnableDisableIcons_Click;
          eventWatchersAttached = true;
        }
      }
      else
      {
        if (eventWatchersAttached)
        {
          constraintsView.SelectedItemsChanged -= ConstraintsView_SelectedItemsChanged;
          constraintsView.CellDoubleClick -= ConstraintsView_CellDoubleClick;
          constraintsView.KeyDown -= ConstraintsView_KeyDown;
          addConstraintButton.Click -= AddConstraintButton_Click;
          createSketchButton.Click -= CreateSketchButton_Click;
          deleteButton.Click -= DeleteButton_Click;
          sketchAddObjectsButton.Click -= SketchAddObjectsButton_Click;
          upButton.Click -= UpButton_Click;
          downButton.Click -= DownButton_Click;
          enableDisableIcons.Click -= EnableDisableIcons_Click;
          eventWatchersAttached = false;
        }
      }
    }

    /// <summary>
    /// Flips the global setting. The toggle button's image and tooltip are read from that setting
    /// in RefreshButtonRow.
    /// </summary>
    private void EnableDisableIcons_Click(object sender, EventArgs e)
    {
      ConstraintsSettings.ShowViewportIcons = !ConstraintsSettings.ShowViewportIcons;
    }

    /// <summary>
    /// Acts only on a single selection whose item reports CanMoveDown and has a neighbor below. The
    /// buttons are refreshed only when the swap succeeds, since the new position can change
    /// CanMoveUp and CanMoveDown.
    /// </summary>
    private void DownButton_Click(object sender, EventArgs e)
    {
      if (SelectedItems.Count() == 1)
      {
        var item = SelectedItems.Single();
        if (item != null)
        {
          if (item.CanMoveDown && item.NeighborBelow != null)
          {
            if (ViewModel.TrySwapItems(item, item.NeighborBelow))
              RefreshButtonRow(SelectedItems);
          }
        }
      }
    }

    /// <summary>
    /// Mirrors the down handler. Its count comes from SelectedConstraints, which holds one Id per
    /// entry of SelectedItems.
    /// </summary>
    private void UpButton_Click(object sender, EventArgs e)
    {
      if (SelectedConstraints.Count() == 1)
      {
        var item = SelectedItems.Single();
        if (item != null)
        {
          if (item.CanMoveUp && item.NeighborAbove != null)
          {
            if (ViewModel.TrySwapItems(item, item.NeighborAbove))
              RefreshButtonRow(SelectedItems);
          }
        }
      }
    }

    private void ConstraintsView_SelectedItemsChanged(object sender, EventArgs e)
    {
      RefreshSelection();
    }

    /// <summary>
    /// Rebuilds the lower pane from scratch. Each selected item gets a fresh ConstraintViewModel
    /// built from the document serial and the item Id. Items whose constraint is null or gives no
    /// panel are skipped, and each kept panel becomes a collapsible section titled with the item
    /// name.
    /// </summary>
    public void RefreshSelection()
    {
      // Cleared first so that the double-click lookup sees only panels for the current selection.
      SelectedConstraintPanel.Clear();
      var holder = new EtoCollapsibleSectionHolder2();
      foreach (var node in constraintsView.SelectedItems)
      {
        var item = node as ConstraintsManagerItemBase;
        if (item != null)
        {
          var viewModel = new ConstraintsSDK.ConstraintViewModel(docSerialNumber, item.Id);
          if (viewModel.Constraint != null)
          {
            var ui = viewModel.Constraint.UserInterfacePanel();
            if (ui != null)
            {
              // DataContext is set before RefreshPanel, so the panel refreshes against this item's
              // view model.
              ui.DataContext = viewModel;
              ui.RefreshPanel();
              holder.Add(new ConstraintSection(item.Name, ui));
              SelectedConstraintPanel.Add(ui);
            }
          }
        }
      }
      // Replacing the holder discards the previous sections. Button states and a redraw of the
      // document's views follow, if the document still resolves.
      constraintUiHolder.Content = holder;
      RefreshButtonRow(SelectedItems);
      Document?.Views.Redraw();
    }

    private void SketchAddObjectsButton_Click(object sender, EventArgs e)
    {
      // Runs the command by its English name with echo on, the same way the other command buttons
      // do.
      RhinoApp.RunScript(Commands.ConstraintsSketchAddObjectsCmd.Instance.EnglishName, true);
    }

    /// <summary>
    /// Object items are ignored. For a constraint item, the widget is shown only if a panel for it
    /// exists in SelectedConstraintPanel, every link down to the constraint is non-null, the
    /// constraint supports a widget, and the widget is not already shown.
    /// </summary>
    private void ConstraintsView_CellDoubleClick(object sender, GridCellMouseEventArgs e)
    {
      if (e.Item is ConstraintsManagerObjectItem)
      {
        return;
      }
      else if (e.Item is ConstraintsManagerConstraintItem constraintItem)
      {
        if (constraintItem.SupportsWidget)
        {
          var panel = SelectedConstraintPanel.Find(x => x.ConstraintId == constraintItem.Id);
          if (panel != null)
          {
            if (panel.ViewModel != null)
            {
              if (panel.ViewModel.Document != null)
              {
                if (panel.ViewModel.Constraint != null)
                {
                  if (panel.ViewModel.Constraint.SupportsWidget)
                  {
                    if (!panel.ViewModel.Constraint.WidgetIsShown)
                    {
                      // The show runs inside an undo record, so the widget display becomes an
                      // undoable step labelled "Show constraint widget".
                      using (new RhinoDocUndoRecord(Document, "Show constraint widget"))
                      {
                        panel.ViewModel.Constraint.ShowWidget(true);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    private void CreateSketchButton_Click(object sender, EventArgs e)
    {
      RhinoApp.RunScript(Commands.ConstraintSketchCmd.Instance.EnglishName, true);
    }

    /// <summary>
    /// Delete is enabled if any item can be deleted. For example, two selected items with CanDelete
    /// false and true enable it. Up and down need exactly one item and copy its CanMoveUp and
    /// CanMoveDown. An empty sequence disables all three.
    /// </summary>
    internal void RefreshButtonRow(IEnumerable<ConstraintsManagerItemBase> items)
    {
      bool deleteAllowed = false;
      foreach (var item in items)
      {
        deleteAllowed |= item.CanDelete;
      }
      deleteButton.Enabled = deleteAllowed;
      deleteButton.Image = deleteAllowed ? Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_namedItemDeleteHotSvg, buttonImageSize) : Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_namedItemDeleteGraySvg, buttonImageSize);

      bool upActive = false;
      bool downActive = false;
      if (items.Count() == 1)
      {
        var item = items.Single();
        upActive = item.CanMoveUp;
        downActive = item.CanMoveDown;
      }
      upButton.Enabled = upActive;
      upButton.Image = upActive ? Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_namedItemUpHotSvg, buttonImageSize) : Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_namedItemUpGraySvg, buttonImageSize);
      downButton.Enabled = downActive;
      downButton.Image = downActive ? Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_namedItemDownHotSvg, buttonImageSize) : Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_namedItemDownGraySvg, buttonImageSize);
      // The toggle's image and tooltip describe the current setting and are refreshed only when
      // this method runs.
      bool showIcons = ConstraintsSettings.ShowViewportIcons;
      enableDisableIcons.Image = showIcons ? Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_ConstraintsEnableIconsInViewSvg, buttonImageSize) : Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_ConstraintsDisableIconsInViewSvg, buttonImageSize);
      enableDisableIcons.ToolTip = showIcons ? "Hide view icons" : "Show view icons";
    }

    /// <summary>
    /// Hands every selected item to the view model, which decides what can actually be removed.
    /// </summary>
    private void DeleteButton_Click(object sender, EventArgs e)
    {
      ViewModel.TryDeleteItems(SelectedItems);
    }

    /// <summary>
    /// One entry of the add-constraint menu. CommandName is the script that RunScript executes when
    /// the entry is clicked.
    /// </summary>
    public class ConstraintCommandItem
    {
      public Image Icon;
      public string Name = "";
      public string CommandName = "";
      public string Tooltip = "";
    }

    /// <summary>
    /// Builds a new context menu on every click from GetAddConstraintItemList, and shows nothing
    /// when that method returns false.
    /// </summary>
    private void AddConstraintButton_Click(object sender, EventArgs e)
    {
      if (GetAddConstraintItemList(out var commands))
      {
        var menu = new ContextMenu();
        foreach (var item in commands)
        {
          // A local copy per iteration, so each menu item's lambda runs the command of its own
          // entry.
          var commandName = item.CommandName;
          menu.Items.Add(new ButtonMenuItem((x, y) => RhinoApp.RunScript(commandName, true))
          {
            Text = item.Name,
            Image = item.Icon,
            ToolTip = item.Tooltip,
          });
        }
        menu.Show();
      }
    }

    /// <summary>
    /// Returns true with a fixed list. Derived panels can override it to change the entries or
    /// return false to show no menu. Each icon is drawn from a fresh constraint instance in its
    /// panel (not viewport) look.
    /// </summary>
    protected virtual bool GetAddConstraintItemList(out ConstraintCommandItem[] items)
    {
      // The parameter is set to 0.5 so that the Midpoint entry's icon is drawn from this instance.
      // The "Point along curve" entry uses its own default instance.
      var pointAlongCurveConstraint = new ConstraintsSDK.PointAlongCurveConstraint();
      pointAlongCurveConstraint.LineParameter = 0.5; // Default to midpoint
      // Array order is the menu order. The Distance and Aligned distance entries reuse the Length
      // and Aligned length constraint icons.
      items = new ConstraintCommandItem[] {
        new()
        {
          // Name becomes the menu item's text, and Tooltip its hover text.
          Name = "Length",
          CommandName = Commands.LengthConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.LengthConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets the length of a line",
        },
        new()
        {
          Name = "Aligned length",
          CommandName = Commands.AlignedLengthConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.AlignedLengthConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets the length of a line along another user defined line",
        },
        new()
        {
          Name = "Angle",
          CommandName = Commands.AngleConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.AngleConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets the angle of an arc or between two lines",
        },
        new()
        {
          Name = "Anchor",
          CommandName = Commands.AnchorConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.AnchorConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Locks a control point of a line in place with a point",
        },
        new()
        {
          Name = "Equal length",
          CommandName = Commands.EqualLengthConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.EqualLengthConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a set of lines to have equal lengths",
        },
        new()
        {
          Name = "Equal angle",
          CommandName = Commands.EqualAngleConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.EqualAngleConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets the angle between two pairs of lines to be the same",
        },
        new()
        {
          Name = "Tangent arc",
          CommandName = Commands.TangentArcConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.TangentArcConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets arcs or lines to be tangent with an arc",
        },
        new()
        {
          Name = "Collinear",
          CommandName = Commands.CollinearConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.CollinearConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a set of lines to lie on the same line",
        },
        new()
        {
          Name = "Length ratio",
          CommandName = Commands.LengthRatioConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.LengthRatioConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a ratio between the length of two lines",
        },
        new()
        {
          Name = "Parallel",
          CommandName = Commands.ParallelConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.ParallelConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a set of lines to be parallel",
        },
        new()
        {
          Name = "Perpendicular",
          CommandName = Commands.PerpendicularConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.PerpendicularConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets two lines to be perpendicular",
        },
        new()
        {
          Name = "On line",
          CommandName = Commands.OnLineConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.OnLineConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a line to lie on user defined line",
        },
        new()
        {
          Name = "Vertical",
          CommandName = Commands.VerticalConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.VerticalConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a set of lines to be aligned to the Y axis of a construction plane",
        },
        new()
        {
          Name = "Horizontal",
          CommandName = Commands.HorizontalConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.HorizontalConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a set of lines to be aligned to the X axis of a construction plane",
        },
        new()
        {
          Name = "Coincident",
          CommandName = Commands.CoincidentConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.CoincidentConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets two points to be coincident",
        },
        new()
        {
          Name = "Point on curve",
          CommandName = Commands.PointOnCurveConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.PointOnCurveConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a point to lie anywhere on a curve",
        },
        new()
        {
          Name = "Point along curve",
          CommandName = Commands.PointAlongCurveConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.PointAlongCurveConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a point to lie on a curve at the specified curve parameter",
        },
        new()
        {
          Name = "Midpoint",
          CommandName = Commands.MidPointConstraintCmd.Instance.EnglishName,
          Icon = pointAlongCurveConstraint.GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a point to lie on the mid point of another curve",
        },
        new()
        {
          Name = "Equal radius",
          CommandName = Commands.EqualRadiusConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.EqualRadiusConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets a set of arcs or circles to have equal radii",
        },
        new()
        {
          Name = "Radius",
          CommandName = Commands.RadiusConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.RadiusConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets the radius of an arc or circle",
        },
        new()
        {
          Name = "Offset",
          CommandName = Commands.OffsetConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.OffsetConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Offsets two lines, or two arcs, by a specified distance",
        },
        new()
        {
          Name = "Distance",
          CommandName = Commands.DistanceConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.LengthConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets the distance between two points",
        },
        new()
        {
          Name = "Aligned distance",
          CommandName = Commands.AlignedDistanceConstraintCmd.Instance.EnglishName,
          Icon = new ConstraintsSDK.AlignedLengthConstraint().GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, forView: false).ToEto(),
          Tooltip = "Sets the distance between two points measured along a line",
        },
      };
      // This implementation always returns true, so the menu is always shown.
      return true;
    }

    /// <summary>
    /// Delete removes the selected items, and so does Backspace on macOS only. Ctrl+Z and Ctrl+Y
    /// run Rhino's _Undo and _Redo. Each matched key is marked Handled, so it is not processed
    /// further.
    /// </summary>
    private void ConstraintsView_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Keys.Delete || (e.Key == Keys.Backspace && Rhino.Runtime.HostUtils.RunningOnOSX))
      {
        e.Handled = true;
        ViewModel.TryDeleteItems(SelectedItems);
      }
      else if (e.IsKeyDown(Keys.Z, Keys.Control))
      {
        e.Handled = true;
        RhinoApp.RunScript("_Undo", true);
      }
      else if (e.IsKeyDown(Keys.Y, Keys.Control))
      {
        e.Handled = true;
        RhinoApp.RunScript("_Redo", true);
      }
    }

    /// <summary>
    /// Refreshes the display of one item after its data changes, without rebinding the whole
    /// DataStore or clearing the selection.
    /// </summary>
    internal void ReloadItem(ConstraintsManagerItemBase item)
    {
      constraintsView.ReloadItem(item);
    }

    #endregion
  }
}
