/*
 * Backup locations; Default is -1, so it stays apart from None at zero.
 */
namespace Grasshopper2.Doc
{
  public enum BackupMethod
  {
    Default = -1,
    None = 0,
    ChildFolder = 1,
    SameFolder = 2,
    UserFolder = 3
  }
}
