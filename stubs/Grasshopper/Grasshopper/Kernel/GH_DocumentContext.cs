// Stand-in for the older node editor's SDK: the state of a document in the editor; documents the document server holds are Loaded.
namespace Grasshopper.Kernel
{
  public enum GH_DocumentContext
  {
    None,
    Loaded,
    Lock,
    Unlock,
  }
}
