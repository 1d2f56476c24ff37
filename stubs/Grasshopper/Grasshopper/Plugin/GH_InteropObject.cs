// Stand-in for the older node editor's interop object: what part 006 calls (late bound) to bring
// older-editor documents and objects over. Documents are read from archives through this SDK's
// GH_Archive and GH_Document; data trees cross over as path strings ({0;1}) with plain values
// (numbers, text, colours, geometry), and a component can be solved here on data handed in.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Plugin
{
  public class GH_InteropObject
  {
    public Type GetIGH_ComponentType() => typeof(IGH_Component);
    public Type GetIGH_ParameterType() => typeof(IGH_Param);
    public Type GetIGH_DocumentObjectType() => typeof(IGH_DocumentObject);

    /// <summary>The document of an archive file (.ghx as XML, else binary), or null when it cannot be read.</summary>
    public GH_Document CreateDocumentFromFile(string path)
    {
      var archive = new GH_Archive();
      if (!archive.ReadFromFile(path))
        return null;
      var document = new GH_Document();
      return archive.ExtractObject(document, "Definition") ? document : null;
    }

    /// <summary>The data a parameter keeps itself, by path; null for a parameter that keeps none.</summary>
    public Dictionary<string, object[]> ParameterPersistentData(object parameter)
    {
      var persistent = parameter.GetType().GetProperty("PersistentData")?.GetValue(parameter) as IGH_Structure;
      return persistent is null ? null : Downgrade(persistent);
    }

    /// <summary>Every wire of the document: the instance ids of its source and its target parameter.</summary>
    public (Guid, Guid)[] HarvestWires(object document)
      => ((GH_Document)document).AllParameters()
        .SelectMany(target => target.Sources.Select(source => (source.InstanceGuid, target.InstanceGuid)))
        .ToArray();

    /// <summary>The object as archive XML, from which IterateComponent makes it again.</summary>
    public string ComponentToXml(object docObject)
    {
      var archive = new GH_Archive();
      GH_Document.WriteObject(archive.GetRootNode.CreateChunk("Object"), (IGH_DocumentObject)docObject);
      return archive.Serialize_Xml();
    }

    /// <summary>
    /// Makes the component of the XML again, gives its inputs the trees handed in, solves it once and
    /// hands out its outputs' trees.
    /// </summary>
    public Dictionary<string, object[]>[] IterateComponent(string xml, Dictionary<string, object[]>[] inputs)
    {
      var archive = new GH_Archive();
      if (!archive.Deserialize_Xml(xml) || !(archive.GetRootNode.FindChunk("Object") is GH_IReader chunk))
        return null;
      if (!(GH_Document.ReadObject(chunk) is GH_Component component))
        return null;
      for (int i = 0; i < component.Params.Input.Count; i++)
      {
        var input = component.Params.Input[i];
        input.ClearData();
        if (i < inputs.Length && inputs[i] is object)
          foreach (var branch in inputs[i])
            input.AddVolatileDataList(GH_Path.Parse(branch.Key), branch.Value);
      }
      component.ComputeData();
      return component.Params.Output.Select(output => Downgrade(output.VolatileData)).ToArray();
    }

    private static Dictionary<string, object[]> Downgrade(IGH_Structure tree)
    {
      var result = new Dictionary<string, object[]>();
      foreach (var path in tree.Paths)
        result.Add(path.ToString(), tree.get_Branch(path).Cast<IGH_Goo>().Select(goo => goo?.ScriptVariable()).ToArray());
      return result;
    }
  }
}
