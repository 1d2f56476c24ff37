/*
 * Holds an immutable pair of canvas skins, one per CanvasKind, indexed by the enum's integer
 * value. With and Interpolate build new instances, or return an existing one when nothing would
 * change. Storage writes the pair as one storable array, and the reader constructor sends it back
 * through the validating private constructor.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Name = GrasshopperIO.Name;

namespace Grasshopper2.UI.Skinning
{
  public sealed class CanvassesSkin : IStorable
  {
    private readonly CanvasSkin[] _array;

    public static readonly CanvassesSkin DefaultLit = new CanvassesSkin(CanvasSkin.DefaultLit, CanvasSkin.DefaultLit);

    public static readonly CanvassesSkin DefaultDim = new CanvassesSkin(CanvasSkin.DefaultDim, CanvasSkin.DefaultDim);

    public CanvassesSkin(CanvasSkin regular, CanvasSkin nested) : this(new[] { regular, nested }) {}

    /// <summary>
    /// Every construction path ends here, so each instance holds exactly two non-null skins: Normal
    /// at 0 and Nested at 1.
    /// </summary>
    private CanvassesSkin(CanvasSkin[] array)
    {
      _array = array ?? throw new ArgumentNullException(nameof(array));
      if (_array.Length != 2)
      {
        throw new ArgumentException("Canvas array must contain two elements.");
      }

      for (int i = 0; i < _array.Length; i++)
      {
        if (_array[i] == null)
        {
          throw new ArgumentException("Canvas array may not contain null elements.");
        }
      }
    }

    public CanvasSkin this[CanvasKind kind] => _array[(int)kind];

    public CanvassesSkin With(CanvasKind kind, CanvasSkin canvasSkin)
    {
      int k = (int)kind;
      // Returns this when the slot already holds a skin equal under ==, which avoids an
      // allocation.
      if (_array![k] == canvasSkin)
      {
        return this;
      }
      var a = _array.Duplicate();
      a[k] = canvasSkin;
      return new CanvassesSkin(a);
    }

    public CanvassesSkin Interpolate(CanvassesSkin other, float factor)
    {
      // Exact endpoints return an existing instance without blending. Any other factor, such as
      // 0.5, is passed to both CanvasSkin.Interpolate calls.
      if (factor.Equals(0.0f))
      {
        return this;
      }
      if (factor.Equals(1.0f))
      {
        return other;
      }
      var normal = _array[0].Interpolate(other._array[0], factor);
      var nested = _array[1].Interpolate(other._array[1], factor);
      return new CanvassesSkin(normal, nested);
    }

    #region I/O

    // No ID needed.
    
    private const string IoPaletteKey = "palette";

    public void Store(IWriter writer)
    {
      writer.StorableArray(IoPaletteKey, _array);
    }

    public CanvassesSkin(IReader reader) : this(reader.StorableArray<CanvasSkin>(IoPaletteKey)) { }

    #endregion
  }
}
