// Stand-in for the older node editor's SDK: helpers for upgrading objects of a document.
using System.Linq;

namespace Grasshopper.Kernel
{
  public static class GH_UpgradeUtil
  {
    /// <summary>
    /// Puts the new component in the old one's place: the new inputs take the old inputs' wires and
    /// nicknames, parameters fed by the old outputs are fed by the new outputs of the same index, and
    /// the old component leaves the document. False when the old one is in no document.
    /// </summary>
    public static bool SwapComponents(IGH_Component oldComponent, IGH_Component newComponent)
    {
      var document = oldComponent?.OnPingDocument();
      if (document is null || newComponent is null)
        return false;
      for (int i = 0; i < oldComponent.Params.Input.Count && i < newComponent.Params.Input.Count; i++)
      {
        newComponent.Params.Input[i].NickName = oldComponent.Params.Input[i].NickName;
        foreach (var source in oldComponent.Params.Input[i].Sources)
          newComponent.Params.Input[i].AddSource(source);
      }
      var targets = document.Objects.OfType<IGH_Param>()
        .Concat(document.Objects.OfType<IGH_Component>().SelectMany(c => c.Params.Input));
      foreach (var target in targets)
        for (int s = 0; s < target.Sources.Count; s++)
        {
          var index = oldComponent.Params.Output.IndexOf(target.Sources[s]);
          if (index >= 0 && index < newComponent.Params.Output.Count)
            target.Sources[s] = newComponent.Params.Output[index];
        }
      document.RemoveObject(oldComponent, false);
      document.AddObject(newComponent, false);
      return true;
    }
  }
}
