// Stand-in for the older node editor's SDK: a sequence of names made from a set of characters (A, B,
// ..., AA, AB, ...), which the editor uses to name new parameters; the stand-in adds none itself.
namespace Grasshopper.Kernel
{
  public class GH_StringPattern
  {
    public GH_StringPattern(string characters, int maxLength) { }
  }
}
