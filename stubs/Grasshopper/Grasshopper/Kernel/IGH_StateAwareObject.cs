// Stand-in for the older node editor's SDK: an object whose state can be saved to and restored from text.
namespace Grasshopper.Kernel
{
  public interface IGH_StateAwareObject
  {
    string SaveState();
    void LoadState(string state);
  }
}
