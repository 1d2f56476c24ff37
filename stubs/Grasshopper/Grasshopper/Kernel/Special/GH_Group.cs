// Stand-in for the older node editor's SDK: a group of document objects (its nick name and the ids of its objects).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel.Special
{
  public class GH_Group : GH_DocumentObject
  {
    public GH_Group() : base("Group", "Group", "A group of objects", "Params", "Util") { }

    public override Guid ComponentGuid => new Guid("c552a431-af5b-46a9-a8a4-0fcbc27ef596");

    public List<Guid> ObjectIDs { get; } = new List<Guid>();

    /// <summary>The objects of the group's document whose ids it holds.</summary>
    public List<IGH_DocumentObject> Objects()
    {
      var document = OnPingDocument();
      return document is null ? new List<IGH_DocumentObject>() : ObjectIDs.Select(id => document.FindObject(id, false)).Where(o => o is not null).ToList();
    }

    public override void CreateAttributes() => m_attributes = new GH_Attributes<GH_Group>(this);
  }
}
