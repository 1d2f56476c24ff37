/*
 * Wraps a legacy proxy document and, optionally, a data access object, so script code can reach
 * the owning component, its document through OnPingDocument, and the running assembly's version.
 */
using System;
using System.Reflection;
using Grasshopper.Kernel;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;

public sealed partial class ProxyScriptEnv
{
  public ProxyDocument LegacyDocument { get; }
  public IGH_DataAccess DataAccessManager { get; }

  public IGH_Component Component => LegacyDocument.Component;
  public GH_Document Document => Component.OnPingDocument();
  public Version Version => Assembly.GetExecutingAssembly().GetName().Version;

  public ProxyScriptEnv(ProxyDocument proxyDoc) => LegacyDocument = proxyDoc;

  public ProxyScriptEnv(ProxyDocument proxyDoc, IGH_DataAccess da) : this(proxyDoc)
    => DataAccessManager = da;
}
