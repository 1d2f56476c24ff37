// Stand-in for the host scripting core (Rhino.Runtime.Code): RuntimeConfigs<TInfo, TPackage>, the configuration file of a deployed language runtime.

namespace Rhino.Runtime.Code.Serialization.Json;

public abstract class RuntimeConfigs<TInfo, TPackage> where TInfo : RuntimeInfo
{
  public TInfo RuntimeInfo { get; set; }
  public List<TPackage> Packages { get; set; } = new List<TPackage>();
}
