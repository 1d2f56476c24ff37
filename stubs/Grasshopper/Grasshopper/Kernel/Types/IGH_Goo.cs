// Stand-in for the older node editor's SDK: a data item that flows through parameters and wires.
using GH_IO;

namespace Grasshopper.Kernel.Types
{
  public interface IGH_Goo : GH_ISerializable
  {
    bool IsValid { get; }
    string IsValidWhyNot { get; }
    string TypeName { get; }
    string TypeDescription { get; }
    IGH_Goo Duplicate();
    string ToString();
    bool CastFrom(object source);
    bool CastTo<Q>(ref Q target);
    object ScriptVariable();
  }
}
