/*
 * Binds a script's contextual input to a Grasshopper parameter in a document, found by its
 * instance guid, and moves data between the two. TryCreate builds a context from an unlocked
 * parameter with a usable name and picks a constraint from the parameter's component guid.
 * TryFindTarget re-attaches to that parameter after loading. On each run, SetFrom clears the
 * target, checks incoming data through the constraint, adds it as volatile data and locks the
 * target's sources. SetTo then publishes the target's volatile data as the output.
 */
using System;
using System.Text;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Params;

public sealed class GH_ScriptParamCTX : ScriptParamCTX<IParamConstraint>
{
  /// <summary>
  /// The document parameter this context feeds. It is set by the constructor or by TryFindTarget
  /// and is used by every data method.
  /// </summary>
  private IGH_Param _targetParam;
  /// <summary>
  /// The last lock state applied to the target's sources. It starts false, so unlocking does
  /// nothing until the sources have been locked once.
  /// </summary>
  private bool _lockState;

  public static bool TryCreate(IGH_Param param, out GH_ScriptParamCTX ctxParam, string name = null)
  {
    ctxParam = default;

    if (param.Locked)
      return false;

    // A blank name falls back to the nick name. If that is blank too, creation fails below.
    name = string.IsNullOrWhiteSpace(name) ? param.NickName : name;

    var prettyName = name;
    var kind = ScriptParamKind.Default;
    if (param is IGH_ContextualParameter ctxParameter)
    {
      prettyName = string.IsNullOrWhiteSpace(ctxParameter.Prompt) ? prettyName : ctxParameter.Prompt;
      // Only the path-string get-parameter is marked PathString; every other contextual parameter
      // keeps Default.
      kind = RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamStringPath == param.ComponentGuid ? ScriptParamKind.PathString : kind;
    }

    if (string.IsNullOrWhiteSpace(name))
      return false;

    var constraint = CreateConstraint(param);
    ctxParam = new GH_ScriptParamCTX(param, name, prettyName, kind, constraint);
    return true;
  }

  [DataConstructor] private GH_ScriptParamCTX() : base() { }
  public GH_ScriptParamCTX(IGH_Param param, string name, string prettyName, ScriptParamKind kind, IParamConstraint constraint)
  : base(
    name,
    param.InstanceGuid,
    new ParamType(param.Type),
    constraint,
    prettyName,
    param.Description ?? string.Empty,
    kind)
  {
    // 065's ScriptParamCTX takes no access (it starts as item access) and no source count.
    Access = (ScriptParamAccess)param.Access;
    _targetParam = param;
  }
  public IGH_Param CreateParameter(GH_ParameterSide side)
  {
    IGH_Param instance;

    switch (side)
    {
      case GH_ParameterSide.Input:

        // On the input side the constraint's own parameter is used when it can build one. With no
        // constraint, or a failed build, this falls back to CreateParameter(-1), which the output
        // side always uses.
        if (Constraint?.TryCreateParameter(out var cstrParam) ?? false)
        {
          instance = cstrParam;
        }
        else
        {
          instance = this.CreateParameter(-1);
        }

        break;
      case GH_ParameterSide.Output:
      default:
        instance = this.CreateParameter(-1);
        break;
    }

    instance.Name = PrettyName;
    instance.NickName = Name;
    instance.Description = GetTaggedDescription();

    if (Constraint != null)
    {
      // The constraint's text goes on a new line after the tagged description.
      instance.Description += Environment.NewLine + Constraint.ToString();
    }

    instance.Access = (GH_ParamAccess)Access;
    // IsOptional is nullable, and null counts as not optional.
    instance.Optional = IsOptional ?? false;

    return instance;
  }

  public bool TryFindTarget(GH_Document document)
  {
    // Returns false and keeps the current target when the id is not found. A constraint is only
    // created here if none is set yet.
    if (document.FindObject(m_targetParamId, false) is IGH_Param param)
    {
      _targetParam = param;

      if (Constraint is null)
      {
        Constraint = CreateConstraint(param);
      }

      return true;
    }

    return false;
  }

  public void SetFrom(GH_Component component, IGH_DataAccess iGH_DataAccess, int index)
  {
    var param = component.Params.Input[index];

    // Clearing and expiring first means that a missing or rejected input leaves the target empty
    // rather than holding data from the last run.
    _targetParam.VolatileData.Clear();
    _targetParam.ExpireSolution(false);

    // With no wires on the component input, the sources are unlocked. Data the constraint rejects
    // adds an error to the component instead of throwing.
    if (param.SourceCount > 0)
    {
      var tree = param.VolatileData;
      if (Constraint?.TryCreateData(tree, out var data) ?? false)
      {
        _targetParam.AddVolatileDataTree(data);
        ToggleSourceLocks(true);
      }
      else
      {
        component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, CreateErrorMessage());
      }
    }
    else
    {
      ToggleSourceLocks(false);
    }
  }
  public void SetTo(GH_Component component, IGH_DataAccess dataAccess, int index)
  {
    dataAccess.SetDataTree(index, _targetParam.VolatileData);
  }

  public void SetFrom(RunContext context)
  {
    Expire();

    // The option defaults to true, which reads inputs as IGH_Structure trees. False reads them as
    // plain objects for the constraint to convert.
    if (context.Options.Get<bool>("grasshopper.inputs.marshaller.asStructs", true))
    {
      SetFrom<IGH_Structure>(context);
    }
    else
    {
      SetFrom<object>(context);
    }
  }
  public void SetTo(RunContext context)
  {
    context.Outputs.Set(Name, _targetParam.VolatileData, true, true);
  }

  public void Expire()
  {
    _targetParam.VolatileData.Clear();
    _targetParam.ExpireSolution(false);
  }

  /// <summary>
  /// Maps each known get-parameter component guid to a constraint. Other contextual parameters and
  /// all non-contextual ones get a goo constraint built from the parameter itself.
  /// </summary>
  static IParamConstraint CreateConstraint(IGH_Param param)
  {
    if (param is IGH_ContextualParameter contextual)
    {
      if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamString == param.ComponentGuid)
      {
        return new GH_GooConstraint(new Param_String());
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamStringPath == param.ComponentGuid)
      {
        return new GH_GooConstraint(new Param_FilePath());
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamInteger == param.ComponentGuid)
      {
        return new GH_IntegerConstraint(contextual);
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamNumber == param.ComponentGuid)
      {
        return new GH_NumberConstraint(contextual);
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamGeometry == param.ComponentGuid)
      {
        return new GH_GeometricGooConstraint(contextual);
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamBoolean == param.ComponentGuid)
      {
        return new GH_GooConstraint(new Param_Boolean());
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamPoint == param.ComponentGuid)
      {
        return new GH_GooConstraint(new Param_Point());
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamLine == param.ComponentGuid)
      {
        return new GH_GooConstraint(new Param_Line());
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamPlane == param.ComponentGuid)
      {
        return new GH_GooConstraint(new Param_Plane());
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamModelObject == param.ComponentGuid)
      {
        return new GH_GooConstraint(new Param_ModelObject());
      }
      else if (RhinoCodePlatform.GH1.IO.GH_ArchiveIO.GH1GetParamGenericObject == param.ComponentGuid)
      {
        return new GH_GooConstraint(new Param_GenericObject());
      }
      else
      {
        return new GH_GooConstraint(param);
      }
    }

    return new GH_GooConstraint(param);
  }

  private void SetFrom<TFromType>(RunContext context)
  {
    if (context.Inputs.TryGet<TFromType>(Name, out var value))
    {
      if (Constraint?.TryCreateData(value, out var data) ?? false)
      {
        _targetParam.AddVolatileDataTree(data);
        ToggleSourceLocks(true);
      }
      else
      {
        // Unlike the component path, a rejected value here stops the run by throwing.
        throw new ExecuteException(CreateErrorMessage());
      }
    }
    else
    {
      // A missing input unlocks the sources and leaves the target empty after Expire.
      ToggleSourceLocks(false);
    }
  }
  private void ToggleSourceLocks(bool state)
  {
    // Repeated calls with the same state return early, so the sources are only walked when the
    // state changes.
    if (_lockState == state)
      return;

    _lockState = state;
    foreach (var param in _targetParam.Sources)
    {
      param.Locked = state;
    }
  }
  private string CreateErrorMessage()
  {
    var builder = new StringBuilder();
    builder.Append('"');
    builder.Append(Name);
    builder.Append("\" ");
    // For example, Name "count" gives "count" input value is not valid., with the constraint's
    // text on the next line.
    builder.Append("input value is not valid.");

    if (Constraint is IParamConstraint constraint)
    {
      builder.AppendLine();
      builder.Append(constraint.ToString());
    }

    return builder.ToString();
  }
}
