/*
 * Constrains Grasshopper number inputs to a start..end range of doubles, with absolute bounds
 * fixed at double.MinValue and double.MaxValue. The range is either given directly or read,
 * through reflection, from the non-public Minimum and Maximum properties of an existing contextual
 * number parameter. Persistence goes through the shared ConstraintNumber format. TryReadConstraint
 * returns false and logs the exception when deserialization throws.
 */
using System;
using System.Reflection;
using Grasshopper.Kernel;
using RhinoCodePlatform.GH.Constraints;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

public sealed class GH_NumberConstraint : RangeConstraint<
    Grasshopper.Kernel.Parameters.Param_Number,
    Grasshopper.Kernel.Types.GH_Number,
    double>
{
  /// <summary>
  /// Private and marked for the serializer. It opens with the widest double range, which Read then
  /// narrows.
  /// </summary>
  [DataConstructor]
  private GH_NumberConstraint() : base(double.MinValue, double.MaxValue, double.MinValue,
    double.MaxValue) { }

  public GH_NumberConstraint(double start, double end) : base(start, end, double.MinValue,
    double.MaxValue) { }

  public GH_NumberConstraint(IGH_ContextualParameter numberParam) : base(double.MinValue,
    double.MaxValue)
  {
    Type type = numberParam.GetType();
    const BindingFlags flags      = BindingFlags.NonPublic | BindingFlags.Instance;
    // The casts need the properties to hold boxed doubles; a missing property or another type
    // throws.
    m_start = (double)type.GetProperty("Minimum", flags).GetValue(numberParam);
    m_end   = (double)type.GetProperty("Maximum", flags).GetValue(numberParam);
  }

  public static bool TryReadConstraint(IReader reader, out IParamConstraint? script)
  {
    script = null;
    try
    {
      var constraint = new GH_NumberConstraint();
      constraint.Read(reader);
      script = constraint;
      return true;
    }
    catch (Exception ex)
    {
      Rhino.Runtime.Code.RhinoCode.Logger.Error(
          $"Error deserializing {typeof(GH_NumberConstraint)} | {ex}");
    }

    return false;
  }

  public override void Read(IReader reader)
  {
    var c = new ConstraintNumber();
    c.Read(reader);
    m_start = c.Start;
    m_end = c.End;
  }

  public override void Write(IWriter writer)
  {
    // Only start and end are written; the minimum and maximum are fixed by the constructors.
    var c = new ConstraintNumber(m_start, m_end);

    c.Write(writer);
  }
}
