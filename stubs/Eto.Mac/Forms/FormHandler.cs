// Compile-only stand-in for Eto.Mac (Eto's macOS platform): the handlers of Eto's Form (FormHandler),
// of a Form over a window made elsewhere (NativeFormHandler) and of FloatingForm (FloatingFormHandler).
using AppKit;
using Eto.Forms;

namespace Eto.Mac.Forms
{
  public class FormHandler : MacWindow<NSWindow, Form, Form.ICallback>
  {
  }

  public class NativeFormHandler : FormHandler
  {
  }

  public class FloatingFormHandler : MacWindow<NSWindow, FloatingForm, Form.ICallback>
  {
  }
}
