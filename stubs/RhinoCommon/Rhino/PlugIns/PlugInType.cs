// Stand-in for the host SDK: Rhino.PlugIns.PlugInType, the kind of a plug-in.
namespace Rhino.PlugIns
{
  public enum PlugInType
  {
    FileImport = 2,
    FileExport = 4,
    Utility = 16
  }
}
