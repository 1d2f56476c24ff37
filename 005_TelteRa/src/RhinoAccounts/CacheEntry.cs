using System;
using System.Linq;
using System.Reflection;

namespace TelteRa.RhinoAccounts
{
  /// <summary>
  /// One cached login: the client it was made for, its tokens, and the assembly whose protected
  /// code obtained it (kept by full name, and matched against the assemblies loaded now).
  /// </summary>
  class CacheEntry
  {
    public string ClientId { get; set; }
    public OAuth2Token OAuth2Token { get; set; }
    public OpenIDConnectToken OpenIDConnectToken { get; set; }
    public string AssemblyName { get; set; }

    public void SetAssembly(Assembly assembly) => AssemblyName = assembly.FullName;

    public Assembly GetAssembly() => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == AssemblyName);
  }
}
