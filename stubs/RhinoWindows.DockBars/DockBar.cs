// Compile-only stand-in for the dock-bar controls (not in the repository): RhinoWindows.Controls.DockBar, a
// Windows Forms control bar that docks to the host's native main frame or floats in a frame of its own. The
// frame and its docking are native and not here: the bar keeps its state, and what needs the frame throws.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RhinoWindows.Controls
{
  public class DockBar
  {
    public DockBar(Guid plugInId, Guid id, string caption)
    {
      PlugInId = plugInId;
      Id = id;
      Caption = caption;
    }

    public Guid PlugInId { get; }
    public Guid Id { get; }
    public string Caption { get; }

    public event EventHandler DockBarCreated;
    public event EventHandler<DockBarDockLocationEventArgs> DockBarLocationChanged;
    public event EventHandler EndToggleDocking;
    public event CancelEventHandler BeginDrag;
    public event EventHandler EndDrag;
    public event EventHandler BeginStretchDocked;
    public event EventHandler EndStretchDocked;
    public event EventHandler Shown;

    public DockBarSizes InitialSizes { get; } = new DockBarSizes();
    public DockBarSizes MinimumSizes { get; } = new DockBarSizes();
    public DockBarSizes Sizes { get; } = new DockBarSizes();
    public Size Size { get; set; }

    public object WinFormsContent { get; private set; }
    protected void SetContentControl(Control content) => WinFormsContent = content;

    // Not created, so neither shown nor docked.
    public bool IsVisible => false;
    public bool IsFloating => true;
    public bool IsDocked => false;
    public bool IsDockedLeft => false;
    public bool IsDockedRight => false;
    public bool IsDockedTop => false;
    public bool IsDockedBottom => false;

    public bool ForwardMouseWheelToCursorWindow { get; set; }
    public int BorderSize { get; set; }
    public bool ShowNameWhenDockedAtLeftOrRight { get; set; }

    public void HideCaptionButton(DockBarCaptionButton button) { }

    public virtual bool FitsEntirelyInArea(bool horizontal, Size size) => throw NoFrame();
    public virtual Size AvailableExtraSpace(bool horizontal, Size size) => throw NoFrame();
    public virtual Rectangle DockingTrackingRectangle(bool horizontal, Rectangle rectangle) => throw NoFrame();
    public virtual Size CalcDynamicLayout(int length, uint mode) => throw NoFrame();
    public virtual Size CalcFixedLayout(bool stretch, bool horizontal) => throw NoFrame();

    /// <summary>The native frame the bar is docked in or floats in.</summary>
    public Control GetDockingFrame() => throw NoFrame();

    public bool Create(DockBarCreateOptions options) => throw NoFrame();
    public void SetBarInfo(DockBarInfo info) => throw NoFrame();
    public void StartDrag(Point screenStartPoint) => throw NoFrame();
    public void ResizeFloating(Size size) => throw NoFrame();
    public void ToggleDocking() => throw NoFrame();
    public void Float(Point point) => throw NoFrame();
    public bool Show() => throw NoFrame();
    public bool Hide() => throw NoFrame();

    /// <summary>The bar created with this id; none is ever created here.</summary>
    public static DockBar FromDictionary(Guid id) => null;
    public static bool Float(Guid id, Point point) => throw NoFrame();
    public static bool Dock(Guid id, DockBarDockLocation location) => throw NoFrame();
    public static bool Show(Guid id, bool show) => throw NoFrame();
    public static bool Show(Guid id) => throw NoFrame();
    public static bool Hide(Guid id) => throw NoFrame();
    public static bool UnhookDeleteAndDestroyDockBar(Guid id) => throw NoFrame();

    static PlatformNotSupportedException NoFrame() =>
      new PlatformNotSupportedException("Dock-bar stand-in: the host's native frame is not here (compile only).");
  }
}
