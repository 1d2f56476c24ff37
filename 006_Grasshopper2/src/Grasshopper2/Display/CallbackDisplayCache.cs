/*
 * Draws an object's preview by running caller-supplied wire and face callbacks from an array of
 * DisplayCall entries. The constructor records whether any entry has a wire or a face callback, so
 * HasWires and HasFaces are true if at least one entry supplies one. Each draw pass builds one
 * DisplayCallArgs and hands it to every entry in array order.
 */
using System;
using Grasshopper2.Doc;
using Rhino.Display;

namespace Grasshopper2.Display;

sealed class CallbackDisplayCache : DisplayCache {
    readonly DisplayCall[] _calls;
    readonly bool _hasWires;
    readonly bool _hasFaces;

    public CallbackDisplayCache(IDocumentObject obj, SolutionId solution, Rhino.Geometry.BoundingBox clipping, DisplayCall[] calls) : base(obj, solution, clipping) {
      _calls = calls;
      foreach (var call in calls) {
        _hasWires |= call.Wires != null;
        _hasFaces |= call.Faces != null;
      }
    }

    public override bool HasWires => _hasWires;
    public override bool HasFaces => _hasFaces;

    internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises) {
      var args = new DisplayCallArgs(pipeline, guises, Object.FoundingObject.Selected);
      foreach (var call in _calls) {
        Invoke(call.Wires, args);
      }
    }

    internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises) {
      if (FacesHidden) {
        return;
      }

      var args = new DisplayCallArgs(pipeline, guises, Object.FoundingObject.Selected);
      foreach (var call in _calls) {
        Invoke(call.Faces, args);
      }
    }

    /// <summary>
    /// Null callbacks are skipped, and an exception from one callback is logged rather than thrown,
    /// so the remaining calls in the loop still draw.
    /// </summary>
    static void Invoke(Action<DisplayCallArgs> callback, DisplayCallArgs args) {
      if (callback == null) {
        return;
      }

      try {
        callback(args);
      } catch (Exception e) {
        Diagnostics.Logger.Add(e, nameof(CallbackDisplayCache) + '.' + nameof(Invoke) + "()");
      }
    }
  }
