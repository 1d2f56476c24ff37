// Compile-only stand-in for Eto.ExtendedRichTextArea (not served), a rich text control for Eto: the text document of the control.
namespace Eto.ExtendedRichTextArea.Model
{
  public class Document
  {
    public Attributes DefaultAttributes { get; } = new Attributes();
  }
}
