// Compile-only stand-in for Eto.Wpf (not served; WPF cannot run here): Eto.Wpf.Forms.ApplicationHandler, the WPF handler of Eto's Application.
namespace Eto.Wpf.Forms
{
  public class ApplicationHandler
  {
    public static ApplicationHandler Instance { get; private set; }

    public bool IsActive { get; set; }
  }
}
