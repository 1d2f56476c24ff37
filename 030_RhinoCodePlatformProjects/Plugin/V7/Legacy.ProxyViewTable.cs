namespace RhinoCodePlatform.PriviZa.Projects.Plugin.Legacy
{
  /// <summary>
  /// The views of a component's document: it has none to redraw; the editor previews the component's outputs.
  /// </summary>
  public sealed class ProxyViewTable
  {
    public bool RedrawEnabled { get; set; } = true;

    public void Redraw() { }
  }
}
