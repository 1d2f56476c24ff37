// Stand-in for the host scripting core (Rhino.Runtime.Code): the parameter value converters registered with the core,
// found by id or by a condition (none are registered unless a platform registers them).

namespace Rhino.Runtime.Code.Execution;

public sealed class ParamConverterRegistry
{
  readonly List<IParamValueConverter> m_converters = new List<IParamValueConverter>();

  public void Register(IParamValueConverter converter) { lock (m_converters) if (!m_converters.Contains(converter)) m_converters.Add(converter); }

  public IEnumerable<IParamValueConverter> WherePasses(Func<IParamValueConverter, bool> predicate)
  {
    lock (m_converters) return m_converters.Where(predicate).ToArray();
  }

  public bool TryGetConverter(Guid id, out IParamValueConverter converter)
  {
    lock (m_converters) converter = m_converters.FirstOrDefault(c => c.Id.Id == id);
    return converter is not null;
  }
}
