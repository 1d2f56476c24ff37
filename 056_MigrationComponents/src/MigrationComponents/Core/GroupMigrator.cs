/*
 * Builds a new group from a wrapped legacy group, keeping a non-blank user name and adding each
 * object id the source lists.
 */
using Grasshopper2.Doc.Migration;
using IDocumentObject2 = Grasshopper2.Doc.IDocumentObject;
using IDocObj1 = Grasshopper2.Interop.IGH_DocumentObject;
using GroupObject2 = Grasshopper2.SpecialObjects.GroupObject;

using System;

namespace MigrationComponents.Core
{
  public sealed class GroupMigrator : IMigrateDocObject
  {
    #region IMigrateDocObject

    Guid IMigrateBase.Grasshopper1Id => new Guid("C552A431-AF5B-46a9-A8A4-0FCBC27EF596");

    IDocumentObject2 IMigrateDocObject.Migrate(IDocObj1 docObject)
    {
      var group = new GroupObject2();

      string name = docObject.UserName;
      if (!string.IsNullOrWhiteSpace(name))
        group.UserName = name;

      // ObjectIDs is bound at run time through dynamic, so if it is missing the error is thrown
      // only when this line runs.
      foreach (Guid id in ((dynamic) docObject.UnderlyingObject).ObjectIDs)
        group.AddContent(id);

      return group;
    }

    #endregion
  }
}
