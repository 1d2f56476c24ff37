using System;
using System.Reflection;

using RhinoCodePlatform.GH.Constraints;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using DataConstructorAttribute = Rhino.Runtime.Code.Serialization.DataConstructorAttribute;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints
{
  /// <summary>
  /// Represents a constraint for a number parameter, specifying a range with start and end values.
  /// </summary>
  public sealed class GH_NumberConstraint :
    RangeConstraint<Param_Number, GH_Number, double>
  {
    /// <summary>
    /// Must match the binding of the Minimum and Maximum properties on the number parameter type.
    /// </summary>
    const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// Custom constructor required for serialization.
    /// Do not use unless you really know what you are doing!
    /// </summary>
    [DataConstructor]
    GH_NumberConstraint() :
      base(double.MinValue, double.MaxValue, double.MinValue, double.MaxValue)
    {
    }
  
    /// <summary>
    /// Initializes a new instance of the <see cref="GH_NumberConstraint"/> class
    /// with the specified start and end values.
    /// </summary>
    /// <param name="start">The starting value of the constraint range.</param>
    /// <param name="end">The ending value of the constraint range.</param>
    public GH_NumberConstraint(double start, double end) :
      base(start, end, double.MinValue, double.MaxValue)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GH_NumberConstraint"/> class
    /// with the specified number parameter.
    /// </summary>
    /// <param name="numberParam">The number parameter to initialize the constraint from.</param>
    public GH_NumberConstraint(IGH_ContextualParameter numberParam) :
      base (double.MinValue, double.MaxValue)
    {
      // Reflection on the runtime type means a parameter without these non-public properties
      // throws here.
      Type type = numberParam.GetType();

      // Note that for C# params the min and max values on non-primary documents is not guaranteed.
      // That is due to instance remapping in DocumentIO and static variable instances not being shared.
      m_start = (double) type.GetProperty("Minimum", FLAGS)!.GetValue(numberParam)!;
      // The unboxing cast requires the property to hold a double; an int-typed property would
      // throw.
      m_end = (double) type.GetProperty("Maximum", FLAGS)!.GetValue(numberParam)!;
    }

    /// <summary>
    /// Attempts to read the constraint from the provided reader.
    /// </summary>
    /// <param name="reader">The reader containing the serialized constraint data.</param>
    /// <param name="script">When the method returns, contains the deserialized constraint instance if successful; otherwise, null.</param>
    /// <returns>True if the constraint was successfully read and deserialized; otherwise, false.</returns>
    public static bool TryReadConstraint(IReader reader, out IParamConstraint script)
    {
      script = null;
      // Errors while reading are logged and turned into a false result.
      try
      {
        // The serialization constructor sets every bound to the full double range before Read
        // replaces start and end.
        GH_NumberConstraint constraint = new ();
        constraint.Read(reader);
        // Set only on success, so callers see null whenever false is returned.
        script = constraint;

        return true;
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error deserializing {typeof(GH_NumberConstraint)} | {ex}");
      }
      return false;
    }

    /// <summary>
    /// Reads the constraint from the provided reader.
    /// </summary>
    /// <param name="reader">The reader containing the serialized constraint data.</param>
    public override void Read(IReader reader)
    {
      // Reading goes through ConstraintNumber, matching the format used by Write.
      ConstraintNumber range = new ();
      range.Read(reader);

      // Update public values
      m_start = range.Start;
      m_end = range.End;
    }

    /// <summary>
    /// Writes the constraint to the provided writer.
    /// </summary>
    /// <param name="writer">The writer to serialize the constraint data.</param>
    public override void Write(IWriter writer)
    {
      // Only start and end are persisted; min and max always come from the constructor.
      new ConstraintNumber(m_start, m_end)
        .Write(writer);
    }
  }
}
