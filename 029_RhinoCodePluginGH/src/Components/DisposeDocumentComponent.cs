/*
 * Grasshopper component that, when its Trigger input is true, arranges for its own document to be
 * closed or, failing that, for the attached script code to be expired. Both actions are queued
 * with Eto's InvokeAsync so they run later on the UI thread instead of inside the solve that is
 * running now. The trigger value is passed through to the output in every case.
 */
using System;
using System.Drawing;

using Rhino;
using Rhino.Runtime.Code;

using Grasshopper;
using Grasshopper.Kernel;

using Eto.Forms;


namespace RhinoCodePluginGH.Components
{
  public sealed class DisposeDocumentComponent : ScriptCommandProxyComponent
  {
    public override Guid ComponentGuid => new Guid("b6187e72-eeeb-4ae6-bb9b-59c462b363cf");
    protected override Bitmap Icon => AssemblyResources.GetBitmap(GetType().Assembly, "ScriptSpecials");

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public DisposeDocumentComponent() : base(
      @"Dispose Document",
      @"DD",
      @"Schedules this Grasshopper document instance to be closed/disposed when solution ends. This is used in documents with non-modal user interface, executed by Grasshopper player",
      @"Maths",
      @"Script")
    {

    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddBooleanParameter(
        @"Trigger",
        @"T",
        @"When set to True, this Grasshopper document is closed and disposed.",
        GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddBooleanParameter(
        @"Trigger",
        @"T",
        @"Trigger pass-through.",
        GH_ParamAccess.item);
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var trigger = false;
      // A missing input leaves trigger false, so nothing is scheduled and false is passed through.
      if (DA.GetData(0, ref trigger) && trigger)
      {
        var thisDoc = OnPingDocument();
        if (thisDoc is not null)
        {
          // A document registered with the document server is removed from it; otherwise the code
          // set through the proxy interface is expired instead.
          if (Instances.DocumentServer.Contains(thisDoc))
          {
            // Deferring keeps the removal out of the current solve; failures are logged and also
            // shown as a runtime message on this component.
            Application.Instance.InvokeAsync(() =>
            {
              try
              {
                Instances.DocumentServer.RemoveDocument(thisDoc);
              }
              catch (Exception e)
              {
                RhinoCode.Logger.Error(@$"Error closing document instance ({nameof(DisposeDocumentComponent)}: {InstanceGuid}) | {e}");
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, @"Error Disposing Document");
              }
            });
          }
          else
          {
            // Copied to a local so the queued action uses the code present at scheduling time,
            // even if m_code is replaced before it runs.
            var code = m_code;
            if (code is not null)
            {
              Application.Instance.InvokeAsync(() =>
              {
                try
                {
                  code.ExpireCache();

                  // Redraws the views of the active Rhino document, if one exists.
                  RhinoDoc.ActiveDoc?.Views.Redraw();
                }
                catch (Exception e)
                {
                  RhinoCode.Logger.Error(@$"Error calling dispose handler ({nameof(DisposeDocumentComponent)}: {InstanceGuid}) | {e}");
                }
              });
            }
          }
        }
      }

      DA.SetData(0, trigger);
    }
  }
}
