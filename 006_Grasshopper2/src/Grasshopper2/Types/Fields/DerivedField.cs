using GrasshopperIO;
using System;

namespace Grasshopper2.Types.Fields
{
  /// <summary>
  /// A field that derives others.
  /// </summary>
  public abstract class DerivedField : Field
  {
    /// <summary>
    /// Construct a new <see cref="DerivedField"/>.
    /// </summary>
    protected DerivedField(Field underlying)
    {
      // A null underlying field is rejected when constructed, but the decoding constructor does no
      // such check.
      Underlying = underlying ?? throw new ArgumentNullException(nameof(underlying));
    }
    
    /// <summary>
    /// The underlying field.
    /// </summary>
    public Field Underlying { get; }

    #region IO

    /// <summary>
    /// Decode <see cref="DerivedField"/> from a file.
    /// </summary>
    public DerivedField(IReader reader)
    {
      Underlying = reader.Storable<Field>("Underlying");
    }

    /// <summary>
    /// Encode <see cref="DerivedField"/> into a file.
    /// </summary>
    public override void Store(IWriter writer)
    {
      // The key "Underlying" must match the decoding constructor. Derived classes call this before
      // writing their own keys.
      writer.Storable("Underlying", Underlying);
    }
    #endregion

  }
}
