// Stand-in for the older node editor's SDK: a document writes its objects into an archive chunk (each
// with its ComponentGuid and its own data) and reads them back, creating each object from its
// ComponentGuid and then wiring the parameters to their sources by instance id.
using System.Collections.Generic;
using GH_IO;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
  public partial class GH_Document : GH_ISerializable
  {
    public bool Write(GH_IWriter writer)
    {
      var objects = writer.CreateChunk("DefinitionObjects");
      objects.SetInt32("ObjectCount", m_objects.Count);
      for (int i = 0; i < m_objects.Count; i++)
        WriteObject(objects.CreateChunk("Object", i), m_objects[i]);
      return true;
    }

    public bool Read(GH_IReader reader)
    {
      var objects = reader.FindChunk("DefinitionObjects");
      if (objects is null)
        return false;
      foreach (var chunk in objects.Chunks)
      {
        var obj = ReadObject(chunk);
        if (obj is null)
          reader.AddMessage("No object type has the id " + chunk.GetGuid("GUID") + " (" + chunk.GetString("Name") + ")", GH_Message_Type.warning);
        else
          AddObject(obj, false);
      }

      var parameters = new Dictionary<System.Guid, IGH_Param>();
      foreach (var param in AllParameters())
        parameters[param.InstanceGuid] = param;
      foreach (var param in AllParameters())
        if (param is IGH_ArchivedSources archived)
        {
          foreach (var id in archived.SourceIds)
            if (parameters.TryGetValue(id, out var source))
              param.AddSource(source);
          archived.SourceIds.Clear();
        }
      return true;
    }

    /// <summary>The parameters on the canvas and those of its components.</summary>
    internal IEnumerable<IGH_Param> AllParameters()
    {
      foreach (var obj in m_objects)
      {
        if (obj is IGH_Param param)
          yield return param;
        else if (obj is IGH_Component component)
          foreach (var p in component.Params)
            yield return p;
      }
    }

    internal static void WriteObject(GH_IWriter chunk, IGH_DocumentObject obj)
    {
      chunk.SetGuid("GUID", obj.ComponentGuid);
      chunk.SetString("Name", obj.Name);
      obj.Write(chunk.CreateChunk("Container"));
    }

    /// <summary>A new object of the chunk's type with the chunk's data, or null when its type is unknown.</summary>
    internal static IGH_DocumentObject ReadObject(GH_IReader chunk)
    {
      var obj = GH_DocumentObjectTypes.Create(chunk.GetGuid("GUID"));
      if (obj is GH_ISerializable serializable && chunk.FindChunk("Container") is GH_IReader container)
        serializable.Read(container);
      return obj;
    }
  }
}
