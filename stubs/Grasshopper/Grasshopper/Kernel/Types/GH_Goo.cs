// Stand-in for the older node editor's SDK: the base of data items wrapping one value.
using System.Linq;
using GH_IO.Serialization;

namespace Grasshopper.Kernel.Types
{
  public abstract class GH_Goo<T> : IGH_Goo
  {
    protected T m_value;

    protected GH_Goo() { }

    protected GH_Goo(T internal_data)
    {
      m_value = internal_data;
    }

    public virtual T Value
    {
      get => m_value;
      set => m_value = value;
    }

    public abstract bool IsValid { get; }
    public virtual string IsValidWhyNot => IsValid ? string.Empty : "Invalid " + TypeName;
    public abstract string TypeName { get; }
    public abstract string TypeDescription { get; }
    public abstract IGH_Goo Duplicate();
    public abstract override string ToString();

    public virtual bool CastFrom(object source) => false;

    /// <summary>
    /// Hands out the value when the target type can hold it.
    /// </summary>
    public virtual bool CastTo<Q>(ref Q target)
    {
      if (m_value is object && typeof(Q).IsAssignableFrom(typeof(T)))
      {
        target = (Q)(object)m_value;
        return true;
      }
      return false;
    }

    public virtual object ScriptVariable() => m_value;

    /// <summary>An editable view of the item (none by default).</summary>
    public virtual IGH_GooProxy EmitProxy() => null;

    public virtual bool Write(GH_IWriter writer) => true;
    public virtual bool Read(GH_IReader reader) => true;

    /// <summary>Writes the values as the items name_0, name_1, ...; GetDoubles reads them back.</summary>
    protected static void SetDoubles(GH_IWriter writer, string name, params double[] values)
    {
      for (int i = 0; i < values.Length; i++)
        writer.SetDouble(name + "_" + i, values[i]);
    }

    protected static double[] GetDoubles(GH_IReader reader, string name, int count)
      => Enumerable.Range(0, count).Select(i => reader.GetDouble(name + "_" + i)).ToArray();
  }
}
