/*
 * Hosts a tab panel's WinForms, WPF or Eto content in a dock bar and passes the bar's drag,
 * stretch, docking toggle, location and show events to the content's IControlBarNotifictions, if
 * the content provides one. The constructor picks initial floating and docked sizes from
 * content-reported minimums, saved placement and explicit options, in rising precedence. Minimum
 * sizes and caption flags are applied later, when the base raises DockBarCreated. While floating
 * and not a sidebar, each content resize clips the frame window to a region built from the
 * content's client rectangle, and the region objects live in fields until CleanUpRegion replaces
 * or frees them.
 */
namespace RhinoWindows.Runtime
{
  using RhinoWindows.Controls;
  using Rhino;
  using Rhino.Runtime;
  using Rhino.UI.Internal;
  using Rhino.UI.Internal.RuiIo;
  using Rhino.UI.Internal.TabPanels;
  using Rhino.UI.Internal.TabPanels.Ui;
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  /// <summary>
  /// This class constructs the containter that tab panels are hosted in.
  /// When dock bars are floating there, is one DockBar per panel. When
  /// dock bars are docked, there are two DockBars, one for the top/bottom
  /// area and one for the left/right area. This code also requires my way
  /// over complicated Dock Bar controls also in this repo
  /// </summary>
  internal class TabPanelDockBar : DockBar
  {
    // helpers for the SetFloatingWindowRegion() function
    private GraphicsPath _windowRgnPath;
    /// <summary>
    /// Region currently applied to the floating frame; CleanUpRegion treats a non-null value as
    /// proof that a custom window shape must be removed.
    /// </summary>
    private Region _windowRgnRegion;
    /// <summary>
    /// Graphics created from the content control to produce the region handle, disposed along with
    /// the region in CleanUpRegion.
    /// </summary>
    private Graphics _windowRgnGrapics;

    /// <summary>
    /// Fills lpRect with the window's screen bounds; SetFloatingWindowRegion reads only Left and
    /// Top, which line up with the first two fields of the Win32 RECT.
    /// </summary>
    [DllImport("User32", SetLastError = true)]
    public static extern int GetWindowRect(IntPtr hWnd, ref Rectangle lpRect);

    /// <summary>
    /// Converts a screen point in place into the client coordinates of hWnd.
    /// </summary>
    [DllImport("User32", SetLastError = true)]
    public static extern int ScreenToClient(IntPtr hWnd, ref Point lpPoint);

    /// <summary>
    /// Applies hRgn as the window's visible shape, or removes the shape when hRgn is IntPtr.Zero;
    /// after a successful call the system owns the region handle.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, int bRedraw);

    /// <summary>
    /// ControlBarNotifications must be set before the size logic, because the non-sidebar branch
    /// asks the content for its minimum sizes.
    /// </summary>
    public TabPanelDockBar(ControlBarCreateOptions options, Guid id) : base(options.PlugInId, id, options.LocalizedCaption)
    {
      IsSidebar = options.Sidebar;
      ControlBarNotifications = SetContentControl(options);

      DockBarCreated += (s, e) =>
      {
        InitialValues();
      };

      // WinFormsContent is set inside SetContentControl, so every content resize recomputes the
      // floating window region.
      if (WinFormsContent is Control winformsControl)
      {
        winformsControl.SizeChanged += (s, e) =>
        {
          SetFloatingWindowRegion();
        };
        winformsControl.AllowDrop = true;
      }

      var floatingSize = options.FloatSize;

      var dockedLeftRightMinSize = Size.Empty;
      var dockedTopBottomMinSize = Size.Empty;
      // Default content height for the derived floating width below; for non-sidebars it is
      // overwritten when the content reports sizes.
      var minContentHeight = 24;
      if (IsSidebar)
      {
        // With 24-pixel buttons this is the decoration height, the sizing border and 72 pixels for
        // three buttons.
        floatingSize.Height =
          Rhino.UI.Internal.TabPanels.TabPanelDockBars.FloatingVerticalAllDecorations +
          SystemInformation.SizingBorderWidth + (RuiSettings.ToolBarButtonSize(true).Height  * 3);
        floatingSize.Width =
          Rhino.UI.Internal.TabPanels.TabPanelDockBars.FloatingHorizontalAllDecorations +
          RuiSettings.ToolBarButtonSize(true).Width * 5;
        // With 24-pixel buttons this is 56 by 400 for left or right, and the swapped 400 by 56 for
        // top or bottom.
        dockedLeftRightMinSize = DefaultSideBar1DockedSize;
        dockedTopBottomMinSize.Height = dockedLeftRightMinSize.Width;
        dockedTopBottomMinSize.Width = dockedLeftRightMinSize.Height;
      }
      else
      {
        // With no notifications the call is skipped, leaving the options float size, two empty
        // docked sizes and 24.
        ControlBarNotifications?.CalcControlBarMinSizes(
          out floatingSize, out dockedLeftRightMinSize, out dockedTopBottomMinSize, out minContentHeight);

        // Triples the long side of each docked minimum, so a reported width of 100 becomes 300.
        dockedTopBottomMinSize.Width *= 3;
        dockedLeftRightMinSize.Height *= 3;
      }

      var placement = options.PlacementInfo;
      if (placement != null)
      {
        if (placement.DockLocation == DockLocation.Right ||
            placement.DockLocation == DockLocation.Left)
        {
          // A saved docked size is used only for the axis the panel was last docked on, and only
          // once its MRU data is initialized.
          if (!placement.MruDockPos.IsEmpty &&
              PlacementDockInfoInitialized(placement))
            dockedLeftRightMinSize = placement.MruDockPos.Size;
        }

        if (placement.DockLocation == DockLocation.Top ||
            placement.DockLocation == DockLocation.Bottom)
        {
          if (!placement.MruDockPos.IsEmpty &&
              PlacementDockInfoInitialized(placement))
            dockedTopBottomMinSize = placement.MruDockPos.Size;
        }

        if (!placement.SizeFloating.IsEmpty)
        {
          floatingSize = placement.SizeFloating;
        }
      }

      // An explicit float size in the options overrides both the computed and the saved floating
      // size.
      if (!options.FloatSize.IsEmpty)
      {
        floatingSize = options.FloatSize;
      }

      if (!floatingSize.IsEmpty)
      {
        if (!IsSidebar && placement == null)
        {
          // The width is derived only when neither placement nor an explicit float size exists;
          // for example, height 40 with minContentHeight 24 gives width (40-24)*5+4 = 84, and the
          // height becomes 44.
          if (options.FloatSize.IsEmpty)
          {
            floatingSize.Width = (floatingSize.Height - minContentHeight) * 5 + 4;
            floatingSize.Height += 4;
          }
        }

        InitialSizes.Floating = floatingSize;
      }

      if (!dockedLeftRightMinSize.IsEmpty)
      {
        InitialSizes.DockedRightOrLeft = dockedLeftRightMinSize;
      }

      if (!dockedTopBottomMinSize.IsEmpty)
      {
        InitialSizes.DockedTopOrButtom = dockedTopBottomMinSize;
      }

      DockBarLocationChanged += HookDockBarDockBarLocationChanged;
      EndToggleDocking += HookDockBarEndToggleDocking;
      BeginDrag += HookDockBarBeginDrag;
      EndDrag += HookDockBarEndDrag;
      BeginStretchDocked += HookDockBarBeingStretchedDocked;
      EndStretchDocked += HookDockBarEndStretchDocked;
      Shown += HookDockBarShown;
    }

    /// <summary>
    /// Null placement gives false; otherwise it is true when either MruDockId or MruFloatStyle is
    /// non-zero.
    /// </summary>
    private bool PlacementDockInfoInitialized(RuiDockBarInfo placement)
    {
      return (placement != null) && ((placement.MruDockId | placement.MruFloatStyle) != 0);
    }

    /// <summary>
    /// Two buttons wide plus 8 pixels of content margin, 400 tall: 56 by 400 with 24-pixel buttons.
    /// </summary>
    public Size DefaultSideBar1DockedSize
    {
      get
      {
        var contentSize = new Size(8, 0);
        return new Size(RuiSettings.ToolBarButtonSize(true).Width * 2, 400) + contentSize;
      }
    }

    /// <summary>
    /// WPF and Eto content are wrapped in hosts. An Eto Panel that lacks the interface itself falls
    /// back to its inner Content for notifications. Any other content type throws, which aborts
    /// construction. The result may be null.
    /// </summary>
    private IControlBarNotifictions SetContentControl(ControlBarCreateOptions options)
    {
      IControlBarNotifictions controlBarNotifications = options.Content as IControlBarNotifictions;
      if (options.Content is Control winformsContent)
      {
        SetContentControl(winformsContent);
      }
      else if (options.Content is System.Windows.FrameworkElement wpfContent)
      {
        SetContentControl(new WpfElementHost(wpfContent, null));
      }
      else if (options.Content is Eto.Forms.Control etoContent)
      {
        if (controlBarNotifications == null)
        {
          if (etoContent is Eto.Forms.Panel panel)
          {
            controlBarNotifications = panel.Content as IControlBarNotifictions;
          }
        }

        SetContentControl(new EtoElementHost(etoContent));
      }
      else
      {
        throw new ArgumentOutOfRangeException("Content", "Unknown control type");
      }

      return controlBarNotifications;
    }

    private IControlBarNotifictions ControlBarNotifications { get; }

    private bool IsSidebar { get; }

    /// <summary>
    /// Stretching a docked bar is reported to the content the same way as a drag start.
    /// </summary>
    private void HookDockBarBeingStretchedDocked(object sender, EventArgs e)
    {
      ControlBarNotifications?.OnDockContextStartDrag(true);
    }

    private void HookDockBarEndStretchDocked(object sender, EventArgs e)
    {
      StateChangedSetDockBarFlags();
      ControlBarNotifications?.OnDockContextStartDrag(false);
    }

    private void HookDockBarShown(object sender, EventArgs e)
    {
      // Visibility is passed as 1 or 0.
      ControlBarNotifications?.OnShowDockBar((uint)(IsVisible ? 1 : 0));
    }

    /// <summary>
    /// Restores the cursor set in HookDockBarBeginDrag and returns focus to the main window before
    /// telling the content the drag ended.
    /// </summary>
    private void HookDockBarEndDrag(object sender, EventArgs e)
    {
      if (ControlBarNotifications != null)
      {
        Cursor.Current = Cursors.Default;
        RhinoApp.SetFocusToMainWindow();
        RecalcAfterDragOrToggle();
        ControlBarNotifications.OnDockContextStartDrag(false);
      }
    }

    private void HookDockBarBeginDrag(object sender, CancelEventArgs e)
    {
      if (ControlBarNotifications != null)
      {
        Cursor.Current = Cursors.SizeAll;
        ControlBarNotifications.OnDockContextStartDrag(true);
      }
    }

    /// <summary>
    /// The content learns the floating state first and then the new location. If the bar is docked
    /// but matches no side, no location is reported.
    /// </summary>
    private void HookDockBarEndToggleDocking(object sender, EventArgs e)
    {
      if (ControlBarNotifications != null)
      {
        ControlBarNotifications.FloatingStateChanged(IsFloating);
        if (IsFloating)
        {
          OnDockBarLocationChanged(DockBarDockLocation.Floating);
        }
        else
        {
          if (IsDockedLeft)
            OnDockBarLocationChanged(DockBarDockLocation.Left);
          else if (IsDockedRight)
            OnDockBarLocationChanged(DockBarDockLocation.Right);
          else if (IsDockedTop)
            OnDockBarLocationChanged(DockBarDockLocation.Top);
          else if (IsDockedBottom)
            OnDockBarLocationChanged(DockBarDockLocation.Bottom);
        }
        if (IsDocked)
          RecalcAfterDragOrToggle();

        StateChangedSetDockBarFlags();
        ControlBarNotifications.OnToggleDocking(IsVisible);
      }
    }

    private void HookDockBarDockBarLocationChanged(object sender, DockBarDockLocationEventArgs e)
    {
      OnDockBarLocationChanged(e.DockLocation);
    }

    /// <summary>
    /// Maps by numeric value; a value with no same-numbered ControlBarDockLocation member throws
    /// ArgumentException.
    /// </summary>
    private static ControlBarDockLocation DockBarDockLocationToControlBar(DockBarDockLocation value)
    {
      uint n = (uint) value;
      if (Enum.IsDefined(typeof(ControlBarDockLocation), n))
      {
        return (ControlBarDockLocation) n;
      }
      else
      {
        throw new ArgumentException("Invalid DockBarDockLocation value", nameof(value));
      }
    }

    private void OnDockBarLocationChanged(DockBarDockLocation newLocation)
    {
      if (ControlBarNotifications != null)
      {
        ControlBarNotifications.LocationChanged(DockBarDockLocationToControlBar(newLocation));
      }
    }

    private void RecalcAfterDragOrToggle()
    {

    }

    /// <summary>
    /// Runs once on DockBarCreated. Minimum sizes come straight from the content, without the
    /// tripling the constructor applies to initial sizes, and the reported content height is
    /// discarded.
    /// </summary>
    private void InitialValues()
    {
      ForwardMouseWheelToCursorWindow = true;
      BorderSize = 1;
      ShowNameWhenDockedAtLeftOrRight = false;

      if (ControlBarNotifications != null)
      {
        ControlBarNotifications.CalcControlBarMinSizes(out Size floatingMinSize, out Size dockedLeftRightMinSize, out Size dockedTopBottomMinSize, out int _);
        MinimumSizes.Floating = floatingMinSize;
        MinimumSizes.DockedRightOrLeft = dockedLeftRightMinSize;
        MinimumSizes.DockedTopOrButtom = dockedTopBottomMinSize;
      }

      StateChangedSetDockBarFlags();
    }

    /// <summary>
    /// Sidebars and ordinary panels both end with the Close caption button hidden. It is called
    /// again after creation, stretching and docking toggles so the button stays hidden.
    /// </summary>
    private void StateChangedSetDockBarFlags()
    {
      if (IsSidebar)
      {
        HideCaptionButton(DockBarCaptionButton.Close);
        return;
      }

      HideCaptionButton(DockBarCaptionButton.Close);
      return;
    }

    /// <summary>
    /// The layout overrides below pass through to the base unchanged.
    /// </summary>
    public override bool FitsEntirelyInArea(bool horizontal, Size size)
    {
      return base.FitsEntirelyInArea(horizontal, size);
    }

    public override Size AvailableExtraSpace(bool horizontal, Size size)
    {
      return base.AvailableExtraSpace(horizontal, size);
    }

    public override Rectangle DockingTrackingRectangle(bool horizontal, Rectangle rectangle)
    {
      return base.DockingTrackingRectangle(horizontal, rectangle);
    }

    public override Size CalcDynamicLayout(int length, uint mode)
    {
      return base.CalcDynamicLayout(length, mode);
    }

    public override Size CalcFixedLayout(bool stretch, bool horizontal)
    {
      return base.CalcFixedLayout(stretch, horizontal);
    }

    /// <summary>
    /// Exceptions are reported rather than rethrown, because this runs from the content's
    /// SizeChanged handler.
    /// </summary>
    private void SetFloatingWindowRegion()
    {
      try
      {
        bool cleanUp = true;
        if (IsFloating && !IsSidebar)
        {
          Control ctrl = WinFormsContent as Control;
          if (ctrl != null)
          {
            var frame = GetDockingFrame();
            // The main Rhino window is never reshaped.
            if ((frame != null) && (frame.Handle != RhinoApp.MainWindowHandle()))
            {
              Rectangle rcWindowRect = Rectangle.Empty;
              GetWindowRect(frame.Handle, ref rcWindowRect);
              Point topLeftWindowPoint = new Point(rcWindowRect.Left, rcWindowRect.Top);
              // The window's top-left converted to client coordinates is usually negative by the
              // non-client size. Offsetting by its negation moves the client rectangle into window
              // coordinates, as SetWindowRgn expects; for example (-8,-30) shifts the rectangle by
              // (8,30).
              ScreenToClient(frame.Handle, ref topLeftWindowPoint);

              GraphicsPath path = new GraphicsPath();
              Rectangle rectClient = ctrl.ClientRectangle;
              rectClient.Offset(-topLeftWindowPoint.X, -topLeftWindowPoint.Y);
              // Trims two pixels from the right and bottom of the visible area.
              rectClient.Width -= 2;
              rectClient.Height -= 2;
              Region region = new Region(rectClient);

              Graphics graphics = ctrl.CreateGraphics();
              SetWindowRgn(
                frame.Handle,
                region.GetHrgn(graphics),
                bRedraw: 1);
              // The new region is already applied, so the old objects are freed without resetting
              // the window shape, then the new ones are kept.
              cleanUp = false;
              CleanUpRegion(false);
              _windowRgnRegion = region;
              _windowRgnPath = path;
              _windowRgnGrapics = graphics;
            }
          }
        }

        // Docked, sidebar, non-WinForms content or no usable frame: any earlier custom shape is
        // removed.
        if (cleanUp)
          CleanUpRegion(true);
      }
      catch (Exception ex)
      {
        HostUtils.ExceptionReport(ex);
      }
    }

    /// <summary>
    /// Frees the stored region objects. The window shape is reset only when asked and a region was
    /// actually in place, so repeated calls make no redundant SetWindowRgn call.
    /// </summary>
    private void CleanUpRegion(bool bSetWindowRegionToNull)
    {
      var hadRegion = (_windowRgnRegion != null);
      _windowRgnRegion?.Dispose();
      _windowRgnPath?.Dispose();
      _windowRgnGrapics?.Dispose();

      _windowRgnRegion = null;
      _windowRgnPath = null;
      _windowRgnGrapics = null;
      if (bSetWindowRegionToNull)
      {
        if (hadRegion)
        {
          var frame = GetDockingFrame();
          if (frame != null)
          {
            SetWindowRgn(frame.Handle, IntPtr.Zero, 0);
          }
        }
      }
    }
  }
}
