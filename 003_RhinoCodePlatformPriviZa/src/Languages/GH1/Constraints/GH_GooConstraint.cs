/*
 * Limits script parameter values to the goo type of one Grasshopper parameter kind, named by that
 * parameter's component Guid. Only the Guid is stored. Read and TryCreateParameter both ask the
 * component server to emit a parameter from it, and Read takes the goo type from that parameter.
 * Values already of the goo type pass unchanged; other values go through CastFrom on a new goo
 * instance.
 */
using System.Text;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

/// <summary>
/// Represents a constraint based on the Grasshopper <see cref="IGH_Param"/> component.
/// </summary>
public sealed partial class GH_GooConstraint : ParamConstraint
{
  Guid _targetParamTypeId;
  Type _targetGooType;

  #region constructors

  [DataConstructor]
  GH_GooConstraint() => _targetParamTypeId = Guid.Empty;

  public GH_GooConstraint(IGH_Param param)
  {
    _targetParamTypeId = param.ComponentGuid;
    _targetGooType = param.Type;
  }

  #endregion

  #region methods

  public override bool TryCreateParameter(out IGH_Param param) =>
    TryCreateParameter(_targetParamTypeId, out param);

  protected override bool TryCreateGoo(object value, out IGH_Goo goo)
  {
    goo = null;

    // bail if goo type is unknown
    if (_targetParamTypeId == Guid.Empty || _targetGooType is null)
      return false;

    // yes we let you through
    if (value is null)
      return true;

    // value is already goo type we pass
    if (_targetGooType.IsAssignableFrom(value.GetType()))
    {
      goo = (IGH_Goo)value;
      return true;
    }

    // try to cast value to target goo type
    try
    {
      // The goo type must have a public parameterless constructor. Any failure to build or cast is
      // swallowed, and the value is rejected.
      IGH_Goo gooResult = (IGH_Goo)Activator.CreateInstance(_targetGooType);
      if (gooResult.CastFrom(value))
      {
        goo = gooResult;
        return true;
      }
    }
    catch { }

    return false;
  }

  static bool TryCreateParameter(Guid id, out IGH_Param param)
  {
    param = null;

    try
    {
      if (Instances.ComponentServer.EmitObject(id) is IGH_Param gooParam)
      {
        param = gooParam;
        return true;
      }
    }
    catch { }

    return false;
  }

  public override string ToString()
  {
    StringBuilder sb = new("Target Type: ");

    try
    {
      // If the goo type is unset or cannot be built, the text falls back to "IGH_Goo".
      var goo = (IGH_Goo)Activator.CreateInstance(_targetGooType);
      sb.Append(goo.TypeName);
    }
    catch { sb.Append(nameof(IGH_Goo)); }

    return sb.ToString();
  }

  #endregion

  #region (de)serializer

  public static bool TryReadConstraint(IReader reader, out IParamConstraint script)
  {
    script = null;

    try
    {
      GH_GooConstraint constraint = new();
      constraint.Read(reader);

      script = constraint;
      return true;
    }
    catch (Exception exception)
    {
      RhinoCode.Logger.Error($"Error deserializing {typeof(GH_GooConstraint)} | {exception}");
    }

    return false;
  }

  public override void Read(IReader reader)
  {
    ConstraintParam constraint = new();
    constraint.Read(reader);

    _targetParamTypeId = constraint.ParamTypeId;

    // If no parameter can be emitted for the id, the goo type stays unset and later conversions
    // fail.
    if (TryCreateParameter(_targetParamTypeId, out var param))
      _targetGooType = param.Type;
    else
      RhinoCode.Logger.Error($"Error creating GH_Param with id {_targetParamTypeId}");
  }

  public override void Write(IWriter writer) =>
    new ConstraintParam(_targetParamTypeId).Write(writer);

  #endregion
}
