/*
 * Pairs two CanvasSkin values, one for documents and one for clusters, looked up by CanvasKind.
 * The private array constructor requires exactly two non-null entries, and With, Interpolate and
 * reading all build new instances through it.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  public sealed class CanvassesSkin : IStorable
  {
    private const string IoPaletteKey = "palette";
    /// <summary>
    /// The public constructor puts the document skin at index 0 and the cluster skin at index 1;
    /// the indexer casts CanvasKind to int, so these positions must match the enum values.
    /// </summary>
    private readonly CanvasSkin[] _array;
    public static readonly CanvassesSkin DefaultLit = new CanvassesSkin(CanvasSkin.DefaultDocumentLit, CanvasSkin.DefaultClusterLit);
    public static readonly CanvassesSkin DefaultDim = new CanvassesSkin(CanvasSkin.DefaultDocumentDim, CanvasSkin.DefaultClusterDim);

    public CanvassesSkin(CanvasSkin document, CanvasSkin cluster)
      : this(new[] {document, cluster})
    {
    }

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

    public CanvasSkin this[CanvasKind kind]
    {
      get { return _array[(int) kind]; }
    }

    /// <summary>
    /// Returns this when the same skin reference is already held; otherwise copies the array and
    /// replaces one slot.
    /// </summary>
    public CanvassesSkin With(CanvasKind kind, CanvasSkin canvasSkin)
    {
      int index = (int) kind;
      var oldPalette = _array[index];
      if (oldPalette == canvasSkin)
      {
        return this;
      }
      var result = _array.Duplicate();
      result[index] = canvasSkin;
      return new CanvassesSkin(result);
    }

    /// <summary>
    /// Blends the document skins with each other and the cluster skins with each other.
    /// </summary>
    public CanvassesSkin Interpolate(CanvassesSkin other, float factor)
    {
      if (factor.Equals(0))
      {
        return this;
      }
      if (factor.Equals(1))
      {
        return other;
      }

      CanvasSkin document = _array[(int) CanvasKind.Document].Interpolate(other[CanvasKind.Document], factor);
      CanvasSkin cluster = _array[(int) CanvasKind.Cluster].Interpolate(other[CanvasKind.Cluster], factor);
      return new CanvassesSkin(document, cluster);
    }

    public void Store(IWriter writer)
    {
      writer.StorableArray(IoPaletteKey, _array);
    }

    /// <summary>
    /// A stored array with a length other than two or with null entries makes the private
    /// constructor throw ArgumentException.
    /// </summary>
    public CanvassesSkin(IReader reader)
      : this(reader.StorableArray<CanvasSkin>(IoPaletteKey))
    {
    }
  }
}
