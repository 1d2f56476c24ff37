/*
 * Bit flags that select which plugin groups and which per-plugin details a store query covers;
 * they combine with bitwise or.
 */
namespace Grasshopper2.Framework
{
  [Flags]
  public enum PluginStoreFilter
  {
    None = 0,

    ScopedPlugins = 0x0001,
    LoadedPlugins = 0x0002,
    FailedPlugins = 0x0004,
    ForgottenPlugins = 0x0008,

    Operators = 0x0080,
    AssemblyDetails = 0x0400,
    PluginObjects = 0x0800,
    PluginStorables = 0x1000,

    Full = 0x1C87
  }
}
