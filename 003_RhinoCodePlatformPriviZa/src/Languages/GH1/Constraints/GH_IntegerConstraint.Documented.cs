using System;
using System.Reflection;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using RhinoCodePlatform.GH.Constraints;
using DataConstructorAttribute = Rhino.Runtime.Code.Serialization.DataConstructorAttribute;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints
{
  /// <summary>
  /// Represents a constraint that limits the range of an integer value within a specified range.
  /// </summary>
  public sealed class GH_IntegerConstraint :
    RangeConstraint<Param_Integer, GH_Integer, int>
  {
    /// <summary>
    /// The parameter bounds are read through non-public instance properties, so the property names
    /// must match the parameter type exactly.
    /// </summary>
    const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.NonPublic;


    /// <summary>
    /// Custom constructor required for serialization.
    /// Do not use unless you really know what you are doing!
    /// </summary>
    [DataConstructor]
    GH_IntegerConstraint() :
      base (int.MinValue, int.MaxValue, int.MinValue, int.MaxValue)
    {
    }
 
    /// <summary>
    /// Initializes a new instance of the <see cref="GH_IntegerConstraint"/> class
    /// with the specified start and end values.
    /// </summary>
    /// <param name="start">The starting value of the integer constraint.</param>
    /// <param name="end">The ending value of the integer constraint.</param>
    public GH_IntegerConstraint(int start, int end) :
      base(start, end, int.MinValue, int.MaxValue)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GH_IntegerConstraint"/> class
    /// using the specified Grasshopper integer parameter.
    /// </summary>
    /// <param name="intParam">The Grasshopper integer parameter to initialize the constraint from.</param>
    public GH_IntegerConstraint(IGH_ContextualParameter intParam) :
      base (int.MinValue, int.MaxValue)
    {
      // Reflection is used on the runtime type, so any parameter lacking a non-public Minimum or
      // Maximum throws here.
      Type type = intParam.GetType();

      // Both the null-forgiving operator and the unboxing cast assume an int-typed property;
      // another type throws InvalidCastException.
      m_start = (int) type.GetProperty("Minimum", FLAGS)!.GetValue(intParam)!;
      m_end = (int) type.GetProperty("Maximum", FLAGS)!.GetValue(intParam)!;
    }

    /// <summary>
    /// Attempts to read a constraint from the provided reader.
    /// </summary>
    /// <param name="reader">The reader containing the serialized constraint data.</param>
    /// <param name="script">When the method returns, contains the deserialized constraint instance if successful; otherwise, null.</param>
    /// <returns>True if the constraint was successfully read and deserialized; otherwise, false.</returns>
    public static bool TryReadConstraint(IReader reader, out IParamConstraint script)
    {
      script = null;
      // Any failure during reading is logged and reported as false instead of escaping to the
      // caller.
      try {
        // The private serialization constructor starts with the full int range, which Read then
        // overwrites.
        GH_IntegerConstraint constraint = new GH_IntegerConstraint();
        constraint.Read(reader);
        // Assigned only after Read succeeds, so a failed read leaves the out value null.
        script = constraint;

        return true;
      }
      catch (Exception ex) {
        RhinoCode.Logger.Error($"Error deserializing {typeof(GH_IntegerConstraint)} | {ex}");
      }
      return false;
    }

    public override void Read(IReader reader)
    {
      // The stored layout is delegated to ConstraintInteger, so Read and Write must keep using the
      // same type.
      ConstraintInteger range = new ();
      range.Read(reader);

      // Update public values
      m_start = range.Start;
      m_end = range.End;
    }

    public override void Write(IWriter writer)
    {
      // Only start and end are written; min and max are restored from the constructor on read.
      new ConstraintInteger(m_start, m_end)
        .Write(writer);
    }
  }
}
