using System;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Tree <see cref="Path"/> is an address pointing to reference a set of values.
  /// As every Tree and every Parameter are capable of storing a path, it only makes sense
  /// that one of them actually holds a path as its value.
  /// </summary>
  [Author("JaneQ"), IoId("00000000-cb34-441f-a053-07ea36af2039")]
  public class PathParameter : Parameter<Path>
  {
    /// <summary>
    /// The values are paths themselves, not numbers. The number 5 is passed through to the Nomen as
    /// given.
    /// </summary>
    public PathParameter() : base(new Nomen("Path", "Tree Path. A sequence of non-negative integers" +
      " identifying individual lists in data trees.", StandardCategories.Params, "Data",
      5,
      Rank.Obscure))
    {
    }
    
    public PathParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access)
    {}

    public PathParameter(string name, string userName, string info, Access access = Access.Tree) :
      base(name, userName, info, access)
    {}

    protected override IIcon IconInternal => StandardIcons.Parameters.Path;

    /// <summary>
    /// Reading relies entirely on the base constructor, because this type stores nothing of its
    /// own.
    /// </summary>
    public PathParameter(IReader reader) : base(reader)
    {
    }
  }

  /// <summary>
  /// Migrate parameters from Grasshopper1 to Grasshopper2.
  /// </summary>
  public sealed class PathParameterMigrator : IMigrateParameter
  {
    /// <inheritdoc />
    Guid IMigrateBase.Grasshopper1Id => new Guid("56c9c942-791f-4eeb-a4f0-82b93f1c0909");
    /// <inheritdoc />
    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper) => new PathParameter();
  }
}
