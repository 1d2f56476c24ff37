using Grasshopper2.Components;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Legacy
{
  /// <summary>
  /// The document a script component's legacy script adds geometry to (ghdoc) in place of the host's document;
  /// the geometry added to it becomes the component's outputs.
  /// </summary>
  public sealed class ProxyDocument
  {
    public ProxyDocument(Component component) => Component = component;

    /// <summary>The component whose script runs with this document.</summary>
    public Component Component { get; }

    public ProxyObjectTable Objects { get; } = new ProxyObjectTable();
  }
}
