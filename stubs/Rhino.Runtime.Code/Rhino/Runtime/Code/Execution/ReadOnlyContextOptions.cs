// Stand-in for the host scripting core (Rhino.Runtime.Code): named options of a build or run.

namespace Rhino.Runtime.Code.Execution;

public class ReadOnlyContextOptions
{
  protected readonly Dictionary<string, object> m_options;

  public ReadOnlyContextOptions() : this(new Dictionary<string, object>()) { }

  public ReadOnlyContextOptions(IDictionary<string, object> options)
  {
    m_options = new Dictionary<string, object>(options);
  }

  public IEnumerable<string> Keys => m_options.Keys;

  public bool TryGet<T>(string key, out T value)
  {
    var found = m_options.TryGetValue(key, out var v) && v is T;
    value = found ? (T)v : default;
    return found;
  }

  public T Get<T>(string key, T defaultValue)
    => m_options.TryGetValue(key, out var value) && value is T t ? t : defaultValue;
}
