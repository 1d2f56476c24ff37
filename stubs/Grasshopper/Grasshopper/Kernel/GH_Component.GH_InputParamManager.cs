// Stand-in for the older node editor's SDK: registers a component's inputs, with their default data.
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
  public abstract partial class GH_Component
  {
    public class GH_InputParamManager
    {
      private readonly GH_Component m_owner;

      internal GH_InputParamManager(GH_Component owner)
      {
        m_owner = owner;
      }

      public IGH_Param this[int index] => m_owner.Params.Input[index];

      public IGH_Param Param(int index) => m_owner.Params.Input[index];

      public int ParamCount => m_owner.Params.Input.Count;

      /// <summary>Adds a parameter as it is (names and access already set).</summary>
      public int AddParameter(IGH_Param parameter)
      {
        m_owner.Params.RegisterInputParam(parameter);
        return m_owner.Params.Input.Count - 1;
      }

      public void HideParameter(int index)
      {
        m_owner.Params.Input[index].Hidden = true;
      }

      public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
      {
        parameter.Name = name;
        parameter.NickName = nickname;
        parameter.Description = description;
        parameter.Access = access;
        m_owner.Params.RegisterInputParam(parameter);
        return m_owner.Params.Input.Count - 1;
      }

      private static GH_PersistentParam<T> Persistent<T>(GH_PersistentParam<T> parameter, object @default) where T : class, IGH_Goo
      {
        parameter.SetPersistentData(@default);
        return parameter;
      }

      public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_GenericObject(), name, nickname, description, access);
      public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Geometry(), name, nickname, description, access);
      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Number(), name, nickname, description, access);
      public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => AddParameter(Persistent(new Param_Number(), @default), name, nickname, description, access);
      public int AddAngleParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => AddParameter(Persistent(new Param_Number { AngleParameter = true }, @default), name, nickname, description, access);
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Integer(), name, nickname, description, access);
      public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => AddParameter(Persistent(new Param_Integer(), @default), name, nickname, description, access);
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Boolean(), name, nickname, description, access);
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => AddParameter(Persistent(new Param_Boolean(), @default), name, nickname, description, access);
      /// <summary>
      /// This stub has no AddTextParameter overload that takes a default text. The editor's SDK has
      /// one, and it stores that text as the new input's persistent data.
      /// </summary>
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_String(), name, nickname, description, access);
      public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Point(), name, nickname, description, access);
      public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d @default) => AddParameter(Persistent(new Param_Point(), @default), name, nickname, description, access);
      public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Vector(), name, nickname, description, access);
      public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default) => AddParameter(Persistent(new Param_Vector(), @default), name, nickname, description, access);
      public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Plane(), name, nickname, description, access);
      public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default) => AddParameter(Persistent(new Param_Plane(), @default), name, nickname, description, access);
      public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Line(), name, nickname, description, access);
      public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access, Line @default) => AddParameter(Persistent(new Param_Line(), @default), name, nickname, description, access);
      public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Interval(), name, nickname, description, access);
      public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval @default) => AddParameter(Persistent(new Param_Interval(), @default), name, nickname, description, access);
      public int AddInterval2DParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Interval2D(), name, nickname, description, access);
      public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Box(), name, nickname, description, access);
      public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Colour(), name, nickname, description, access);
      public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Transform(), name, nickname, description, access);
      public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Curve(), name, nickname, description, access);
      public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Mesh(), name, nickname, description, access);
      /// <summary>
      /// This stub has no AddBrepParameter or AddSurfaceParameter for inputs, and no
      /// AddColourParameter that takes a default colour. The editor's SDK input manager offers
      /// these, so a component that registers such inputs needs them added here first.
      /// </summary>
      public int AddSubDParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_SubD(), name, nickname, description, access);
    }
  }
}
