using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

/// <summary>
/// Matched by the old colour id; only the parameter type carries over, nothing else.
/// </summary>
public sealed class ColourParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("339C0EE1-CF11-444f-8E10-65C9150EA755");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new ColourParameter();
  }
}
