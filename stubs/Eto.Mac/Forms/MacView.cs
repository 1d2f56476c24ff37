// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.MacView, the base of the
// handlers of Eto controls that are AppKit views. Every Control.IHandler member needs AppKit.
using System.Collections.Generic;
using AppKit;
using Eto.Drawing;
using Eto.Forms;
using Foundation;

namespace Eto.Mac.Forms
{
  public abstract class MacView<TControl, TWidget, TCallback> : WidgetHandler<TControl, TWidget, TCallback>, Control.IHandler, IMacViewHandler
    where TControl : NSObject
    where TWidget : Control
    where TCallback : Control.ICallback
  {
    public virtual NSView ContainerControl => throw MacOnly.Error;
    public virtual Color BackgroundColor { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    /// <summary>
    /// Of this class's own members, only this flag keeps a value; setting it changes no drawing
    /// here, and every other member throws.
    /// </summary>
    public bool UseNSBoxBackgroundColor { get; set; }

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
