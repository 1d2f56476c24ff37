namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// How much of an older-editor file is migrated: None hosts every old component in an interop
  /// component, Direct migrates the basic ones, Total migrates all that can be. The values match
  /// the choice ids of MigrationDialog.
  /// </summary>
  public enum MigrationLevel
  {
    None = 0,
    Direct = 1,
    Total = 2
  }
}
