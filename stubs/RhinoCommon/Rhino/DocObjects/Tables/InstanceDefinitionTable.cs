// Stand-in for the host SDK: Rhino.DocObjects.Tables.InstanceDefinitionTable, the block definitions of a
// document, in memory. Linked files are not read here (the host's file reader is not part of the stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
  public sealed class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
  {
    readonly RhinoDoc m_doc;
    readonly List<InstanceDefinition> m_definitions = new List<InstanceDefinition>();

    internal InstanceDefinitionTable(RhinoDoc doc)
    {
      m_doc = doc;
    }

    public int Count => m_definitions.Count;

    public InstanceDefinition this[int index] => index >= 0 && index < m_definitions.Count ? m_definitions[index] : null;

    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      if (string.IsNullOrEmpty(name) || Find(name) != null)
        return -1;
      var idef = new InstanceDefinition(m_doc, m_definitions.Count) { Name = name, Description = description ?? string.Empty };
      SetGeometry(idef, basePoint, geometry, attributes);
      m_definitions.Add(idef);
      return idef.Index;
    }

    void SetGeometry(InstanceDefinition idef, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      idef.m_objects.Clear();
      var to_origin = Transform.Translation(Point3d.Origin - basePoint);
      var attribute_list = attributes?.ToList() ?? new List<ObjectAttributes>();
      int i = 0;
      foreach (var g in geometry ?? Enumerable.Empty<GeometryBase>())
      {
        var dup = g.Duplicate();
        dup.Transform(to_origin);
        var obj = RhinoObject.Create(dup);
        obj.Attributes = i < attribute_list.Count && attribute_list[i] != null ? attribute_list[i] : new ObjectAttributes();
        obj.Id = Guid.NewGuid();
        obj.Document = m_doc;
        idef.m_objects.Add(obj);
        i++;
      }
    }

    public InstanceDefinition Find(string instanceDefinitionName) =>
      m_definitions.FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase));

    public InstanceDefinition Find(Guid instanceId, bool ignoreDeletedInstanceDefinitions) =>
      m_definitions.FirstOrDefault(d => d.Id == instanceId && !(ignoreDeletedInstanceDefinitions && d.IsDeleted));

    public int InstanceDefinitionIndex(Guid instanceId, bool ignoreDeletedInstanceDefinitions) =>
      Find(instanceId, ignoreDeletedInstanceDefinitions)?.Index ?? -1;

    public bool Modify(InstanceDefinition idef, string newName, string newDescription, bool quiet)
    {
      if (idef == null || idef.IsDeleted)
        return false;
      var other = Find(newName);
      if (string.IsNullOrEmpty(newName) || (other != null && other != idef))
        return false;
      idef.Name = newName;
      idef.Description = newDescription ?? string.Empty;
      return true;
    }

    public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
    {
      var idef = this[idefIndex];
      if (idef == null || idef.IsDeleted)
        return false;
      SetGeometry(idef, Point3d.Origin, newGeometry, newAttributes);
      return true;
    }

    public bool ModifySourceArchive(int idefIndex, FileReference sourceArchive, InstanceDefinitionUpdateType updateType, bool quiet)
    {
      var idef = this[idefIndex];
      if (idef == null || idef.IsDeleted)
        return false;
      idef.SourceArchive = sourceArchive?.FullPath ?? string.Empty;
      idef.UpdateType = updateType;
      return true;
    }

    public bool DestroySourceArchive(InstanceDefinition definition, bool quiet)
    {
      if (definition == null || string.IsNullOrEmpty(definition.SourceArchive))
        return false;
      definition.SourceArchive = string.Empty;
      definition.UpdateType = InstanceDefinitionUpdateType.Static;
      return true;
    }

    /// <summary>Reading the linked file needs the host's file reader: always false here.</summary>
    public bool RefreshLinkedBlock(InstanceDefinition definition) => false;

    public IEnumerator<InstanceDefinition> GetEnumerator() => m_definitions.Where(d => !d.IsDeleted).ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
