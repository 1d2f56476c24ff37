// Stand-in for the host scripting core (Rhino.Runtime.Code): ParamSet<T>, an ordered set of parameters.

namespace Rhino.Runtime.Code.Execution;

public class ParamSet<T> : IEnumerable<T> where T : Param
{
  protected readonly List<T> m_params = new List<T>();

  public ParamSet(ConvertDirection direction) { Direction = direction; }

  public ParamSet(IEnumerable<T> parameters, ConvertDirection direction)
    : this(direction)
  {
    m_params.AddRange(parameters);
  }

  public ConvertDirection Direction { get; }

  /// <summary>The code the parameters belong to (told by <see cref="Changed"/>).</summary>
  internal Code Owner { get; set; }

  /// <summary>Raised after parameters are added or set.</summary>
  public event Action<Code> Changed;
  public int Count => m_params.Count;

  /// <summary>Adds an untyped parameter of <paramref name="name"/>.</summary>
  public void Add(string name)
  {
    m_params.Add((T)new Param(name, ParamType.Any, false));
    Changed?.Invoke(Owner);
  }

  /// <summary>Adds <paramref name="parameter"/> when its name is not in the set yet.</summary>
  public void Add(T parameter) => Add(new[] { parameter });

  /// <summary>Adds the parameters whose names are not in the set yet.</summary>
  public void Add(IEnumerable<T> parameters)
  {
    foreach (var p in parameters)
      if (!m_params.Any(e => e.Name == p.Name))
        m_params.Add(p);
    Changed?.Invoke(Owner);
  }

  public void Set(IEnumerable<T> parameters)
  {
    m_params.Clear();
    m_params.AddRange(parameters);
    Changed?.Invoke(Owner);
  }

  public bool TryGet(string name, out T parameter)
  {
    parameter = m_params.FirstOrDefault(p => p.Name == name);
    return parameter is not null;
  }

  public IEnumerator<T> GetEnumerator() => m_params.GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
