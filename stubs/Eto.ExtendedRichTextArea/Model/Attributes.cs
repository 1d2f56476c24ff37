// Compile-only stand-in for Eto.ExtendedRichTextArea (not served), a rich text control for Eto: the text attributes of a document.
namespace Eto.ExtendedRichTextArea.Model
{
  public class Attributes
  {
    public Eto.Drawing.Brush Foreground { get; set; }
  }
}
