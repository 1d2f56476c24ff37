// Stand-in for the host SDK: Rhino.Input.Custom.GetObject, asks for document objects. Selected objects
// that pass the filters are taken first (pre-selection); otherwise the answer names objects by id,
// separated by spaces or commas. Picked objects are selected, as the host does, until the command ends.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetObject : GetBaseClass
  {
    bool m_preselect = true;
    GetObjectGeometryFilter m_custom_filter;
    int m_minimum = 1, m_maximum = 1;

    /// <summary>Objects picked by id while a command runs; Command.Execute unselects them when it ends.</summary>
    internal static readonly List<RhinoObject> g_picked = new List<RhinoObject>();

    public GetObject() { }

    public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
    public bool SubObjectSelect { get; set; } = true;
    /// <summary>
    /// Stored only in this stub: picking an object does not add the rest of its group, as Rhino
    /// does when this is on.
    /// </summary>
    public bool GroupSelect { get; set; }
    public bool ReferenceObjectSelect { get; set; } = true;
    public bool DeselectAllBeforePostSelect { get; set; } = true;
    public bool OneByOnePostSelect { get; set; }
    public bool ObjectsWerePreselected { get; private set; }

    /// <summary>
    /// The second argument is ignored, so preselected objects that fail the filters are simply
    /// skipped.
    /// </summary>
    public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) => m_preselect = enable;
    /// <summary>
    /// Empty in this stub, so typed ids are still read after preselection fails; in Rhino, turning
    /// post-select off allows only preselected objects.
    /// </summary>
    public void EnablePostSelect(bool enable) { }
    public void EnableHighlight(bool enable) { }
    public void EnablePressEnterWhenDonePrompt(bool enable) { }

    public void SetCustomGeometryFilter(GetObjectGeometryFilter filter) => m_custom_filter = filter;

    bool Accepts(RhinoObject obj) =>
      obj != null && !obj.IsDeleted && !obj.IsHidden && !obj.IsLocked
      && (obj.ObjectType & GeometryFilter) != 0
      && (ReferenceObjectSelect || !obj.IsReference)
      && (m_custom_filter == null || m_custom_filter(obj, obj.Geometry, ComponentIndex.Unset));

    public GetResult Get() => GetMultiple(1, 1);

    public GetResult GetMultiple(int minimumNumber, int maximumNumber)
    {
      m_minimum = Math.Max(1, minimumNumber);
      m_maximum = maximumNumber <= 0 ? int.MaxValue : maximumNumber;
      m_objects.Clear();
      ObjectsWerePreselected = false;
      var doc = RhinoDoc.ActiveDoc;
      if (m_preselect && doc != null)
      {
        var selected = doc.Objects.GetSelectedObjects(false, false).Where(Accepts).Take(m_maximum).ToList();
        if (selected.Count >= m_minimum)
        {
          m_objects.AddRange(selected.Select(o => new ObjRef(o)));
          ObjectsWerePreselected = true;
          return SetResult(GetResult.Object);
        }
      }
      return Read();
    }

    internal override GetResult? Interpret(string answer)
    {
      var doc = RhinoDoc.ActiveDoc;
      if (doc == null)
        return null;
      var picked = new List<RhinoObject>();
      foreach (var token in answer.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
      {
        if (!Guid.TryParse(token, out var id))
          return null;
        var obj = doc.Objects.Find(id);
        if (!Accepts(obj))
          return null;
        if (!picked.Contains(obj))
          picked.Add(obj);
      }
      if (picked.Count < m_minimum || picked.Count > m_maximum)
        return null;
      if (DeselectAllBeforePostSelect)
        doc.Objects.UnselectAll();
      foreach (var obj in picked)
      {
        obj.Select(true);
        g_picked.Add(obj);
        m_objects.Add(new ObjRef(obj));
      }
      return GetResult.Object;
    }

    public int ObjectCount => m_objects.Count;
    public ObjRef Object(int index) => index >= 0 && index < m_objects.Count ? m_objects[index] : null;
    public ObjRef[] Objects() => m_objects.ToArray();
  }
}
