// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit.NSView.
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
  public class NSView : NSResponder
  {
    /// <summary>
    /// Every constructor ends in NSObject's, which throws, so no view exists in this stub, unlike
    /// AppKit.
    /// </summary>
    public NSView() { }
    public NSView(CGRect frameRect) { }
    protected NSView(NativeHandle handle) : base(handle) { }

    public virtual CGRect Frame { get; set; }
    public virtual CGRect Bounds { get; set; }
    public virtual NSViewResizingMask AutoresizingMask { get; set; }
    public virtual bool TranslatesAutoresizingMaskIntoConstraints { get; set; }
    public virtual NSView[] Subviews { get; }
    public virtual string Identifier { get; set; }
    public virtual CGSize FittingSize { get; }
    public virtual NSFocusRingType FocusRingType { get; set; }
    public virtual bool WantsLayer { get; set; }
    public virtual NSShadow Shadow { get; set; }
    public virtual CoreAnimation.CALayer Layer { get; set; }
    public virtual NSEdgeInsets AlignmentRectInsets { get; }
    public virtual bool Hidden { get; set; }

    public virtual void AddSubview(NSView aView) => throw MacOnly.Error;
    public virtual void AddConstraint(NSLayoutConstraint constraint) => throw MacOnly.Error;
    public virtual void UpdateConstraintsForSubtreeIfNeeded() => throw MacOnly.Error;
    public virtual void SetClipsToBounds(bool value) => throw MacOnly.Error;
    public virtual void DrawRect(CGRect dirtyRect) => throw MacOnly.Error;
  }
}
