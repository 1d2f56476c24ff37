// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.Controls.EtoTextField and
// EtoTextFieldCell, the NSTextField and cell of Eto's text boxes.
using AppKit;
using ObjCRuntime;

namespace Eto.Mac.Forms.Controls
{
  public class EtoTextField : NSTextField
  {
  }

  public class EtoTextFieldCell : NSTextFieldCell
  {
    public EtoTextFieldCell() { }
    public EtoTextFieldCell(NativeHandle handle) : base(handle) { }

    public bool AlwaysShowSelection { get; set; }
    public NSColor Color { get; set; }
  }
}
