using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Display
{
    /// <summary>
    /// Cache of display primitives that are relevant to a specific solution.
    /// </summary>
    public abstract class DisplayCache : IDisposable
    {
        #region fields

        /// <summary>
        /// Set once to 1 by Dispose through Interlocked.Exchange, so unsubscribing runs a single
        /// time even when Dispose is called concurrently or repeatedly.
        /// </summary>
        int _disposed;
        /// <summary>
        /// Zero while the cache matches the current solution; Expire increments it, and only the
        /// first increment starts the fade timers.
        /// </summary>
        int _upToDate;
        /// <summary>
        /// Shared across all caches, so every cache gets a distinct, increasing Id.
        /// </summary>
        static long _idCounter;

        #endregion

        #region properties

        /// <summary>
        /// True if there are wires to draw, false otherwise.
        /// </summary>
        public abstract bool HasWires { get; }

        /// <summary>
        /// True if there are faces to draw, false otherwise.
        /// </summary>
        public abstract bool HasFaces { get; }

        #endregion

        #region methods

        internal abstract void DrawWiresInternal(DisplayPipeline pipeline, Guises guises);

        internal abstract void DrawFacesInternal(DisplayPipeline pipeline, Guises guises);

        /// <summary>
        /// Discriminate the given display primitives into a single cache object.
        /// </summary>
        /// <param name="obj">Object that the cache is created for.</param>
        /// <param name="solution">Solution Id for which the cache is created.</param>
        /// <param name="clipping">Clip box.</param>
        /// <param name="points">Points to add to the cache.</param>
        /// <param name="vectors">Vectors to add to the cache.</param>
        /// <param name="curves">Curves to add to the cache.</param>
        /// <param name="texts">Texts to add to the cache.</param>
        /// <param name="meshes">Meshes to add to the cache.</param>
        /// <param name="planes">Planes to add to the cache.</param>
        /// <param name="widgets">Widgets to add to the cache.</param>
        /// <returns>A cache object.</returns>
        public static DisplayCache Create(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayPointSet points = null, DisplayVector[] vectors = null, DisplayPlane[] planes = null, DisplayCurve[] curves = null, DisplayText[] texts = null, DisplayMesh[] meshes = null, DisplayWidget[] widgets = null)
        {
            return Create(obj, solution, clipping, points, vectors, planes, curves, texts, meshes, widgets, null, null, null, null);
        }

        //Full overload used internally to also create cached caches for these.
        internal static DisplayCache Create(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayPointSet points, DisplayVector[] vectors, DisplayPlane[] planes, DisplayCurve[] curves, DisplayText[] texts, DisplayMesh[] meshes, DisplayWidget[] widgets, PipBatch[] pips, DisplayCall[] calls, GraphEdgeBatch[] graphEdges, GraphNodeBatch[] graphNodes)
        {
            // Counts the non-empty primitive kinds so that no kinds gives an empty cache and one
            // kind gives that cache unwrapped, without a compound wrapper.
            int cnt = 0;
            DisplayCache text = null;
            DisplayCache point = null;
            DisplayCache pip = null;
            DisplayCache plane = null;
            DisplayCache curve = null;
            DisplayCache mesh = null;
            DisplayCache vec = null;
            DisplayCache widg = null;
            DisplayCache call = null;
            DisplayCache graph = null;

            // Points are tested only for null, so an empty point set still counts as a kind and
            // yields a point cache.
            if (points != null)
            {
                cnt++;
                point = new PointDisplayCache(obj, solution, clipping, points);
            }

            if (pips.IsNullOrEmpty() == false)
            {
                cnt++;
                pip = new PipDisplayCache(obj, solution, clipping, pips);
            }

            if (texts.IsNullOrEmpty() == false)
            {
                cnt++;
                text = new TextDisplayCache(obj, solution, clipping, texts);
            }

            if (planes.IsNullOrEmpty() == false)
            {
                cnt++;
                plane = new PlaneDisplayCache(obj, solution, clipping, planes);
            }

            if (curves.IsNullOrEmpty() == false)
            {
                cnt++;
                curve = new CurveDisplayCache(obj, solution, clipping, curves);
            }

            if (meshes.IsNullOrEmpty() == false)
            {
                cnt++;
                mesh = new MeshDisplayCache(obj, solution, clipping, meshes);
            }

            if (vectors.IsNullOrEmpty() == false)
            {
                cnt++;
                vec = new VectorDisplayCache(obj, solution, clipping, vectors);
            }

            if (widgets.IsNullOrEmpty() == false)
            {
                cnt++;
                widg = new WidgetDisplayCache(obj, solution, clipping, widgets);
            }

            if (calls.IsNullOrEmpty() == false)
            {
                cnt++;
                call = new CallbackDisplayCache(obj, solution, clipping, calls);
            }

            // Graph edges and nodes share one cache, created when either array has items; the
            // other may still be null.
            if (graphEdges.IsNullOrEmpty() == false || graphNodes.IsNullOrEmpty() == false)
            {
                cnt++;
                graph = new GraphDisplayCache(obj, solution, clipping, graphEdges, graphNodes);
            }

            if (cnt == 0)
                return new EmptyDisplayCache(obj, solution);
            // Exactly one variable is non-null here, so the coalescing chain returns it whatever
            // the order.
            if (cnt == 1)
                return point ?? pip ?? text ?? plane ?? curve ?? mesh ?? vec ?? widg ?? call ?? graph;

            // The order of Add calls sets the draw order inside the compound cache; null entries
            // are passed in too.
            var cache = new CompoundDisplayCache(obj, solution, clipping);
            cache.Add(text);
            cache.Add(point);
            cache.Add(pip);
            cache.Add(plane);
            cache.Add(curve);
            cache.Add(graph);
            // Meshes follow points, pips, planes, curves and graphs, and vectors, widgets and
            // callbacks are added after them.
            cache.Add(mesh); //<-- Mesh is last on purpose
            cache.Add(vec);
            cache.Add(widg);
            cache.Add(call);
            return cache;
        }

        #endregion

        #region construction

        //fields
        //cached DPI scale for computations in file units
        //[MarginPx] = DpiUnit * PixelScale
        protected float _pixelScale = Screen.PrimaryScreen.LogicalPixelSize;

        //protected constructor
        protected DisplayCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping)
        {
            // Interlocked keeps Ids unique when caches are built on several threads.
            Id = Interlocked.Increment(ref _idCounter);
            Object = obj ?? throw new ArgumentNullException(nameof(obj));

            //see if the object has expired
            if (obj.State.RelevantId != solution)
            {
                 //trigger the expiration event immediately
                ObjectExpired(obj, new ObjectEventArgs(obj));
            }
            else
            {
                 //update event handler to the current object
                Object.Expired += ObjectExpired;
            }

            Solution = solution;
            Clipping = clipping;
        }

        //make sure to dispose of any resources when done
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            // Also runs if ObjectExpired already unsubscribed; removing an absent handler from a
            // C# event does nothing.
            Object.Expired -= ObjectExpired;
        }

        #endregion

        #region public properties

        internal long Id { get; }

        //clipping box
        public BoundingBox Clipping { get; }

        //object that the primitives belong to
        public IDocumentObject Object { get; }

        //object solution id that the primitives are caches for
        public SolutionId Solution { get; }

        #endregion

        #region Expiration

        void ObjectExpired(object sender, ObjectEventArgs e)
        {
            //unsubscribe from the event as nobody really cares anymore
            Object.Expired -= ObjectExpired;

            //expire the cache
            Expire();
        }

        /// <summary>
        /// Indicate that the cache relates to an outdated solution.
        /// </summary>
        public void Expire()
        {
            // Only the first call gets through; later calls just raise the counter, so the timers
            // are never moved forward.
            if (Interlocked.Increment(ref _upToDate) > 1)
                return;

            var now = DateTime.UtcNow;
            // Worked example: expiring at time T keeps full opacity until T+0.5s and reaches full
            // fade at T+3.5s.
            _sellBy = now + TimeSpan.FromSeconds(0.5);
            _bestBefore = _sellBy + TimeSpan.FromSeconds(3);

            //keep updating the expiration display layer but at a low framerate of 2FPS
            //note: we take some precautions in that the DisplayCache draw methods check the
            //expiration and only draw glowy ghosts!
            new DelayedMethod(() =>
            {
                // The null checks cover an object detached from its document while the repeating
                // update is still pending.
                Object?.Document?.Display.UpdateDisplay();
            }, TimeSpan.FromMilliseconds(500), int.MaxValue, true);
        }

        /// <summary>
        /// True from the first Expire until three and a half seconds later, after which the fade is
        /// complete.
        /// </summary>
        internal bool IsExpiring => _upToDate > 0 && DateTime.UtcNow < _bestBefore;

        //time before expired objects are gone
        DateTime _sellBy = DateTime.MaxValue;
        /// <summary>
        /// MaxValue keeps an unexpired cache from ever looking faded, even if the counter check
        /// were skipped.
        /// </summary>
        DateTime _bestBefore = DateTime.MaxValue;

        /// <summary>
        /// [0,1] Zero for fresh, up-to-date objects. One for expired and gone objects.
        /// </summary>
        public float ExpirationFactor
        {
            get
            {
                if (_upToDate == 0)
                    return 0.0f;

                var now = DateTime.UtcNow;

                if (now <= _sellBy)
                    return 0.0f;
                if (now >= _bestBefore)
                    return 1.0f;

                var a = now - _sellBy;
                var b = _bestBefore - _sellBy;
                // Linear ramp across the 3 s window, e.g. 1.5 s past the sell-by time gives 0.5.
                // It is clipped just inside (0,1) so that exactly 0 and 1 stay reserved for the
                // fresh and gone states.
                return ((float)(a.TotalSeconds / b.TotalSeconds)).Clip(0.001f, 0.999f);
            }
        }

        bool _expirationShadersActive;

        /// <summary>
        /// Returns false only for an up-to-date cache. The fade and dither are scaled by the
        /// expiration factor, so a factor of 1 gives a 0.9 fade toward dark grey and 0.8 dither.
        /// </summary>
        bool LoadExpirationShaders(DisplayPipeline pipeline)
        {
            if (_upToDate == 0)
                return false;

            var v = ExpirationFactor;
            if (v > 0.0f)
            {
                var color = System.Drawing.Color.FromArgb(20, 20, 20);
                var factor = 0.9f * v;

                pipeline.DisplayPipelineAttributes.SetColorFadeEffect(ref color, ref factor);
                factor = 0.8f * v;
                pipeline.DisplayPipelineAttributes.SetDitherTransparencyEffect(ref factor);

                _expirationShadersActive = true;
            }

            // Keeps requesting redraws at about 15 ms while the fade is still running, so it
            // animates smoothly. It stops once fully faded.
            if (v < 1.0f)
                _repaint.Kick();

            return true;
        }

        void UnloadExpirationShaders(DisplayPipeline pipeline)
        {
            // Resets only what this cache switched on, leaving pipeline effects set by others
            // untouched.
            if (_expirationShadersActive is false)
                return;

            _expirationShadersActive = false;

            //we're using the ones that are already active
            System.Drawing.Color c = System.Drawing.Color.FromArgb(255, 155, 0);
            // A zero factor turns the fade off, so the colour passed here has no visible effect.
            float v = 0.0f;

            pipeline.DisplayPipelineAttributes.SetColorFadeEffect(ref c, ref v);
            v = 0.0f;
            pipeline.DisplayPipelineAttributes.SetDitherTransparencyEffect(ref v);
        }

        #endregion

        #region draw methods

        /// <summary>
        /// Draw the wire display primitives of this cache.
        /// </summary>
        /// <param name="pipeline">Display pipeline.</param>
        public void DrawWires(DisplayPipeline pipeline, Guises guises)
        {
            // Disposal is checked after HasWires, so both guards must stay ahead of the lock and
            // the pipeline changes.
            if (HasWires is false)
                return;

            if (_disposed != 0)
                return;

            _pixelScale = pipeline.DpiScale;

            // Locks on the document object, so drawing cannot overlap other code that locks the
            // same object.
            lock (Object)
            {
                // The z-bias mode is saved so the finally block can restore it even if drawing
                // throws.
                var z = pipeline.ZBiasMode;
                bool pushed = false;
                try
                {
                    pipeline.ZBiasMode = ZBiasMode.TowardsCamera;

                    // Wires of a selected object are lifted slightly toward the camera
                    // so they are drawn in front of overlapping geometry.
                    var vp = pipeline.Viewport;
                    // Only selected objects are lifted. Without a viewport, no transform is
                    // pushed.
                    if (vp is not null && Object.FoundingObject.Selected)
                    {
                        var lift = SelectionLift(vp, Clipping);
                        if (!lift.Equals(Transform.Identity))
                        {
                            pipeline.PushModelTransform(lift * pipeline.ModelTransform);
                            pushed = true;
                        }
                    }

                    LoadExpirationShaders(pipeline);
                    DrawWiresInternal(pipeline, guises);
                }
                catch (Exception e)
                {
                    Diagnostics.Logger.Add(e, nameof(DrawWires));
                }
                finally
                {
                    // Pops only what was pushed, which keeps the pipeline's transform stack
                    // balanced.
                    if (pushed) pipeline.PopModelTransform();
                    pipeline.ZBiasMode = z;
                    UnloadExpirationShaders(pipeline);
                }
            }
        }

        // Minimum lift, as a fraction of the scale (perspective) or of the
        // frustum depth (parallel projection).
        internal const double SelectionLiftFraction = 0.002;

        // Lift distance as a fraction of the clipping box diagonal.
        internal const double SelectionLiftOfSize = 0.05;

        /// <summary>
        /// Build a Transform that moves the cache toward the camera by a small
        /// amount relative to its own box diagonal. The lift never brings the
        /// geometry closer than halfway to the near clipping plane.
        /// </summary>
        internal static Transform SelectionLift(RhinoViewport vp, BoundingBox box)
        {
            // Returns identity whenever no lift fits in front of the near plane, so callers can
            // skip pushing a transform.
            if (vp is null) return Transform.Identity;

            // d = distance of the nearest box point along +CameraZ
            // (positive is in front of the camera).
            vp.GetFrustum(out _, out _, out _, out _, out double near, out double far);
            var cam = vp.CameraLocation;
            var camZ = vp.CameraZ;
            var anchor = box.IsValid ? box.ClosestPoint(cam) : vp.CameraTarget;
            // Signed depth of the point nearest the camera. An invalid box falls back to the
            // camera target.
            double d = (cam - anchor) * camZ;
            double range = d - near;
            // Geometry at or behind the near plane is left in place.
            if (range <= 0) return Transform.Identity;

            double diag = box.IsValid ? box.Diagonal.Length : 0;
            double push = SelectionLiftOfSize * diag;

            if (vp.IsPerspectiveProjection)
            {
                // Scale about the camera, so the geometry looks unchanged
                // on screen but moves closer in depth.
                double pushDepth = box.IsValid ? (cam - box.Center) * camZ : d;
                if (pushDepth <= 0) return Transform.Identity;
                // Example: a diagonal of 10 at depth 100 gives push 0.5 and scale 0.005, so t =
                // 0.995.
                double scale = Math.Max(SelectionLiftFraction, push / pushDepth);
                double t = 1.0 - scale;
                // Cap the shrink so the camera-ward plane never crosses near.
                double floorT = (near + 0.5 * range) / d;
                if (t < floorT) t = floorT;
                // A floor at or above 1 would push the geometry away from the camera instead, so
                // no lift is applied.
                if (t >= 1.0) return Transform.Identity;
                return Transform.Scale(cam, t);
            }

            // Parallel projection: move the geometry forward along camZ.
            double shift = Math.Max(SelectionLiftFraction * (far - near), push);
            // Capped at half the gap to the near plane, matching the perspective floor.
            if (shift > 0.5 * range) shift = 0.5 * range;
            if (shift <= 0) return Transform.Identity;
            return Transform.Translation(camZ * shift);
        }

        /// <summary>
        /// Draw the face display primitives of this cache.
        /// </summary>
        /// <param name="pipeline">Display pipeline.</param>
        public void DrawFaces(DisplayPipeline pipeline, Guises guises)
        {
            if (HasFaces is false)
                return;

            if (_disposed != 0)
                return;

            _pixelScale = pipeline.DpiScale;

            // Unlike DrawWires, the lock is inside the try, and ZBias and the model transform are
            // left untouched.
            try
            {
                lock (Object)
                {
                    LoadExpirationShaders(pipeline);
                    DrawFacesInternal(pipeline, guises);
                }
            }
            catch (Exception e)
            {
                Diagnostics.Logger.Add(e, nameof(DrawFaces));
            }
            finally
            {
                UnloadExpirationShaders(pipeline);
            }
        }

        /// <summary>
        /// True if faces should be kept off the scene.
        /// </summary>
        internal static bool FacesHidden { get; set; }

        /// <summary>
        /// One timer shared by all caches. It redraws the active Rhino document, not the cache's
        /// own document.
        /// </summary>
        static readonly DelayedMethod _repaint = new(
            () => RhinoDoc.ActiveDoc.RedrawAndReturnImmediately(), TimeSpan.FromMilliseconds(15), int.MaxValue, true);

        #endregion
    }
}
