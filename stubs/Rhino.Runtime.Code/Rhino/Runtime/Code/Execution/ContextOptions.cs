// Stand-in for the host scripting core (Rhino.Runtime.Code): named options of a build or run that can be changed.

namespace Rhino.Runtime.Code.Execution;

public sealed class ContextOptions : ReadOnlyContextOptions
{
  public void Set(string key, object value) => m_options[key] = value;

  public object this[string key]
  {
    get => Get<object>(key, null);
    set => Set(key, value);
  }

  public void Merge(ReadOnlyContextOptions options)
  {
    foreach (var key in options.Keys)
      m_options[key] = options.Get<object>(key, null);
  }
}
