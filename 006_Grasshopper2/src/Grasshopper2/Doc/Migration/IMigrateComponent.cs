namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// Migrates a component of the older node editor into an object of this one.
  /// </summary>
  public interface IMigrateComponent : IMigrateBase
  {
    IDocumentObject Migrate(Interop.IGH_Component component);
  }
}
