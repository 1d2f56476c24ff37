
/*
 * Passes progress updates to the base Grasshopper attributes and, only when the base reports that
 * it showed the update, raises Progress with the same value and message.
 */
namespace RhinoCodePlatform.PriviZa.Languages.GH1.Attributes;

public sealed class GH_ScriptComponentAttributes : GH_ScriptComponentAttributes<Grasshopper.Kernel.GH_Component>
{
  public event GH_ScriptComponentAttributesHandler Progress;

  public GH_ScriptComponentAttributes(Grasshopper.Kernel.GH_Component owner)
    : base(owner) { }

  public override bool ShowProgress(float progress, string message)
  {
    bool result = base.ShowProgress(progress, message);

    if (result)
      Progress?.Invoke(this, progress, message);

    return result;
  }
}
