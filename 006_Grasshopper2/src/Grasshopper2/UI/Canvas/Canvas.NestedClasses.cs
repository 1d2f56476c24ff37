/*
 * Provides the canvas's nested helper types: a per-key colour palette, holders for nested
 * navigation gestures, a drag-and-drop payload, and a Rhino grip object that lets the user drag
 * parameter geometry inside Rhino viewports. The drag payload is built only through its static
 * factories, which classify text, images, files, tutorials, examples, snippets and document
 * objects. Coordinates and the ElvisHasLeftTheBuilding flag are set on it later. The viewport
 * dragger works in steps: each hover samples the cursor and starts a background ray cast that
 * publishes a hover hit and hint geometry for a PostDrawObjects handler. A mouse down turns that
 * hit into a DragState. Each drag event then turns the cursor ray into a motion vector, applies it
 * to the parameter's persistent data and draws feedback lines clipped against the view frustum,
 * until mouse up or a released button ends the drag.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Documentation;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Runtime;
using Rhino.UI;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types;
using Grasshopper2.Parameters;
using Grasshopper2.Data;
using Grasshopper2.Undo;
using MouseState = Rhino.UI.MouseState;
using Path = System.IO.Path;

namespace Grasshopper2.UI.Canvas
{
    public sealed partial class Canvas : FlexControl
    {
        #region open palette

        private sealed partial class OpenPalette
        {
            /// <summary>
            /// Returns the cached colour for a key, or assigns the next colour in sequence to a key
            /// seen for the first time. Colours are handed out in the order keys are first
            /// requested, so the key's own value never affects which colour it gets.
            /// </summary>
            public Color Colour(int key)
            {
                if (_dic.TryGetValue(key, out var result))
                {
                    return result;
                }

                // The count before insertion numbers the new key: 0 for the first new key, 1 for
                // the second, and so on.
                var index = _dic.Count;
                // The family index f cycles fastest, and i steps once per full pass over the
                // families. For example, with 10 families and 3 indices, the key numbered 11 gets
                // f = 1 and i = (11 / 10) % 3 = 1. After families × indices keys, the colours
                // start repeating.
                var i = (index / _fam.Length) % _idx.Length;
                var f = index % _fam.Length;
                result = OpenColor.Create(_fam[f], _idx[i]);
                // Caching the result makes every later call with the same key return this same
                // colour.
                _dic.Add(key, result);
                return result;
            }
        }

        #endregion

        #region NestedNavigation
        /// <summary>
        /// This type is responsible for relaying input gestures
        /// back to the <see cref="Grasshopper2.Framework.INestedNavigation"/>.
        /// </summary>
        private sealed class NestedGestureRelay
        {
            // subsequent fields may be null
            public INestedNavigation Target;
            /// <summary>
            /// Mutable holder with no validation: the gesture origin, motion and per-axis deltas
            /// are written and read by the navigation code that owns this relay.
            /// </summary>
            public object State;

            public PointF Anchor;
            public NestedGestureMotion Motion;
            public float Dx;
            public float Dy;

            public DateTime LastTick;
        }

        /// <summary>
        /// This type stores information about the active navigation when a <see cref="INestedNavigation"/> is "entered".
        /// </summary>
        private class NestedNavData
        {
            public NestedNavMode Mode;
            public object State;
            public PointF Origin;

            public readonly NavigationOverlay Overlay;
            public readonly INestedNavigation Target;

            /// <summary>
            /// When no overlay is supplied, one is built from the target's MotionBoundary, so
            /// target must be non-null in that case. Navigation starts in NestedNavMode.None.
            /// </summary>
            public NestedNavData(INestedNavigation target, NavigationOverlay overlay = null)
            {
                Target = target;
                Overlay = overlay ?? new NavigationOverlay(target.MotionBoundary);
                Mode = NestedNavMode.None;
            }
        }

        #endregion

        #region dragging/dropping/inserting

        /// <summary>
        /// Crappy name because this is what Eto.Forms uses, but you can think of it as a "drag event".
        /// It combines many possible inputs from many sources and wraps it up into one type.
        /// Like the Hulk, this data gets mutated when "entering" a new environment using <see cref="DropData.ElvisHasLeftTheBuilding"/>.
        /// </summary>
        private sealed class DropData
        {
            #region constructors

            /// <summary>
            /// Uses the proxy's rendered preview as the drag image and runs ClearCheckerBoard with
            /// a transparent colour over its locked pixels. The using declaration releases the lock
            /// when the method returns. The payload carries exactly one object, the one the proxy
            /// emits.
            /// </summary>
            public static DropData FromObject(ObjectProxy proxy)
            {
                var hqLogo = proxy.Draw();

                if (hqLogo is not null)
                {
                    using BitmapData bitmapData = hqLogo.Lock();
                    bitmapData.ClearCheckerBoard(Colors.Transparent, size: 1);
                }

                return new DropData(DropType.Object, null, hqLogo, [proxy.Emit()]);
            }

            /// <summary>
            /// Only the first object supplies the preview image, so an empty array throws at
            /// objs[0]. All of the objects travel in the payload.
            /// </summary>
            public static DropData FromObject(params IDocumentObject[] objs)
            {
                var hqLogo = ObjectProxy.Draw(objs[0]);

                using BitmapData bitmapData = hqLogo.Lock();
                bitmapData.ClearCheckerBoard(Colors.Transparent, size: 1);

                return new DropData(DropType.Object, null, hqLogo, objs);
            }

            public static DropData FromText(string text)
            {
                return new DropData(DropType.Text, text, null, null);
            }

            /// <summary>
            /// A Bitmap is passed through as-is. Any other Image is redrawn at the same size into a
            /// new 32-bit RGBA bitmap, so the payload always holds a Bitmap.
            /// </summary>
            public static DropData FromImage(Image image)
            {
                if (image is not Bitmap bitmap)
                {
                    bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppRgba);

                    using (var graphic = new Graphics(bitmap))
                    {
                        graphic.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
                    }
                }

                return new DropData(DropType.Image, null, bitmap, null);
            }

            /// <summary>
            /// Classifies a file path by its extension, compared case-insensitively. For example,
            /// "Part.PNG" lowers to ".png" and becomes ImageFile. Any extension not listed becomes
            /// a plain File. The path itself is kept in Text for every case.
            /// </summary>
            public static DropData FromFile(string file)
            {
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".ghz":
                    case ".ghx":
                    case ".gh":
                        return new DropData(DropType.GhzFile, file, null, null);

                    case ".ghdata":
                        return new DropData(DropType.GhData, file, null, null);

                    case ".3dm":
                        return new DropData(DropType.ModelFile, file, null, null);

                    case ".txt":
                        return new DropData(DropType.TxtFile, file, null, null);

                    case ".bmp":
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                        return new DropData(DropType.ImageFile, file, null, null);

                    default:
                        return new DropData(DropType.File, file, null, null);
                }
            }

            /// <summary>
            /// Tutorial and example files are typed by how they were requested, not by their
            /// extension. Their path is stored in Text just as in FromFile.
            /// </summary>
            public static DropData FromTutorial(string file)
            {
                return new DropData(DropType.GhzTutorial, file, null, null);
            }

            public static DropData FromExample(string file)
            {
                return new DropData(DropType.GhzDocumentation, file, null, null);
            }

            /// <summary>
            /// Renders the snippet icon to a 48×48 bitmap and clears its checker pattern. A snippet
            /// without an icon yields a null Image. Snippet has a private setter, so it can only be
            /// assigned here through the object initializer.
            /// </summary>
            public static DropData FromSnippet(Snippet snippet)
            {
                var bitmap = snippet.Icon?.DrawToBitmap(new Size(48, 48), 4, Colors.Transparent);

                if (bitmap != null)
                {
                    using BitmapData bitmapData = bitmap.Lock();
                    bitmapData.ClearCheckerBoard(Colors.Transparent, size: 1);
                }

                return new DropData(DropType.Snippet, null, bitmap, null)
                {
                    Snippet = snippet
                };
            }

            /// <summary>
            /// Private, so every instance comes from one of the factories. Coordinates, insert
            /// parameters and the ElvisHasLeftTheBuilding flag keep their defaults until the drag
            /// handling code assigns them.
            /// </summary>
            private DropData(DropType type, string text, Bitmap image, IDocumentObject[] objects)
            {
                Type = type;
                Text = text;
                Image = image;
                Objects = objects;
            }

            #endregion

            #region public properties

            /// <summary>
            /// Gets the drop type that this <see cref="DropData"/> represents.
            /// </summary>
            public DropType Type { get; }

            /// <summary>
            /// Gets the text that was dropped, or the file path in case <see cref="Type"/> is a file type,
            /// or possibly null.
            /// </summary>
            public string Text { get; }

            /// <summary>
            /// Gets the image that was dropped, or possibly the object preview if <see cref="Type"/> is <see cref="DropType.Object"/>,
            /// or possibly null.
            /// </summary>
            public Bitmap Image { get; }

            /// <summary>
            /// Gets the dropped objects if <see cref="Type"/> is <see cref="DropType.Object"/>, otherwise null.
            /// </summary>
            public IDocumentObject[] Objects { get; }

            /// <summary>
            /// Gets snippets from <see cref="Type"/> is <see cref="DropType.Snippet"/>, otherwise null.
            /// </summary>
            public Snippet Snippet { get; private set; }

            /// <summary>
            /// True if our drag event is no longer associated with the <see cref="Canvas"/>.
            /// </summary>
            public bool ElvisHasLeftTheBuilding { get; set; }

            /// <summary>
            /// Gets the drag location relative to the canvas,
            /// assuming <see cref="ElvisHasLeftTheBuilding"/> is false.
            /// </summary>
            public PointF CanvasCoordinates { get; set; }

            /// <summary>
            /// Gets the drag location relative to the <see cref="Control"/>,
            /// assuming <see cref="ElvisHasLeftTheBuilding"/> is false.
            /// </summary>
            public PointF ControlCoordinates { get; set; }

            public IParameter InsertSource { get; set; }

            public IParameter InsertTarget { get; set; }

            #endregion
        }
        #endregion
        #region rhino model control state

        /// <summary>
        /// Per-drag record created on mouse down from the hovered ray and hit, which stay fixed for
        /// the whole drag. HasUndo limits each drag to one undo attempt. DragMode and DragMotion
        /// are rewritten on every drag event.
        /// </summary>
        private sealed class DragState
        {
            public DragState(DragRay ray, DragHit hit)
            {
                HasUndo = false;
                Ray = ray;
                Hit = hit;
                DragStarted = false;
            }

            public DragRay Ray { get; }
            public DragHit Hit { get; }

            public DraggingMode DragMode { get; set; }
            public Vector3d DragMotion { get; set; }

            public bool DragStarted { get; set; }
            public bool HasUndo { get; set; }
        }

        /// <summary>
        /// Snapshot of the viewport, its id, the cursor's frustum line and the modifier keys at one
        /// moment. The background hint task works from this fixed copy instead of live mouse state.
        /// </summary>
        private readonly struct CursorSample
        {
            public CursorSample(MouseState mouse)
            {
                Viewport = mouse.View.ActiveViewport;
                ViewId = mouse.View.ActiveViewportID;
                ViewRay = mouse.FrustumLine;

                var keys = Keyboard.Modifiers;
                Shift = keys.HasShift();
                // The Control flag follows HasOption on macOS and HasCommand elsewhere.
                // ResolveDragMode later turns this flag into Normal dragging.
                Control = (HostUtils.RunningOnOSX ? keys.HasOption() : keys.HasCommand());
            }

            public RhinoViewport Viewport { get; }
            public Guid ViewId { get; }
            public Line ViewRay { get; }
            public bool Shift { get; }
            public bool Control { get; }
        }

        /// <summary>
        /// Grip object registered with every Rhino document at construction; Shutdown detaches its
        /// display handlers and unregisters it. The hover and hint fields are written by background
        /// ray-cast tasks and read by mouse and display handlers. Each handler first copies a field
        /// into a local.
        /// </summary>
        private sealed class ViewportMouseDragger : GripUserInterfaceObject
        {
            /// <summary>
            /// The _hint fields form the snapshot drawn by DrawHintsPipeline. _hintView limits
            /// drawing to the viewport the cursor sample came from.
            /// </summary>
            private Guid _hintView;
            private Curve[] _hintHintingCurves;
            private Curve[] _hintActiveCurves;
            private Point3d[] _hintSmallPoints;
            private Point3d[] _hintLargePoints;
            private DragPickingMode _hintMode;
            /// <summary>
            /// Belongs to the most recent hint task. It is cancelled, disposed and replaced on
            /// every hover, so older tasks stop publishing results.
            /// </summary>
            private CancellationTokenSource _hintCancellation;
            private volatile DragHit _hoverHit;
            private DragRay _hoverRay;
            /// <summary>
            /// Records whether DrawHintsPipeline is currently subscribed, so the handler is not
            /// added twice.
            /// </summary>
            private bool _hintDrawHandlerAttached;

            /// <summary>
            /// The grip starts at the world origin. IsMouseOver moves it to the hovered point
            /// before any drag can begin.
            /// </summary>
            public ViewportMouseDragger(Grasshopper2.UI.Canvas.Canvas canvas) : base(Point3d.Origin)
            {
                Canvas = canvas;
                PickMode = DragPickingMode.Default;
                DragMode = DraggingMode.Default;
                RegisterForAllDocuments();
            }

            private Grasshopper2.UI.Canvas.Canvas Canvas { get; }

            public DraggingMode DragMode { get; set; }
            public DragPickingMode PickMode { get; set; }

            /// <summary>
            /// An explicit PickMode wins. Default becomes OneObject with Shift and SubObject
            /// without it. The control flag is not consulted, so AllObjects is only reached by
            /// setting PickMode explicitly.
            /// </summary>
            public DragPickingMode ResolvePickMode(bool shift, bool control)
            {
                var mode = PickMode;
                if (mode == DragPickingMode.Default) mode = shift ? DragPickingMode.OneObject : DragPickingMode.SubObject;
                return mode;
            }

            private DragState State { get; set; }

            /// <summary>
            /// Passing a null sample makes ResolveDragHints clear the hint geometry, pick mode and
            /// hover at once, on this thread; CancellationToken.None can never be cancelled. Both
            /// draw handlers are then detached and the grip is unregistered.
            /// </summary>
            public void Shutdown()
            {
                ResolveDragHints(null, CancellationToken.None);
                DisplayPipeline.PostDrawObjects -= DrawMotionPipeline;
                if (_hintDrawHandlerAttached)
                {
                    _hintDrawHandlerAttached = false;
                    DisplayPipeline.PostDrawObjects -= DrawHintsPipeline;
                }
                Unregister();
            }

            /// <summary>
            /// A drag state that survives with the left button up is ended here. Hovering is
            /// disabled while the canvas has no document or Rhino is inside a get.
            /// </summary>
            protected override bool IsMouseOver(MouseState mouse)
            {
                if (State is not null && mouse.Button != MouseButton.Left)
                {
                    // forgive me, I am a sinner. iow, this is what I have observed
                    EndDragState();
                }

                if (Canvas.Document is null || RhinoGet.InGet(RhinoDoc.ActiveDoc))
                {
                    ClearHover();
                    return false;
                }

                var sample = new CursorSample(mouse);
                
                // This starts a new asynchronous ray cast, so the _hoverHit read below comes from
                // an earlier task that already finished, not from this sample.
                OnMouseMoveHinting(sample);

                var hit = _hoverHit;
                if (hit is null)
                {
                    return false;
                }

                // The grip moves to the hit point on the shape, so the base class starts any drag
                // from there.
                GripLocation = hit.PointOnShape;
                return true;
            }

            /// <summary>
            /// A drag can only start from the hit and ray published by the last hint task. With no
            /// hover, the press is ignored.
            /// </summary>
            protected override void OnMouseDown(MouseState mouse)
            {
                if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
                {
                    return;
                }

                var hit = _hoverHit;
                var ray = _hoverRay;
                if (hit is null || ray is null)
                {
                    return;
                }

                State = new DragState(ray, hit);
                // Removing the handler before adding it keeps DrawMotionPipeline from being
                // subscribed twice.
                DisplayPipeline.PostDrawObjects -= DrawMotionPipeline;
                DisplayPipeline.PostDrawObjects += DrawMotionPipeline;
                // Cancels any pending hint task and clears hint geometry, so hint drawing stops
                // for the length of the drag. The hint handler may stay attached, but with null
                // arrays it draws nothing.
                HideHints();
                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();

                base.OnMouseDown(mouse);
            }

            /// <summary>
            /// Each drag event records undo once, re-reads the modifiers and recomputes the motion
            /// from the hit point fixed at mouse down. The transforms then start from the tree
            /// stored in the hit, so each call applies the whole displacement since the drag began.
            /// </summary>
            protected override void OnDrag(Point3d newLocation, MouseState mouse)
            {
                var state = State;
                if (state is null)
                {
                    return;
                }

                EnsureUndo(state);

                var sample = new CursorSample(mouse);

                // Passing Default means the mode always comes from the modifiers, so the user can
                // switch between Normal, Ortho and Planar during a drag.
                state.DragMode = ResolveDragMode(sample.Shift, sample.Control, DraggingMode.Default);
                state.DragMotion = CreateDragMotion(sample.ViewRay, state.DragMode);

                var changed = false;

                // The pick mode was fixed when the hover ray was created. Any mode not listed here
                // leaves changed false, so nothing is expired.
                switch (state.Ray.PickMode)
                {
                    case DragPickingMode.SubObject:
                        changed = DragSubObject(state);
                        break;
                    case DragPickingMode.OneObject:
                        changed = DragOneObject(state);
                        break;
                    case DragPickingMode.AllObjects:
                        changed = DragAllObjects(state);
                        break;
                }

                if (changed)
                {
                    // Only a changed document object is handed to its document's solution through
                    // DelayedExpire. An object whose Document is null is skipped by the
                    // null-conditional.
                    if (state.Hit.Object is IDocumentObject docObject)
                    {
                        var document = docObject.Document;
                        document?.Solution.DelayedExpire(docObject);
                    }
                }

                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();

                base.OnDrag(newLocation, mouse);
            }

            /// <summary>
            /// After the drag ends, hinting restarts at the release position, so hover hints come
            /// back without another mouse move.
            /// </summary>
            protected override void OnMouseUp(MouseState mouse)
            {
                EndDragState();
                OnMouseMoveHinting(new CursorSample(mouse));
                base.OnMouseUp(mouse);
            }

            /// <summary>
            /// Dropping the state and the motion handler, then redrawing, removes the feedback
            /// lines. A missing active document skips only the redraw.
            /// </summary>
            private void EndDragState()
            {
                State = null;
                DisplayPipeline.PostDrawObjects -= DrawMotionPipeline;
                var doc = RhinoDoc.ActiveDoc;
                doc?.RedrawAndReturnImmediately();
            }

            /// <summary>
            /// Left empty: all drawing happens in the PostDrawObjects handlers attached to
            /// DisplayPipeline.
            /// </summary>
            protected override void OnDraw(DrawEventArgs args)
            {
            }

            private void ClearHover()
            {
                _hoverHit = null;
                _hoverRay = null;
            }

            private void ClearHintGeometry()
            {
                _hintHintingCurves = null;
                _hintActiveCurves = null;
                _hintSmallPoints = null;
                _hintLargePoints = null;
            }

            /// <summary>
            /// Uses the same cancel, dispose and null sequence as OnMouseMoveHinting, so no pending
            /// task can publish hints after this call.
            /// </summary>
            private void HideHints()
            {
                if (_hintCancellation != null)
                {
                    _hintCancellation.Cancel();
                    _hintCancellation.Dispose();
                    _hintCancellation = null;
                }
                ClearHintGeometry();
            }

            /// <summary>
            /// Every call cancels the previous task's token source before anything else, so only
            /// the newest sample can publish hover and hint data. While Rhino is inside a get, all
            /// hint and hover state is reset here and no task is started.
            /// </summary>
            private void OnMouseMoveHinting(CursorSample sample)
            {
                if (_hintCancellation != null)
                {
                    _hintCancellation.Cancel();
                    _hintCancellation.Dispose();
                    _hintCancellation = null;
                }

                if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
                {
                    _hintMode = DragPickingMode.Default;
                    _hintView = default;
                    ClearHintGeometry();
                    ClearHover();
                    return;
                }

                _hintCancellation = new CancellationTokenSource();
                var token = _hintCancellation.Token;
                // The ray cast runs on the thread pool, so mouse handling does not wait for
                // ShootRay.
                Task.Run(() => ResolveDragHints(sample, token));
            }

            /// <summary>
            /// Runs on a pool thread for hover samples, or inline with a null sample from Shutdown.
            /// Cancellation is checked both before and after ShootRay, so a task superseded during
            /// the cast writes nothing.
            /// </summary>
            private void ResolveDragHints(CursorSample? maybeSample, CancellationToken token)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var document = Canvas.Document;
                if (document is null || maybeSample is null)
                {
                    ClearHintGeometry();
                    _hintMode = DragPickingMode.Default;
                    ClearHover();
                    return;
                }

                var sample = maybeSample.Value;
                var pickMode = ResolvePickMode(sample.Shift, sample.Control);

                var ray = new DragRay(sample.Viewport, sample.ViewRay, pickMode);
                // The token is passed into the cast so a superseded search can stop early. The hit
                // comes back through the out parameter.
                var shot = document.Objects.ShootRay(ray, token, out var hit);
                
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // On a miss, hover is cleared every time. Hint geometry is cleared, the hint
                // handler detached and a redraw requested only if something was showing, which
                // avoids a redraw for every empty move.
                if (!shot || hit is null)
                {
                    ClearHover();

                    if (_hintHintingCurves != null || _hintActiveCurves != null || _hintSmallPoints != null || _hintLargePoints != null)
                    {
                        ClearHintGeometry();
                        _hintMode = DragPickingMode.Default;

                        if (_hintDrawHandlerAttached)
                        {
                            _hintDrawHandlerAttached = false;
                            DisplayPipeline.PostDrawObjects -= DrawHintsPipeline;
                        }

                        // The redraw is sent to the UI thread with Eto's Invoke, because this code
                        // runs on a pool thread.
                        Application.Instance.Invoke(() => RedrawAllViews(sample.ViewId));
                    }

                    return;
                }

                // Publishes the hit and its geometry field by field without a lock. The draw
                // handler copies each array reference to a local before using it.
                _hoverHit = hit;
                _hoverRay = ray;
                _hintView = sample.ViewId;
                _hintSmallPoints = hit.SmallPoints;
                _hintLargePoints = hit.LargePoints;
                _hintHintingCurves = hit.HintingCurves;
                _hintActiveCurves = hit.ActiveCurves;
                _hintMode = ray.PickMode;

                if (!_hintDrawHandlerAttached)
                {
                    _hintDrawHandlerAttached = true;
                    DisplayPipeline.PostDrawObjects += DrawHintsPipeline;
                }

                Application.Instance.Invoke(() => RedrawAllViews(sample.ViewId));
            }

            /// <summary>
            /// The view id argument is ignored. The whole active document is redrawn.
            /// </summary>
            private static void RedrawAllViews(Guid _)
            {
                RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
            }

            /// <summary>
            /// Draws the published hints only in the viewport they were computed for, and only when
            /// Rhino is not inside a get. The colour shows the pick mode: orange for SubObject,
            /// lime for AllObjects and pink for any other mode. Depth testing is switched off so
            /// hints show through geometry, and the two pushes are undone by the matching pops at
            /// the end.
            /// </summary>
            private void DrawHintsPipeline(object sender, DrawEventArgs e)
            {
                if (e.Viewport.Id != _hintView)
                {
                    return;
                }

                if (RhinoGet.InGet(e.RhinoDoc))
                {
                    return;
                }

                var colour = OpenColor.Pink7.ToGdi();

                if (_hintMode == DragPickingMode.SubObject)
                {
                    colour = OpenColor.Orange7.ToGdi();
                }
                else if (_hintMode == DragPickingMode.AllObjects)
                {
                    colour = OpenColor.Lime7.ToGdi();
                }

                e.Display.PushDepthTesting(false);
                e.Display.PushDepthWriting(true);

                // Each field is read once, because a background task may replace it while this
                // handler runs.
                var small = _hintSmallPoints;
                if (!small.IsNullOrEmpty())
                {
                    foreach (var pt in small)
                    {
                        // Small points are drawn at size 3 and large points at size 5.
                        e.Display.DrawPoint(pt, PointStyle.RoundSimple, colour, colour, 3f, 0f, 0f, 0f, true, true);
                    }
                }

                var large = _hintLargePoints;
                if (!large.IsNullOrEmpty())
                {
                    foreach (var pt in large)
                    {
                        e.Display.DrawPoint(pt, PointStyle.RoundSimple, colour, colour, 5f, 0f, 0f, 0f, true, true);
                    }
                }

                var active = _hintActiveCurves;
                if (!active.IsNullOrEmpty())
                {
                    foreach (var crv in active)
                    {
                        // Active curves are solid at thickness 4. Hinting curves below use a dash
                        // pattern of 5 on and 10 off, measured in screen units rather than world
                        // units because PatternLengthInWorldUnits is false.
                        e.Display.DrawCurve(crv, colour, 4);
                    }
                }

                var hinting = _hintHintingCurves;
                if (!hinting.IsNullOrEmpty())
                {
                    var pen = new DisplayPen
                    {
                        Color = colour,
                        Thickness = 2f,
                    };
                    pen.SetPattern(new[] { 5f, 10f });
                    pen.PatternLengthInWorldUnits = false;

                    foreach (var crv in hinting)
                    {
                        e.Display.DrawCurve(crv, pen);
                    }
                }

                e.Display.PopDepthTesting();
                e.Display.PopDepthWriting();
            }

            /// <summary>
            /// Runs on the first drag event, before any data change is applied. HasUndo is set
            /// before the type check, so a hit on a non-parameter does not retry on later events.
            /// </summary>
            private void EnsureUndo(DragState state)
            {
                if (state.HasUndo)
                {
                    return;
                }

                state.HasUndo = true;

                if (state.Hit.Object is IParameter param)
                {
                    // The noun follows the pick mode: "Shape Fragment" for SubObject, "Shapes" for
                    // AllObjects, and "Shape" for anything else.
                    var message = new VerbNoun("Drag", "Shape");

                    switch (state.Ray.PickMode)
                    {
                        case DragPickingMode.SubObject:
                            message = new VerbNoun("Drag", "Shape Fragment");
                            break;

                        case DragPickingMode.AllObjects:
                            message = new VerbNoun("Drag", "Shapes");
                            break;
                    }

                    param.AddUndoRecord(message, new Grasshopper2.Undo.Actions.PersistentDataAction(param, Guid.Empty));
                }
            }

            /// <summary>
            /// A non-Default mode passes through unchanged. Otherwise Control beats Shift: Control
            /// gives Normal, Shift gives Ortho, and neither gives Planar.
            /// </summary>
            private DraggingMode ResolveDragMode(bool shift, bool control, DraggingMode mode)
            {
                if (mode == DraggingMode.Default)
                {
                    if (control)
                    {
                        return DraggingMode.Normal;
                    }
                    
                    if (shift)
                    {
                        return DraggingMode.Ortho;
                    }

                    return DraggingMode.Planar;
                }

                return mode;
            }

            /// <summary>
            /// The hit object moves its own shape and reports whether anything changed.
            /// </summary>
            private bool DragSubObject(DragState state)
            {
                return state.Hit.Object.DragShape(state.DragMotion, state.Hit);
            }

            /// <summary>
            /// A hit that carries a Tag is dragged like a sub-object. Otherwise, for a parameter,
            /// only the single value at the hit's site is translated and written back. Any other
            /// object is left alone and reports no change.
            /// </summary>
            private bool DragOneObject(DragState state)
            {
                if (state.Hit.Tag is not null)
                {
                    return DragSubObject(state);
                }

                if (state.Hit.Object is IParameter param)
                {
                    var item = param.PersistentDataWeak;
                    var pear = state.Hit.Tree.Pears[state.Hit.Site];

                    // The boolean result is not checked. A null output leaves the persistent data
                    // as it was, but the method still reports a change.
                    TypeAssistantServer.Transform(pear, Transform.Translation(state.DragMotion), out pear);

                    if (pear is not null)
                    {
                        item = item.WithSite(state.Hit.Site, pear);
                    }

                    param.PersistentDataWeak = item;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Translates every non-null value in every twig of the hit's tree and rebuilds the
            /// tree with the original paths. A value that fails to transform keeps its old value,
            /// and any parameter hit reports a change.
            /// </summary>
            private bool DragAllObjects(DragState state)
            {
                if (state.Hit.Object is IParameter param)
                {
                    var transform = Transform.Translation(state.DragMotion);
                    var item = state.Hit.Tree;
                    var items = item.AllTwigs.ToArrayUnsafe();

                    for (var i = 0; i < items.Length; i++)
                    {
                        var pears = items[i].ToPearArray(ToArrayMethod.Always);

                        for (var j = 0; j < pears.Length; j++)
                        {
                            var pear = pears[j];
                            if (pear is not null)
                            {
                                if (TypeAssistantServer.Transform(pear, transform, out pear))
                                {
                                    pears[j] = pear;
                                }
                            }
                        }

                        items[i] = Garden.ITwigFromPears(pears);
                    }

                    item = Garden.ITreeFromITwigs(item.Paths, items);
                    param.PersistentDataWeak = item;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Subscribed only between mouse down and the end of the drag. It draws the motion
            /// feedback for the current drag mode on top of the scene.
            /// </summary>
            private void DrawMotionPipeline(object sender, DrawEventArgs e)
            {
                var state = State;
                if (state is null)
                {
                    return;
                }

                e.Display.PushDepthTesting(false);
                e.Display.PushDepthWriting(true);

                switch (state.DragMode)
                {
                    case DraggingMode.Planar:
                        DrawPlanarHint(e.Display, state);
                        break;
                    case DraggingMode.Ortho:
                        DrawOrthoHint(e.Display, state);
                        break;
                    case DraggingMode.Normal:
                        DrawNormalHint(e.Display, state);
                        break;
                }

                e.Display.PopDepthTesting();
                e.Display.PopDepthWriting();
            }

            /// <summary>
            /// Draws one line from the hit point along the motion vector; a Line built from a point
            /// and a vector ends at point plus vector. A tiny motion draws nothing.
            /// </summary>
            private void DrawOrthoHint(DisplayPipeline display, DragState state)
            {
                var fromPt = state.Hit.PointOnShape;
                var motion = state.DragMotion;

                if (!motion.IsTiny())
                {
                    DrawLine(display, new Line(fromPt, motion), FeedbackGdi);
                }
            }

            /// <summary>
            /// Drawn the same way as the Ortho hint. Here the motion runs along the
            /// construction-plane normal.
            /// </summary>
            private void DrawNormalHint(DisplayPipeline display, DragState state)
            {
                var fromPt = state.Hit.PointOnShape;
                var motion = state.DragMotion;

                if (!motion.IsTiny())
                {
                    DrawLine(display, new Line(fromPt, motion), FeedbackGdi);
                }
            }

            /// <summary>
            /// Projects the start and end onto the construction plane and draws an L-shaped path:
            /// first along the plane's x direction, then along y. For example, plane parameters
            /// (0,0) to (3,4) draw (0,0)→(3,0), then (3,0)→(3,4).
            /// </summary>
            private void DrawPlanarHint(DisplayPipeline display, DragState state)
            {
                var fromPt = state.Hit.PointOnShape;
                var motion = state.DragMotion;
                var plane = state.Ray.CPlane;

                plane.ClosestParameter(fromPt, out var parameter1x, out var parameter1y);
                plane.ClosestParameter(fromPt + motion, out var parameter2x, out var parameter2y);

                DrawLine(display, new Line(plane.PointAt(parameter1x, parameter1y), plane.PointAt(parameter2x, parameter1y)), FeedbackGdi);
                DrawLine(display, new Line(plane.PointAt(parameter2x, parameter1y), plane.PointAt(parameter2x, parameter2y)), FeedbackGdi);
            }

            /// <summary>
            /// Teal colour shared by all motion feedback lines.
            /// </summary>
            private readonly System.Drawing.Color FeedbackGdi = OpenColor.Teal7.ToGdi();

            /// <summary>
            /// Draws the segment solid, plus a dashed guide along its infinite extension inside the
            /// visible part of the view. Line parameters run from 0 at From to 1 at To. Slots 1 to
            /// 4 of ts receive the parameters where the line crosses the bottom, top, left and
            /// right frustum planes.
            /// </summary>
            private void DrawLine(DisplayPipeline display, Line line, System.Drawing.Color colour)
            {
                display.Viewport.GetFrustumBottomPlane(out var bottom);
                display.Viewport.GetFrustumTopPlane(out var top);
                display.Viewport.GetFrustumLeftPlane(out var left);
                display.Viewport.GetFrustumRightPlane(out var right);

                // Need to intersect the line with frustum planes.
                // We don't have to intersect the near plane because it will be behind us for either direction of the line.

                var ts = new double[6];
                IntersectFrustumPlane(bottom, 1, ref ts, ref line, display);
                IntersectFrustumPlane(top, 2, ref ts, ref line, display);
                IntersectFrustumPlane(left, 3, ref ts, ref line, display);
                IntersectFrustumPlane(right, 4, ref ts, ref line, display);

                // Sort intersections into order.
                Array.Sort(ts, 1, 4);

                // Extend the outermost intersections by 1000 as known extents of the line.
                ts[0] = ts[1] - 1000;
                // After sorting, the outer slots are padded 1000 beyond the extreme crossings,
                // giving five intervals. For example, crossings -2, 0.5, 3 and 10000 give
                // [-1002,-2], [-2,0.5], [0.5,3], [3,10000] and [10000,11000]. The midpoint of each
                // interval is tested for visibility, in order of increasing t.
                ts[5] = ts[4] + 1000;

                // Determine which segments of the line are visible.
                for (int i = 0; i < 5; i++)
                {
                    if (TryGetVisibleSegment(i, out Line segment, ref ts, line, display))
                    {
                        DrawDash(display, segment.From, segment.To, colour);
                        // Only the first visible interval is drawn as the dashed guide.
                        break; // no need to test other segments
                    }
                }

                // The real segment is drawn after the dashed guide.
                DrawSolid(display, line.From, line.To, colour);
            }

            /// <summary>
            /// Segments shorter than 0.0001 are skipped. The dash pattern is in screen units, as
            /// for the hint curves.
            /// </summary>
            private void DrawDash(DisplayPipeline display, Point3d a, Point3d b, System.Drawing.Color colour)
            {
                if (a.DistanceTo(b) < 0.0001)
                {
                    return;
                }
                
                var pen = new DisplayPen
                {
                    Color = colour,
                    Thickness = 2f
                };
                pen.SetPattern(new[] { 5f, 10f });
                pen.PatternLengthInWorldUnits = false;
                display.DrawCurve(new LineCurve(a, b), pen);
            }

            private void DrawSolid(DisplayPipeline display, Point3d a, Point3d b, System.Drawing.Color colour)
            {
                if (a.DistanceTo(b) < 0.0001)
                {
                    return;
                }
                
                var pen = new DisplayPen
                {
                    Color = colour,
                    Thickness = 2f
                };
                display.DrawCurve(new LineCurve(a, b), pen);
            }

            /// <summary>
            /// Reads State, so it is only valid during a drag; OnDrag calls it after its null
            /// check. For Default, Planar and Ortho, the cursor ray is intersected with the
            /// construction plane moved to the hit's PointOnRay. The motion is the offset from that
            /// point, and a ray parallel to the plane yields zero.
            /// </summary>
            private Vector3d CreateDragMotion(Line ray, DraggingMode mode)
            {
                switch (mode)
                {
                    case DraggingMode.Default:
                    case DraggingMode.Planar:
                    case DraggingMode.Ortho:
                    {
                        var plane = State.Ray.CPlane;

                        plane.Origin = State.Hit.PointOnRay;

                        if (!Intersection.LinePlane(ray, plane, out var rayParameter))
                        {
                            return Vector3d.Zero;
                        }

                        var dragPoint = ray.PointAt(rayParameter);

                        if (mode == DraggingMode.Ortho)
                        {
                            // The drag point's plane coordinates are relative to the moved origin,
                            // so Atan2 gives its angle around the hit point. That angle is rounded
                            // to the nearest multiple of OrthoAngle while the distance is kept;
                            // with step s, an angle of 0.8s snaps to s.
                            plane.ClosestParameter(dragPoint, out var px, out var py);
                            var angle = Math.Atan2(py, px);
                            var o = plane.Origin;
                            var distance = o.DistanceTo(dragPoint);
                            var ortho = ModelAidSettings.OrthoAngle;

                            angle = Math.Round(angle / ortho) * ortho;
                            dragPoint = plane.PointAt(distance * Math.Cos(angle), distance * Math.Sin(angle));
                        }

                        return dragPoint - plane.Origin;
                    }

                    case DraggingMode.Normal:
                    {
                        // A line from the hit point along the plane normal is compared with the
                        // cursor ray as infinite lines, since the finite-segments flag is false.
                        // The motion is the offset along the normal to the closest point, and
                        // parallel lines yield zero.
                        var point = State.Hit.PointOnShape;
                        var plane = State.Ray.CPlane;
                        var normal = new Line(point, plane.Normal);

                        if (!Intersection.LineLine(ray, normal, out _, out var normalParameter, 0d, false))
                        {
                            return Vector3d.Zero;
                        }
                        return normal.PointAt(normalParameter) - normal.From;
                    }

                    default:
                    {
                        return Vector3d.Zero;
                    }
                }
            }

            #region frustum clipping

            /// <summary>
            /// Writes the crossing parameter into slot i of ts. A line parallel to the plane stores
            /// 10000, so that slot sorts to the far end.
            /// </summary>
            internal static void IntersectFrustumPlane(Plane p, int i, ref double[] ts, ref Line line, DisplayPipeline display)
            {
                if (Intersection.LinePlane(line, p, out var t))
                {
                    ts[i] = t;
                }
                else
                {
                    ts[i] = 10000;
                }
            }

            /// <summary>
            /// An interval counts as visible when its midpoint is visible in the viewport. The
            /// segment then spans the whole interval.
            /// </summary>
            internal static bool TryGetVisibleSegment(int i, out Line segment, ref double[] ts, Line line, DisplayPipeline display)
            {
                var t = 0.5 * ts[i] + 0.5 * ts[i + 1];
                var p = line.PointAt(t);

                if (display.Viewport.IsVisible(p))
                {
                    segment = new Line(line.PointAt(ts[i]), line.PointAt(ts[i + 1]));
                    return true;
                }

                segment = default;
                return false;
            }
            #endregion
        }
        #endregion
    }
}
