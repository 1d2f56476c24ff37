// Stand-in for the host SDK: Rhino.DocObjects.RhinoObject, an object of a document: geometry, attributes,
// id and selection state, all in memory. The document's ObjectTable makes them.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class RhinoObject : Runtime.CommonObject
  {
    static uint g_next_serial_number = 1;
    ObjectAttributes m_attributes = new ObjectAttributes();
    int m_selected;

    internal RhinoObject()
    {
      RuntimeSerialNumber = g_next_serial_number++;
    }

    /// <summary>Makes the kind of object the geometry calls for.</summary>
    internal static RhinoObject Create(GeometryBase geometry)
    {
      RhinoObject rc;
      switch (geometry.ObjectType)
      {
        case ObjectType.Point: rc = new PointObject(); break;
        case ObjectType.Curve: rc = new CurveObject(); break;
        case ObjectType.TextDot: rc = new TextDotObject(); break;
        case ObjectType.Annotation: rc = new AnnotationObjectBase(); break;
        case ObjectType.Hatch: rc = new HatchObject(); break;
        default: rc = new RhinoObject(); break;
      }
      rc.Geometry = geometry;
      return rc;
    }

    public static uint NextRuntimeSerialNumber => g_next_serial_number;

    /// <summary>The inputs recorded when the object was made with history.</summary>
    internal Input.HistoryRecord History { get; set; }

    public uint RuntimeSerialNumber { get; }
    public Guid Id { get; internal set; }
    public RhinoDoc Document { get; internal set; }
    public GeometryBase Geometry { get; internal set; }

    public ObjectAttributes Attributes
    {
      get => m_attributes;
      set => m_attributes = value?.Duplicate() ?? new ObjectAttributes();
    }

    public virtual ObjectType ObjectType => Geometry?.ObjectType ?? ObjectType.None;
    public string Name => Attributes.Name;

    public bool IsDeleted { get; internal set; }
    public bool IsReference { get; internal set; }
    public bool IsNormal => Attributes.Mode == ObjectMode.Normal && Attributes.Visible;
    public bool IsLocked => Attributes.Mode == ObjectMode.Locked;
    public bool IsHidden => Attributes.Mode == ObjectMode.Hidden || !Attributes.Visible;

    public bool Visible => !IsHidden && !IsDeleted;

    public bool IsSelectable() => !IsDeleted && !IsLocked && !IsHidden;

    /// <summary>0 = not selected, 1 = selected, 2 = selected persistently.</summary>
    public int IsSelected(bool checkSubObjects) => m_selected;

    public int Select(bool on) => Select(on, true);

    public int Select(bool on, bool syncHighlight)
    {
      if (on && !IsSelectable())
        return 0;
      int was = m_selected;
      m_selected = on ? 1 : 0;
      if (was != m_selected && Document != null)
        Document.OnSelectionChanged(this, on);
      return m_selected;
    }

    internal void ClearSelection() => m_selected = 0;

    public GeometryBase DuplicateGeometry() => Geometry?.Duplicate();

    // Meshes: a mesh object is its own mesh; meshing other geometry (breps, SubDs) is the host
    // kernel's work, which the stand-in does not do, so they have no meshes.
    public bool IsMeshable(MeshType meshType) => Geometry is Mesh;

    public int CreateMeshes(MeshType meshType, MeshingParameters parameters, bool ignoreCustomParameters) => Geometry is Mesh ? 1 : 0;

    public Mesh[] GetMeshes(MeshType meshType) => Geometry is Mesh mesh ? new[] { mesh } : new Mesh[0];

    /// <summary>
    /// The render meshes (copies): a mesh object's mesh, a block instance's objects' meshes in their
    /// definition's space with the transform that places them; other geometry has none here (meshing
    /// it is the host kernel's work).
    /// </summary>
    public Render.CustomRenderMeshes.RenderMeshes RenderMeshes(MeshType meshType, ViewportInfo viewport, Display.DisplayPipeline pipeline, ref Render.CustomRenderMeshes.RenderMeshProvider.Flags flags, PlugIns.PlugIn requestingPlugIn, RhinoDoc doc) =>
      new Render.CustomRenderMeshes.RenderMeshes(PlacedMeshes(Transform.Identity));

    IEnumerable<(Mesh, Transform)> PlacedMeshes(Transform xform)
    {
      if (Geometry is Mesh mesh)
      {
        yield return (mesh.DuplicateMesh(), xform);
      }
      else if (this is InstanceObject instance)
      {
        foreach (var o in instance.InstanceDefinition.GetObjects())
          foreach (var m in o.PlacedMeshes(xform * instance.InstanceXform))
            yield return m;
      }
    }

    public static Commands.Result MeshObjects(IEnumerable<RhinoObject> rhinoObjects, MeshingParameters parameters, out Mesh[] meshes, out ObjectAttributes[] attributes)
    {
      var list = rhinoObjects.Where(o => o?.Geometry is Mesh).ToList();
      meshes = list.Select(o => ((Mesh)o.Geometry).DuplicateMesh()).ToArray();
      attributes = list.Select(o => o.Attributes.Duplicate()).ToArray();
      return meshes.Length > 0 ? Commands.Result.Success : Commands.Result.Failure;
    }

    /// <summary>Parts of objects are never selected on their own here.</summary>
    public ComponentIndex[] GetSelectedSubObjects() => new ComponentIndex[0];

    /// <summary>Changes to Attributes and Geometry are live here; committing tells the document they changed.</summary>
    public bool CommitChanges()
    {
      if (Document == null || IsDeleted)
        return false;
      Document.Objects.OnCommit(this);
      return true;
    }
  }
}
