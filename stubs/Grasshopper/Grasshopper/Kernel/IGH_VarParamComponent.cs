// Stand-in for the older node editor's SDK: the earlier form of a variable-parameter component.
using Grasshopper.GUI;

namespace Grasshopper.Kernel
{
  public interface IGH_VarParamComponent
  {
    bool IsInputVariable { get; }
    bool IsOutputVariable { get; }
    bool IsVariableParam(GH_VarParamEventArgs e);
    IGH_Param ConstructVariable(GH_VarParamEventArgs e);
    void ManagerConstructed(GH_VarParamSide side, GH_VariableParameterManager manager);
    void ParametersModified(GH_VarParamSide side);
  }
}
