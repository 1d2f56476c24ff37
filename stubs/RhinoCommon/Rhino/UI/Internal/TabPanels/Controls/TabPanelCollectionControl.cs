// Stand-in for the host SDK: Rhino.UI.Internal.TabPanels.Controls.TabPanelCollectionControl, the Eto control
// that shows a dock bar's tabbed panels, with the controller that names the collection.
namespace Rhino.UI.Internal.TabPanels.Controls
{
  public class TabPanelCollectionControl : Eto.Forms.Panel
  {
    public TabPanelCollectionController Controller { get; } = new TabPanelCollectionController();
  }

  /// <summary>The collection of tabbed panels a TabPanelCollectionControl shows.</summary>
  public class TabPanelCollectionController
  {
    public string Name { get; set; }
  }
}
