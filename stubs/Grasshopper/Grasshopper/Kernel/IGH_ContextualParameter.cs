// Stand-in for the older node editor's SDK: a parameter that takes its data from the context a definition runs in (a prompt).
namespace Grasshopper.Kernel
{
  public interface IGH_ContextualParameter
  {
    string Prompt { get; }
  }
}
