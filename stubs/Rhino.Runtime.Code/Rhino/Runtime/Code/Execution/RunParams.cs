// Stand-in for the host scripting core (Rhino.Runtime.Code): the values of a run's inputs or outputs, by parameter name.

namespace Rhino.Runtime.Code.Execution;

public sealed class RunParams
{
  readonly object m_lock = new object();
  readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

  public void Set(string name, object value, bool useType = true, bool overwrites = true)
  {
    lock (m_lock)
    {
      if (overwrites || !m_values.ContainsKey(name))
        m_values[name] = value;
    }
  }

  public void Set(Param param, object value, bool sanitize = false, bool clone = false)
    => Set(param.Name, value);

  public bool TryGet(string name, out object value)
  {
    lock (m_lock) return m_values.TryGetValue(name, out value);
  }

  public bool TryGet(Param param, out object value) => TryGet(param.Name, out value);

  /// <summary>The value of the parameter, of <typeparamref name="T"/>.</summary>
  public bool TryGet<T>(string name, out T value)
  {
    var found = TryGet(name, out object v) && v is T;
    value = found ? (T)v : default;
    return found;
  }

  public object this[string name]
  {
    get => TryGet(name, out object value) ? value : null;
    set => Set(name, value);
  }
}
