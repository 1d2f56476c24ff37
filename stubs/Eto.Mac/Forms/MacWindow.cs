// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.MacWindow, the base of the
// handlers of Eto windows over NSWindow. Every Window.IHandler member needs AppKit; the flags the code
// sets are kept.
using System.Collections.Generic;
using AppKit;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Mac.Forms
{
  public abstract class MacWindow<TControl, TWidget, TCallback> : WidgetHandler<TControl, TWidget, TCallback>, Window.IHandler
    where TControl : NSWindow
    where TWidget : Window
    where TCallback : Window.ICallback
  {
    /// <summary>
    /// These three flags only store what is set, while in Eto.Mac they act on the NSWindow, so
    /// setting them here has no visible effect.
    /// </summary>
    public bool SetAsChildWindow { get; set; }
    public bool FullSizeContentView { get; set; }
    public virtual bool MovableByWindowBackground { get; set; }

    ToolBar Window.IHandler.ToolBar { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Point Window.IHandler.Location { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Rectangle Window.IHandler.Bounds { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    double Window.IHandler.Opacity { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    string Window.IHandler.Title { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Screen Window.IHandler.Screen { get => throw MacOnly.Error; }
    MenuBar Window.IHandler.Menu { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Icon Window.IHandler.Icon { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Window.IHandler.Resizable { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Window.IHandler.Maximizable { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Window.IHandler.Minimizable { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Window.IHandler.Closeable { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Window.IHandler.ShowInTaskbar { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Window.IHandler.Topmost { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    WindowState Window.IHandler.WindowState { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Rectangle Window.IHandler.RestoreBounds { get => throw MacOnly.Error; }
    WindowStyle Window.IHandler.WindowStyle { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    float Window.IHandler.LogicalPixelSize { get => throw MacOnly.Error; }
    bool Window.IHandler.AutoSize { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    /// <summary>
    /// Close, BringToFront, SendToBack and SetOwner throw at once here, rather than acting on the
    /// NSWindow as Eto.Mac does.
    /// </summary>
    void Window.IHandler.Close() => throw MacOnly.Error;
    void Window.IHandler.BringToFront() => throw MacOnly.Error;
    void Window.IHandler.SendToBack() => throw MacOnly.Error;
    void Window.IHandler.SetOwner(Window owner) => throw MacOnly.Error;
    Control Panel.IHandler.Content { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Padding Panel.IHandler.Padding { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Size Panel.IHandler.MinimumSize { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Size Container.IHandler.ClientSize { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Container.IHandler.RecurseToChildren { get => throw MacOnly.Error; }
    Color Control.IHandler.BackgroundColor { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Size Control.IHandler.Size { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    int Control.IHandler.Width { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    int Control.IHandler.Height { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Control.IHandler.Enabled { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Control.IHandler.HasFocus { get => throw MacOnly.Error; }
    bool Control.IHandler.Visible { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    IEnumerable<string> Control.IHandler.SupportedPlatformCommands { get => throw MacOnly.Error; }
    Point Control.IHandler.Location { get => throw MacOnly.Error; }
    string Control.IHandler.ToolTip { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Cursor Control.IHandler.Cursor { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    int Control.IHandler.TabIndex { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Control.IHandler.TabStop { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    IEnumerable<Control> Control.IHandler.VisualControls { get => throw MacOnly.Error; }
    bool Control.IHandler.AllowDrop { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Control.IHandler.IsMouseCaptured { get => throw MacOnly.Error; }
    void Control.IHandler.Invalidate(bool invalidateChildren) => throw MacOnly.Error;
    void Control.IHandler.Invalidate(Rectangle rect, bool invalidateChildren) => throw MacOnly.Error;
    void Control.IHandler.SuspendLayout() => throw MacOnly.Error;
    void Control.IHandler.ResumeLayout() => throw MacOnly.Error;
    void Control.IHandler.Focus() => throw MacOnly.Error;
    void Control.IHandler.OnPreLoad(EventArgs e) => throw MacOnly.Error;
    void Control.IHandler.OnLoad(EventArgs e) => throw MacOnly.Error;
    void Control.IHandler.OnLoadComplete(EventArgs e) => throw MacOnly.Error;
    void Control.IHandler.OnUnLoad(EventArgs e) => throw MacOnly.Error;
    void Control.IHandler.SetParent(Container oldParent, Container newParent) => throw MacOnly.Error;
    void Control.IHandler.MapPlatformCommand(string systemCommand, Command command) => throw MacOnly.Error;
    PointF Control.IHandler.PointFromScreen(PointF point) => throw MacOnly.Error;
    PointF Control.IHandler.PointToScreen(PointF point) => throw MacOnly.Error;
    void Control.IHandler.DoDragDrop(DataObject data, DragEffects allowedEffects, Image image, PointF cursorOffset) => throw MacOnly.Error;
    Window Control.IHandler.GetNativeParentWindow() => throw MacOnly.Error;
    SizeF Control.IHandler.GetPreferredSize(SizeF availableSize) => throw MacOnly.Error;
    void Control.IHandler.UpdateLayout() => throw MacOnly.Error;
    bool Control.IHandler.CaptureMouse() => throw MacOnly.Error;
    void Control.IHandler.ReleaseMouseCapture() => throw MacOnly.Error;
    void Control.IHandler.AddGesture(Gesture item) => throw MacOnly.Error;
    void Control.IHandler.ClearGestures() => throw MacOnly.Error;
    void Control.IHandler.RemoveGesture(Gesture item) => throw MacOnly.Error;
    ContextMenu IContextMenuHost.ContextMenu { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }
}
