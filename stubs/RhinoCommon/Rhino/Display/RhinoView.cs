// Stand-in for the host SDK: Rhino.Display.RhinoView, a view of a document. There is no window:
// Redraw runs the enabled display conduits on a pipeline that draws nothing.
using System;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
  public class RhinoView
  {
    internal RhinoView(RhinoDoc doc, string name, Point3d cameraLocation, Vector3d cameraDirection, bool parallel)
    {
      Document = doc;
      MainViewport = new RhinoViewport(this, name, cameraLocation, cameraDirection, parallel);
      DisplayPipeline = new DisplayPipeline(MainViewport);
      RuntimeSerialNumber = ++g_last_serial_number;
    }

    static uint g_last_serial_number;

    /// <summary>The view's number for this process (unique, from 1).</summary>
    public uint RuntimeSerialNumber { get; }

    /// <summary>The view of an open document with that number, or null.</summary>
    public static RhinoView FromRuntimeSerialNumber(uint serialNumber) =>
      RhinoDoc.OpenDocuments(true).SelectMany(doc => doc.Views).FirstOrDefault(view => view.RuntimeSerialNumber == serialNumber);

    public RhinoDoc Document { get; }
    public RhinoViewport MainViewport { get; }
    public RhinoViewport ActiveViewport => MainViewport;
    public Guid ActiveViewportID => MainViewport.Id;
    /// <summary>The pipeline that draws this view.</summary>
    public DisplayPipeline DisplayPipeline { get; }

    public void Redraw() => DisplayConduit.DrawAll(new DisplayPipeline(ActiveViewport));

    /// <summary>Raised when a view's camera changes.</summary>
    public static event EventHandler<ViewEventArgs> Modified;
    internal static void OnModified(RhinoView view) => Modified?.Invoke(view, new ViewEventArgs(view));

    /// <summary>Raised when a view is made (ViewTable); views here are never closed, so Destroy is not raised.</summary>
    public static event EventHandler<ViewEventArgs> Create;
    public static event EventHandler<ViewEventArgs> Destroy;
    internal static void OnCreate(RhinoView view) => Create?.Invoke(view, new ViewEventArgs(view));

  }
}
