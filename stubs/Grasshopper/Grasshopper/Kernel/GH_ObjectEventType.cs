// Stand-in for the older node editor's SDK: what changed on a document object.
namespace Grasshopper.Kernel
{
  public enum GH_ObjectEventType
  {
    Name,
    NickName,
    NickNameAccepted,
    Sources,
    Hidden,
    Icon,
    Access,
    Custom,
  }
}
