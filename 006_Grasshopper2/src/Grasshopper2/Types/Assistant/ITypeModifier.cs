/*
 * Named, iconised modifiers that take a pear and return a modified pear. The generic form adds a
 * typed Pear<T> overload.
 */
namespace Grasshopper2.Types.Assistant
{
  using Grasshopper2.Data;
  using Grasshopper2.UI.Icon;

  public interface ITypeModifier
  {
    string Name { get; }
    string Info { get; }
    IIcon Icon { get; }

    IPear Modify(IPear pear);
  }

  public interface ITypeModifier<T> : ITypeModifier
  {
    Pear<T> Modify(Pear<T> pear);
  }
}
