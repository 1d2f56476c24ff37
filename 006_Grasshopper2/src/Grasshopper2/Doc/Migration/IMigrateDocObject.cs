namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// Migrates any other document object of the older node editor into an object of this one.
  /// </summary>
  public interface IMigrateDocObject : IMigrateBase
  {
    IDocumentObject Migrate(Interop.IGH_DocumentObject wrapper);
  }
}
