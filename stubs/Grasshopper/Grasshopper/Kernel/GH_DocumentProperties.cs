// Stand-in for the older node editor's SDK: the settings of a document.
namespace Grasshopper.Kernel
{
  public class GH_DocumentProperties
  {
    /// <summary>True when the document stays open after a command that ran it.</summary>
    public bool KeepOpen { get; set; }
  }
}
