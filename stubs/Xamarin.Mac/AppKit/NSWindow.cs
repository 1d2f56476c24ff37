// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit.NSWindow, NSPanel and NSColorPanel.
using Foundation;
using ObjCRuntime;

namespace AppKit
{
  public class NSWindow : NSResponder
  {
    public NSWindow() { }
    protected NSWindow(NativeHandle handle) : base(handle) { }

    public virtual bool IsOpaque { get; set; }
    public virtual bool HasShadow { get; set; }
    public virtual NSColor BackgroundColor { get; set; }
    public virtual NSView ContentView { get; set; }
    public virtual NSWindowStyle StyleMask { get; set; }
    public virtual bool MovableByWindowBackground { get; set; }
    public virtual bool TitlebarAppearsTransparent { get; set; }
    public virtual NSWindowTitleVisibility TitleVisibility { get; set; }
    public virtual bool ShowsToolbarButton { get; set; }
    public virtual NSWindowLevel Level { get; set; }
    public virtual bool IsMovable { get; set; }
    public virtual bool IsVisible { get; }
    public virtual NSWindowCollectionBehavior CollectionBehavior { get; set; }
    public virtual NSWindowToolbarStyle ToolbarStyle { get; set; }
    public virtual NSTitlebarSeparatorStyle TitlebarSeparatorStyle { get; set; }
    public virtual NSWindowTabbingMode TabbingMode { get; set; }
    /// <summary>
    /// Null in this stub, never set; AppKit returns the window's current first responder.
    /// </summary>
    public virtual NSResponder FirstResponder { get; }

    /// <summary>
    /// Never raised in this stub; AppKit raises them when the window becomes key, enters or exits
    /// full screen.
    /// </summary>
    public event EventHandler DidBecomeKey;
    public event EventHandler DidEnterFullScreen;
    public event EventHandler DidExitFullScreen;

    public virtual NSButton StandardWindowButton(NSWindowButton b) => throw MacOnly.Error;
    public virtual void SendEvent(NSEvent theEvent) => throw MacOnly.Error;
    public virtual void OrderFront(NSObject sender) => throw MacOnly.Error;
    public virtual void MakeKeyWindow() => throw MacOnly.Error;
    public virtual void Close() => throw MacOnly.Error;
  }

  public class NSPanel : NSWindow
  {
    public virtual bool BecomesKeyOnlyIfNeeded { get; set; }
  }

  public class NSColorPanel : NSPanel
  {
    public virtual NSView AccessoryView { get; set; }
    public virtual NSColorPanelMode Mode { get; set; }

    public virtual void AttachColorList(NSColorList colorList) => throw MacOnly.Error;
    public virtual void DetachColorList(NSColorList colorList) => throw MacOnly.Error;
    public virtual void SetTarget(NSObject target) => throw MacOnly.Error;
    public virtual void SetAction(Selector action) => throw MacOnly.Error;
  }
}
