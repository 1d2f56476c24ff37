// Stand-in for the host SDK: Rhino.DocObjects.ObjectEnumeratorSettings, the filter of ObjectTable.FindByFilter.
namespace Rhino.DocObjects
{
  public class ObjectEnumeratorSettings
  {
    public ObjectEnumeratorSettings() { }

    public bool NormalObjects { get; set; } = true;
    public bool LockedObjects { get; set; } = true;
    public bool HiddenObjects { get; set; }
    public bool DeletedObjects { get; set; }
    public bool ActiveObjects { get; set; } = true;
    public bool ReferenceObjects { get; set; } = true;
    public bool IncludeLights { get; set; }
    public bool IncludeGrips { get; set; }
    public bool IncludePhantoms { get; set; }
    /// <summary>Objects that belong to block definitions; the in-memory table holds none.</summary>
    public bool IdefObjects { get; set; }
    public bool SelectedObjectsFilter { get; set; }
    public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
    /// <summary>Only objects in this space; unset (0) takes objects of any space.</summary>
    public ActiveSpace SpaceFilter { get; set; }

    internal bool Accepts(RhinoObject obj)
    {
      if (obj.IsDeleted != DeletedObjects)
        return false;
      switch (obj.Attributes.Mode)
      {
        case ObjectMode.Normal: if (!NormalObjects) return false; break;
        case ObjectMode.Locked: if (!LockedObjects) return false; break;
        case ObjectMode.Hidden: if (!HiddenObjects) return false; break;
      }
      if (!obj.Attributes.Visible && !HiddenObjects)
        return false;
      if (obj.IsReference ? !ReferenceObjects : !ActiveObjects)
        return false;
      var type = obj.ObjectType;
      if ((type == ObjectType.Light && !IncludeLights) || (type == ObjectType.Grip && !IncludeGrips) || (type == ObjectType.Phantom && !IncludePhantoms))
        return false;
      if ((type & ObjectTypeFilter) == 0)
        return false;
      if (SpaceFilter != 0 && obj.Attributes.Space != SpaceFilter)
        return false;
      if (SelectedObjectsFilter && obj.IsSelected(false) == 0)
        return false;
      return true;
    }
  }
}
