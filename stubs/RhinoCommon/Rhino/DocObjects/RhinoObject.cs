// Stand-in for the host SDK: Rhino.DocObjects.RhinoObject, an object of a document: geometry, attributes,
// id and selection state, all in memory. The document's ObjectTable makes them.
using System;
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
