// Stand-in for the host scripting core (Rhino.Runtime.Code): the values of a run's inputs or outputs, by parameter name.

namespace Rhino.Runtime.Code.Execution;

public sealed class RunParams
{
  readonly object m_lock = new object();
  readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
  readonly Dictionary<string, IParamValueConverter> m_converters = new Dictionary<string, IParamValueConverter>();
  readonly ConvertDirection m_direction;

  public RunParams() : this(ConvertDirection.Incoming) { }

  /// <summary>The values of a run's inputs (<see cref="ConvertDirection.Incoming"/>) or outputs.</summary>
  public RunParams(ConvertDirection direction) { m_direction = direction; }

  /// <summary>How <see cref="ConvertAndMarsh"/> converts the values.</summary>
  public ConvertPolicy ConvertPolicy { get; set; } = ConvertPolicy.Default;

  public bool Contains(string name) { lock (m_lock) return m_values.ContainsKey(name); }

  /// <summary>The value of <paramref name="name"/> as a <typeparamref name="T"/> (default when there is none).</summary>
  public T Get<T>(string name) => TryGet(name, out T value) ? value : default;

  /// <summary>The converter the value of <paramref name="name"/> goes through.</summary>
  public void SetConverter(string name, IParamValueConverter converter) { lock (m_lock) m_converters[name] = converter; }

  /// <summary>Sets the converter of <paramref name="name"/> unless it has one; true when it was set.</summary>
  public bool TrySetConverter(string name, IParamValueConverter converter)
  {
    lock (m_lock)
    {
      if (converter is null || m_converters.ContainsKey(name)) return false;
      m_converters[name] = converter;
      return true;
    }
  }

  /// <summary>Forgets the values (the converters stay).</summary>
  public void ResetValues() { lock (m_lock) m_values.Clear(); }

  /// <summary>Converts each value that has a converter (unless the policy is none) and lets the code marshal it.</summary>
  public void ConvertAndMarsh(Code code)
  {
    if (ConvertPolicy == ConvertPolicy.None) return;
    lock (m_lock)
    {
      foreach (var name in m_values.Keys.ToArray())
      {
        var value = m_values[name];
        if (m_converters.TryGetValue(name, out var converter) && converter.Cast(m_direction, value, out var converted))
          value = converted;
        if (code is not null && code.CanMarsh)
          value = code.Marsh(m_direction, value);
        m_values[name] = value;
      }
    }
  }

  /// <summary>Declares the parameter <paramref name="name"/> of the run; it has a value once one is set (the stand-in keeps
  /// no empty slot).</summary>
  public void Set(string name) { }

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
