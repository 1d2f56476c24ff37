/*
 * Wraps quad-remesh settings as a Grasshopper data value so they can flow between components, be
 * copied, converted and saved. Duplicate builds a fresh parameters object field by field, and
 * ScriptVariable gives scripts that copy rather than the stored instance. CastFrom accepts a
 * positive integer and turns it into settings where only the target quad count is set, while
 * CastTo only unwraps to the parameters type. The validity checks run in a fixed order and report
 * the first failure, and Write and Read must use the same keys for a value to survive a file round
 * trip.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

using GH_IO.Serialization;

namespace QuadRemeshComponents
{
  public sealed class QuadRemeshSettingsGoo : GH_Goo<QuadRemeshParameters>
  {
    #region constructors

    public QuadRemeshSettingsGoo() : this(null) { }
    public QuadRemeshSettingsGoo(QuadRemeshParameters parameters)
    {
      Value = parameters;
    }
    #endregion

    #region duplication and casting

    public override IGH_Goo Duplicate()
    {
      // The seven settings below are copied into a new object, so edits to the duplicate do not
      // reach this instance's value. A null value yields an empty wrapper.
      var parameters = Value;
      if (parameters is null)
        return new QuadRemeshSettingsGoo();

      var dup = new QuadRemeshParameters
      {
        AdaptiveQuadCount = parameters.AdaptiveQuadCount,
        AdaptiveSize = parameters.AdaptiveSize,
        DetectHardEdges = parameters.DetectHardEdges,
        GuideCurveInfluence = parameters.GuideCurveInfluence,
        PreserveMeshArrayEdgesMode = parameters.PreserveMeshArrayEdgesMode,
        SymmetryAxis = parameters.SymmetryAxis,
        TargetQuadCount = parameters.TargetQuadCount,
      };
      return new QuadRemeshSettingsGoo(dup);
    }

    public override bool CastFrom(object source)
    {
      // GH_Conversion.Both allows both primary and secondary conversions. A result of 0 or below
      // is rejected, so 250 becomes settings with TargetQuadCount 250 and every other property at
      // its default.
      if (GH_Convert.ToInt32(source, out int val, GH_Conversion.Both))
      {
        if (val <= 0)
          return false;

        Value = new QuadRemeshParameters
        {
          TargetQuadCount = val
        };
        return true;
      }

      return false;
    }

    public override bool CastTo<Q>(ref Q target)
    {
      // Succeeds only when Q is QuadRemeshParameters or a type it can be assigned to, such as
      // object. A null value makes the cast fail rather than hand out null.
      if (typeof(Q).IsAssignableFrom(typeof(QuadRemeshParameters)))
      {
        if (Value is null)
          return false;

        target = (Q)(object)Value;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Scripts receive a copy made by Duplicate, so changing it in a script leaves this goo's value
    /// untouched. A null value gives null.
    /// </summary>
    public override object ScriptVariable() => ((QuadRemeshSettingsGoo)Duplicate()).Value;

    #endregion

    #region properties

    public override bool IsValid => string.IsNullOrWhiteSpace(IsValidWhyNot);
    /// <summary>
    /// Returns null when the value is valid, and otherwise the message for the first rule that
    /// fails. The rules are checked in this order: a value is present, TargetQuadCount is above 0,
    /// AdaptiveSize is within 0 to 100, and GuideCurveInfluence is within 0 to 2.
    /// </summary>
    public override string IsValidWhyNot
    {
      get
      {
        if (Value is null)
          return "No quad meshing settings are defined.";

        if (Value.TargetQuadCount <= 0)
          return "Target quad count must be strictly positive";

        if (Value.AdaptiveSize < 0d)
          return "Adaptive size must be in the range [0, 100].";

        if (Value.AdaptiveSize > 100d)
          return "Adaptive size must be in the range [0, 100].";

        if (Value.GuideCurveInfluence < 0 || Value.GuideCurveInfluence > 2)
          return "Guide curve influence is not a valid state.";

        return null;
      }
    }

    public override string TypeName => "Quad meshing settings";
    public override string TypeDescription => "A collection of settings used for quad-remeshing";

    public override string ToString()
    {
      var settings = Value;
      if (settings is null)
        return $"null quadmeshing settings.";

      string adaptive = settings.AdaptiveQuadCount ? "Yes" : "No";
      // AdaptiveSize is formatted with no decimals, so 37.6 prints as 38%.
      return $"Target:{settings.TargetQuadCount}, Size:{settings.AdaptiveSize:0}%, Adaptive:{adaptive}";
    }

    #endregion

    #region IO

    public override bool Write(GH_IWriter writer)
    {
      var val = Value;

      // The null flag is written first and is the only key stored for an empty value. Read checks
      // it before it reads any other key.
      writer.SetBoolean("null", val is null);
      if (val is null)
        return true;

      writer.SetBoolean("aqc", val.AdaptiveQuadCount);
      writer.SetDouble("as", val.AdaptiveSize);
      writer.SetBoolean("dhe", val.DetectHardEdges);
      writer.SetInt32("gci", val.GuideCurveInfluence);
      writer.SetInt32("pme", val.PreserveMeshArrayEdgesMode);
      // SymmetryAxis is stored as its integer value and cast back to the enum in Read.
      writer.SetInt32("sa", (int)val.SymmetryAxis);
      writer.SetInt32("tqc", val.TargetQuadCount);

      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      if (reader.GetBoolean("null"))
      {
        Value = null;
        return true;
      }

      // Rebuilds the parameters from the same keys that Write uses. Any property not written there
      // keeps its constructor default.
      var value = new QuadRemeshParameters
      {
        AdaptiveQuadCount = reader.GetBoolean("aqc"),
        AdaptiveSize = reader.GetDouble("as"),
        DetectHardEdges = reader.GetBoolean("dhe"),
        GuideCurveInfluence = reader.GetInt32("gci"),
        PreserveMeshArrayEdgesMode = reader.GetInt32("pme"),
        SymmetryAxis = (QuadRemeshSymmetryAxis)reader.GetInt32("sa"),
        TargetQuadCount = reader.GetInt32("tqc")
      };

      Value = value;
      return true;
    }

    #endregion
  }

}
