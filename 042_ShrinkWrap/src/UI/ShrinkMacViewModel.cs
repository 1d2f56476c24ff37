/*
 * Turns the selected Rhino objects into a shrink-wrapped mesh and holds the values a UI binds to.
 * PerformShrinkWrap meshes the selection once through GetSelectedObjectsAsMesh and GetObjectMesh
 * and caches the joined mesh. It then builds a Volume from that mesh with the current
 * VolumeSettings, optionally offsets and smooths it, and converts it back to a mesh. The Offset,
 * SmoothingIterations, VoxelSize and AdaptiveInt setters push changed values into Settings.
 * LoadSettings and SaveSettings move those values to and from the plugin's persistent settings
 * under fixed keys.
 */
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System;

using Eto.Forms;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.UI;
using Rhino.Display;
using Rhino.DocObjects;

namespace ShrinkWrap.UI
{
  class ShrinkMacViewModel : Rhino.UI.ViewModel
  {
    public uint DocumentSerialNumber;

    bool m_close_meshes;

    /// <summary>
    /// Actually do the ShrinkWrap routine.
    /// </summary>
    public Mesh PerformShrinkWrap()
    {
      // The joined input mesh is built only on the first call, and later calls reuse it with
      // whatever settings are current.
      if (InputObjectsMesh == null)
      {
        RhinoApp.SetCommandPrompt("Creating object meshes for wrapping");
        // InputCloud has to exist before GetSelectedObjectsAsMesh runs, because that method adds
        // point locations and vertex colors to it.
        InputCloud = new PointCloud();
        var selected_meshes = GetSelectedObjectsAsMesh(SelectedObjects);

        // A null result means meshing threw, and the whole wrap is abandoned.
        if (selected_meshes == null)
          return null;

        InputObjectsMesh = new Mesh();
        InputObjectsMesh.Append(selected_meshes?.DuplicateMesh());
      }

      // Adaptivity is derived from the slider integer: for example, AdaptiveInt 10 gives 0.02 and
      // 500 gives 1.0.
      Settings.Adaptivity = (AdaptiveInt * 0.002);

      Volume = Volume.CreateFromMesh(InputObjectsMesh, Settings);

      // The offset runs before smoothing, and each step is skipped when its amount is zero.
      if (Settings.OffsetAmount != 0)
        Volume.Offset(Settings.OffsetAmount);
      if (Settings.SmoothAmount != 0)
        Volume.Smooth(Volume.SmoothType.Laplacian, Convert.ToInt16(Settings.SmoothAmount), 1);

      return Volume.ToMesh(Settings);
    }

    Volume Volume { get; set; }

    Mesh InputObjectsMesh { get; set; }

    /// <summary>
    /// Creates a single mesh from a Rhino object.
    /// </summary>
    Mesh GetObjectMesh(RhinoObject ro)
    {
      // Meshes are gathered by object type. A SubD object is meshed at density 3, and an extrusion
      // goes through a brep made from its surface at render quality. Anything else uses its
      // existing render meshes, which are generated at render quality when there are none. The
      // method returns null only when a SubD object's geometry is not a SubD; in the other cases
      // the mesh it returns may be empty.
      var joined_mesh = new Mesh();
      Mesh[] meshes = new Mesh[] { };

      switch (ro.ObjectType)
      {
        case ObjectType.SubD:
          var subD = ro.Geometry as SubD;
          if (subD == null)
            return null;
          var subd_mesh = Mesh.CreateFromSubD(subD, 3);
          meshes = new Mesh[] { subd_mesh };
          break;
        case ObjectType.Extrusion:
          var extrusion = ro as ExtrusionObject;
          if (extrusion != null)
          {
            var ex_geo = extrusion.ExtrusionGeometry;
            var brep = ((Surface)ex_geo).ToBrep();
            // The temporary brep is disposed once it has been meshed.
            using (brep)
              meshes = Mesh.CreateFromBrep(brep, MeshingParameters.QualityRenderMesh);
          }
          break;
        default:
          var mc = ro.GetMeshes(MeshType.Render);
          if (mc == null || mc.Any() == false)
          {
            ObjectAttributes[] OA = new ObjectAttributes[] { };
            RhinoObject.MeshObjects(new RhinoObject[] { ro }, MeshingParameters.QualityRenderMesh, out mc, out OA);
          }
          if ((mc != null) && (mc.Any()))
            meshes = mc;
          break;
      }

      // The repair below runs only for solid breps whose joined mesh came out open.
      var is_closed_brep = false;
      if (ro.ObjectType == ObjectType.Brep)
      {
        var brep = ro.Geometry as Brep;
        if (brep != null)
          is_closed_brep = brep.IsSolid;
      }

      foreach (var m in meshes)
      {
        joined_mesh.Append(m);
      }

      if (is_closed_brep && joined_mesh.IsClosed == false)
      {
        // Naked edges are healed within 100 times the model tolerance, for example 0.1 for a
        // tolerance of 0.001. Degenerate faces are then removed, coincident vertices merged and
        // the now unused ones culled, quads triangulated, and zero-area faces removed.
        var abs_tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 100.0;
        joined_mesh.HealNakedEdges(abs_tol);

        joined_mesh.Faces.CullDegenerateFaces();
        joined_mesh.Vertices.CombineIdentical(false, false);
        joined_mesh.Vertices.CullUnused();
        joined_mesh.Faces.ConvertQuadsToTriangles();
        int num_faces = 0;
        joined_mesh.Faces.RemoveZeroAreaFaces(ref num_faces);
      }

      return joined_mesh;
    }

    /// <summary>
    /// Meshes the selected objects and joins them into a single mesh.
    /// </summary>
    Mesh GetSelectedObjectsAsMesh(List<RhinoObject> selected_objects)
    {
      // Joins the selected objects into one mesh. Each meshable object adds its render meshes, or
      // GetObjectMesh's result when it has none, with holes optionally filled and the mesh flipped
      // to face outward. Point clouds and points add vertex-only meshes and feed InputCloud. Any
      // exception discards all work and returns null.
      try
      {
        int counter = 1;
        int total_count = selected_objects.Count;
        var geometry_mesh = new Mesh();
        List<Point3d> points = new List<Point3d>();

        foreach (var ro in selected_objects)
        {
          if (ro.IsMeshable(MeshType.Any))
          {
            RhinoApp.WriteLine($"Creating mesh {counter} of {total_count}");
            var render_meshes = ro.GetMeshes(MeshType.Render);
            if (render_meshes == null || render_meshes.Any() == false)
            {
              var mesh = GetObjectMesh(ro);
              if (mesh == null)
                continue;
              // Holes are filled only for valid open meshes, and only when CloseMeshes is set.
              if (mesh.IsValid && mesh.IsClosed == false)
              {
                if (CloseMeshes == true)
                {
                  mesh.FillHoles();
                }
              }
              // A SolidOrientation of -1 marks a closed mesh whose normals point inward. Flipping
              // the vertex normals, face normals and face orientation makes it face outward.
              if (mesh.SolidOrientation() == -1)
              {
                mesh.Flip(true, true, true);
              }

              // An invalid mesh is reported but is still appended.
              if (!mesh.IsValid)
              {
                Rhino.RhinoApp.WriteLine("Input mesh is invalid");
              }

              geometry_mesh.Append(mesh);
            }
            else
            {
              foreach (var mesh in render_meshes)
              {
                if (mesh != null)
                {
                  if (mesh.IsValid && mesh.IsClosed == false)
                  {
                    if (CloseMeshes == true)
                    {
                      mesh.FillHoles();
                    }
                  }
                  if (mesh.SolidOrientation() == -1)
                  {
                    mesh.Flip(true, true, true);
                  }
                  // Render meshes get this extra cleanup, which GetObjectMesh results skip here.
                  mesh.Vertices.CombineIdentical(false, false);
                  mesh.Vertices.CullUnused();
                  mesh.Faces.CullDegenerateFaces();
                  int face_count = 0;
                  mesh.Faces.RemoveZeroAreaFaces(ref face_count);
                  if (!mesh.IsValid)
                  {
                    RhinoApp.WriteLine("Input mesh is invalid");
                  }

                  geometry_mesh.Append(mesh);
                }
              }
            }
          }
          else if (ro.ObjectType == ObjectType.Point || ro.ObjectType == ObjectType.PointSet)
          {
            if (ro.ObjectType == ObjectType.PointSet)
            {
              if (ro.Geometry is PointCloud cloud)
              {
                var cloud_mesh = new Mesh();
                cloud_mesh.Vertices.AddVertices(cloud.GetPoints());
                geometry_mesh.Append(cloud_mesh);
                // The assignment replaces InputCloud with this object's cloud instead of adding to
                // it.
                InputCloud = cloud;
              }
            }
            if (ro.ObjectType == ObjectType.Point)
            {
              if (ro.Geometry is Rhino.Geometry.Point point)
              {
                points.Add(point.Location);
                InputCloud.Add(point.Location);
              }
            }
          }
          // After each object, if the joined mesh has faces and a color for every vertex, its
          // vertices are added to InputCloud together with their colors.
          if (geometry_mesh.Faces.Any())
          {
            var color_list = geometry_mesh.VertexColors;
            int num_verts = geometry_mesh.Vertices.Count;

            if (num_verts == color_list.Count)
            {
              var verts = geometry_mesh.Vertices;
              for (int i = 0; i < num_verts; i++)
              {
                var vert = verts[i];
                var col = color_list[i];

                InputCloud.Add((Point3d)vert, col);
              }
            }
          }
          counter += 1;
        }
        // The single points collected from point objects become one vertex-only mesh, with
        // repeated locations merged before it is appended.
        if (points.Any())
        {
          var mesh = new Mesh();
          mesh.Vertices.AddVertices(points);
          mesh.Vertices.CombineIdentical(false, false);
          geometry_mesh.Append(mesh);
        }
        return geometry_mesh;
      }
      catch
      {
        return null;
      }
    }

    public PointCloud InputCloud { get; set; }

    public List<RhinoObject> SelectedObjects { get; set; } = new List<RhinoObject>();

    public bool UseVertices { get; set; } = false;

    /// <summary>
    /// Being static, last_area is shared by every view model instance for the rest of the session.
    /// </summary>
    static double last_area = 0;
    /// <summary>
    /// Sets VoxelSize to the average edge length of the selection's bounding box divided by
    /// divisions. For example, a 10 x 20 x 30 box has twelve edges averaging 20, so 100 divisions
    /// gives 0.2. If the box area matches the previous call, the stored settings are loaded
    /// instead. A result of 0.1 or less leaves VoxelSize unchanged.
    /// </summary>
    public void SetIdealVoxelSize(int divisions)
    {
      var overall_bbox = BoundingBox.Unset;
      var bboxes = SelectedObjects.Select(ro => ro.Geometry.GetBoundingBox(true));
      foreach (var bbox in bboxes)
      {
        bbox.MakeValid();
        overall_bbox.Union(bbox);
      }

      var edges = overall_bbox.GetEdges();
      var average_edge_length = edges.Average(c => c.Length);

      if (RhinoMath.EpsilonEquals(last_area, overall_bbox.Area, RhinoMath.ZeroTolerance))
      {
        LoadSettings();
        return;
      }
      last_area = overall_bbox.Area;

      var divided = average_edge_length / divisions;
      if (divided > 0.1)
      {
        VoxelSize = divided;
      }
    }

    public bool CloseMeshes 
    {
      get
      {
        return m_close_meshes;
      }
      set 
      {
        m_close_meshes = value; 
      }
    }

    int m_smoothing_iterations;
    public int SmoothingIterations 
    {
      get
      {
        return m_smoothing_iterations;
      }
      set 
      {
        // SetProperty returns true only when the value actually changed, so Settings is written
        // only then. This is why LoadSettings seeds the new Settings with the current values.
        if (SetProperty(value, ref m_smoothing_iterations))
          Settings.SmoothAmount = m_smoothing_iterations;
      } 
    }

    double m_offset;
    public double Offset 
    {
      get
      {
        return m_offset;
      }
      set 
      {
        if (SetProperty(value, ref m_offset))
          Settings.OffsetAmount = m_offset;
      }
    }

    double m_voxel_size;
    public double VoxelSize 
    {
      get { return m_voxel_size; }
      set
      {
        if (SetProperty(value, ref m_voxel_size))
          Settings.VoxelSize = m_voxel_size;
      }
    }

    int m_adaptive_int = 10; //0.02
    public int AdaptiveInt 
    {
      get
      {
        return m_adaptive_int;
      }
      set
      {
        if (SetProperty(value, ref m_adaptive_int))
        {
          // For example, the value 25 gives Settings.Adaptivity 0.05.
          Settings.Adaptivity = value * 0.002;
          MeshInfo = Localization.LocalizeString("Optimizing polygons...", 15);
        }
      }
    }

    VolumeSettings m_settings = new VolumeSettings();
    public VolumeSettings Settings 
    {
      get
      {
        return m_settings;
      }
      set 
      {
        m_settings = value; 
      }
    }

    public bool Preview { get; set; }
    public bool DrawMeshWires { get; set; }
    public bool HideInput { get; set; }
    public bool DeleteInput { get; set; }

    public string MeshInfo { get; set; }

    public List<Guid> SelectedObjectGuids { get; set; }

    /// <summary>
    /// Settings is replaced first so the setters below write into the new object. Its
    /// UseMeshVertices is read from "UseVerts"; its offset and smoothing start from the current
    /// ones, which the setters copy only when they change.
    /// </summary>
    void LoadSettings() 
    {
      Settings = new VolumeSettings()
      {
        UseMeshVertices = ShrinkWrapPlugin.Instance.Settings.GetBool("UseVerts", false),
        OffsetAmount = m_offset,
        SmoothAmount = m_smoothing_iterations
      };
      // These defaults apply when a key is missing: adaptivity 10, resolution 0.5, offset 0,
      // smoothing 0, fill holes on.
      AdaptiveInt = ShrinkWrapPlugin.Instance.Settings.GetInteger("Adaptivity", 10);
      VoxelSize = ShrinkWrapPlugin.Instance.Settings.GetDouble("Resolution", 0.5);
      Offset = ShrinkWrapPlugin.Instance.Settings.GetDouble("Offset", 0);
      SmoothingIterations = ShrinkWrapPlugin.Instance.Settings.GetInteger("Smooth", 0);
      CloseMeshes = ShrinkWrapPlugin.Instance.Settings.GetBool("FillHoles", true);
    }

    /// <summary>
    /// Writes under the keys LoadSettings reads. Resolution comes from Settings.VoxelSize rather
    /// than the VoxelSize property.
    /// </summary>
    public void SaveSettings() 
    {
      ShrinkWrapPlugin.Instance.Settings.SetBool("UseVerts", UseVertices);
      ShrinkWrapPlugin.Instance.Settings.SetDouble("Resolution", Settings.VoxelSize);
      ShrinkWrapPlugin.Instance.Settings.SetInteger("Adaptivity", AdaptiveInt);
      ShrinkWrapPlugin.Instance.Settings.SetDouble("Offset", Offset);
      ShrinkWrapPlugin.Instance.Settings.SetInteger("Smooth", SmoothingIterations);
      ShrinkWrapPlugin.Instance.Settings.SetBool("FillHoles", CloseMeshes);
    }
  }
}
