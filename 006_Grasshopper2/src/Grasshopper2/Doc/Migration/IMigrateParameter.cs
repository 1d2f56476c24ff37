namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// Migrates a parameter of the older node editor into an object of this one.
  /// </summary>
  public interface IMigrateParameter : IMigrateBase
  {
    IDocumentObject Migrate(Interop.IGH_Param wrapper);
  }
}
