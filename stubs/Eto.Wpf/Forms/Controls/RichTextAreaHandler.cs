// Compile-only stand-in for Eto.Wpf (not served; WPF cannot run here): Eto.Wpf.Forms.Controls.RichTextAreaHandler, the WPF handler of Eto's RichTextArea.
namespace Eto.Wpf.Forms.Controls
{
  public class RichTextAreaHandler
  {
    public System.Windows.Controls.RichTextBox Control { get; set; }
  }
}
