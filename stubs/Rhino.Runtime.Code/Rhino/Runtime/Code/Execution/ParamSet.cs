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
  public int Count => m_params.Count;

  /// <summary>Adds an untyped parameter of <paramref name="name"/>.</summary>
  public void Add(string name) => m_params.Add((T)new Param(name, ParamType.Any, false));

  public void Set(IEnumerable<T> parameters)
  {
    m_params.Clear();
    m_params.AddRange(parameters);
  }

  public IEnumerator<T> GetEnumerator() => m_params.GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
