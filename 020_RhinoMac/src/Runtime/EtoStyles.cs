/*
 * Registers Rhino's macOS handler factories and Eto styles, and implements each style by adjusting
 * the underlying AppKit window, control or cell. Apply has to run before widgets are created so
 * the handler factories take effect; its style callbacks then run whenever Eto styles a matching
 * widget or handler. GetPanelStyles lazily builds a single shared DefaultStyleProvider in a static
 * field, and both the panel container style and the per-control panel style reuse it. The text,
 * combo box and pop-up alignment helpers replace a control's native cell with a subclass that
 * copies the old cell's settings. Those subclasses share per-control-size measurements cached by
 * BezeledTitleX and TextFieldPadding. Colors are converted between System.Drawing and Eto through
 * non-public System.Drawing methods found by reflection, with a plain ARGB fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Eto.Forms.ThemedControls;
using Eto.Mac;
using Eto.Mac.Drawing;
using Eto.Mac.Forms;
using Eto.Mac.Forms.Controls;
using Eto.Mac.Forms.Menu;
using AppKit;
using CoreGraphics;
using Foundation;
using Rhino;
using Rhino.Resources;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Internal.TabPanels.Controls;
using Rhino.UI.Theme;
using RhinoMac.Controls;
using ObjCRuntime;
using Math = System.Math;
using Ed.Eto;
using Ed.Eto.macOS;

namespace RhinoMac.Runtime
{
  static class EtoStyles
  {
    /// <summary>
    /// Shared panel style provider, null until the first GetPanelStyles call; nothing here resets
    /// it, so the feature flags read during that first build decide its contents from then on.
    /// </summary>
    static DefaultStyleProvider _panelStyles;

    /// <summary>
    /// Style.Add with a null name registers a default style for every widget or handler of that
    /// type, while a named style runs only for widgets whose Style includes the name. Several
    /// default styles can target the same type, such as FloatingFormHandler at two places below,
    /// and all of them run.
    /// </summary>
    public static void Apply(Eto.Platform platform)
    {
      // These factories replace the platform's handler creation for the listed widget interfaces,
      // so they only affect widgets created after Apply.
      platform.Add<Dialog.IHandler>(() => new RhinoDialogHandler());
      platform.Add<EtoCollapsibleSectionHolder.SectionContainer.IHandler>(() => new CollapsibleSectionContainerHandler());
      platform.Add<Expander.IHandler>(() => new EtoExpanderHandler());
      platform.Add<Rhino.UI.Controls.ViewportControl.IViewportControlHandler>(() => new ViewportControlHandler());
      platform.Add<Rhino.UI.Controls.ViewControl.IViewControlHandler>(() => new ViewControlHandler());
      platform.Add<Rhino.UI.Forms.ColorListDialog.IHandler>(() => new ColorListDialogHandler());
      platform.Add<ModalColorDialog.IHandler>(() => new ModalColorDialogHandler());
      platform.Add<Ed.Eto.Ed.IHandler>(() => new EdHandler());
      platform.Add<Ed.Eto.EdDiff.IHandler>(() => new EdDiffHandler());

      // The handler is cast to IMacViewHandler, which is null for handlers that are not Mac view
      // handlers; StyleView returns early in that case.
      Style.Add<Eto.Forms.Control>(null, h => StyleView(h.Handler as IMacViewHandler));
      Style.Add<TreeGridViewHandler>("mac-tree-no-empty-selection", h => h.Control.AllowsEmptySelection = false);
      Style.Add<TreeGridViewHandler>("mac-opaque-header", h => ApplyOpaqueHeader(h.Control));

      // Default styles for steppers, menu items, forms and labels follow; each runs on every
      // instance of its handler type.
      Style.Add<NumericStepperHandler>(null, SetNumericStepperStyle);

      Style.Add<ButtonMenuItemHandler>(null, SetButtonMenuItemStyle);
      Style.Add<SubMenuItemHandler>(null, SetSubMenuItemStyle);

      Style.Add<FloatingFormHandler>(null, h => SetFloatingFormStyle(h));

      Style.Add<FormHandler>(null, SetFormStyle);
      Style.Add<LabelHandler>(null, SetLabelStyle);

      Style.Add<ButtonHandler>("mac-help", SetHelpButtonStyle);
      Style.Add<ButtonHandler>("mac-popup-gear", SetPopUpGearStyle);

      Style.Add<ButtonHandler>("mac-image-add", h => SetButtonIcon(h, NSImageName.AddTemplate));
      Style.Add<ButtonHandler>("mac-image-remove", h => SetButtonIcon(h, NSImageName.RemoveTemplate));

      // Lets a layout ask for a smaller AppKit control size by style name instead of reaching into
      // the native control.
      Style.Add<Eto.Forms.Control>("mac-small", c => SetControlSize(c.ControlObject as NSControl, NSControlSize.Small));
      Style.Add<Eto.Forms.Control>("mac-mini", c => SetControlSize(c.ControlObject as NSControl, NSControlSize.Mini));

      // The add/remove names are also used for buttons above; Eto matches styles by the handler
      // type, so segmented items and buttons each get their own version.
      Style.Add<ButtonSegmentedItemHandler>("mac-image-add", h => SetSegmentIcon(h, NSImageName.AddTemplate));
      Style.Add<ButtonSegmentedItemHandler>("mac-image-remove", h => SetSegmentIcon(h, NSImageName.RemoveTemplate));

      Style.Add<FormHandler>("mac-popup-form", SetPopUpFormStyle);
      Style.Add<FormHandler>("mac-popup-form-transparent", SetPopUpFormTransparentStyle);

      Style.Add<ButtonHandler>("mac-round-corner", SetRoundCornerButtonStyle);
      Style.Add<DialogHandler>("mac-set-child", h => h.SetAsChildWindow = true);
      Style.Add<DialogHandler>("mac-no-shadow", h => h.Control.HasShadow = false);

      Style.Add<ThemedPropertyGrid>(null, SetPropertyGridStyle);

      Style.Add<DialogHandler>("mac-dialog-movable", h => h.MovableByWindowBackground = true);

      Style.Add<FloatingFormHandler>(null, h => h.Control.Level = (NSWindowLevel)2);

      // Containers carrying the panel style name get the shared provider, so their child controls
      // are styled by it.
      Style.Add<Container>(Panels.EtoPanelStyleName, p => p.StyleProvider = GetPanelStyles());
      // For a single control outside such a container, the provider's default styles are applied
      // to both the widget and its handler, because the provider registers entries against widget
      // types (Grid) as well as handler types.
      Style.Add<Eto.Forms.Control>("rhino-panel-style-control", p =>
      {
        var pp = GetPanelStyles();
        pp.ApplyDefault(p);
        pp.ApplyDefault(p.Handler);
      });

      Style.Add<ThemedTextStepperHandler>("mac-autorepeat-disable", h => StepperSetAutoRepeat(h, false));
      Style.Add<ThemedTextStepperHandler>("mac-autorepeat-enable", h => StepperSetAutoRepeat(h, true));

      // Stepper text boxes, text boxes, combo boxes and drop-downs share one style name, but each
      // handler type routes to a different cell replacement helper.
      Style.Add<ThemedTextStepperHandler>("rhino-align-editor-text", h => CenterBorderlessText(h.TextBox.ControlObject as EtoTextField));
      Style.Add<TextBoxHandler>("rhino-align-editor-text", h => CenterBorderlessText(h.Control));
      Style.Add<ComboBoxHandler>("rhino-align-editor-text", CenterComboBoxText);

      Style.Add<DropDownHandler>("rhino-align-editor-text", AlignPopUpTitle);

      // Every tree grid and grid view receives StyleGrid with its Eto widget and native table
      // view.
      Style.Add<TreeGridViewHandler>(null, c => StyleGrid(c.Widget, c.Control));
      Style.Add<GridViewHandler>(null, c => StyleGrid(c.Widget, c.Control));

      Style.Add<TabPanelDockBarFloatingForm>(null, h => StyleTabPanelDockBarFloatingForm(h));

      Style.Add<Eto.Forms.Window>("MacMenuWindow", c => StyleMenuWindow(c));

      Style.Add<TextArea>("mac-addtabstops", c => AddMoreTabsToTextArea(c));

      Style.Add<Eto.Forms.Control>("mac-no-focusring", c =>
      {
        if (c.ControlObject is NSView view)
          view.FocusRingType = NSFocusRingType.None;
      });

      Style.Add<Eto.Forms.Control>("mac-clip-bounds", c =>
      {
        if (c.ControlObject is NSView view)
          view.SetClipsToBounds(true);
      });

      // TrySet stores the flag and returns false if it was already set, so applying the style
      // again does not subscribe a second KeyDown handler.
      Style.Add<Grid>("forward-keypress-events", grid =>
      {
        if (!grid.Properties.TrySet("forward-keypress-events", true))
          return;
        grid.KeyDown += (sender, e) =>
        {
          // While a cell editor is active the key belongs to the editor and is left alone.
          if (grid.IsEditing)
            return;
          if (e.IsChar)
          {
            // just forward on character events to main window for plugins to handle.
            RhinoApp.SetFocusToMainWindow();
            // Marking the event handled stops the grid from also acting on the character after it
            // has been forwarded.
            RhinoApp.SendKeystrokes(e.KeyChar.ToString(), false);
            e.Handled = true;
          }
        };
      });
    }

    #region implementations

    /// <summary>
    /// Reuses the view's paragraph style when it is mutable; otherwise the cast yields null and a
    /// fresh default style is used. It then installs 20 left tab stops 40 points apart, at 0, 40,
    /// 80 and so on up to 760.
    /// </summary>
    static void AddMoreTabsToTextArea(TextArea c)
    {
      if (c.ControlObject is NSTextView control)
      {
        var style = control.DefaultParagraphStyle as NSMutableParagraphStyle ?? new NSMutableParagraphStyle();
        var tabs = new NSTextTab[20];
        for (int i = 0; i < tabs.Length; i++)
        {
          tabs[i] = new NSTextTab(NSTextTabType.Left, i * 40);
        }
        style.TabStops = tabs;
        // Assigning the style back is what makes the view use the modified tab stops.
        control.DefaultParagraphStyle = style;
      }
    }

    /// <summary>
    /// Builds the provider once and returns the cached instance afterwards. With the
    /// SmallerButtonText feature it only restyles labels and keeps their font; otherwise it
    /// registers small sizes and the small font for the common controls.
    /// </summary>
    internal static IStyleProvider GetPanelStyles()
    {
      if (_panelStyles is not null)
        return _panelStyles;

      _panelStyles = new DefaultStyleProvider();
      if (Rhino.UI.Runtime.EtoStyles.Features.HasFlag(Rhino.UI.Runtime.EtoStyles.EtoStyleFeatures.SmallerButtonText))
      {
        _panelStyles.Add<LabelHandler>(null, c => SetLabelStyle(c));
        return _panelStyles;
      }

      // Each control entry below shrinks the native control through
      // SetPropertiesPanelNSControlProps (steppers to mini, everything else to small) and sets the
      // panel font.
      _panelStyles.Add<ButtonHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.Control);
        c.Font = PanelStyleFont;
      });

      _panelStyles.Add<ToggleButtonHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.Control);
        c.Font = PanelStyleFont;
      });

      _panelStyles.Add<CheckBoxHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.Control);
        c.Font = PanelStyleFont;
      });

      _panelStyles.Add<RadioButtonHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.Control);
        c.Font = PanelStyleFont;
      });

      _panelStyles.Add<DropDownHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.Control);
        c.Font = PanelStyleFont;
      });

      _panelStyles.Add<ComboBoxHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.Control);
        c.Font = PanelStyleFont;
      });

      _panelStyles.Add<TextBoxHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.Control);
        c.Font = PanelStyleFont;
      });

      // A numeric stepper is made of a text field and a stepper, so both native parts are sized
      // separately.
      _panelStyles.Add<NumericStepperHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.TextField);
        SetPropertiesPanelNSControlProps(c.Stepper);
        c.Font = PanelStyleFont;
      });

      _panelStyles.Add<StepperHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.Control);
        c.Font = PanelStyleFont;
      });

      _panelStyles.Add<ThemedTextStepperHandler>(null, c =>
      {
        // The themed stepper is built from an Eto TextBox and Stepper, and their native control
        // objects are cast to NSControl to resize them.
        SetPropertiesPanelNSControlProps((NSControl)c.TextBox.ControlObject);
        SetPropertiesPanelNSControlProps((NSControl)c.Stepper.ControlObject);
        c.Font = PanelStyleFont;
      });

      _panelStyles.Add<SegmentedButtonHandler>(null, c =>
      {
        SetPropertiesPanelNSControlProps(c.Control);
        // The font goes straight to the native segmented control, converted with ToNS.
        c.Control.Font = PanelStyleFont.ToNS();
      });

      _panelStyles.Add<Eto.Forms.Grid>(null, c =>
      {
        if (c.ControlObject is NSTableView tableView)
          tableView.ControlSize = PanelStyleControlSize;

        // Cells whose Mac format args already report a font set keep that font; the rest get the
        // panel font.
        c.CellFormatting += (sender, e) =>
        {
          if (e is MacGridCellFormatEventArgs macFormat && !macFormat.FontSet)
            e.Font = PanelStyleFont;
        };

        // Only a row height still equal to the stock GridView default is changed. A default grid
        // becomes 19 tall, while a grid set explicitly to 24 stays 24.
        if (c.RowHeight == DefaultRowHeight)
          c.RowHeight = 19;

        c.ApplyTheme(() =>
        {
          c.BackgroundColor = ThemeSettings.Content.List.Enabled.Background;
        });
      });
      // Whichever order the two grid styles run in, a compact grid ends at 17. If the default runs
      // first it sets 19 and compact overrides it; if compact runs first, 17 no longer equals the
      // default, so the default leaves it.
      _panelStyles.Add<Eto.Forms.Grid>("compact", c =>
      {
        c.RowHeight = 17;
      });


      // Panel labels get the same alignment rules as ordinary labels plus the small panel font.
      _panelStyles.Add<LabelHandler>(null, c =>
      {
        SetLabelStyle(c);
        c.Font = PanelStyleFont;
      });
      return _panelStyles;
    }

    static void StyleView(IMacViewHandler handler)
    {
      if (handler == null)
        return;
      // use clear color instead of 'controlBackgroundColor'
      handler.UseNSBoxBackgroundColor = false;
    }

    /// <summary>
    /// The window is made non-opaque with a clear background so the content view's rounded layer
    /// corners show through. Its shadow uses a blur radius of 10.
    /// </summary>
    static void StyleMenuWindow(Eto.Forms.Window window)
    {
      if (window.ControlObject is NSWindow control)
      {
        control.IsOpaque = false;
        control.HasShadow = true;
        control.BackgroundColor = NSColor.Clear;

        if (control.ContentView is not null)
        {
          // The content view is made layer-backed so the corner radius and masking below have a
          // layer to act on; the layer is null-checked before use.
          control.ContentView.WantsLayer = true;

          var shadow = new NSShadow
          {
            ShadowColor = NSColor.Shadow,
            ShadowBlurRadius = 10
          };
          control.ContentView.Shadow = shadow;

          if (control?.ContentView?.Layer is not null)
          {
            control.ContentView.Layer.CornerRadius = 10;
            control.ContentView.Layer.MasksToBounds = true;
          }
        }
      }
    }

    /// <summary>
    /// The dock bar's floating window lets its content extend under the title bar area and cannot
    /// be dragged by the user.
    /// </summary>
    static void StyleTabPanelDockBarFloatingForm(Eto.Forms.Window window)
    {
      if (window.Handler is FloatingFormHandler h)
      {
        h.FullSizeContentView = true;
        h.Control.IsMovable = false;
      }
    }

    /// <summary>
    /// Header view that fills its whole bounds with the window background color before the standard
    /// header drawing.
    /// </summary>
    private class OpaqueTableHeaderView : NSTableHeaderView
    {
      public OpaqueTableHeaderView()
      {
      }
      /// <summary>
      /// Handle constructor lets the native runtime wrap an existing native instance of this class.
      /// </summary>
      public OpaqueTableHeaderView(nint handle)
        : base(handle)
      {
      }
      public override void DrawRect(CGRect dirtyRect)
      {
        NSColor.WindowBackground.SetFill();
        NSBezierPath.FillRect(this.Bounds);
        base.DrawRect(dirtyRect);
      }
    }

    static void ApplyOpaqueHeader(NSTableView table)
    {
      // Returns when the table shows no header, or when the header was already replaced, so
      // applying the style twice does not stack replacements; the old header's context menu is
      // carried over.
      var headerView = table?.HeaderView;
      if (headerView is null || headerView is OpaqueTableHeaderView)
        return;

      // Replace the default transparent header with one drawing window background
      // under the column names, so cells don't bleed through when scrolling.
      table.HeaderView = new OpaqueTableHeaderView
      {
        Menu = headerView.Menu
      };
    }

    /// <summary>
    /// Installs column spacing and a CellEditing hook. When a text or image-text cell starts
    /// editing inside a FloatingForm, the hook focuses that form.
    /// </summary>
    static void StyleGrid(Eto.Forms.Grid grid, NSTableView control)
    {
      // set intercell spacing so cell selection works instead of striping.
      control.IntercellSpacing = new CGSize(1, 0);

      grid.CellEditing += (sender, e) =>
      {
        if (grid.ParentWindow is FloatingForm form && ((e.GridColumn.DataCell is TextBoxCell) || (e.GridColumn.DataCell is ImageTextCell)))
          form.Focus();
      };
    }

    static void StepperSetAutoRepeat(ThemedTextStepperHandler handler, bool enabled)
    {
      if (handler.Stepper.ControlObject is NSStepper control)
        control.Autorepeat = enabled;
    }

    /// <summary>
    /// Align the text of borderless mac text fields (e.g. labels from EtoExtensions.MakeButton)
    /// and control its padding so a single label is vertically centered along with the other controls
    /// </summary>
    static void CenterBorderlessText(EtoTextField field)
    {
      // A null field, or one whose cell is already centered, is left alone, so repeated styling
      // replaces the cell only once.
      if (field is null || field.Cell is CenteredTextFieldCell)
        return;

      // Swapping the Cell discards the old cell's configuration, so every visible setting is
      // copied onto the replacement first.
      var origCell = field.Cell;
      var cell = new CenteredTextFieldCell
      {
        AttributedStringValue = origCell.AttributedStringValue,
        PlaceholderAttributedString = origCell.PlaceholderAttributedString,
        PlaceholderString = origCell.PlaceholderString,
        Font = origCell.Font,
        TextColor = origCell.TextColor,
        Alignment = origCell.Alignment,
        LineBreakMode = origCell.LineBreakMode,
        Bezeled = origCell.Bezeled,
        BezelStyle = origCell.BezelStyle,
        Bordered = origCell.Bordered,
        DrawsBackground = origCell.DrawsBackground,
        BackgroundColor = origCell.BackgroundColor,
        Editable = origCell.Editable,
        Selectable = origCell.Selectable,
        Enabled = origCell.Enabled,
        Scrollable = origCell.Scrollable,
        Wraps = origCell.Wraps,
        UsesSingleLineMode = origCell.UsesSingleLineMode,
        ControlSize = origCell.ControlSize,
        FocusRingType = origCell.FocusRingType,
        Formatter = origCell.Formatter
      };
      // Extra selection and color properties exist only on Eto's own cell subclass.
      if (origCell is EtoTextFieldCell etoCell)
      {
        cell.AlwaysShowSelection = etoCell.AlwaysShowSelection;
        cell.Color = etoCell.Color;
      }
      // Target and Action are copied so the field's action still reaches the same receiver after
      // the swap.
      cell.Target = origCell.Target;
      cell.Action = origCell.Action;
      field.Cell = cell;
    }

    /// <summary>
    /// m_editing is true only while EditWithFrame or SelectWithFrame runs. Nested
    /// DrawingRectForBounds calls from the base editing code then get the unshifted rect, because
    /// the frame passed in was already shifted once.
    /// </summary>
    class CenteredTextFieldCell : EtoTextFieldCell
    {
      bool m_editing;

      public CenteredTextFieldCell()
      { }

      public CenteredTextFieldCell(NativeHandle handle) : base(handle)
      { }

      /// <summary>
      /// Example, non-bezeled with a title offset of 3: a rect 100 wide and 23 high with a natural
      /// cell height of 16. X moves in by 3 and the width becomes 97; q is 7, Y moves down by
      /// Math.Floor(3.5) = 3, and the height becomes 16.
      /// </summary>
      public override CGRect DrawingRectForBounds(CGRect theRect)
      {
        // model the relationship between where labels and editable text display a string
        var result = base.DrawingRectForBounds(theRect);

        if (Bezeled || m_editing)
          // text field inside a combobox, push away at will!
          return result;

        var to_title_x = (nfloat)EtoStyles.BezeledTitleX(ControlSize);
        // Rects no wider than the offset keep their horizontal position.
        if (result.Width > to_title_x)
        {
          // push in the text to match the original presentation
          // given to '..WithFrame' if this is what makes us draw/edit
          result.X += to_title_x;
          result.Width -= to_title_x;
        }

        // When the text is as tall as or taller than the rect, q is zero or negative and no
        // vertical centering is done.
        var q = result.Height - CellSizeForBounds(theRect).Height;
        if (q <= 0)
          return result;
        result.Y += (nfloat)Math.Floor(q / 2);
        result.Height -= q;

        return result;
      }

      public override void DrawWithFrame(CGRect cellFrame, NSView inView)
      {
        // A non-bezeled cell that draws a background fills the full frame itself before the base
        // draws the text.
        if (DrawsBackground && !Bezeled)
        {
          // dock title bar on toolbars
          BackgroundColor.Set();
          NSBezierPath.FillRect(cellFrame);
        }
        base.DrawWithFrame(cellFrame, inView);
      }

      public override void EditWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent)
      {
        // lean on where we want to draw while we edit.
        // the combobox box doesn't include cell size, but
        // the edit path from here does, calling ResetCursorInRect
        var whereEditing = DrawingRectForBounds(aRect);
        // The try/finally clears the flag even if the base editing call throws, so later drawing
        // is shifted again.
        m_editing = true;
        try
        {
          base.EditWithFrame(whereEditing, inView, editor, delegateObject, theEvent);
        }
        finally
        {
          m_editing = false;
        }
      }

      /// <summary>
      /// Mirrors EditWithFrame for selection-driven editing: the frame is shifted once, and nested
      /// calls see the editing flag.
      /// </summary>
      public override void SelectWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength)
      {
        var whereEditing = DrawingRectForBounds(aRect);
        m_editing = true;
        try
        {
          base.SelectWithFrame(whereEditing, inView, editor, delegateObject, selStart, selLength);
        }
        finally
        {
          m_editing = false;
        }
      }
    }

    /// <summary>
    /// Per-control-size measurement caches, filled on the first request for each size and reused
    /// afterwards.
    /// </summary>
    static readonly Dictionary<NSControlSize, double> s_text_field_padding = new();
    static readonly Dictionary<NSControlSize, double> s_bezeled_title_x = new();

    /// <summary>
    /// Measures a borderless cell holding "X"; half the gap between the cell width and the text
    /// width is the inset on each side. For example, a cell 14 wide around text 8 wide gives 3.
    /// </summary>
    static double TextFieldPadding(NSControlSize size)
    {
      if (!s_text_field_padding.TryGetValue(size, out var result))
      {
        var tester = new NSTextFieldCell("X") { Bezeled = false, Bordered = false, ControlSize = size };
        result = (tester.CellSize.Width - tester.AttributedStringValue.Size.Width) / 2;
        s_text_field_padding[size] = result;
      }
      return result;
    }

    /// <summary>
    /// The X of the title rect of a bezeled cell laid out in a 100-wide frame at its natural
    /// height, which is how far bezeled text starts from the bezel edge.
    /// </summary>
    static double BezeledTitleX(NSControlSize size)
    {
      if (!s_bezeled_title_x.TryGetValue(size, out var result))
      {
        var tester = new NSTextFieldCell("X") { Bezeled = true, ControlSize = size };
        result = tester.TitleRectForBounds(new CGRect(0, 0, 100, tester.CellSize.Height)).X;
        s_bezeled_title_x[size] = result;
      }
      return result;
    }

    /// <summary>
    /// Replaces the drop-down's cell with AlignedPopUpButtonCell, copying its settings. A null or
    /// already aligned cell is skipped.
    /// </summary>
    static void AlignPopUpTitle(DropDownHandler handler)
    {
      var popUp = handler.Control;
      var origCell = popUp.Cell;
      if (origCell is null || origCell is AlignedPopUpButtonCell)
        return;

      var cell = new AlignedPopUpButtonCell
      {
        Menu = origCell.Menu,
        PullsDown = origCell.PullsDown,
        ArrowPosition = origCell.ArrowPosition,
        PreferredEdge = origCell.PreferredEdge,
        AutoenablesItems = origCell.AutoenablesItems,
        UsesItemFromMenu = origCell.UsesItemFromMenu,
        AltersStateOfSelectedItem = origCell.AltersStateOfSelectedItem,
        Bordered = origCell.Bordered,
        BezelStyle = origCell.BezelStyle,
        ControlSize = origCell.ControlSize,
        Font = origCell.Font,
        Alignment = origCell.Alignment,
        LineBreakMode = origCell.LineBreakMode,
        Enabled = origCell.Enabled,
        ImagePosition = origCell.ImagePosition
      };
      if (origCell is DropDownHandler.EtoPopUpButtonCell etoCell)
      {
        cell.TextColor = etoCell.TextColor;
        cell.Color = etoCell.Color;
      }
      cell.Target = origCell.Target;
      cell.Action = origCell.Action;
      // The selected item is captured before the swap and reselected afterwards so the same item
      // stays selected.
      var selectedItem = origCell.SelectedItem;
      popUp.Cell = cell;
      if (selectedItem is not null)
        popUp.SelectItem(selectedItem);
    }

    /// <summary>
    /// Shifts the frame left and widens it by the same amount, so the right edge stays put. For
    /// example, X 0 and width 100 with a shift of 4 become X -4 and width 104, still ending at 100.
    /// </summary>
    class AlignedPopUpButtonCell : DropDownHandler.EtoPopUpButtonCell
    {
      public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
      {
        var shift = (nfloat)TitleShift(inView?.Bounds ?? cellFrame);
        base.DrawInteriorWithFrame(new CGRect(cellFrame.X - shift, cellFrame.Y, cellFrame.Width + shift, cellFrame.Height), inView);
      }

      /// <summary>
      /// origin is where a bezeled text field would begin its text. The result is where the pop-up
      /// draws its image or title, and the method returns how far that sits to the right of origin,
      /// clamped to 0: an origin of 7 and a title at 11 give 4, while a title at 5 gives 0.
      /// </summary>
      double TitleShift(CGRect bounds)
      {
        if (!Bordered)
          // aqua simulation mode
          return 0;
        var origin = bounds.X + (ControlView?.AlignmentRectInsets.Left ?? 0) + EtoStyles.BezeledTitleX(ControlSize) + EtoStyles.TextFieldPadding(ControlSize);
        var image = (ControlView as NSPopUpButton)?.SelectedItem?.Image ?? null;
        var result = image is not null ? ImageRectForBounds(bounds).X : TitleRectForBounds(bounds).X;
        return Math.Max(0, result - origin);
      }
    }

    /// <summary>
    /// Runs only on macOS 26 or later; on earlier systems the combo box keeps its cell.
    /// </summary>
    static void CenterComboBoxText(ComboBoxHandler handler)
    {
      if (!OperatingSystem.IsMacOSVersionAtLeast(26, 0, 0))
        return;

      var comboBox = handler.Control;
      if (comboBox.Cell is not NSComboBoxCell origCell || origCell is CenteredComboBoxCell)
        return;

      var cell = new CenteredComboBoxCell
      {
        AttributedStringValue = origCell.AttributedStringValue,
        PlaceholderAttributedString = origCell.PlaceholderAttributedString,
        PlaceholderString = origCell.PlaceholderString,
        Font = origCell.Font,
        TextColor = origCell.TextColor,
        Alignment = origCell.Alignment,
        LineBreakMode = origCell.LineBreakMode,
        Bordered = origCell.Bordered,
        Bezeled = origCell.Bezeled,
        BezelStyle = origCell.BezelStyle,
        DrawsBackground = origCell.DrawsBackground,
        BackgroundColor = origCell.BackgroundColor,
        Editable = origCell.Editable,
        Selectable = origCell.Selectable,
        Enabled = origCell.Enabled,
        Scrollable = origCell.Scrollable,
        Wraps = origCell.Wraps,
        UsesSingleLineMode = origCell.UsesSingleLineMode,
        ControlSize = origCell.ControlSize,
        FocusRingType = origCell.FocusRingType,
        Formatter = origCell.Formatter,
        HasVerticalScroller = origCell.HasVerticalScroller,
        IntercellSpacing = origCell.IntercellSpacing,
        ItemHeight = origCell.ItemHeight,
        VisibleItems = origCell.VisibleItems,
        Completes = origCell.Completes,
        ButtonBordered = origCell.ButtonBordered
      };
      if (origCell is ComboBoxHandler.EtoCell etoCell)
        cell.Color = etoCell.Color;
      cell.Target = origCell.Target;
      cell.Action = origCell.Action;
      // List values are added before the selection is restored so the copied index refers to an
      // existing item.
      if (origCell.Count > 0)
        cell.Add(origCell.Values);
      if (origCell.SelectedIndex >= 0)
        cell.SelectItem(origCell.SelectedIndex);
      comboBox.Cell = cell;
    }

    /// <summary>
    /// Draws the interior lower by the vertical offset DrawingRectForBounds would apply to a
    /// text-height frame, so the text lines up with the centered text field cells.
    /// </summary>
    class CenteredComboBoxCell : ComboBoxHandler.EtoCell
    {
      public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
      {
        var textFrame = new CGRect(cellFrame.X, cellFrame.Y, cellFrame.Width, CellSizeForBounds(cellFrame).Height);
        // Math.Floor keeps the shift on whole points: an offset of 2.6 becomes 2, and zero or
        // negative offsets leave the frame unchanged.
        var offset = (nfloat)Math.Floor(DrawingRectForBounds(textFrame).Y - textFrame.Y);
        if (offset > 0)
          cellFrame = new CGRect(cellFrame.X, cellFrame.Y + offset, cellFrame.Width, cellFrame.Height - offset);
        base.DrawInteriorWithFrame(cellFrame, inView);
      }
    }

    static AppKit.NSControlSize PanelStyleControlSize => AppKit.NSControlSize.Small;

    static Font PanelStyleFont => EtoFonts.SmallFont;

    static Font PanelStyleBoldFont => EtoFonts.SmallBoldFont;

    /// <summary>
    /// Steppers are set to mini, since they sit beside small text fields; every other control gets
    /// the panel's small size.
    /// </summary>
    static void SetPropertiesPanelNSControlProps(NSControl b)
    {
      if (b is NSStepper ns)
      {
        ns.ControlSize = NSControlSize.Mini;
        return;
      }
      b.ControlSize = PanelStyleControlSize;
    }

    static void SetControlSize(NSControl control, NSControlSize controlSize)
    {
      control.ControlSize = controlSize;
    }

    /// <summary>
    /// Clears the text so only the named system image is shown, wrapped in an Eto icon through
    /// IconHandler.
    /// </summary>
    static void SetSegmentIcon(ButtonSegmentedItemHandler h, NSImageName imageName)
    {
      h.Text = null;
      h.Image = new Icon(new IconHandler(NSImage.ImageNamed(imageName)));
    }

    /// <summary>
    /// Also clears the minimum size so the button can shrink to the icon's width.
    /// </summary>
    static void SetButtonIcon(ButtonHandler h, NSImageName imageName)
    {
      h.Text = null;
      h.MinimumSize = Size.Empty;
      h.Image = new Icon(new IconHandler(NSImage.ImageNamed(imageName)));
    }

    /// <summary>
    /// Forms with a NativeFormHandler are skipped; any other form passes its window handle to the
    /// native style call with true each time it gets focus.
    /// </summary>
    static void SetFormStyle(FormHandler formHandler)
    {
      if (formHandler is not NativeFormHandler)
      {
        var window = formHandler?.Control;
        if (window is not null)
        {
          formHandler.Widget.GotFocus += (s, e) => UnsafeNativeMethods.RUI_MacFormStyle(window.Handle, true);
        }
      }
    }

    /// <summary>
    /// When the owner changes, the native style call runs with false. If it returns true and the
    /// window is an NSPanel, the panel is set to become key on any click instead of only when
    /// needed; becoming key repeats the call with true.
    /// </summary>
    static void SetFloatingFormStyle(FloatingFormHandler formHandler)
    {
      var window = formHandler?.Control;
      if (window is not null)
      {
        formHandler.Widget.OwnerChanged += (s, e) =>
        {
          if (UnsafeNativeMethods.RUI_MacFormStyle(window.Handle, false) && window is NSPanel panel)
            panel.BecomesKeyOnlyIfNeeded = false;
        };
        window.DidBecomeKey += (s, e) => UnsafeNativeMethods.RUI_MacFormStyle(window.Handle, true);
      }
    }

    static void SetLabelStyle(LabelHandler handler)
    {
      // StaticAlignedLabel manages its own alignment, so it is left alone.
      if (handler?.Widget is StaticAlignedLabel)
        return;
      // Stretch is turned into Top alignment; explicit alignments are kept.
      if (handler.VerticalAlignment == VerticalAlignment.Stretch)
        handler.VerticalAlignment = VerticalAlignment.Top;
      // With the RightAligned feature, labels that are not centered are right aligned.
      if (Rhino.UI.Runtime.EtoStyles.Features.HasFlag(Rhino.UI.Runtime.EtoStyles.EtoStyleFeatures.RightAligned) && handler.TextAlignment != Eto.Forms.TextAlignment.Center)
        handler.TextAlignment = Eto.Forms.TextAlignment.Right;
    }

    static void SetNumericStepperStyle(NumericStepperHandler handler)
    {
      // use invariant culture for decimal formatting
      handler.CultureInfo = System.Globalization.CultureInfo.InvariantCulture;

      // translate the ';' keypress into the decimal separator
      handler.Widget.KeyDown += (sender, e) =>
      {
        // Semicolon inserts the decimal separator only when decimals are allowed and a field
        // editor is active; otherwise the keypress is left unhandled.
        if (e.KeyData == Keys.Semicolon && handler.MaximumDecimalPlaces > 0)
        {
          var editor = handler.Control.TextField.CurrentEditor as NSTextView;
          if (editor != null)
          {
            editor.InsertText(new NSString(handler.CultureInfo.NumberFormat.NumberDecimalSeparator));
            e.Handled = true;
          }
        }
      };
    }
    static void SetButtonMenuItemStyle(ButtonMenuItemHandler widget)
    {
      // show menu item images on mac
      widget.ShowImage = true;
    }
    static void SetSubMenuItemStyle(SubMenuItemHandler widget)
    {
      // show menu item images on mac
      widget.ShowImage = true;
    }
    /// <summary>
    /// Uses the native help bezel with no text and no minimum size, so the button keeps the bezel's
    /// own size.
    /// </summary>
    static void SetHelpButtonStyle(ButtonHandler widget)
    {
      widget.BezelStyle = NSBezelStyle.HelpButton;
      widget.MinimumSize = Size.Empty;
      widget.Text = string.Empty;
    }
    /// <summary>
    /// Loads the gear PNG embedded in the assembly that defines Initialization. If loading throws,
    /// the exception is reported and the button keeps the round-rect bezel with empty text and no
    /// image.
    /// </summary>
    static void SetPopUpGearStyle(ButtonHandler widget)
    {
      widget.BezelStyle = NSBezelStyle.RoundRect;
      widget.MinimumSize = Size.Empty;
      widget.Text = string.Empty;
      try
      {
        using (var iconResource = Icon.FromResource("RhinoMac.Resources.gearpulldownsmall.png", typeof(Initialization).Assembly))
        {
          var nsIcon = iconResource.ToNS();
          // A template image lets AppKit tint the gear to match the button state and appearance.
          nsIcon.Template = true;
          widget.ImagePosition = ButtonImagePosition.Overlay;
          widget.Control.Image = nsIcon;
          widget.Control.SizeToFit();
        }
      }
      catch (Exception ex)
      {
        HostUtils.ExceptionReport(ex);
      }
    }
    /// <summary>
    /// Keeps a title bar in the style mask, makes it transparent with a hidden title, and hides
    /// each standard window button that exists. Unlike the plain pop-up style, it also drops the
    /// shadow and uses a clear background.
    /// </summary>
    static void SetPopUpFormTransparentStyle(FormHandler widget)
    {
      widget.Control.IsOpaque = false;
      widget.Control.HasShadow = false;
      widget.Control.StyleMask = NSWindowStyle.FullSizeContentView
      | NSWindowStyle.Resizable
      | NSWindowStyle.Titled;
      widget.Control.BackgroundColor = NSColor.Clear;
      widget.Control.MovableByWindowBackground = true;
      widget.Control.TitlebarAppearsTransparent = true;
      widget.Control.TitleVisibility = NSWindowTitleVisibility.Hidden;
      widget.Control.ShowsToolbarButton = false;
      if (widget.Control.StandardWindowButton(NSWindowButton.FullScreenButton) is NSButton fullScreenButton)
        fullScreenButton.Hidden = true;
      if (widget.Control.StandardWindowButton(NSWindowButton.MiniaturizeButton) is NSButton miniaturizeButton)
        miniaturizeButton.Hidden = true;
      if (widget.Control.StandardWindowButton(NSWindowButton.CloseButton) is NSButton closeButton)
        closeButton.Hidden = true;
      if (widget.Control.StandardWindowButton(NSWindowButton.ZoomButton) is NSButton zoomButton)
        zoomButton.Hidden = true;
    }
    /// <summary>
    /// Same chrome changes as the transparent variant, but it keeps the window's shadow and
    /// background color.
    /// </summary>
    static void SetPopUpFormStyle(FormHandler widget)
    {
      widget.Control.IsOpaque = false;
      widget.Control.StyleMask = NSWindowStyle.FullSizeContentView
      | NSWindowStyle.Resizable
      | NSWindowStyle.Titled;
      widget.Control.MovableByWindowBackground = true;
      widget.Control.TitlebarAppearsTransparent = true;
      widget.Control.TitleVisibility = NSWindowTitleVisibility.Hidden;
      widget.Control.ShowsToolbarButton = false;
      if (widget.Control.StandardWindowButton(NSWindowButton.FullScreenButton) is NSButton fullScreenButton)
        fullScreenButton.Hidden = true;
      if (widget.Control.StandardWindowButton(NSWindowButton.MiniaturizeButton) is NSButton miniaturizeButton)
        miniaturizeButton.Hidden = true;
      if (widget.Control.StandardWindowButton(NSWindowButton.CloseButton) is NSButton closeButton)
        closeButton.Hidden = true;
      if (widget.Control.StandardWindowButton(NSWindowButton.ZoomButton) is NSButton zoomButton)
        zoomButton.Hidden = true;
    }
    /// <summary>
    /// Round-rect bezel with empty text and no minimum size; any image or size comes from the
    /// caller.
    /// </summary>
    static void SetRoundCornerButtonStyle(ButtonHandler widget)
    {
      widget.BezelStyle = NSBezelStyle.RoundRect;
      widget.MinimumSize = Size.Empty;
      widget.Text = string.Empty;
    }

    /// <summary>
    /// Adds a property cell type that shows System.Drawing.Color properties with Eto's color cell,
    /// converting values both ways through ToEto and ToSD.
    /// </summary>
    static void SetPropertyGridStyle(ThemedPropertyGrid propertyGrid)
    {
      var colorBinding = propertyGrid.CreateCellValueBinding<System.Drawing.Color>().Convert<Eto.Drawing.Color>(ToEto, ToSD);
      propertyGrid.PropertyCellTypes.Add(new SystemDrawingColorPropertyCellType { ItemBinding = colorBinding });
    }

    class SystemDrawingColorPropertyCellType : PropertyCellTypeColor
    {
      public override string Identifier
      {
        get { return "SystemDrawingColorPropertyCellType"; }
      }
      /// <summary>
      /// Matches only the exact System.Drawing.Color type, so other color types fall through to the
      /// grid's other cell types.
      /// </summary>
      public override bool CanDisplay(object itemType)
      {
        return object.Equals(itemType, typeof(System.Drawing.Color));
      }
    }

    /// <summary>
    /// When the reflected FromNative method exists and the Eto color wraps an NSColor, the native
    /// color is handed to it; otherwise the color is rebuilt from its ARGB value.
    /// </summary>
    static System.Drawing.Color ToSD(Eto.Drawing.Color arg)
    {
      if (s_ColorFromNative is not null && arg.ControlObject is NSColor cocoa)
        return (System.Drawing.Color)s_ColorFromNative.Invoke(null, [cocoa]);
      return System.Drawing.Color.FromArgb(arg.ToArgb());
    }

    /// <summary>
    /// When the reflected ToNSColor method exists, the native color is paired with the channels
    /// scaled to 0–1 (255 gives 1.0, 128 about 0.502); otherwise the color is rebuilt from ARGB.
    /// </summary>
    static Eto.Drawing.Color ToEto(System.Drawing.Color arg)
    {
      if (s_ColorToNSColor != null)
        return new Eto.Drawing.Color(s_ColorToNSColor.Invoke(arg, null), arg.R / 255.0f, arg.G / 255.0f, arg.B / 255.0f, arg.A / 255.0f);
      return Eto.Drawing.Color.FromArgb(arg.ToArgb());
    }

    /// <summary>
    /// The grid default row height, used to know if `RowHeight` have been modified by the user or not
    /// </summary>
    static int DefaultRowHeight = new GridView { }.RowHeight;

    /// <summary>
    /// Non-public reflection lookups that are null when System.Drawing.Color lacks these members,
    /// in which case both converters use ARGB.
    /// </summary>
    static System.Reflection.MethodInfo s_ColorFromNative = typeof(System.Drawing.Color).GetMethod("FromNative", BindingFlags.Static | BindingFlags.NonPublic);
    static System.Reflection.MethodInfo s_ColorToNSColor = typeof(System.Drawing.Color).GetMethod("ToNSColor", BindingFlags.Instance | BindingFlags.NonPublic);
    #endregion
  }
}
