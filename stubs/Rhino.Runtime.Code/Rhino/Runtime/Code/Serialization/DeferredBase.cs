// Stand-in for the host scripting core (Rhino.Runtime.Code): keeps what was read for an object that reads its state later, and writes it back as read until then.

namespace Rhino.Runtime.Code.Serialization;

public abstract class DeferredBase<T>
{
  protected readonly T m_target;
  protected readonly Element m_element;

  protected DeferredBase(T target, IReader reader)
  {
    m_target = target;
    m_element = reader.ToElement();
  }

  /// <summary>Writes the kept state back as it was read.</summary>
  public void Write(IWriter writer)
  {
    using var element = writer.ToElement();
    element.Write(m_element);
  }
}
