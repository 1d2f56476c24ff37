// Stand-in for the host SDK: a tool bar layout file (.rui) the host has read. The host example has no
// tool bars, so adding a layout succeeds when its file exists, and showing, syncing and restoring one do nothing.
namespace Rhino.UI.Internal.TabPanels
{
  public sealed class RuiLayout
  {
    public RuiLayout(string path) { Path = path; }
    public string Path { get; }
    public bool AddRuiFile() => System.IO.File.Exists(Path);
    public void RestoreContainersFromRui() { }
    public void SyncRuiFile() { }
    public void ForceShowAll() { }
    public void SaveSnapshot(uint docSerialNumber) { }
  }
}
