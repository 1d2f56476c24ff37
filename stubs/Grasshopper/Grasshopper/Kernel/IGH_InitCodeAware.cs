// Stand-in for the older node editor's SDK: a component that can set itself up from text typed when
// it is placed (for example "f(a,b)=a+b").
namespace Grasshopper.Kernel
{
  public interface IGH_InitCodeAware
  {
    void SetInitCode(string code);
  }
}
