namespace RhinoCodePlatform.PriviZa.Projects.Plugin.Legacy
{
  /// <summary>
  /// The document a component's script adds geometry to (ghdoc) in place of the host's: its objects become the
  /// component's outputs.
  /// </summary>
  public sealed class ProxyDocument
  {
    public ProxyObjectTable Objects { get; } = new ProxyObjectTable();

    public ProxyViewTable Views { get; } = new ProxyViewTable();
  }
}
