// Stand-in for the host SDK: a tool bar layout file (.rui) the host has read. The host example has no
// tool bars, so showing, syncing and restoring a layout only mark it as shown.
namespace Rhino.UI.Internal.TabPanels
{
  public sealed class RuiLayout
  {
    public RuiLayout(string path) { Path = path; }
    public string Path { get; }
    public bool IsShown { get; private set; }
    public bool AddRuiFile() => IsShown = System.IO.File.Exists(Path);
    public void RestoreContainersFromRui() { }
    public void SyncRuiFile() { }
    public void ForceShowAll() => IsShown = true;
    public void SaveSnapshot(uint docSerialNumber) => IsShown = false;
  }
}
