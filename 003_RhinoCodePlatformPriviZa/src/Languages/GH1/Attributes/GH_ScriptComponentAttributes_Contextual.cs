/*
 * Lets other components report progress through this component's bar. Capture attributes from
 * CreateCaptureAttributes forward ShowProgress along with the captured component's instance id,
 * and the bar is drawn on this owner. Each change in shown progress raises the Progress event with
 * that id, fraction and message.
 */
using System;
using System.Drawing.Drawing2D;

using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

using RhinoCodePlatform.GH.Context;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Attributes
{
  public class GH_ScriptComponentAttributes_Contextual : GH_ScriptComponentAttributes<GH_Component>
  {
    public event GH_ScriptComponentAttributes_ContextualHandler Progress;

    public GH_ScriptComponentAttributes_Contextual(GH_Component owner) : base(owner) { }

    public GH_ComponentAttributes CreateCaptureAttributes(GH_Component component)
    {
      return new GH_ScriptComponentCaptureAttributes(component, this);
    }
    /// <summary>
    /// The event fires only when the base call reports a change, so repeated identical reports stay
    /// silent.
    /// </summary>
    public bool ShowProgress(Guid id, float progress, string message)
    {
      var changed = base.ShowProgress(progress, message);
      if (changed)
      {
        Progress?.Invoke(this, id, progress, message);
      }
      return changed;
    }

    sealed class GH_ScriptComponentCaptureAttributes : GH_ComponentAttributes, IScriptAttribute
    {
      readonly GH_ScriptComponentAttributes_Contextual _parent;
      readonly Guid _instanceId;
      public GH_ScriptComponentCaptureAttributes(IGH_Component component, GH_ScriptComponentAttributes_Contextual parent) : base(component)
      {
        // The id is fixed at construction, so every report from this capture carries the same
        // component id.
        _instanceId = component.InstanceGuid;
        _parent = parent;
      }
      public bool ShowProgress(float progress, string message)
      {
        return _parent.ShowProgress(_instanceId, progress, message);
      }
    }
  }
}
