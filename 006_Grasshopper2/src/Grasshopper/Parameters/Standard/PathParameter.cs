using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.UI.Icon;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Represents an Path parameter.
  /// This parameter is exclusively used for specifying a <see cref="Path"/> value in a component.
  /// </summary>
  [IoId("00000000-cb34-441f-a053-07ea36af2039")]
  public class PathParameter : Parameter<Path>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PathParameter"/> class.
    /// </summary>
    public PathParameter()
      : base(new UI.Nomen("Path", "Tree Path. A sequence of non-negative integers identifying individual lists in data trees.", "Params", "Data", 5, UI.Rank.Obscure),
      Access.Tree)

    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PathParameter"/> class.
    /// </summary>
    public PathParameter(UI.Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PathParameter"/> class.
    /// </summary>
    public PathParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <inheritdoc />
    protected override UI.Icon.IIcon IconInternal
    {
      // The icon is rebuilt on each get.
      get { return UI.Icon.StandardIcons.Parameters.Path(); }
    }


    /// <summary>
    /// For de-serialization purposes only.
    /// </summary>
    public PathParameter(GrasshopperIO.IReader reader)
      : base(reader)
    {

    }
  }
}
