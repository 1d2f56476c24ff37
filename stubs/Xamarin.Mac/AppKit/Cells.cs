// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit's cells (NSCell, NSActionCell,
// NSTextFieldCell, NSButtonCell, NSPopUpButtonCell, NSComboBoxCell), which draw and
// edit a control's content.
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
  public class NSCell : NSObject
  {
    public NSCell() { }
    protected NSCell(NativeHandle handle) : base(handle) { }

    public virtual NSAttributedString AttributedStringValue { get; set; }
    public virtual NSFont Font { get; set; }
    public virtual NSTextAlignment Alignment { get; set; }
    public virtual NSLineBreakMode LineBreakMode { get; set; }
    public virtual bool Bezeled { get; set; }
    public virtual bool Bordered { get; set; }
    public virtual bool Editable { get; set; }
    public virtual bool Selectable { get; set; }
    public virtual bool Enabled { get; set; }
    public virtual bool Scrollable { get; set; }
    public virtual bool Wraps { get; set; }
    public virtual bool UsesSingleLineMode { get; set; }
    public virtual NSControlSize ControlSize { get; set; }
    public virtual NSFocusRingType FocusRingType { get; set; }
    public virtual NSFormatter Formatter { get; set; }
    public virtual NSMenu Menu { get; set; }
    public virtual NSView ControlView { get; set; }
    /// <summary>
    /// CellSize has no setter here, so it always reads as the empty size, while AppKit measures it
    /// from the cell's content.
    /// </summary>
    public virtual CGSize CellSize { get; }

    /// <summary>
    /// These layout, drawing and editing methods throw MacOnly.Error here, where Xamarin.Mac calls
    /// into AppKit.
    /// </summary>
    public virtual CGRect DrawingRectForBounds(CGRect theRect) => throw MacOnly.Error;
    public virtual CGRect TitleRectForBounds(CGRect theRect) => throw MacOnly.Error;
    public virtual CGRect ImageRectForBounds(CGRect theRect) => throw MacOnly.Error;
    public virtual CGSize CellSizeForBounds(CGRect bounds) => throw MacOnly.Error;
    public virtual void DrawWithFrame(CGRect cellFrame, NSView inView) => throw MacOnly.Error;
    public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) => throw MacOnly.Error;
    public virtual void EditWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent) => throw MacOnly.Error;
    public virtual void SelectWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength) => throw MacOnly.Error;
  }

  public class NSActionCell : NSCell
  {
    public NSActionCell() { }
    protected NSActionCell(NativeHandle handle) : base(handle) { }

    public virtual NSObject Target { get; set; }
    public virtual Selector Action { get; set; }
  }

  public class NSTextFieldCell : NSActionCell
  {
    public NSTextFieldCell() { }
    /// <summary>
    /// The string is ignored here, so the cell starts with no text, unlike AppKit, where it becomes
    /// the cell's value.
    /// </summary>
    public NSTextFieldCell(string aString) { }
    protected NSTextFieldCell(NativeHandle handle) : base(handle) { }

    public virtual NSAttributedString PlaceholderAttributedString { get; set; }
    public virtual string PlaceholderString { get; set; }
    public virtual NSColor TextColor { get; set; }
    public virtual NSTextFieldBezelStyle BezelStyle { get; set; }
    public virtual bool DrawsBackground { get; set; }
    public virtual NSColor BackgroundColor { get; set; }
  }

  public class NSButtonCell : NSActionCell
  {
    public virtual NSBezelStyle BezelStyle { get; set; }
    public virtual NSCellImagePosition ImagePosition { get; set; }
  }

  public class NSPopUpButtonCell : NSButtonCell
  {
    public NSPopUpButtonCell() { }

    public virtual bool PullsDown { get; set; }
    public virtual NSPopUpArrowPosition ArrowPosition { get; set; }
    public virtual NSRectEdge PreferredEdge { get; set; }
    public virtual bool AutoenablesItems { get; set; }
    public virtual bool UsesItemFromMenu { get; set; }
    public virtual bool AltersStateOfSelectedItem { get; set; }
    public virtual NSMenuItem SelectedItem { get; }
  }

  public class NSComboBoxCell : NSTextFieldCell
  {
    public NSComboBoxCell() { }

    public virtual bool HasVerticalScroller { get; set; }
    public virtual CGSize IntercellSpacing { get; set; }
    public virtual nfloat ItemHeight { get; set; }
    public virtual nint VisibleItems { get; set; }
    public virtual bool Completes { get; set; }
    public virtual bool ButtonBordered { get; set; }
    /// <summary>
    /// These three have no setter, so they stay 0, null and 0 here, unlike AppKit, which reports
    /// the cell's items and gives -1 when nothing is selected.
    /// </summary>
    public virtual nint Count { get; }
    public virtual NSObject[] Values { get; }
    public virtual nint SelectedIndex { get; }

    public virtual void Add(NSObject[] items) => throw MacOnly.Error;
    public virtual void SelectItem(nint index) => throw MacOnly.Error;
  }
}
