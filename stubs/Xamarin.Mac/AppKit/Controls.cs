// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit's controls (NSControl, NSTextField,
// NSButton, NSPopUpButton, NSComboBox, NSStepper, NSSegmentedControl, NSTableView, NSOutlineView,
// NSTableHeaderView, NSScrollView).
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
  public class NSControl : NSView
  {
    public NSControl() { }
    protected NSControl(NativeHandle handle) : base(handle) { }

    public virtual NSCell Cell { get; set; }
    public virtual NSControlSize ControlSize { get; set; }
    public virtual NSFont Font { get; set; }
    public virtual NSObject Target { get; set; }
    public virtual Selector Action { get; set; }
    public virtual NSText CurrentEditor { get; }

    /// <summary>
    /// Throws MacOnly.Error here, as do the item methods below, where Xamarin.Mac resizes or sends
    /// through AppKit.
    /// </summary>
    public virtual void SizeToFit() => throw MacOnly.Error;
    public virtual bool SendAction(Selector theAction, NSObject theTarget) => throw MacOnly.Error;
  }

  public class NSTextField : NSControl
  {
    public new virtual NSTextFieldCell Cell { get; set; }
  }

  public class NSButton : NSControl
  {
    public virtual NSImage Image { get; set; }
  }

  public class NSPopUpButton : NSButton
  {
    public new virtual NSPopUpButtonCell Cell { get; set; }
    /// <summary>
    /// Always null here, with no setter, while AppKit gives the selected menu item.
    /// </summary>
    public virtual NSMenuItem SelectedItem { get; }

    public virtual NSMenuItem ItemWithTitle(string title) => throw MacOnly.Error;
    public virtual void SelectItem(NSMenuItem item) => throw MacOnly.Error;
    public virtual void SelectItem(string title) => throw MacOnly.Error;
  }

  public class NSComboBox : NSTextField
  {
  }

  public class NSStepper : NSControl
  {
    public virtual bool Autorepeat { get; set; }
  }

  public class NSSegmentedControl : NSControl
  {
  }

  public class NSTableView : NSControl
  {
    public virtual NSTableHeaderView HeaderView { get; set; }
    public virtual CGSize IntercellSpacing { get; set; }
    public virtual bool AllowsEmptySelection { get; set; }
  }

  public class NSOutlineView : NSTableView
  {
    public virtual nfloat IndentationPerLevel { get; set; }
  }

  public class NSTableHeaderView : NSView
  {
    public NSTableHeaderView() { }
    protected NSTableHeaderView(NativeHandle handle) : base(handle) { }
  }

  public class NSScrollView : NSView
  {
    public virtual NSView DocumentView { get; set; }
  }
}
