/*
 * Groups several display caches under one document object and draws them as one. Add collects
 * child caches and ORs their wire and face flags into its own, and each draw call forwards the
 * pipeline and guises to every child in array order.
 */
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino.Display;

namespace Grasshopper2.Display;

sealed class CompoundDisplayCache : DisplayCache {
    DisplayCache[] _caches;
    bool _hasWires;
    bool _hasFaces;

    public CompoundDisplayCache(IDocumentObject obj, SolutionId solution, Rhino.Geometry.BoundingBox clipping) : base(obj, solution, clipping) {
    }

    /// <summary>
    /// Null caches are ignored, and once a flag becomes true it stays true for every later
    /// addition.
    /// </summary>
    public void Add(DisplayCache cache) {
      if (cache != null) {
        _hasWires |= cache.HasWires;
        _hasFaces |= cache.HasFaces;
        _caches = _caches.Append(cache);
      }
    }

    public override bool HasFaces => _hasFaces;
    public override bool HasWires => _hasWires;

    internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises) {
      if (_caches != null) {
        for (int i = 0; i < _caches.Length; i++) {
          var cache = _caches[i];
          cache.DrawWiresInternal(pipeline, guises);
        }
      }
    }

    internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises) {
      if (_caches != null) {
        for (int i = 0; i < _caches.Length; i++) {
          var cache = _caches[i];
          cache.DrawFacesInternal(pipeline, guises);
        }
      }
    }
  }
