/*
 * Compile resource for the plugin icon; for plugin "Foo" it is named
 * "Foo.Resources.projectIcon.ico".
 */
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.Projects.Plugin
{
  public sealed class PluginIcon : CompileResource
  {
    public string FileName { get; } = "projectIcon.ico";

    public PluginIcon(string pluginName, byte[] bytes) : base($"{pluginName}.Resources.projectIcon.ico", bytes) { }
  }
}
