/*
 * Builds display caches for one document object's preview data and draws them through a Rhino
 * display pipeline. Create picks one typed cache when only one kind of data is present and wraps
 * several in a compound cache otherwise. Each cache listens for its object's expiry. After that it
 * fades toward grey and dithers over a few seconds while wires and faces are still drawn. Meshes
 * without per-vertex colours are not drawn directly: while UpdateStaticCaches is set, DrawFaces
 * sorts them into static lists shared by all mesh caches. DrawStaticCaches then draws those lists,
 * and WipeStaticCaches empties them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using GH_ExtensionMethods = Grasshopper.Extensions.RhinoCommonExtensionMethods;

namespace Grasshopper.Preview
{
    /// <summary>
    /// Encapsulates a Rhino preview pipeline buffer around a Grasshopper object.
    /// </summary>
    public abstract class PreviewCache : IDisposable
    {
        /// <summary>
        /// Incremented by Dispose; once it is non-zero, DrawWires and DrawFaces return without
        /// drawing.
        /// </summary>
        private int _disposed;
        /// <summary>
        /// Zero until Expire is first called. Expire increments it on every call, so only the first
        /// call passes its check.
        /// </summary>
        private int _upToDate;
        /// <summary>
        /// Set only when LoadExpirationShaders changed the pipeline attributes, so
        /// UnloadExpirationShaders resets them only in that case.
        /// </summary>
        private bool _expirationShadersActive;

        /// <summary>
        /// Gets a value that indicates whether this cache provides any relevant
        /// wire (curves and points) data.
        /// </summary>
        public abstract bool HasWires
        { get; }

        /// <summary>
        /// Gets a value that indicates whether this cache provides any relevant
        /// face (meshes) data.
        /// </summary>
        public abstract bool HasFaces
        { get; }

        /// <summary>
        /// Draws wire display elements (curves and points).
        /// </summary>
        /// <param name="pipeline">Rhino display pipeline.</param>
        /// <param name="semblances">Semblance profiles.</param>
        internal abstract void DrawWiresInternal(DisplayPipeline pipeline, Semblances semblances);

        /// <summary>
        /// Draws face display elements (meshes).
        /// </summary>
        /// <param name="pipeline">Rhino display pipeline.</param>
        /// <param name="semblances">Semblance profiles.</param>
        internal abstract void DrawFacesInternal(DisplayPipeline pipeline, Semblances semblances);

        /// <summary>
        /// Points are checked only for null, so an empty point set still counts. The other arrays
        /// count only when non-empty. Example: curves and meshes given gives a compound holding a
        /// CurvePreviewCache and a MeshPreviewCache, with both HasWires and HasFaces true; curves
        /// alone returns the CurvePreviewCache itself.
        /// </summary>
        public static PreviewCache Create(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayPointSet points = null, DisplayVector[] vectors = null, DisplayPlane[] planes = null, DisplayCurve[] curves = null, DisplayText[] texts = null, DisplayMesh[] meshes = null)
        {
            int nonempty = 0;

            PreviewCache text = null;
            PreviewCache points2 = null;
            PreviewCache planes2 = null;
            PreviewCache curves2 = null;
            PreviewCache meshes2 = null;
            PreviewCache vectors2 = null;

            if (points != null) { ++nonempty; points2 = new PointPreviewCache(obj, solution, clipping, points); }
            if (!texts.IsNullOrEmpty()) { ++nonempty; text = new TextPreviewCache(obj, solution, clipping, texts); }
            if (!planes.IsNullOrEmpty()) { ++nonempty; planes2 = new PlanePreviewCache(obj, solution, clipping, planes); }
            if (!curves.IsNullOrEmpty()) { ++nonempty; curves2 = new CurvePreviewCache(obj, solution, clipping, curves); }
            if (!meshes.IsNullOrEmpty()) { ++nonempty; meshes2 = new MeshPreviewCache(obj, solution, clipping, meshes); }
            if (!vectors.IsNullOrEmpty()) { ++nonempty; vectors2 = new VectorPreviewCache(obj, solution, clipping, vectors); }

            // With no data, the empty cache draws nothing but still tracks the object's expiry.
            if (nonempty == 0) { return new EmptyPreviewCache(obj, solution); }
            if (nonempty == 1)
            {
                // Exactly one of these variables is non-null here, so the coalescing chain returns
                // it.
                return points2 ?? text ?? planes2 ?? curves2 ?? meshes2 ?? vectors2;
            }

            // Add skips null entries. The order of these calls is the order in which the compound
            // draws its parts.
            var compound = new CompoundPreviewCache(obj, solution, clipping);
            compound.Add(text);
            compound.Add(points2);
            compound.Add(planes2);
            compound.Add(curves2);
            compound.Add(meshes2);
            compound.Add(vectors2);
            return compound;
        }

        /// <summary>
        /// Both stay at MaxValue until Expire sets them; ExpirationFactor ramps from the first to
        /// the second.
        /// </summary>
        private DateTime _sellBy = DateTime.MaxValue;
        private DateTime _bestBefore = DateTime.MaxValue;

        /// <summary>
        /// If the object's relevant solution id already differs from the one this cache was built
        /// for, the cache starts expired. Otherwise it subscribes to the object's Expired event and
        /// expires when that fires.
        /// </summary>
        protected PreviewCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping)
        {
            Object = obj ?? throw new ArgumentNullException(nameof(obj));
            if (obj.State.RelevantId != solution)
            {
                ObjectExpired(obj, new ObjectEventArgs(obj));
            }
            else
            {
                Object.Expired += ObjectExpired;
            }
            Solution = solution;
            Clipping = clipping;
        }

        /// <summary>
        /// Passes true because this is the finalizer path, so SuppressFinalize is skipped.
        /// </summary>
        ~PreviewCache()
        {
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only marks the cache as disposed; drawing stops, but nothing else is released here.
        /// </summary>
        private void Dispose(bool calledFromFinalizer)
        {
            if (!calledFromFinalizer) { GC.SuppressFinalize(this); }
            Interlocked.Increment(ref _disposed);
        }

        public BoundingBox Clipping
        { get; }

        public IDocumentObject Object
        { get; }

        public SolutionId Solution
        { get; }

        /// <summary>
        /// Detaches the handler before expiring, so later Expired events from the same object do
        /// not reach this cache.
        /// </summary>
        private void ObjectExpired(object sender, ObjectEventArgs e)
        {
            Object.Expired -= ObjectExpired;
            Expire();
        }

        /// <summary>
        /// Starts the fade timeline. Drawing stays unchanged for 0.5 s after the call, then fades
        /// over the next 3 s. A preview schedule is requested through a DelayedMethod given 500,
        /// the same half second as the sell-by offset.
        /// </summary>
        public void Expire()
        {
            // Interlocked makes the increment atomic, so among concurrent or repeated calls only
            // the one that sees 1 sets the times.
            if (Interlocked.Increment(ref _upToDate) > 1) return;

            var now = DateTime.UtcNow;
            _sellBy = now + TimeSpan.FromSeconds(0.5);
            _bestBefore = _sellBy + TimeSpan.FromSeconds(3.0);
            new DelayedMethod(() => Object?.Document?.Preview.Schedule(), 500);
        }

        /// <summary>
        /// Gives 0 before expiry and during the first 0.5 s after it, and 1 from 3.5 s on. In
        /// between the value is linear. Example: 2 s after Expire, age is 1.5 s out of a 3 s life,
        /// giving 0.5. The clip keeps ramp values strictly inside 0..1, so both the "&gt; 0" and
        /// "&lt; 1" tests in LoadExpirationShaders hold during the fade.
        /// </summary>
        public float ExpirationFactor
        {
            get
            {
                if (_upToDate == 0) return 0.0f;

                var now = DateTime.UtcNow;
                if (now <= _sellBy) return 0.0f;
                if (now >= _bestBefore) return 1.0f;

                var age = now - _sellBy;
                var life = _bestBefore - _sellBy;
                return ((float) (age.TotalSeconds / life.TotalSeconds)).Clip(0.001f, 0.999f);
            }
        }

        /// <summary>
        /// Example: factor 0.5 gives a colour fade of 0.45 toward dark grey and a dither
        /// transparency of 0.4. While the factor is below 1, it kicks the shared repaint so the
        /// animation keeps advancing; at 1 the repaints stop.
        /// </summary>
        private bool LoadExpirationShaders(DisplayPipeline pipeline)
        {
            // An unexpired cache leaves the pipeline attributes untouched.
            if (_upToDate == 0) return false;

            float expirationAmount = ExpirationFactor;

            if (expirationAmount > 0.0f)
            {
                pipeline.DisplayPipelineAttributes.SetColorFadeEffect(Color.FromArgb(20, 20, 20), 0.9f * expirationAmount);
                pipeline.DisplayPipelineAttributes.SetDitherTransparencyEffect(0.8f * expirationAmount);
                _expirationShadersActive = true;
            }

            if (expirationAmount < 1.0f)
            {
                _repaint.Kick();
            }

            return true;
        }

        /// <summary>
        /// Sets both effect amounts back to zero after drawing, so later geometry drawn in the same
        /// pipeline is not faded.
        /// </summary>
        private void UnloadExpirationShaders(DisplayPipeline pipeline)
        {
            if (!_expirationShadersActive) return;

            _expirationShadersActive = false;
            pipeline.DisplayPipelineAttributes.SetColorFadeEffect(Color.FromArgb(255, 155, 0), 0.0f);
            pipeline.DisplayPipelineAttributes.SetDitherTransparencyEffect(0.0f);
        }

        /// <summary>
        /// Returns early for caches without wires or after disposal. It locks on Object, so drawing
        /// is serialised with any other code that locks the same object. The pipeline's z-bias is
        /// saved, set toward the camera while wires are drawn, then restored together with the
        /// expiry effects in the finally block. Exceptions are logged, not rethrown.
        /// </summary>
        public void DrawWires(DisplayPipeline pipeline, Semblances semblances)
        {
            if (!HasWires) { return; }
            if (_disposed != 0) { return; }

            lock (Object)
            {
                ZBiasMode zbias = pipeline.ZBiasMode;
                try
                {
                    LoadExpirationShaders(pipeline);
                    pipeline.ZBiasMode = ZBiasMode.TowardsCamera;
                    DrawWiresInternal(pipeline, semblances);
                }
                catch (Exception err)
                {
                    Diagnostics.Logger.Add(err, "DrawWires");
                }
                finally
                {
                    pipeline.ZBiasMode = zbias;
                    UnloadExpirationShaders(pipeline);
                }
            }
        }

        /// <summary>
        /// Same guard, lock and logging as DrawWires, but the z-bias is left unchanged for faces.
        /// </summary>
        public void DrawFaces(DisplayPipeline pipeline, Semblances semblances)
        {
            if (!HasFaces) { return; }
            if (_disposed != 0) { return; }

            try
            {
                lock (Object)
                {
                    LoadExpirationShaders(pipeline);
                    DrawFacesInternal(pipeline, semblances);
                }
            }
            catch (Exception err)
            {
                Diagnostics.Logger.Add(err, "DrawFaces");
            }
            finally
            {
                UnloadExpirationShaders(pipeline);
            }
        }

        /// <summary>
        /// Shared by every cache. It redraws the active Rhino document with a 15 ms TimeSpan, and
        /// fading caches kick it on each draw.
        /// </summary>
        private static readonly DelayedMethod _repaint = new DelayedMethod(() => GH_ExtensionMethods.Redraw(RhinoDoc.ActiveDoc, true, true, true, false), TimeSpan.FromMilliseconds(15.0));
    }

    /// <summary>
    /// Placeholder for objects with no preview data; its clipping box is empty.
    /// </summary>
    internal sealed class EmptyPreviewCache : PreviewCache
    {
        public EmptyPreviewCache(IDocumentObject obj, SolutionId solution) : base(obj, solution, BoundingBox.Empty) { }

        #region overrides

        public override bool HasFaces
        { get { return false; } }
        public override bool HasWires
        { get { return false; } }

        internal override void DrawWiresInternal(DisplayPipeline pipeline, Semblances semblances) { }
        internal override void DrawFacesInternal(DisplayPipeline pipeline, Semblances semblances) { }
        #endregion
    }

    internal sealed class PointPreviewCache : PreviewCache
    {
        private readonly DisplayPointSet _points;

        public PointPreviewCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayPointSet points) : base(obj, solution, clipping) { _points = points; }

        #region overrides

        public override bool HasFaces
        { get { return false; } }
        public override bool HasWires
        { get { return true; } }

        /// <summary>
        /// The selected attributes stay default-constructed unless the founding object is selected.
        /// Both sets are passed to DrawPoints.
        /// </summary>
        internal override void DrawWiresInternal(DisplayPipeline pipeline, Semblances semblances)
        {
            var standard = semblances.Standard.ResolvedPoints.Attributes;
            var selected = new DisplayPointAttributes();
            if (Object.FoundingObject.Selected) { selected = semblances.Selected.ResolvedPoints.Attributes; }
            pipeline.DrawPoints(_points, standard, selected);
        }

        internal override void DrawFacesInternal(DisplayPipeline pipeline, Semblances semblances) { }
        #endregion
    }

    internal sealed class VectorPreviewCache : PreviewCache
    {
        private readonly DisplayVector[] _vectors;

        public VectorPreviewCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayVector[] vectors) : base(obj, solution, clipping) { _vectors = vectors; }

        #region overrides

        public override bool HasFaces
        { get { return false; } }
        public override bool HasWires
        { get { return true; } }

        /// <summary>
        /// Width comes from the standard curve stroke minus one, but never below 1. The vector's
        /// own width and colour override it, and selection settings override both. Example: stroke
        /// 3 gives width 2, and stroke 1.5 gives 1. The selected semblance is null when not
        /// selected and is only read inside the selected branch.
        /// </summary>
        internal override void DrawWiresInternal(DisplayPipeline pipeline, Semblances semblances)
        {
            bool selected = Object.FoundingObject.Selected;

            var genericCurveSemblance = semblances.Standard.Resolve(CurveKind.Curve);
            var selectedCurveSemblance = selected ? semblances.Selected.Resolve(CurveKind.Curve) : null;

            foreach (var vector in _vectors)
            {
                float width = Math.Max(1.0f, genericCurveSemblance.Stroke - 1.0f);
                var colour = genericCurveSemblance.Colour.ToGdi();

                if (vector.HasWidth) width = vector.Width;
                if (vector.HasColour) colour = vector.Colour;

                if (selected)
                {
                    if (selectedCurveSemblance.UseStroke) width = Math.Max(1.0f, selectedCurveSemblance.Stroke - 1.0f);
                    if (selectedCurveSemblance.UseColour) colour = selectedCurveSemblance.Colour.ToGdi();
                }

                DisplayVector.Draw(pipeline, vector.Axis, colour, width, vector.Style);
            }
        }

        internal override void DrawFacesInternal(DisplayPipeline pipeline, Semblances semblances) { }
        #endregion
    }

    internal sealed class CurvePreviewCache : PreviewCache
    {
        private readonly DisplayCurve[] _curves;

        public CurvePreviewCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayCurve[] curves) : base(obj, solution, clipping) { _curves = curves; }

        #region overrides

        public override bool HasFaces
        { get { return false; } }
        public override bool HasWires
        { get { return true; } }

        /// <summary>
        /// Each curve resolves settings for its own kind. Priority runs from the standard
        /// semblance, to the curve's own width, colour and pattern, to the selection settings when
        /// selected. An explicit pattern disables the named dash style. Selection dashes discard
        /// any explicit pattern. When no pattern remains and the dash style is neither None nor
        /// Solid, the standard pattern for that style is used, adjusted to the final width.
        /// </summary>
        internal override void DrawWiresInternal(DisplayPipeline pipeline, Semblances semblances)
        {
            bool selected = Object.FoundingObject.Selected;

            foreach (var curve in _curves)
            {
                var standard = semblances.Standard.Resolve(curve.Kind);
                float width = standard.Stroke;
                var colour = standard.Colour.ToGdi();
                var dashes = standard.Dashes;
                float[] pattern = null;

                if (curve.HasWidth) width = curve.Width;
                if (curve.HasColour) colour = curve.Colour;
                if (curve.HasPattern)
                {
                    pattern = curve.Pattern;
                    dashes = Dashes.None;
                }

                if (selected)
                {
                    var changes = semblances.Selected.Resolve(curve.Kind);
                    if (changes.UseStroke) width = changes.Stroke;
                    if (changes.UseColour) colour = changes.Colour.ToGdi();
                    if (changes.UseDashes) { pattern = null; dashes = changes.Dashes; }
                }

                if (pattern == null && dashes != Dashes.None && dashes != Dashes.Solid)
                {
                    pattern = CurveSemblance.StandardDashPattern(dashes);
                    pattern = CurveSemblance.AdjustDashPattern(width, pattern);
                }

                DisplayCurve.Draw(pipeline, curve.Curve, colour, width, pattern);
            }
        }

        internal override void DrawFacesInternal(DisplayPipeline pipeline, Semblances semblances) { }
        #endregion
    }

    internal sealed class PlanePreviewCache : PreviewCache
    {
        private readonly DisplayPlane[] _planes;

        public PlanePreviewCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayPlane[] planes) : base(obj, solution, clipping) { _planes = planes; }

        #region overrides

        public override bool HasFaces
        { get { return false; } }
        public override bool HasWires
        { get { return true; } }

        /// <summary>
        /// Scale and tic spacing are fixed for every plane. Colours and strokes follow the same
        /// priority as curves. UseAxisColour governs both the X and Y colours.
        /// </summary>
        internal override void DrawWiresInternal(DisplayPipeline pipeline, Semblances semblances)
        {
            bool selected = Object.FoundingObject.Selected;

            var standard = semblances.Standard.ResolvedPlanes;
            var changes = semblances.Selected.ResolvedPlanes;

            int scale = 20; // 20%
            int tics = 100; // Once every 1.0 unit.

            foreach (var plane in _planes)
            {
                var xColour = standard.ColourX.ToGdi();
                var yColour = standard.ColourY.ToGdi();
                var lColour = standard.ColourL.ToGdi();
                int lines = plane.LineCount;

                float axisStroke = standard.AxisStroke;
                float lineStroke = standard.LineStroke;

                if (plane.HasXAxisColour) xColour = plane.XAxisColour;
                if (plane.HasYAxisColour) yColour = plane.YAxisColour;
                if (plane.HasLineColour) lColour = plane.LineColour;
                if (plane.HasAxisWidth) axisStroke = plane.AxisWidth;
                if (plane.HasLineWidth) lineStroke = plane.LineWidth;

                if (selected)
                {
                    if (changes.UseAxisColour) xColour = changes.ColourX.ToGdi();
                    if (changes.UseAxisColour) yColour = changes.ColourY.ToGdi();
                    if (changes.UseLineColour) lColour = changes.ColourL.ToGdi();
                    if (changes.UseAxisStroke) axisStroke = changes.AxisStroke;
                    if (changes.UseLineStroke) lineStroke = changes.LineStroke;
                }

                DisplayPlane.Draw(pipeline,plane.Plane,scale,tics,xColour,yColour,lColour,lines,axisStroke,lineStroke);
            }
        }

        internal override void DrawFacesInternal(DisplayPipeline pipeline, Semblances semblances) { }
        #endregion
    }

    internal sealed class TextPreviewCache : PreviewCache
    {
        private readonly DisplayText[] _texts;

        public TextPreviewCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayText[] texts) : base(obj, solution, clipping) { _texts = texts; }

        #region overrides

        public override bool HasFaces
        { get { return false; } }
        public override bool HasWires
        { get { return true; } }

        /// <summary>
        /// When selected, the colour is the selection colour if UseColour is set, otherwise the
        /// text's own colour. When not selected, the text's colour is used only if HasColour is
        /// set, otherwise the standard curve colour. A dot takes precedence over 3D text. Its
        /// background is a contrast of the chosen colour at 0.8.
        /// </summary>
        internal override void DrawWiresInternal(DisplayPipeline pipeline, Semblances semblances)
        {
            bool selected = Object.FoundingObject.Selected;

            var genericCurveSemblance = semblances.Standard.Resolve(CurveKind.Curve);
            var selectedCurveSemblance = semblances.Selected.Resolve(CurveKind.Curve);

            foreach (var text in _texts)
            {
                Color colour = text.Colour;
                if (selected) { if (selectedCurveSemblance.UseColour) colour = selectedCurveSemblance.Colour.ToGdi(); }
                else if (!text.HasColour) colour = genericCurveSemblance.Colour.ToGdi();

                if (text.Dot != null)
                {
                    var text_bg = colour.ToEto().Contrast(0.8f);
                    pipeline.DrawDot(text.Dot, colour, text_bg.ToGdi(), colour);
                }
                else if (text.Text != null)
                {
                    pipeline.Draw3dText(text.Text, colour);
                }
            }
        }

        internal override void DrawFacesInternal(DisplayPipeline pipeline, Semblances semblances) { }
        #endregion
    }

    internal sealed class MeshPreviewCache : PreviewCache
    {
        /// <summary>
        /// Parallel static lists shared by all mesh caches. Index i of one belongs with index i of
        /// the other. They are kept sorted by resolved face semblance, so meshes with equal
        /// settings sit next to each other. _cacheMesh also serves as the lock for all static cache
        /// state.
        /// </summary>
        private static readonly List<Mesh> _cacheMesh = new List<Mesh>(1000);
        private static readonly List<ResolvedFaceSemblance> _cacheFace = new List<ResolvedFaceSemblance>(1000);

        /// <summary>
        /// Each list stays null when no mesh of its kind was given; the drawing code checks for
        /// null.
        /// </summary>
        private readonly List<Mesh> _colouredMeshes;
        private readonly List<DisplayMesh> _regularMeshes;

        /// <summary>
        /// Meshes whose vertex colour count equals their vertex count are kept as plain meshes for
        /// false-colour drawing. All others keep their DisplayMesh so their kind can be resolved
        /// against semblances.
        /// </summary>
        public MeshPreviewCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayMesh[] meshes) : base(obj, solution, clipping)
        {
            for (int i = meshes.Length - 1; i >= 0; --i) // Descending makes for stable visual output.
            {
                if (meshes[i].Mesh.VertexColors.Count == meshes[i].Mesh.Vertices.Count)
                {
                    if (_colouredMeshes == null) _colouredMeshes = new List<Mesh>();
                    _colouredMeshes.Add(meshes[i].Mesh);
                }
                else
                {
                    if (_regularMeshes == null) _regularMeshes = new List<DisplayMesh>();
                    _regularMeshes.Add(meshes[i]);
                }
            }
        }

        #region overrides

        public override bool HasFaces
        { get { return true; } }
        public override bool HasWires
        { get { return false; } }

        internal override void DrawWiresInternal(DisplayPipeline pipeline, Semblances semblances) { }
        /// <summary>
        /// False-colour meshes are drawn immediately on every call. Regular meshes are not drawn
        /// here at all: while UpdateStaticCaches is true, they are resolved and inserted into the
        /// static lists for DrawStaticCaches.
        /// </summary>
        internal override void DrawFacesInternal(DisplayPipeline pipeline, Semblances semblances)
        {
            if (_colouredMeshes != null)
            {
                foreach (var meshpiece in _colouredMeshes)
                {
                    pipeline.DrawMeshFalseColors(meshpiece);
                }
            }

            if (UpdateStaticCaches)
            {
                bool selected = Object.FoundingObject.Selected;

                if (_regularMeshes != null)
                {
                    foreach (var meshpiece in _regularMeshes)
                    {
                        var standard = semblances.Standard.Resolve(meshpiece.Kind);
                        var changes = selected ? semblances.Selected.Resolve(meshpiece.Kind) : null;
                        var meshdata = FaceSemblance.FullyResolve(meshpiece, standard, changes);
                        lock (_cacheMesh)
                        {
                            // BinarySearch returns an equal element's index, or the bitwise
                            // complement of the insertion point. Example: for list [A, C] and new
                            // B it returns ~1, and the complement gives 1. Inserting at the same
                            // index in both lists keeps them paired and sorted.
                            int bs = _cacheFace.BinarySearch(meshdata);
                            if (bs < 0) { bs = ~bs; } // Enables us to find the desired insert index for _cacheFace.
                            _cacheMesh.Insert(bs, meshpiece.Mesh);
                            _cacheFace.Insert(bs, meshdata);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// False by default; while false, DrawFaces adds nothing to the static lists.
        /// </summary>
        internal static bool UpdateStaticCaches { get; set; } = false;

        /// <summary>
        /// The first call after a wipe creates the viewport set and returns true. Later calls
        /// return whether DrawStaticCaches has recorded this viewport's id.
        /// </summary>
        internal static bool AreStaticCachesStale(DisplayPipeline pipeline)
        {
            lock (_cacheMesh)
            {
                if (_cacheView == null)
                {
                    _cacheView = new HashSet<Guid>();
                    return true;
                }

                return _cacheView.Contains(pipeline.Viewport.Id);
            }
        }

        /// <summary>
        /// Disposes each resolved semblance and empties both lists. Nulling the view set makes the
        /// next AreStaticCachesStale call return true.
        /// </summary>
        internal static void WipeStaticCaches()
        {
            lock (_cacheMesh)
            {
                foreach (var meshdata in _cacheFace) { meshdata.Dispose(); }
                _cacheView = null;
                _cacheMesh?.Clear();
                _cacheFace?.Clear();
            }
        }

        private static HashSet<Guid> _cacheView;
        /// <summary>
        /// Records the viewport id, then draws every cached mesh in sorted order. A material is
        /// rebuilt only when the semblance hash differs from the previous one, and hatching is
        /// reloaded only when it changes. Sorting keeps both kinds of switching rare. If the last
        /// hatching was not Flat, hatching is turned off afterwards.
        /// </summary>
        internal static void DrawStaticCaches(DisplayPipeline pipeline)
        {
            lock (_cacheMesh)
            {
                if (_cacheMesh.Count == 0) return;
                if (_cacheView == null) { _cacheView = new HashSet<Guid>(); }

                _cacheView.Add(pipeline.Viewport.Id);

                int cursor = 0;
                var material = default(DisplayMaterial);
                var hatching = FaceHatching.Flat;

                for (int i = 0; i < _cacheMesh.Count; ++i)
                {
                    var mesh = _cacheMesh[i];
                    var meshdata = _cacheFace[i];

                    if (meshdata.Hash != cursor) { material = meshdata.Material(); cursor = meshdata.Hash; }
                    if (hatching != meshdata.Hatching) { LoadFaceHatching(meshdata.Hatching, pipeline); hatching = meshdata.Hatching; }
                    pipeline.DrawMeshShaded(mesh, material);
                }

                if (hatching != FaceHatching.Flat) { LoadFaceHatching(FaceHatching.None, pipeline); }
            }
        }

        /// <summary>
        /// Thin styles use spacing 5 and wide styles use 20. Weak styles use strength 0.04 and bold
        /// styles use 0.12. None and Flat both pass zeros, which turns the effect off. Any other
        /// value leaves the pipeline unchanged.
        /// </summary>
        private static void LoadFaceHatching(FaceHatching style, DisplayPipeline pipeline)
        {
            switch (style)
            {
                case FaceHatching.ThinWeak:
                    pipeline.DisplayPipelineAttributes.SetDiagonalHatchEffect(0.04f, 5.0f);
                    break;

                case FaceHatching.ThinBold:
                    pipeline.DisplayPipelineAttributes.SetDiagonalHatchEffect(0.12f, 5.0f);
                    break;

                case FaceHatching.WideWeak:
                    pipeline.DisplayPipelineAttributes.SetDiagonalHatchEffect(0.04f, 20.0f);
                    break;

                case FaceHatching.WideBold:
                    pipeline.DisplayPipelineAttributes.SetDiagonalHatchEffect(0.12f, 20.0f);
                    break;

                case FaceHatching.None: // crazy but intuitive APIs
                case FaceHatching.Flat:
                    pipeline.DisplayPipelineAttributes.SetDiagonalHatchEffect(0f, 0f);
                    break;
            }
        }

    }

    internal sealed class CompoundPreviewCache : PreviewCache
    {
        /// <summary>
        /// Filled by Add; stays null until the first non-null cache is added.
        /// </summary>
        private PreviewCache[] _caches;
        private bool _hasWires;
        private bool _hasFaces;

        public CompoundPreviewCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping) : base(obj, solution, clipping) { }

        /// <summary>
        /// The flags become the OR of all added parts, so the compound reports wires or faces if
        /// any part has them.
        /// </summary>
        public void Add(PreviewCache cache)
        {
            if (ReferenceEquals(cache, null)) return;

            _hasWires |= cache.HasWires;
            _hasFaces |= cache.HasFaces;
            _caches = _caches.Append(cache);
        }

        #region overrides

        public override bool HasFaces
        { get { return _hasFaces; } }
        public override bool HasWires
        { get { return _hasWires; } }

        /// <summary>
        /// Calls the parts' Internal methods directly. The lock, expiry effects and disposed check
        /// therefore come from the compound's own DrawFaces, not from the parts. Parts without
        /// faces have empty face methods.
        /// </summary>
        internal override void DrawFacesInternal(DisplayPipeline pipeline, Semblances semblances)
        {
            if (_caches == null) return;
            for (int i = 0; i < _caches.Length; ++i) { _caches[i].DrawFacesInternal(pipeline, semblances); }
        }

        /// <summary>
        /// Runs under the compound's DrawWires, which has already applied the z-bias and expiry
        /// effects once for all parts.
        /// </summary>
        internal override void DrawWiresInternal(DisplayPipeline pipeline, Semblances semblances)
        {
            if (_caches == null) return;
            for (int i = 0; i < _caches.Length; ++i) { _caches[i].DrawWiresInternal(pipeline, semblances); }
        }
        #endregion
    }
}
