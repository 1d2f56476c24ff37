// Compile-only stand-in for Eto.Wpf (not served; WPF cannot run here): Eto.Wpf.Forms.Controls.EtoDataGrid, the WPF DataGrid behind Eto's GridView.
namespace Eto.Wpf.Forms.Controls
{
  public class EtoDataGrid : System.Windows.Controls.DataGrid
  {
  }
}
