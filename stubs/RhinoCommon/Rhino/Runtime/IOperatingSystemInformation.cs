// Stand-in for the host SDK: Rhino.Runtime.IOperatingSystemInformation, facts about the operating system a platform layer reports.
namespace Rhino.Runtime
{
  public interface IOperatingSystemInformation
  {
  }
}
