/*
 * Upgrades the object matching Grasshopper1Id into a new GroupObject by transferring its name,
 * then adding each id in the underlying ObjectIDs as group content.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters.Standard;

namespace Grasshopper2.SpecialObjects;

public sealed class GroupUpgrader : IUpgradeGh1Object
{
  Guid IUpgradeGh1Object.Grasshopper1Id => new("C552A431-AF5B-46a9-A8A4-0FCBC27EF596");

  IDocumentObject IUpgradeGh1Object.Upgrade(Interop.IGH_DocumentObject docObject)
  {
    GroupObject groupObject = new();
    docObject.TransferObjectName(groupObject);

    foreach (Guid id in docObject.UnderlyingObject.ObjectIDs)
      groupObject.AddContent(id);
    return groupObject;
  }
}
