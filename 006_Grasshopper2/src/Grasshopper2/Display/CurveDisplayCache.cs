/*
 * Draws a set of curves as wires, turning each curve's own stroke, colour and dash settings into a
 * DisplayPen, or the matching guise's values where a curve has none. Pens are built lazily on the
 * first draw and stored on each curve, one for the standard state and one for the selected state,
 * and they are cleared whenever the guises object changes id. The founding object's selection flag
 * picks between the two states. Static fields shared by all instances hold the last pen state and
 * pen built, so consecutive curves with equal settings share one pen.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Display;

sealed class CurveDisplayCache : DisplayCache {
    readonly DisplayCurve[] _curves;
    Guid _cachedId;

    // Single-item cache which reuses the same pen across adjacent curves
    // that share identical visual properties.
    static CurvePenState _mostRecentStandardState = new CurvePenState(unset: true);
    /// <summary>
    /// Only the single latest state is compared, so for curves styled red, red, blue, red the first
    /// red pen is reused once, then a blue pen and a new red pen are built.
    /// </summary>
    static CurvePenState _mostRecentSelectedState = new CurvePenState(unset: true);
    static DisplayPen _mostRecentStandardPen;
    static DisplayPen _mostRecentSelectedPen;

    public CurveDisplayCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayCurve[] curves) : base(obj, solution, clipping) {
      _curves = curves;
    }

    public override bool HasFaces => false;
    public override bool HasWires => true;

    internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises) {
      // Cached pens are only valid for the guises they were made with.
      if (guises.Id != _cachedId) {
        foreach (var obj in _curves) {
          obj.StandardPen = null;
          obj.SelectedPen = null;
        }

        _cachedId = guises.Id;
      }

      if (Object.FoundingObject.Selected) {
        DrawWiresSelected(pipeline, guises);
      } else {
        DrawWiresStandard(pipeline, guises);
      }
    }

    void DrawWiresStandard(DisplayPipeline pipeline, Guises guises) {
      foreach (var obj in _curves) {
        var pen = obj.StandardPen;
        if (pen == null) {
          var guise = guises.Standard.FindAppropriateGuise(obj.Kind);

          // Per-curve values win over the guise, and stroke widths are multiplied by _pixelScale.
          var penState = new CurvePenState {
            Stroke = (obj.HasStroke ? obj.Stroke : guise.Stroke) * _pixelScale,
            Colour = obj.HasColour ? obj.Colour : guise.Colour.ToGdi()
          };

          // A curve's own pattern comes first; otherwise the guise dashes apply unless they are
          // default or solid, which leaves Pattern null for a continuous line.
          var dash = guise.Dashes;
          if (obj.HasPattern) {
            penState.Pattern = obj.Pattern.ToArray(_pixelScale);
          } else if (dash != default && dash != Dashes.Solid) {
            penState.Pattern = dash.ToDashPattern(_pixelScale);
          }

          // Fast path: if state identical to most recent, reuse pen
          if (!penState.Equals(_mostRecentStandardState)) {
            _mostRecentStandardState = penState;
            _mostRecentStandardPen = penState.ToPen();
          }

          // Storing the pen on the curve means later draws skip state building entirely until the
          // guises id changes.
          obj.StandardPen = _mostRecentStandardPen;
          pen = _mostRecentStandardPen;
        }

        pipeline.DrawCurve(obj.Curve, pen);
      }
    }

    void DrawWiresSelected(DisplayPipeline pipeline, Guises guises) {
      foreach (var obj in _curves) {
        var pen = obj.SelectedPen;
        if (pen == null) {
          var guise = guises.Standard.FindAppropriateGuise(obj.Kind);

          // Build up base pen state
          var penState = new CurvePenState {
            Stroke = (obj.HasStroke ? obj.Stroke : guise.Stroke) * _pixelScale,
            Colour = obj.HasColour ? obj.Colour : guise.Colour.ToGdi()
          };

          var dash = guise.Dashes;
          if (obj.HasPattern) {
            penState.Pattern = obj.Pattern.ToArray(_pixelScale);
          } else if (dash != default && dash != Dashes.Solid) {
            penState.Pattern = dash.ToDashPattern(_pixelScale);
          }

          // Apply selected guise modifications
          guise = guises.Selected.FindAppropriateGuise(obj.Kind);
          if (guise.HasColour) {
            penState.Colour = guise.Colour.ToGdi();
          }

          if (guise.HasStroke) {
            penState.Stroke = guise.Stroke * _pixelScale;
          }

          if (guise.HasDashes) {
            penState.Pattern = guise.Dashes.ToDashPattern(_pixelScale);
          }

          // Fast path: if state identical to most recent, reuse pen
          if (!penState.Equals(_mostRecentSelectedState)) {
            _mostRecentSelectedState = penState;
            _mostRecentSelectedPen = penState.ToPen();
          }

          obj.SelectedPen = _mostRecentSelectedPen;
          pen = _mostRecentSelectedPen;
        }

        pipeline.DrawCurve(obj.Curve, pen);
      }
    }

    /// <summary>
    /// Curves have no faces, which matches HasFaces being false.
    /// </summary>
    internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises) { }

    // Stores the state used to construct DisplayPens, allowing us to detect
    // when adjacent curves have identical visual properties and reuse the same pen.
    struct CurvePenState {
      public float Stroke;
      public Color Colour; // struct - no allocation
      public float[] Pattern; // nullable

      /// <summary>
      /// The true form seeds the static most-recent states before any pen has been built.
      /// </summary>
      public CurvePenState(bool unset) {
        if (unset) {
          Stroke = -123.456f;
          Colour = Color.FromArgb(254, 253, 252);
          Pattern = null;
        } else {
          Stroke = 2f;
          Colour = Color.FromArgb(0, 0, 0);
          Pattern = null;
        }
      }

      /// <summary>
      /// Round caps and joins are always applied, and a null or empty pattern leaves the pen solid.
      /// PatternLengthInWorldUnits false keeps dash lengths in screen units, which matches the
      /// _pixelScale scaling applied when the state is built.
      /// </summary>
      public DisplayPen ToPen() {
        var pen = new DisplayPen {
          Color = Colour,
          Thickness = Stroke,
          CapStyle = Rhino.DocObjects.LineCapStyle.Round,
          JoinStyle = Rhino.DocObjects.LineJoinStyle.Round
        };

        if (!Pattern.IsNullOrEmpty()) {
          pen.SetPattern(Pattern);
          pen.PatternBySegment = false;
          pen.PatternLengthInWorldUnits = false;
        }

        return pen;
      }

      /// <summary>
      /// Compares stroke, colour and every pattern element by value, so two separately built
      /// pattern arrays with equal contents count as equal and the pen is reused.
      /// </summary>
      public bool Equals(CurvePenState other) {
        if (Stroke != other.Stroke) {
          return false;
        }

        // Struct comparison - very fast
        if (Colour != other.Colour) {
          return false;
        }

        // Fast path: both null
        if (Pattern == null) {
          return other.Pattern == null;
        }

        if (other.Pattern == null) {
          return false;
        }

        // Fast path: length check first
        if (Pattern.Length != other.Pattern.Length) {
          return false;
        }

        // Compare elements
        for (int i = 0; i < Pattern.Length; i++) {
          if (Pattern[i] != other.Pattern[i]) {
            return false;
          }
        }

        return true;
      }
    }
  }
