/*
 * A named advanced setting made of a flag string and a value string, compared by both and stored
 * under the "flag" and "value" keys. The public constructor rejects null or empty input.
 * Deserialization goes through the private data constructor, and Read then fills both properties.
 */
using Serialization = Rhino.Runtime.Code.Serialization;

#pragma warning disable CA2225
#pragma warning disable CA1034

namespace RhinoCodeEditor.Editor
{
  internal sealed class OptionsFlag : IEquatable<OptionsFlag>, Serialization.ISerializable
  {
    #region · Statics ·

    /// <summary>
    /// Shared instance with both strings empty, a state the public constructor cannot produce.
    /// </summary>
    public static OptionsFlag Empty { get; } = new OptionsFlag();

    #endregion

    #region · Properties ·

    public string Flag { get; private set; } = string.Empty;

    public string Value { get; private set; } = string.Empty;

    /// <summary>
    /// Returns if the option relates to dialag with with the context settings
    /// </summary>
    public bool IsContextOption => !Flag.StartsWith("editor.");

    #endregion

    #region · Initializers ·

    /// <summary>
    /// Marks the parameterless constructor for the serializer, which creates the instance before
    /// calling Read.
    /// </summary>
    [Serialization.DataConstructor]
    private OptionsFlag() { }

    public OptionsFlag(string flag, string value)
    {
      // Throws ArgumentNullException for an empty string as well as for null.
      if (string.IsNullOrEmpty(flag))
        throw new ArgumentNullException(nameof(flag));

      if (string.IsNullOrEmpty(value))
        throw new ArgumentNullException(nameof(value));

      Flag = flag;
      Value = value;
    }

    #endregion

    #region · Op­era­tions ·

    public static bool operator !=(OptionsFlag left, OptionsFlag right)
    {
      return !(left == right);
    }

    public static bool operator ==(OptionsFlag left, OptionsFlag right)
    {
      // Two nulls are equal; a null and a non-null are not.
      if (left is null)
        return right is null;

      return left.Equals(right);
    }

    /////

    public bool Equals(OptionsFlag other)
    {
      if (other is null)
        return false;

      // Equality compares the hashes built from Flag and Value.
      return GetHashCode() == other.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as OptionsFlag);
    }

    public override int GetHashCode()
    {
      var hash = 17;

      hash = hash * 23 + Flag.GetHashCode();
      hash = hash * 23 + Value.GetHashCode();

      return hash;
    }

    #endregion

    #region · ISerializable ·

    public void Read(Serialization.IReader reader)
    {
      // Overwrites both properties from the reader, using the same keys Write emits.
      Flag = reader.ReadString("flag");
      Value = reader.ReadString("value");
    }

    public void Write(Serialization.IWriter writer)
    {
      writer.WriteString("flag", Flag);
      writer.WriteString("value", Value);
    }

    #endregion
  }
}
