using Grasshopper2.Data;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// A named constant value offered by the constant picker. The value of the "Null" constant is
  /// null.
  /// </summary>
  public sealed class Constant
  {
    public Constant(Nomen nomen, IIcon icon, IPear value)
    {
      Nomen = nomen;
      Icon = icon;
      Value = value;
    }

    public Nomen Nomen { get; }
    public IIcon Icon { get; }
    public IPear Value { get; }
  }
}
