/*
 * Stores oriented rectangles as parameter data, picks them in Rhino, previews them as curves and
 * lets them be edited in the viewport by dragging. Each rectangle has nine grips: four corners,
 * four edge midpoints and a rotation arm that runs from the centre out past the middle of edge 1.
 * HitShape calls Probe to find the nearest rectangle and the grip under the ray, and puts that
 * grip in the hit's Tag. DragShape reads the Tag to resize, rotate or move the rectangle and
 * writes the result back into PersistentData. Rotation keeps a running angle in two fields across
 * the DragShape calls of one hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2.Display;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-74C1-4D72-A0B1-5676775BA6B4")]
  [Author("PatK")]
  public class RectangleParameter : BakeAwareParameter<Rectangle3d>, IDragAware
  {
    const double TwoPi = 2.0 * Math.PI;
    /// <summary>
    /// Distance of the rotation grip from the centre, as a multiple of the centre-to-edge-1
    /// distance; 1.5 places it outside the rectangle.
    /// </summary>
    const double RotateReach = 1.5;

    #region Handles

    /// <summary>
    /// Kind of grip; Index picks the corner or edge (0 to 3) and is 0 for the single Rotate grip.
    /// </summary>
    enum RectPart { Corner, Edge, Rotate }
    readonly struct RectHandle
    {
      public readonly RectPart Part;
      public readonly int Index;

      public RectHandle( RectPart part, int index )
      {
        Part = part;
        Index = index;
      }
    }

    /// <summary>
    /// Fixed grip order shared by Probe and DrawHandles: indices 0-3 are corners, 4-7 are edge
    /// midpoints and 8 is the rotation arm.
    /// </summary>
    static readonly RectHandle[] AllHandles = BuildHandles();

    static RectHandle[] BuildHandles()
    {
      var handles = new RectHandle[9];
      for( int i = 0; i < 4; i++ )
        handles[i] = new RectHandle( RectPart.Corner, i );
      for( int i = 0; i < 4; i++ )
        handles[4 + i] = new RectHandle( RectPart.Edge, i );
      handles[8] = new RectHandle( RectPart.Rotate, 0 );
      return handles;
    }
    /// <summary>
    /// Midpoint of the edge from Corner(edge) to the next corner, wrapping 3 back to 0. With
    /// corners (0,0), (4,0), (4,2), (0,2), edge 1 gives (4,1).
    /// </summary>
    static Point3d EdgeMid( Rectangle3d rect, int edge )
    {
      return rect.Corner( edge ) + (0.5 * (rect.Corner( (edge + 1) % 4 ) - rect.Corner( edge )));
    }
    /// <summary>
    /// Tip of the rotation arm: the centre pushed RotateReach times toward the middle of edge 1.
    /// For the 4 by 2 rectangle above, centre (2,1) and midpoint (4,1) give (2,1) + 1.5*(2,0) =
    /// (5,1).
    /// </summary>
    static Point3d RotateArm( Rectangle3d rect )
    {
      var centre = rect.Center;
      return centre + (RotateReach * (EdgeMid( rect, 1 ) - centre));
    }
    /// <summary>
    /// Any part other than Corner or Edge falls through to the arm tip.
    /// </summary>
    static Point3d HandlePosition( Rectangle3d rect, RectHandle handle )
    {
      switch( handle.Part )
      {
        case RectPart.Corner:
          return rect.Corner( handle.Index );
        case RectPart.Edge:
          return EdgeMid( rect, handle.Index );
        default:
          return RotateArm( rect );
      }
    }

    #endregion

    #region Construction

    public RectangleParameter()
      : base( new Nomen( "Rectangle", "Rectangle. An oriented rectangular curve in three-dimensional space.", "Params", "Geometric", 2 ), Access.Tree ) { }
    public RectangleParameter( Nomen nomen, Access access = Access.Tree ) : base( nomen, access ) { }
    public RectangleParameter( string name, string userName, string info, Access access = Access.Tree ) : base( name, userName, info, access ) { }
    public RectangleParameter( IReader reader ) : base( reader ) { }

    #endregion

    #region Icon

    protected override IIcon IconInternal
    {
      get { return StandardIcons.Parameters.Rectangle; }
    }

    #endregion

    #region PickItems

    protected override IPear PickOneItem()
    {
      if( !UI.Editor.BeginRhinoGetter() )
        return null;

      if( StandardPickers.GetRectangle( out var rect ) == Result.Success )
        return Garden.Pear( rect );

      return null;
    }
    /// <summary>
    /// Keeps asking for rectangles until the picker returns anything but Success. Each accepted
    /// outline goes into the custom display so earlier picks stay visible while the next one is
    /// drawn.
    /// </summary>
    protected override ITree PickManyItems()
    {
      if( !UI.Editor.BeginRhinoGetter() )
        return null;

      using var display = new CustomDisplay( true );
      var list = new List<Rectangle3d>();

      while( true )
      {
        // Redraws the viewport so the outlines just added show before the next prompt.
        RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();

        var result = StandardPickers.GetRectangle( out var rect );
        if( result != Result.Success )
          break;

        list.Add( rect );

        display.AddLine( new Line( rect.Corner( 0 ), rect.Corner( 1 ) ) );
        display.AddLine( new Line( rect.Corner( 1 ), rect.Corner( 2 ) ) );
        display.AddLine( new Line( rect.Corner( 2 ), rect.Corner( 3 ) ) );
        display.AddLine( new Line( rect.Corner( 3 ), rect.Corner( 0 ) ) );
      }

      // With no picks the result is null, not an empty tree.
      return list.Count > 0 ? Garden.TreeFromList( list ) : null;
    }
    /// <summary>
    /// Replaces the data with a whole patchwork from GetAdjacentRectangles; the menu text comes
    /// from PickRelatedItemsNomen.
    /// </summary>
    protected override ITree PickRelatedItems()
    {
      if( !UI.Editor.BeginRhinoGetter() )
        return null;

      if( StandardPickers.GetAdjacentRectangles( out var rects ) == Result.Success )
        return Garden.TreeFromList( rects );

      return null;
    }
    protected override Nomen PickRelatedItemsNomen
    {
      get { return new Nomen( "Set Grid", "Replace all persistent data with a patchwork of adjacent rectangles." ); }
    }

    #endregion

    #region Preview

    public override bool DisplayCapable
    {
      get { return true; }
    }
    protected override void CreateDisplayFromTree( Tree<Rectangle3d> tree, DisplayBag bag, System.Threading.CancellationToken token )
    {
      bag.AddCurves( tree.AllPears );
    }

    #endregion

    #region IDragAware

    /// <summary>
    /// Adds each rectangle's arm tip to the display bounds, because the tip lies outside the
    /// rectangle and would otherwise fall outside them; null items are skipped.
    /// </summary>
    Rhino.Geometry.BoundingBox IDragAware.DragBounds
    {
      get
      {
        var bbox = DisplayBounds();

        var tree = PersistentData;
        if( tree is not null )
        {
          foreach( var rect in tree.NonNullItems )
            bbox.Union( RotateArm( rect ) );
        }

        return bbox;
      }
    }

    /// <summary>
    /// A leaf accepted by Probe becomes the hit only if it lies before the ray's current maximum.
    /// UpdateMaximum then shortens the ray, so later leaves must be nearer still, and the nearest
    /// rectangle's hit, grip and value survive the loop.
    /// </summary>
    bool IDragAware.HitShape( DragRay ray, out DragHit hit )
    {
      hit = null; // Output parameter.

      var tree = PersistentData;
      if( tree is null || tree.ItemCount == 0 )
        return false; // No hits.

      // Preserved through each loop iteration, so the survivor's data can be restored afterwards.
      RectHandle? handle = null;
      var rect = default( Rectangle3d );

      foreach( var leaf in PersistentData.EnumerateLeaves() )
      {
        if( leaf.Pear is null )
          continue;

        var current = leaf.Pear.Item;

        if( !Probe( ray, current, out var found, out var point ) )
          continue;

        var alternative = ray.CreateHitAt( this, point, leaf.Site );
        if( alternative.ParameterOnRay < 0 || alternative.ParameterOnRay >= ray.MaximumParameter )
          continue;

        hit = alternative;
        handle = found;
        rect = current;
        ray.UpdateMaximum( alternative.ParameterOnRay );
      }

      if( hit is null )
        return false; // No hits.

      // In all-objects mode every outline is drawn and Tag stays unset, so DragShape takes its
      // translation branch for this hit.
      if( ray.PickMode == DragPickingMode.OneObject )
      {
        // A body edge selects the whole and never becomes part of the drag.
        if( handle is not null )
          hit.Tag = handle;

        DrawHandles( hit, rect, handle );
        hit.AddCurves( PointKind.Active, Boundary( rect ) );
      }
      else if( ray.PickMode == DragPickingMode.AllObjects )
      {
        foreach( var each in tree.NonNullItems )
          hit.AddCurves( PointKind.Active, Boundary( each ) );
      }

      return true; // There was at least one hit.
    }

    /// <summary>
    /// Tests the ray against the handles first, then against the boundary or the lever arm.
    /// Handles win because they sit on the boundary itself.
    /// </summary>
    bool Probe( DragRay ray, Rectangle3d rect, out RectHandle? handle, out Point3d point )
    {
      handle = null;
      point = Point3d.Unset;

      // Starts at the pick radius in pixels and shrinks to each accepted distance, so the closest
      // grip inside the radius wins; on equal distances the later grip in AllHandles replaces the
      // earlier one.
      var radius = ray.PointRadius;

      foreach( var candidate in AllHandles )
      {
        var center = HandlePosition( rect, candidate );
        var t = ray.Ray.ClosestParameter( center );
        // Grips behind the ray's start or past its current maximum are ignored.
        if( t < 0 || t > ray.MaximumParameter )
          continue;

        var distance = ray.PixelDistance( center, ray.Ray.PointAt( t ) );
        if( distance > radius )
          continue;

        radius = distance;
        handle = candidate;
        point = center;
      }

      if( handle is not null )
        return true;

      // With no grip in reach, falls back to the four edges and the arm; point becomes the chosen
      // point on that segment.
      if( !HitSegments( ray, Segments( rect ), out point, out var index ) )
        return false;

      // The arm is the last segment and reads as rotation.
      if( index == 4 )
        handle = new RectHandle( RectPart.Rotate, 0 );

      return true;
    }

    /// <summary>
    /// Edges in corner order, then the arm from centre to tip, so index 4 in HitSegments means the
    /// arm.
    /// </summary>
    static Line[] Segments( Rectangle3d rect )
    {
      return
      [
        new Line( rect.Corner( 0 ), rect.Corner( 1 ) ),
        new Line( rect.Corner( 1 ), rect.Corner( 2 ) ),
        new Line( rect.Corner( 2 ), rect.Corner( 3 ) ),
        new Line( rect.Corner( 3 ), rect.Corner( 0 ) ),
        new Line( rect.Center, RotateArm( rect ) ),
      ];
    }

    /// <summary>
    /// Adds every grip point and the arm line to the hit's display; active is the grip from Probe,
    /// or null for an edge or body hit.
    /// </summary>
    void DrawHandles( DragHit hit, Rectangle3d rect, RectHandle? active )
    {
      var centre = rect.Center;
      foreach( var candidate in AllHandles )
      {
        var position = HandlePosition( rect, candidate );
        var highlight = active.HasValue && active.Value.Part == candidate.Part && active.Value.Index == candidate.Index;
        var kind = highlight ? PointKind.Active : PointKind.Active;

        hit.AddPoints( kind, position );
        if( candidate.Part == RectPart.Rotate )
          hit.AddCurves( kind, new Line( centre, position ) );
      }
    }
    /// <summary>
    /// Closed outline through the four corners, repeating Corner(0) to close it.
    /// </summary>
    static PolylineCurve Boundary( Rectangle3d rect )
    {
      return new PolylineCurve( new Point3d[]
      {
        rect.Corner( 0 ),
        rect.Corner( 1 ),
        rect.Corner( 2 ),
        rect.Corner( 3 ),
        rect.Corner( 0 ),
      } );
    }
    /// <summary>
    /// Intersects the ray with each segment and keeps the nearest one
    /// within the curve radius of the ray.
    /// </summary>
    static bool HitSegments( DragRay ray, Line[] segments, out Point3d point, out int index )
    {
      point = Point3d.Unset;
      index = -1;

      // A segment must come before the nearest ray parameter so far (best, seeded with the ray
      // maximum), must lie within CurveRadius, and must be closer in pixels than any earlier
      // accepted segment.
      var radius = double.PositiveInfinity;
      var best = ray.MaximumParameter;
      var found = false;

      for( int i = 0; i < segments.Length; i++ )
      {
        var line = segments[i];

        if( !Intersection.LineLine( ray.Ray, line, out double t, out double pt ) )
          continue;
        if( t < 0 || t > best )
          continue;

        var a = ray.Ray.PointAt( t );
        // pt is a parameter on the infinite line; clipping to 0..1 keeps the compared point on the
        // segment, so a ray passing beyond an end is measured to that end point.
        var b = line.PointAt( pt.Clip( 0.0, 1.0 ) );
        var distance = ray.PixelDistance( a, b );
        if( distance >= ray.CurveRadius || distance >= radius )
          continue;

        point = b;
        index = i;
        best = t;
        radius = distance;
        found = true;
      }

      return found;
    }

    /// <summary>
    /// Applies one drag step to the rectangle at hit.Site and stores the result back there, where
    /// the next call reads it; the grip in hit.Tag chooses the edit.
    /// </summary>
    bool IDragAware.DragShape( Vector3d motion, DragHit hit )
    {
      var pear = (Pear<Rectangle3d>) hit.Tree.Pears[hit.Site];
      var rect = pear.Item;

      if( hit.Tag is RectHandle handle )
      {
        switch( handle.Part )
        {
          case RectPart.Corner:
            {
              // The opposite corner is held steady and both axes are rebuilt.
              var anchor = rect.Corner( (handle.Index + 2) % 4 );
              // The moved corner is projected onto the plane, so motion along the normal is
              // dropped; e.g. dragging corner 2 keeps corner 0 fixed.
              var moved = rect.Plane.ClosestPoint( rect.Corner( handle.Index ) + motion );
              rect = new Rectangle3d( rect.Plane, anchor, moved );
              break;
            }
          case RectPart.Edge:
            {
              // The plane keeps its origin and therefore its rotation.
              var moved = rect.Plane.ClosestPoint( EdgeMid( rect, handle.Index ) + motion );
              // u and v are the moved point's plane coordinates; only the one across the edge is
              // used, so sliding along the edge changes nothing.
              rect.Plane.ClosestParameter( moved, out double u, out double v );

              var ax = rect.X;
              var ay = rect.Y;
              // Edge 0 sets the start of Y, edge 1 the end of X, edge 2 the end of Y and edge 3
              // the start of X, matching the corner order used by EdgeMid.
              switch( handle.Index )
              {
                case 0:
                  ay = new Interval( v, ay.T1 );
                  break;
                case 1:
                  ax = new Interval( ax.T0, u );
                  break;
                case 2:
                  ay = new Interval( ay.T0, v );
                  break;
                default:
                  ax = new Interval( u, ax.T1 );
                  break;
              }

              rect = new Rectangle3d( rect.Plane, ax, ay );
              break;
            }
          case RectPart.Rotate:
            {
              var center = rect.Center;
              // The grabbed point and its moved position are both projected into the plane before
              // their angles around the centre are compared.
              var start = rect.Plane.ClosestPoint( hit.PointOnShape );
              var moved = rect.Plane.ClosestPoint( start + motion );

              // The returned angle is in radians, from Atan2, which is what Plane.Rotate takes;
              // the plane turns about its own normal through the centre, and X and Y keep the
              // size.
              var degrees = TrackRotation( hit, rect.Plane, center, start, moved );

              var plane = rect.Plane;
              plane.Rotate( degrees, plane.ZAxis, center );
              rect = new Rectangle3d( plane, rect.X, rect.Y );
              break;
            }
        }
      }
      else
      {
        // The body or an edge: translate the plane, footprint and orientation held fixed.
        var plane = rect.Plane;
        plane.Origin += motion;
        rect = new Rectangle3d( plane, rect.X, rect.Y );
      }

      pear = pear.WithItem( rect );
      PersistentData = PersistentData.WithSite( hit.Site, pear );
      return true; // Data is accepted during the drag.
    }

    /// <summary>
    /// Track rotation from the hit recorded at gripping.
    ///
    /// The angle swept since the previous mouse position is accumulated rather than measured
    /// from the start, so crossing the plus-minus-pi boundary keeps turning the same way.
    /// </summary>
    double TrackRotation( DragHit hit, Plane plane, Point3d centre, Point3d start, Point3d moved )
    {
      // Angle of a point around the centre in the rectangle's plane, between -pi and pi, measured
      // from the plane's X axis.
      double Around( Point3d point )
      {
        var v = point - centre;
        return Math.Atan2( v * plane.YAxis, v * plane.XAxis );
      }

      var from = Around( start );
      var to = Around( moved );

      // Rebase when a new hit starts the rotation.
      if( !ReferenceEquals( hit, _rotateHit ) )
      {
        _rotateHit = hit;
        _rotateAngle = from;
      }

      // Wraps the step into about -pi..pi so the running angle follows the short turn. Example:
      // running angle 3.0 and to = -3.0 give step -6.0, Round(-0.955) = -1, step becomes -6.0 +
      // 6.283 = 0.283, and the angle moves on to 3.283 instead of jumping back.
      var step = to - _rotateAngle;
      step -= TwoPi * Math.Round( step / TwoPi );
      _rotateAngle += step;

      // Total turn of the running angle relative to the grabbed point's angle.
      return _rotateAngle - from;
    }

    /// <summary>
    /// Running rotation state shared by TrackRotation calls: the hit being rotated and its
    /// accumulated angle in radians; one such rotation is tracked per parameter at a time.
    /// </summary>
    DragHit _rotateHit;
    double _rotateAngle;

    #endregion
  }
}
