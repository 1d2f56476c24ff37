// Stand-in for the host SDK: Rhino.PlugIns.PlugInInfo, what the host knows of an installed plug-in.
namespace Rhino.PlugIns
{
  public class PlugInInfo
  {
    internal PlugInInfo() { }

    public string FileName { get; internal set; }
    public bool IsDotNet => true;
    public bool ShipsWithRhino => false;
    public PlugInType PlugInType { get; internal set; }
    public string[] FileTypeDescriptions { get; internal set; } = new string[0];
    public string[] FileTypeExtensions { get; internal set; } = new string[0];
  }
}
