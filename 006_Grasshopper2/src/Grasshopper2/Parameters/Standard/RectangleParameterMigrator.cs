/*
 * Maps the Grasshopper 1 rectangle parameter id to a new default RectangleParameter during
 * migration; the wrapped old parameter is not read.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;

namespace Grasshopper2.Parameters.Standard
{
  public sealed class RectangleParameterMigrator : IMigrateParameter
  {
    Guid IMigrateBase.Grasshopper1Id
    {
      get { return new Guid( "abf9c670-5462-4cd8-acb3-f1ab0256dbf3" ); }
    }

    IDocumentObject IMigrateParameter.Migrate( IGH_Param wrapper )
    {
      return new RectangleParameter();
    }
  }
}
