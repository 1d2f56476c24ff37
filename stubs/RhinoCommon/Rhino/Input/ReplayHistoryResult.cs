// Stand-in for the host SDK: Rhino.Input.ReplayHistoryResult, one object a command made, to be updated on replay.
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
  public class ReplayHistoryResult
  {
    internal ReplayHistoryResult(RhinoObject existingObject)
    {
      ExistingObject = existingObject;
    }

    internal RhinoObject ExistingObject { get; }

    public bool UpdateToBrep(Brep brep, ObjectAttributes attributes)
    {
      var doc = ExistingObject.Document;
      if (doc == null || brep == null)
        return false;
      return doc.Objects.ReplaceFromHistory(ExistingObject, brep, attributes);
    }
  }
}
