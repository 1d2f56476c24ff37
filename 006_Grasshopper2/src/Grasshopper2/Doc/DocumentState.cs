/*
 * Document states; Active comes first, so an unset value reads as Active.
 */
namespace Grasshopper2.Doc
{
  public enum DocumentState
  {
    Active,
    Inactive,
    Inert,
    Closing,
    Closed
  }
}
