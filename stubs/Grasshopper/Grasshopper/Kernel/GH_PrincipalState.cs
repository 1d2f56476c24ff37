// Stand-in for the older node editor's SDK: whether an input sets the layout of its component's outputs.
namespace Grasshopper.Kernel
{
  public enum GH_PrincipalState
  {
    IsNotPrincipal,
    IsPrincipal,
    CannotBePrincipal,
  }
}
