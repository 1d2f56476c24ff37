// Stand-in for the older node editor's SDK: what loading a plug-in does when a component id is already taken.
namespace Grasshopper.Kernel
{
  public enum GH_GuidConflictSolution
  {
    UseInstalledVersionIfAvailable,
    ReplaceOld,
  }
}
