/*
 * Colours a meshed surface or mesh by what an observer point can see. Each vertex is tested with a
 * ray from the observer: hidden vertices get a fixed colour, and visible ones get a gradient
 * colour based on incidence angle in degrees. Results are kept in a shared bag of Cache entries,
 * matched by shape reference and observer point. Process first looks for an exact match and only
 * repaints it, then looks for the same shape so it can reuse its mesh with a new observer, and
 * otherwise meshes from scratch. PostProcess empties the bag down to one entry once it holds more
 * than 16.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using Grasshopper2;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Render;

namespace DisplayComponents.Analysis
{
  [GrasshopperIO.IoId("00000000-0c53-4411-9c7c-393a20d30dbb")]
  [Author("ObleDor")]
  public sealed class VisibilityShader : Grasshopper2.Components.Component
  {
    /// <summary>
    /// This bag persists across Process calls, and ConcurrentBag allows entries to be added from
    /// several threads.
    /// </summary>
    private readonly ConcurrentBag<Cache> _cache = new ConcurrentBag<Cache>();

    public VisibilityShader()
      : base(new Grasshopper2.UI.Nomen("Visibility Display","Paint the visible part of a surface or a mesh.","Display","Analysis",3,Grasshopper2.UI.Rank.Normal))
    {
    }
    public VisibilityShader(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
    {
      inputs.AddGeneric("Shape","Sh","Surface or mesh to analyse.");
      inputs.AddPoint("Observer Location","Ob","Observer location.").Set(new Point3d(0,0,0));
      inputs.AddColour("Hidden Colour","Hd","Colour for invisible part of surface.").Set(Grasshopper2.Eto.Drawing.OpenColor.Red8);
      inputs.AddGradient("Visibility Gradient","Vs","Colour of visible part of surface based on incidence angle in degrees.").Set(StandardGradients.Speed.Remap(0,90));

      inputs[0].Display = Grasshopper2.Doc.ObjectDisplay.Hidden;
    }

    protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs)
    {
      outputs.AddMesh("Mesh","Ms","Mesh with analysis colours.");
    }
    
    protected override void Process(Grasshopper2.Components.IDataAccess access)
    {
      access.GetItem(0,out object shape);
      access.GetItem(1,out Point3d point);
      access.GetItem(2,out Colour mask);
      access.GetItem(3,out Gradient gradient);

      if(gradient.Mapping.HasAutomaticBounds) access.AddAutoGradientWarning();
      var color = mask.ToEto().ToGdi();

      foreach(var c in _cache)
      {
        // Shapes are compared by reference, so an equal but separately created shape object misses
        // the cache.
        if(c.Shape != shape)
          continue;

        if(!c.Point.Equals(point))
          continue;

        access.SetItem(0,c.Paint(color,gradient,access.Solution.Token));
        return;
      }

      foreach(var c in _cache)
      {
        if(c.Shape != shape)
          continue;

        // This reuses the already meshed shape and recomputes only the visibility, skipping the
        // meshing step.
        var other = c.WithObserver(point,access.Solution.Token);
        _cache.Add(other);
        access.SetItem(0,other.Paint(color,gradient,access.Solution.Token));
        return;
      }

      {
        var c = new Cache(point,shape,access.Solution.Token);
        _cache.Add(c);
        access.SetItem(0,c.Paint(color,gradient,access.Solution.Token));
      }
    }

    protected override void PostProcess(Grasshopper2.Doc.Solution solution,Grasshopper2.Doc.FleetingCustomData customData)
    {
      if(_cache.Count > 16)
      {
        // ConcurrentBag gives no ordering, so the entry that remains is not chosen by age.
        while(_cache.Count > 1)
        {
          _cache.TryTake(out _);
        }
      }
    }

    private sealed class Cache
    {
      public readonly object Shape;
      public readonly Mesh Mesh;
      public readonly Point3d Point;
      public readonly bool[] Visibility;
      public readonly double[] Incidence;

      public Cache(Point3d point,object shape,CancellationToken token)
      {
        Point = point;
        Shape = shape;
        Mesh = DraftAngleShader.ShapeToMesh(shape,1);

        Visibility = new bool[Mesh.Vertices.Count];
        Incidence = new double[Mesh.Vertices.Count];
        Compute(token);
      }

      private Cache(Point3d point,object shape,Mesh mesh,CancellationToken token)
      {
        Point = point;
        Shape = shape;
        Mesh = mesh;

        Visibility = new bool[Mesh.Vertices.Count];
        Incidence = new double[Mesh.Vertices.Count];
        Compute(token);
      }

      public Cache WithObserver(Point3d point,CancellationToken token)
      {
        // The same observer returns this instance, since the visibility would be identical.
        if(Point.Equals(point)) return this;
        return new Cache(point,Shape,Mesh,token);
      }

      private void Compute(CancellationToken token)
      {
        var len = Mesh.Vertices.Count;
        for (int i = 0; i < len; i++)
        {
          token.ThrowIfCancellationRequested();

          var p = Mesh.Vertices.Point3dAt(i);
          // The ray direction spans from observer to vertex, so ray parameter 1 lands exactly on
          // the vertex.
          var ray = new Ray3d(Point,p - Point);
          var t = Intersection.MeshRay(Mesh,ray);
          // A hit before the vertex hides it only when the hit is farther than 0.01 from it. With
          // the vertex 10 units away, a hit at t = 0.5 is 5 units short and hides it, while a hit
          // at t = 0.9995 is 0.005 short and counts as the vertex's own surface.
          if(t >= 0.0 && t < 1.0)
          {
            if(ray.PointAt(t).DistanceTo(p) > 0.01)
            {
              Visibility[i] = false;
              continue;
            }
          }

          // This is the angle between the vertex normal and the direction back to the observer: 0
          // degrees faces the observer head-on, 90 is grazing, and above 90 faces away.
          var incidence = (180.0 / Math.PI) * Vector3d.VectorAngle(Mesh.Normals[i],-ray.Direction);
          Incidence[i] = incidence;
          Visibility[i] = true;
        }
      }

      public Mesh Paint(Color mask,Gradient gradient,CancellationToken token)
      {
        var colors = new Color[Mesh.Vertices.Count];
        for (int i = 0; i < colors.Length; i++)
        {
          token.ThrowIfCancellationRequested();
          if(Visibility[i])
          {
            var etocolor = gradient.ColourAt(Incidence[i]);
            colors[i] = etocolor.ToGdi();
          }
          else
          {
            colors[i] = mask;
          }
        }

        // Colours are applied to a copy so the cached mesh stays uncoloured and can be repainted
        // later with other colours.
        var mesh = Mesh.DuplicateMesh();
        token.ThrowIfCancellationRequested();
        mesh.VertexColors.SetColors(colors);
        return mesh;
      }
    } //class
  } // class
}
