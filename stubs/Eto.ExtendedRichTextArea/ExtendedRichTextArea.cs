// Compile-only stand-in for Eto.ExtendedRichTextArea (not served), a rich text control for Eto: the control.
using Eto.ExtendedRichTextArea.Model;

namespace Eto.ExtendedRichTextArea
{
  public class ExtendedRichTextArea : Eto.Forms.Drawable
  {
    public Document Document { get; } = new Document();
  }
}
