// Stand-in for the host SDK: Rhino.UI.PanelType, one panel per document or one for the application.
namespace Rhino.UI
{
  public enum PanelType
  {
    PerDoc = 0,
    System = 1
  }
}
