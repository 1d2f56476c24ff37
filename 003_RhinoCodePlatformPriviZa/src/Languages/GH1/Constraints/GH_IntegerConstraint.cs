/*
 * Constrains Grasshopper integer inputs to a start..end range, with absolute bounds fixed at
 * int.MinValue and int.MaxValue. The range is either given directly or copied, through reflection,
 * from the non-public Minimum and Maximum properties of an existing contextual integer parameter.
 * Reading and writing go through the shared ConstraintInteger format. TryReadConstraint logs any
 * exception thrown while reading and returns false.
 */
using System;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Runtime.Code.Serialization;
using ConstraintInteger = RhinoCodePlatform.GH.Constraints.ConstraintInteger;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

public sealed class GH_IntegerConstraint : RangeConstraint<Grasshopper.Kernel.Parameters.Param_Integer, Grasshopper.Kernel.Types.GH_Integer, int>
{
  /// <summary>
  /// Used for deserialization. It starts with the full int range until Read replaces start and end.
  /// </summary>
  [DataConstructor]
  GH_IntegerConstraint() : base(int.MinValue, int.MaxValue, int.MinValue, int.MaxValue) { }

  public GH_IntegerConstraint(int start, int end)
      : base(start, end, int.MinValue, int.MaxValue) { }

  public GH_IntegerConstraint(IGH_ContextualParameter intParam)
        : base(int.MinValue, int.MaxValue)
  {
    Type type = intParam.GetType();
    const BindingFlags flags      = BindingFlags.NonPublic | BindingFlags.Instance;
    // Throws if the parameter's runtime type lacks either property or if the value is not a boxed
    // int.
    m_start = (int)type.GetProperty("Minimum", flags).GetValue(intParam);
    m_end   = (int)type.GetProperty("Maximum", flags).GetValue(intParam);
  }

  public static bool TryReadConstraint(IReader reader, out IParamConstraint? script)
  {
    script = null;
    try
    {
      var constraint = new GH_IntegerConstraint();
      // Any failure inside Read lands in the catch block, so script stays null and the method
      // returns false.
      constraint.Read(reader);
      script = constraint;
      return true;
    }
    catch (Exception ex)
    {
      Rhino.Runtime.Code.RhinoCode.Logger.Error(
          $"Error deserializing {typeof(GH_IntegerConstraint)} | {ex}");
    }

    return false;
  }

  public override void Read(IReader reader)
  {
    var c = new ConstraintInteger();
    c.Read(reader);
    m_start = c.Start;
    m_end = c.End;
  }

  public override void Write(IWriter writer)
  {
    var c = new ConstraintInteger(m_start, m_end);
    c.Write(writer);
  }
}
