using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

namespace RhinoCodePlatform.PriviZa.Languages.GH1
{
  public sealed partial class Grasshopper1Script
  {
    private sealed partial class GH_PYScriptInstanceTransformer
    {
      /// <summary>
      /// A plain Python script becomes a script instance (a class of the script's main scope, as ToScriptInstance
      /// writes it), indented as the script is; text that already has an instance class is left as it is.
      /// </summary>
      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        xformedText = null;
        if (GH_PYScriptTransformer.InstanceFinder.IsMatch(text))
          return false;

        xformedText = ToScriptInstance(code, text, text.GetIndentation(), _marshInputs);
        return true;
      }
    }
  }
}
