// Stand-in for the host scripting core (Rhino.Runtime.Code): keeps what was read for an object that reads its state later, when it is needed.

namespace Rhino.Runtime.Code.Serialization;

public class DeferredReaderAsync : DeferredBase<IDeferredAsync>
{
  public DeferredReaderAsync(IDeferredAsync target, IReader reader) : base(target, reader) { }

  /// <summary>Has the object read the kept state now.</summary>
  public async Task<bool> ReadNowAsync()
  {
    using var reader = m_element.ToReader();
    return await m_target.ReadNow(reader);
  }
}
