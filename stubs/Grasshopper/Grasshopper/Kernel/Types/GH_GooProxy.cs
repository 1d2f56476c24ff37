// Stand-in for the older node editor's SDK: the base of data item views; the properties of a derived view edit its owner.
namespace Grasshopper.Kernel.Types
{
  public abstract class GH_GooProxy<T> : IGH_GooProxy where T : IGH_Goo
  {
    protected GH_GooProxy(T owner)
    {
      Owner = owner;
    }

    public T Owner { get; }

    public virtual string FormatInstance() => Owner?.ToString() ?? string.Empty;
  }
}
