using Grasshopper.Kernel;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;

/// <summary>
/// The document a script component's legacy script adds geometry to (ghdoc) in place of the host's document; the
/// geometry added to it becomes the component's outputs.
/// </summary>
public sealed class ProxyDocument
{
  public ProxyDocument(IGH_Component component) => Component = component;

  /// <summary>The component whose script runs with this document.</summary>
  public IGH_Component Component { get; }

  public ProxyObjectTable Objects { get; } = new ProxyObjectTable();
}
