/*
 * Declares a serializable constraint that can build a Grasshopper parameter and turn a value into
 * a Grasshopper data structure, reporting each with a success flag.
 */
using Grasshopper.Kernel.Parameters;

using RhinoCodePlatform.GH.Constraints;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

/// <summary>
/// Interface for any param constraint.
/// </summary>
[DataSerializer(typeof(ParamConstraintSerializer))]
public interface IParamConstraint : IConstraint, ISerializable
{
  bool TryCreateParameter(out Grasshopper.Kernel.IGH_Param param);

  bool TryCreateData(object value, out Grasshopper.Kernel.Data.IGH_Structure data);

}
