// Stand-in for the host SDK: Rhino.DocObjects.Tables.ObjectTable, the objects of a document. It really
// adds, finds, replaces, transforms and deletes objects, keeps their modes and selection, and raises the
// document events the host raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Input;

namespace Rhino.DocObjects.Tables
{
  public sealed class ObjectTable : IEnumerable<RhinoObject>
  {
    readonly RhinoDoc m_doc;
    readonly List<RhinoObject> m_objects = new List<RhinoObject>();
    readonly HashSet<RhinoObject> m_committing = new HashSet<RhinoObject>();

    internal ObjectTable(RhinoDoc doc)
    {
      m_doc = doc;
    }

    public RhinoDoc Document => m_doc;

    public int Count => m_objects.Count(o => !o.IsDeleted);

    /// <summary>The union of the bounding boxes of the visible objects (Empty when none is visible).</summary>
    public BoundingBox BoundingBoxVisible
    {
      get
      {
        var box = BoundingBox.Empty;
        foreach (var o in m_objects.Where(o => o.Visible && o.Geometry != null))
          box.Union(o.Geometry.GetBoundingBox(true));
        return box;
      }
    }

    internal Guid AddObject(RhinoObject obj, ObjectAttributes attributes)
    {
      obj.Attributes = attributes ?? m_doc.CreateDefaultAttributes();
      obj.Id = obj.Attributes.ObjectId != Guid.Empty && Find(obj.Attributes.ObjectId) == null ? obj.Attributes.ObjectId : Guid.NewGuid();
      obj.Attributes.ObjectId = obj.Id;
      obj.Document = m_doc;
      m_objects.Add(obj);
      m_doc.Modified = true;
      RhinoDoc.OnAddRhinoObject(m_doc, obj);
      return obj.Id;
    }

    public Guid Add(GeometryBase geometry) => Add(geometry, null);

    public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
    {
      if (geometry == null)
        return Guid.Empty;
      return AddObject(RhinoObject.Create(geometry.Duplicate()), attributes);
    }

    public Guid Add(GeometryBase geometry, ObjectAttributes attributes, HistoryRecord history, bool reference)
    {
      var id = Add(geometry, attributes);
      var obj = Find(id);
      if (obj != null)
      {
        obj.History = history;
        obj.IsReference = reference;
      }
      return id;
    }

    public Guid AddBrep(Brep brep) => Add(brep, null);
    public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
    public Guid AddBrep(Brep brep, ObjectAttributes attributes, HistoryRecord history, bool reference) => Add(brep, attributes, history, reference);

    public Guid AddMesh(Mesh mesh) => Add(mesh, null);
    public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);
    public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes) => Add(extrusion, attributes);
    public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) => Add(hatch, attributes);
    public Guid AddPointCloud(PointCloud cloud) => Add(cloud, null);
    public Guid AddPointCloud(PointCloud cloud, ObjectAttributes attributes) => Add(cloud, attributes);
    public Guid AddPointCloud(IEnumerable<Point3d> points, ObjectAttributes attributes) => Add(new PointCloud(points), attributes);
    public Guid AddLine(Line line) => Add(new LineCurve(line), null);
    public Guid AddLine(Line line, ObjectAttributes attributes) => Add(new LineCurve(line), attributes);
    public Guid AddArc(Arc arc, ObjectAttributes attributes) => Add(new ArcCurve(arc), attributes);
    public Guid AddCircle(Circle circle, ObjectAttributes attributes) => Add(new ArcCurve(circle), attributes);
    public Guid AddRectangle(Rectangle3d rectangle, ObjectAttributes attributes) => AddPolyline(rectangle.ToPolyline(), attributes);

    public Guid AddPoint(Point3d point) => AddPoint(point, null);
    public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Point(point), attributes);
    public Guid AddCurve(Curve curve) => Add(curve, null);
    public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
    public Guid AddPolyline(IEnumerable<Point3d> points) => AddPolyline(points, null);
    public Guid AddPolyline(IEnumerable<Point3d> points, ObjectAttributes attributes) => Add(new PolylineCurve(points), attributes);
    public Guid AddTextDot(TextDot dot) => Add(dot, null);
    public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot, attributes);
    public Guid AddTextDot(string text, Point3d location) => AddTextDot(text, location, null);
    public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) => Add(new TextDot(text, location), attributes);
    public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text, attributes);
    public Guid AddText(Display.Text3d text3d, ObjectAttributes attributes) =>
      AddText(new TextEntity
      {
        PlainText = text3d.Text, Plane = text3d.TextPlane, TextHeight = text3d.Height,
        TextHorizontalAlignment = text3d.HorizontalAlignment, TextVerticalAlignment = text3d.VerticalAlignment
      }, attributes);

    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform) => AddInstanceObject(instanceDefinitionIndex, instanceXform, null);

    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
    {
      var idef = m_doc.InstanceDefinitions[instanceDefinitionIndex];
      if (idef == null || idef.IsDeleted)
        return Guid.Empty;
      return AddObject(new InstanceObject(idef, instanceXform), attributes);
    }

    public RhinoObject Find(Guid objectId) => m_objects.FirstOrDefault(o => o.Id == objectId && !o.IsDeleted);
    public RhinoObject FindId(Guid id) => Find(id);

    public RhinoObject[] FindByFilter(ObjectEnumeratorSettings filter) => m_objects.Where(filter.Accepts).ToArray();

    public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) => FindByFilter(settings);

    public IEnumerable<RhinoObject> GetObjectList(ObjectType typeFilter) =>
      FindByFilter(new ObjectEnumeratorSettings { ObjectTypeFilter = typeFilter });

    public RhinoObject[] FindByObjectType(ObjectType typeFilter) =>
      FindByFilter(new ObjectEnumeratorSettings { ObjectTypeFilter = typeFilter });

    public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
      FindByFilter(new ObjectEnumeratorSettings { SelectedObjectsFilter = true, IncludeLights = includeLights, IncludeGrips = includeGrips, HiddenObjects = true });

    public bool Select(Guid objectId) => Select(objectId, true);
    public bool Select(Guid objectId, bool select) => Find(objectId)?.Select(select) > 0 == select && Find(objectId) != null;

    public int UnselectAll()
    {
      int count = 0;
      foreach (var obj in m_objects.Where(o => o.IsSelected(false) > 0))
      {
        obj.ClearSelection();
        count++;
      }
      if (count > 0)
        RhinoDoc.OnDeselectAllObjects(m_doc, count);
      return count;
    }

    public int UnselectAll(bool ignorePersistentSelections) => UnselectAll();

    public bool Delete(Guid objectId, bool quiet) => Delete(Find(objectId), quiet);
    public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds.Count(id => Delete(id, quiet));
    public bool Delete(RhinoObject obj) => Delete(obj, true);
    public bool Delete(RhinoObject obj, bool quiet) => Delete(obj, quiet, false);
    public bool Delete(ObjRef objref, bool quiet) => Delete(objref?.Object(), quiet, false);
    public bool Delete(ObjRef objref, bool quiet, bool ignoreModes) => Delete(objref?.Object(), quiet, ignoreModes);

    public bool Delete(RhinoObject obj, bool quiet, bool ignoreModes)
    {
      if (obj == null || obj.IsDeleted || obj.Document != m_doc)
        return false;
      if (!ignoreModes && obj.IsLocked)
        return false;
      if (obj.IsSelected(false) > 0)
        obj.Select(false);
      obj.IsDeleted = true;
      m_doc.Modified = true;
      RhinoDoc.OnDeleteRhinoObject(m_doc, obj);
      return true;
    }

    public bool Replace(Guid objectId, GeometryBase geometry) => Replace(Find(objectId), geometry);
    public bool Replace(ObjRef objref, GeometryBase geometry) => Replace(objref?.Object(), geometry);
    public bool Replace(Guid objectId, GeometryBase geometry, bool ignoreModes) => Replace(Find(objectId), geometry, ignoreModes);
    public bool Replace(ObjRef objref, GeometryBase geometry, bool ignoreModes) => Replace(objref?.Object(), geometry, ignoreModes);

    bool Replace(RhinoObject old, GeometryBase geometry, bool ignoreModes) => (ignoreModes || old == null || !old.IsLocked) && Replace(old, geometry);

    bool Replace(RhinoObject old, GeometryBase geometry)
    {
      if (old == null || geometry == null)
        return false;
      var obj = RhinoObject.Create(geometry.Duplicate());
      obj.Attributes = old.Attributes;
      obj.Id = old.Id;
      obj.Document = m_doc;
      obj.History = old.History;
      m_objects[m_objects.IndexOf(old)] = obj;
      old.IsDeleted = true;
      m_doc.Modified = true;
      RhinoDoc.OnReplaceRhinoObject(m_doc, old, obj);
      ReplayDependents(obj.Id);
      return true;
    }

    /// <summary>Objects made with history from the changed object are made again by their command.</summary>
    void ReplayDependents(Guid changedId)
    {
      var dependents = m_objects.Where(o => !o.IsDeleted && o.History != null && o.History.m_values.Values.Contains(changedId)).ToList();
      foreach (var group in dependents.GroupBy(o => o.History))
      {
        var data = new ReplayHistoryData(m_doc, group.Key, group.Select(o => new ReplayHistoryResult(o)).ToArray());
        group.Key.Command?.Replay(data);
      }
    }

    internal bool ReplaceFromHistory(RhinoObject old, GeometryBase geometry, ObjectAttributes attributes)
    {
      if (old.IsDeleted || old.Document != m_doc)
        return false;
      var obj = RhinoObject.Create(geometry.Duplicate());
      obj.Attributes = attributes ?? old.Attributes;
      obj.Attributes.ObjectId = old.Id;
      obj.Id = old.Id;
      obj.Document = m_doc;
      obj.History = old.History;
      m_objects[m_objects.IndexOf(old)] = obj;
      old.IsDeleted = true;
      RhinoDoc.OnReplaceRhinoObject(m_doc, old, obj);
      return true;
    }

    /// <summary>The object is looked for among the model objects, then among the pieces of the block definitions.</summary>
    public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal) =>
      Transform(Find(objectId) ?? m_doc.InstanceDefinitions.SelectMany(d => d.GetObjects()).FirstOrDefault(o => o.Id == objectId), xform, deleteOriginal);
    public Guid Transform(ObjRef objref, Transform xform, bool deleteOriginal) => Transform(objref?.Object(), xform, deleteOriginal);

    public Guid Transform(RhinoObject obj, Transform xform, bool deleteOriginal)
    {
      if (obj == null)
        return Guid.Empty;
      if (obj is InstanceObject iref)
      {
        var moved = new InstanceObject(iref.InstanceDefinition, xform * iref.InstanceXform);
        if (!deleteOriginal)
          return AddObject(moved, obj.Attributes.Duplicate().WithoutId());
        moved.Attributes = obj.Attributes;
        moved.Id = obj.Id;
        moved.Document = m_doc;
        m_objects[m_objects.IndexOf(obj)] = moved;
        obj.IsDeleted = true;
        RhinoDoc.OnReplaceRhinoObject(m_doc, obj, moved);
        return moved.Id;
      }
      var geometry = obj.Geometry?.Duplicate();
      if (geometry == null || !geometry.Transform(xform))
        return Guid.Empty;
      if (!deleteOriginal)
        return AddObject(RhinoObject.Create(geometry), obj.Attributes.Duplicate().WithoutId());
      return Replace(obj, geometry) ? obj.Id : Guid.Empty;
    }

    public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet) => ModifyAttributes(Find(objectId), newAttributes, quiet);
    public bool ModifyAttributes(ObjRef objref, ObjectAttributes newAttributes, bool quiet) => ModifyAttributes(objref?.Object(), newAttributes, quiet);

    public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
    {
      if (obj == null || newAttributes == null || obj.IsDeleted)
        return false;
      obj.Attributes = newAttributes;
      obj.Attributes.ObjectId = obj.Id;
      m_doc.Modified = true;
      RhinoDoc.OnModifyObjectAttributes(m_doc, obj);
      return true;
    }

    bool SetMode(RhinoObject obj, ObjectMode mode)
    {
      if (obj == null || obj.IsDeleted)
        return false;
      var attributes = obj.Attributes.Duplicate();
      attributes.Mode = mode;
      if (mode != ObjectMode.Normal && obj.IsSelected(false) > 0)
        obj.Select(false);
      return ModifyAttributes(obj, attributes, true);
    }

    /// <summary>
    /// ignoreLayerMode is ignored here, and so is the object's layer, for Hide, Show, Lock and
    /// Unlock alike. An object on a layer that is off or locked is changed either way, whereas the
    /// host does that only when ignoreLayerMode is true.
    /// </summary>
    public bool Hide(Guid objectId, bool ignoreLayerMode) => Hide(Find(objectId), ignoreLayerMode);
    public bool Hide(RhinoObject obj, bool ignoreLayerMode) => obj != null && !obj.IsHidden && SetMode(obj, ObjectMode.Hidden);
    public bool Show(Guid objectId, bool ignoreLayerMode) => Show(Find(objectId), ignoreLayerMode);
    public bool Show(RhinoObject obj, bool ignoreLayerMode) => obj != null && obj.Attributes.Mode == ObjectMode.Hidden && SetMode(obj, ObjectMode.Normal);
    public bool Lock(Guid objectId, bool ignoreLayerMode) => Lock(Find(objectId), ignoreLayerMode);
    public bool Lock(RhinoObject obj, bool ignoreLayerMode) => obj != null && !obj.IsLocked && SetMode(obj, ObjectMode.Locked);
    public bool Unlock(Guid objectId, bool ignoreLayerMode) => Unlock(Find(objectId), ignoreLayerMode);
    public bool Unlock(RhinoObject obj, bool ignoreLayerMode) => obj != null && obj.IsLocked && SetMode(obj, ObjectMode.Normal);

    /// <summary>A commit made by a handler of the same object's commit changes nothing new and raises no second event.</summary>
    internal void OnCommit(RhinoObject obj)
    {
      m_doc.Modified = true;
      if (m_committing.Contains(obj))
        return;
      m_committing.Add(obj);
      try
      {
        RhinoDoc.OnModifyObjectAttributes(m_doc, obj);
      }
      finally
      {
        m_committing.Remove(obj);
      }
    }

    public IEnumerator<RhinoObject> GetEnumerator() => m_objects.Where(o => !o.IsDeleted).ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
