/*
 * Holds exactly three non-null grip descriptions in a private array, one per grip kind; the
 * indexer casts the kind to int to pick a slot. The public constructor fixes the slot order as
 * normal, disabled, tentative. With, Fade and Interpolate each build a fresh array and pass it
 * through the private constructor, which checks the length and rejects nulls. Reading from storage
 * takes the same path.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Description of the grips at the ends of wires, one for each kind of grip: normal, disabled
  /// and tentative.
  /// </summary>
  public sealed class GripsSkin : IStorable
  {
    /// <summary>
    /// With writes into the result of Duplicate rather than into this array, so instances such as
    /// the shared defaults keep their slots.
    /// </summary>
    private readonly GripSkin[] _array;
    #region Statics

    public static readonly GripsSkin DefaultLit = new GripsSkin
    (
      normal: new GripSkin(inner: Color.FromRgb(0xFFFFFF), outer: Color.FromRgb(0x404040), radius: 4.0f),
      disabled: new GripSkin(inner: Color.FromRgb(0xF3F3F3), outer: Color.FromRgb(0x8E8E8E), radius: 4.0f),
      tentative: new GripSkin(inner: Color.FromRgb(0x96C8FF), outer: Color.FromRgb(0x356394), radius: 4.0f)
    );

    public static readonly GripsSkin DefaultDim = new GripsSkin
    (
      normal: new GripSkin(inner: Color.FromRgb(0xE3E3E3), outer: Color.FromRgb(0x0A0A0A), radius: 4.0f),
      disabled: new GripSkin(inner: Color.FromRgb(0x969696), outer: Color.FromRgb(0xBDBDBD), radius: 4.0f),
      tentative: new GripSkin(inner: Color.FromRgb(0xAAB4C2), outer: Color.FromRgb(0x001A3D), radius: 4.0f)
    );
    #endregion

    public GripsSkin(GripSkin normal, GripSkin disabled, GripSkin tentative) : this(new[] { normal, disabled, tentative })
    {
    }

    private GripsSkin(GripSkin[] array)
    {
      _array = array ?? throw new ArgumentNullException(nameof(array));
      if (_array.Length != 3)
        throw new ArgumentException("Grip array must contain three elements.");

      for (int i = 0; i < _array.Length; i++)
      {
        if (_array[i] == null)
          throw new ArgumentException("Grip array may not contain null elements.");
      }
    }

    #region Properties

    /// <summary>
    /// A kind whose number lies outside 0 to 2 throws IndexOutOfRangeException.
    /// </summary>
    public GripSkin this[GripKind kind] => _array[(int) kind];
    #endregion

    #region Methods

    public GripsSkin With(GripKind kind, GripSkin gripSkin)
    {
      int i = (int) kind;
      // Only the same instance short-circuits; an equal but distinct grip still produces a new
      // set.
      if (ReferenceEquals(_array[i], gripSkin))
        return this;

      GripSkin[] copy = _array.Duplicate();
      copy[i] = gripSkin;
      return new GripsSkin(copy);
    }

    public GripsSkin Fade(float factor)
    {
      if (factor.Equals(1.0f))
        return this;

      GripSkin[] array = new GripSkin[_array.Length];
      for (int i = 0; i < _array.Length; i++)
        array[i] = _array[i].Fade(factor);

      return new GripsSkin(array);
    }

    public GripsSkin Interpolate(GripsSkin other, float factor)
    {
      if (factor.Equals(0.0f))
        return this;

      // With factor 0 or 1 the other set is not touched, so a null other passes through these two
      // cases. Any other factor reads the two sets slot by slot.
      if (factor.Equals(1.0f))
        return other;

      GripSkin[] array = new GripSkin[_array.Length];
      for (int i = 0; i < array.Length; i++)
        array[i] = _array[i].Interpolate(other._array[i], factor);

      return new GripsSkin(array);
    }
    #endregion

    #region IO

    private const string IoPaletteKey = "palette";

    public void Store(IWriter writer)
    {
      writer.StorableArray(IoPaletteKey, _array);
    }

    public GripsSkin(IReader reader) : this(reader.StorableArray<GripSkin>(IoPaletteKey))
    {
    }
    #endregion
  }
}
