using System;
using System.Reflection;
using Grasshopper2.Components;
using Grasshopper2.Doc;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Legacy
{
  /// <summary>
  /// Env objects passed by as <see paramref="this"/> to the user code.
  /// </summary>
  public sealed class ProxyScriptEnv
  {
    /// <summary>
    /// A legacy document. Always <c>not null.</c>
    /// </summary>
    public ProxyDocument LegacyDocument { get; }

    /// <summary>
    /// A GH2 context component.
    /// </summary>
    public Component? Component => LegacyDocument.Component;

    /// <summary>
    /// A GH2 document.
    /// </summary>
    public Document? Document => Component?.Document;

    /// <summary>
    /// The version of this component.
    /// </summary>
    public Version Version => Assembly.GetExecutingAssembly().GetName().Version;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProxyScriptEnv"/> class.
    /// </summary>
    /// <param name="proxyDoc">The backing proxy document.</param>
    public ProxyScriptEnv(ProxyDocument proxyDoc)
    {
      // Component and Document are read through this document on each access rather than stored,
      // so they always reflect the component it currently holds.
      LegacyDocument = proxyDoc;
    }
  }
}
