// Stand-in for the older node editor's SDK: the severity of a message an object reports while solving; Blank means no message.
namespace Grasshopper.Kernel
{
  public enum GH_RuntimeMessageLevel
  {
    Blank,
    Remark,
    Warning,
    Error,
  }
}
