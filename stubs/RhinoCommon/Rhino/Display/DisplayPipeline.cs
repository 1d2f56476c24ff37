// Stand-in for the host SDK: Rhino.Display.DisplayPipeline, the drawing surface of a viewport. There is
// no screen: drawing calls draw nothing; model transforms, depth settings and projections are pushed
// and popped, and text measures as an empty rectangle.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
  /// <summary>
  /// Pushes save the current model transform, depth flag or projection marker, and each pop
  /// restores the last saved value, skipping the pop when nothing was pushed.
  /// </summary>
  public class DisplayPipeline
  {
    readonly Stack<bool> m_projections = new Stack<bool>();
    readonly Stack<Transform> m_model_transforms = new Stack<Transform>();
    readonly Stack<bool> m_depth_writing = new Stack<bool>();
    readonly Stack<bool> m_depth_testing = new Stack<bool>();

    internal DisplayPipeline(RhinoViewport viewport)
    {
      Viewport = viewport;
    }

    public RhinoViewport Viewport { get; }

    /// <summary>Raised for every view redraw, as the conduits' members are (DisplayConduit.DrawAll).</summary>
    public static event System.EventHandler<CalculateBoundingBoxEventArgs> CalculateBoundingBox;
    public static event System.EventHandler<CalculateBoundingBoxEventArgs> CalculateBoundingBoxZoomExtents;
    public static event System.EventHandler<DrawEventArgs> PreDrawObjects;
    public static event System.EventHandler<DrawEventArgs> PostDrawObjects;
    /// <summary>A viewport's display mode never changes in this stand-in, so this is not raised.</summary>
    public static event System.EventHandler<DisplayModeChangedEventArgs> DisplayModeChanged;

    internal static void OnCalculateBoundingBox(CalculateBoundingBoxEventArgs e) => CalculateBoundingBox?.Invoke(e.Display, e);
    internal static void OnCalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs e) => CalculateBoundingBoxZoomExtents?.Invoke(e.Display, e);
    internal static void OnPreDrawObjects(DrawEventArgs e) => PreDrawObjects?.Invoke(e.Display, e);
    internal static void OnPostDrawObjects(DrawEventArgs e) => PostDrawObjects?.Invoke(e.Display, e);

    /// <summary>No dynamic (mouse-driven) redraws happen here.</summary>
    public bool IsDynamicDisplay => false;

    /// <summary>No native pipeline stands behind this one: always IntPtr.Zero.</summary>
    internal System.IntPtr NonConstPointer() => System.IntPtr.Zero;
    /// <summary>
    /// Fixed at 1 here, whereas RhinoCommon reports the DPI scale of the screen being drawn to.
    /// </summary>
    public float DpiScale => 1.0f;
    /// <summary>
    /// A fresh attributes object for each pipeline, not the attributes of the viewport's display
    /// mode as in RhinoCommon.
    /// </summary>
    public DisplayPipelineAttributes DisplayPipelineAttributes { get; } = new DisplayPipelineAttributes();
    public ZBiasMode ZBiasMode { get; set; }
    public DepthMode DepthMode { get; set; }
    public Transform ModelTransform { get; private set; } = Transform.Identity;

    public void PushModelTransform(Transform xform)
    {
      m_model_transforms.Push(ModelTransform);
      ModelTransform = ModelTransform * xform;
    }

    public void PopModelTransform()
    {
      if (m_model_transforms.Count > 0)
        ModelTransform = m_model_transforms.Pop();
    }

    bool DepthWriting = true;
    bool DepthTesting = true;
    public void EnableDepthWriting(bool enable) => DepthWriting = enable;
    public void PushDepthWriting(bool enable) { m_depth_writing.Push(DepthWriting); DepthWriting = enable; }
    public void PopDepthWriting() { if (m_depth_writing.Count > 0) DepthWriting = m_depth_writing.Pop(); }
    public void PushDepthTesting(bool enable) { m_depth_testing.Push(DepthTesting); DepthTesting = enable; }
    public void PopDepthTesting() { if (m_depth_testing.Count > 0) DepthTesting = m_depth_testing.Pop(); }

    /// <summary>
    /// Only records that a 2D projection was pushed, whereas RhinoCommon switches drawing to screen
    /// coordinates.
    /// </summary>
    public void Push2dProjection() => m_projections.Push(true);
    public void PopProjection()
    {
      if (m_projections.Count > 0)
        m_projections.Pop();
    }

    /// <summary>
    /// Every Draw method below has an empty body, whereas RhinoCommon draws into the viewport, so
    /// nothing here checks or uses its arguments.
    /// </summary>
    public void DrawLine(Line line, Color color) { }
    public void DrawLine(Line line, Color color, int thickness) { }
    public void DrawLinesNoClip(IEnumerable<Line> lines, Color color, int thickness) { }
    public void DrawText(TextEntity text, Color color) { }
    public void DrawAnnotation(GeometryBase annotation, Color color) { }
    public void DrawLine(Point3d from, Point3d to, Color color) { }
    public void DrawLine(Point3d from, Point3d to, Color color, int thickness) { }
    public void DrawLine(Line line, DisplayPen pen) { }
    public void DrawLineNoClip(Point3d from, Point3d to, Color color, int thickness) { }
    public void DrawLines(IEnumerable<Line> lines, Color color) { }
    public void DrawLines(IEnumerable<Line> lines, Color color, int thickness) { }
    public void DrawLines(IEnumerable<Line> lines, DisplayPen pen) { }
    public void DrawPolyline(IEnumerable<Point3d> polyline, Color color) { }
    public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) { }
    public void DrawPolygon(IEnumerable<Point3d> points, Color color, bool filled) { }
    public void DrawArrow(Line line, Color color) { }
    public void DrawArrow(Line line, Color color, double screenSize, double relativeSize) { }
    public void DrawArrowHead(Point3d tip, Vector3d direction, Color color, double screenSize, double worldSize) { }
    public void DrawDirectionArrow(Point3d location, Vector3d direction, Color color) { }
    public void DrawCircle(Circle circle, Color color) { }
    public void DrawSphere(Sphere sphere, Color color) { }
    public void DrawCircle(Circle circle, Color color, int thickness) { }
    public void DrawArc(Arc arc, Color color) { }
    public void DrawArc(Arc arc, Color color, int thickness) { }
    public void DrawCurve(Curve curve, Color color) { }
    public void DrawCurve(Curve curve, Color color, int thickness) { }
    public void DrawCurve(Curve curve, DisplayPen pen) { }
    public void DrawPoint(Point3d point) { }
    public void DrawPoint(Point3d point, Color color) { }
    public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) { }
    public void DrawPoint(Point3d point, PointStyle style, Color strokeColor, Color fillColor, float radius, float strokeWidth, float secondarySize, float rotationRadians, bool diameterIsInPixels, bool autoScaleForDpi) { }

    public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, int radius, Color color) { }
    public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, Color strokeColor, Color fillColor, float radius, float strokeWidth, float secondarySize, float rotationRadians, bool diameterIsInPixels, bool autoScaleForDpi) { }
    public void DrawPoints(DisplayPointSet points) { }
    public void DrawPoints(DisplayPointSet points, DisplayPointAttributes fallbackAttributes, DisplayPointAttributes overrideAttributes) { }
    public void DrawDot(Point3d worldPosition, string text) { }
    public void DrawDot(Point3d worldPosition, string text, Color dotColor, Color textColor) { }
    public void DrawDot(TextDot dot, Color fillColor, Color textColor, Color borderColor) { }
    public void DrawBox(BoundingBox box, Color color) { }
    public void DrawBox(BoundingBox box, Color color, int thickness) { }
    public void DrawBoxCorners(BoundingBox box, Color color) { }
    public void DrawBoxCorners(BoundingBox box, Color color, double size) { }
    public void DrawBoxCorners(BoundingBox box, Color color, double size, int thickness) { }
    public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
    public void DrawMeshWires(Mesh mesh, Color color) { }
    public void DrawMeshFalseColors(Mesh mesh) { }
    public void DrawZebraPreview(Mesh mesh, Color color) { }
    public void DrawZebraPreview(Brep brep, Color color) { }
    public void DrawPointCloud(PointCloud cloud, int size) { }
    public void DrawHatch(Hatch hatch, Color hatchColor, Color boundaryColor) { }
    public void DrawLight(Light light, Color wireframeColor) { }

    /// <summary>A material of <paramref name="diffuse"/> for shaded drawing (front and back).</summary>
    public DisplayMaterial SetupDisplayMaterial(Color diffuse) => new DisplayMaterial(diffuse);
    public void DrawEmapPreview(Mesh mesh, Color color, Rhino.ApplicationSettings.EmapAnalysisSettingsState emapState) { }
    public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
    public void DrawBrepWires(Brep brep, Color color) { }
    public void DrawSubDShaded(SubD subd, DisplayMaterial material) { }
    public void DrawSubDWires(SubD subd, Color color, float thickness) { }
    public void DrawSurface(Surface surface, Color wireColor, int wireDensity) { }
    public void Draw3dText(Text3d text, Color color) { }
    public void Draw2dLine(PointF from, PointF to, Color color, float thickness) { }
    public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor) { }
    public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified) { }
    public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) { }
    public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height, string fontface) { }
    public void DrawBitmap(DisplayBitmap bitmap, int left, int top) { }

    /// <summary>No font engine here: text measures as an empty rectangle at the point.</summary>
    public Rectangle Measure2dText(string text, Point2d definitionPoint, bool middleJustified, double rotationRadians, int height, string fontFace) =>
      new Rectangle((int)definitionPoint.X, (int)definitionPoint.Y, 0, 0);
  }
}
