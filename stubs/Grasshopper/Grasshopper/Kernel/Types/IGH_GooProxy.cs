// Stand-in for the older node editor's SDK: an editable view of a data item, shown in a property grid.
namespace Grasshopper.Kernel.Types
{
  public interface IGH_GooProxy
  {
    /// <summary>The item as one line of text.</summary>
    string FormatInstance();
  }
}
