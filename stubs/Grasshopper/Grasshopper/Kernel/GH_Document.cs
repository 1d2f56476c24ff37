// Stand-in for the older node editor's SDK: a document: the objects in it, in the order they were
// added, and its solutions. A solution collects and computes every active object in that order, so
// an object's sources must be added before it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Grasshopper.GUI.RemotePanel;
using Grasshopper.Kernel.Expressions;
using Rhino;

namespace Grasshopper.Kernel
{
  public partial class GH_Document
  {
    public delegate void GH_ScheduleDelegate(GH_Document doc);

    private readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
    private bool m_enabled = true;
    private bool m_solving;

    public Guid DocumentID { get; } = Guid.NewGuid();
    /// <summary>The file the document was read from or saved to (empty when none).</summary>
    public string FilePath { get; set; } = string.Empty;
    public bool IsModified { get; set; }
    /// <summary>Whether the document has a file to be saved to.</summary>
    public bool IsFilePathDefined => !string.IsNullOrEmpty(FilePath);
    /// <summary>Marks the document as changed since it was saved.</summary>
    public void Modified() => IsModified = true;
    /// <summary>Removes the auto-saved copies of the document (the stand-in writes none).</summary>
    public void DestroyAutoSaveFiles() { }
    /// <summary>Whether documents solve at all (the editor's global switch).</summary>
    public static bool EnableSolutions { get; set; } = true;
    public GH_PreviewMode PreviewMode { get; set; } = GH_PreviewMode.Shaded;
    public GH_DocumentProperties Properties { get; } = new GH_DocumentProperties();
    public GH_DocumentEventServer EventServer { get; } = new GH_DocumentEventServer();
    /// <summary>What owns the document (a cluster's parent); null for a top-level document.</summary>
    public IGH_DocumentOwner Owner { get; set; }
    public IList<IGH_DocumentObject> Objects => m_objects.AsReadOnly();
    public GH_DocumentContext Context { get; set; } = GH_DocumentContext.None;

    /// <summary>Whether the document runs inside another (a script's definition); such documents show no user interface.</summary>
    public bool Nested { get; set; }

    /// <summary>Deselects every object of the document.</summary>
    public void DeselectAll()
    {
      foreach (var obj in m_objects)
        if (obj.Attributes is { } attributes) attributes.Selected = false;
    }
    public RhinoDoc RhinoDocument => RhinoDoc.ActiveDoc;
    public Color PreviewColour { get; set; } = Color.FromArgb(150, 200, 0, 0);
    public Color PreviewColourSelected { get; set; } = Color.FromArgb(150, 0, 200, 0);
    public RcpLayout RemotePanelLayout { get; } = new RcpLayout();

    public bool Enabled
    {
      get => m_enabled;
      set
      {
        if (m_enabled == value)
          return;
        m_enabled = value;
        EnabledChanged?.Invoke(this, new GH_DocEnabledEventArgs());
      }
    }

    public event EventHandler<GH_DocEnabledEventArgs> EnabledChanged;
    public event EventHandler<GH_SolutionEventArgs> SolutionStart;
    public event EventHandler<GH_SolutionEventArgs> SolutionEnd;
    public Undo.GH_UndoUtil UndoUtil { get; } = new Undo.GH_UndoUtil();
    public event EventHandler<GH_DocObjectEventArgs> ObjectsAdded;
    public event EventHandler<GH_DocObjectEventArgs> ObjectsDeleted;

    public bool AddObject(IGH_DocumentObject docObject, bool update)
    {
      if (docObject is null || m_objects.Contains(docObject))
        return false;
      m_objects.Add(docObject);
      if (docObject is GH_DocumentObject obj)
      {
        obj.m_document = this;
        obj.AddedToDocument(this);
      }
      ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { docObject }));
      if (update)
        NewSolution(false);
      return true;
    }

    public bool RemoveObject(IGH_DocumentObject docObject, bool update)
    {
      if (!m_objects.Remove(docObject))
        return false;
      if (docObject is GH_DocumentObject obj)
      {
        obj.RemovedFromDocument(this);
        obj.m_document = null;
      }
      ObjectsDeleted?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { docObject }));
      if (update)
        NewSolution(false);
      return true;
    }

    /// <summary>
    /// The object with this instance id; unless topLevelOnly, also the parameters of components.
    /// </summary>
    public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
    {
      foreach (var obj in m_objects)
      {
        if (obj.InstanceGuid == id)
          return obj;
        if (!topLevelOnly && obj is IGH_Component component)
          foreach (var param in component.Params)
            if (param.InstanceGuid == id)
              return param;
      }
      return null;
    }

    /// <summary>Solves the document; <paramref name="mode"/> says how the solution reports itself.</summary>
    public void NewSolution(bool expireAllObjects, GH_SolutionMode mode) => NewSolution(expireAllObjects);

    /// <summary>Removes every object; the document is not used again.</summary>
    public void Dispose()
    {
      foreach (var obj in m_objects.ToArray())
        RemoveObject(obj, false);
    }

    /// <summary>
    /// Solves every active object once, in document order, unless the document is disabled or
    /// already solving.
    /// </summary>
    public void NewSolution(bool expireAllObjects)
    {
      if (m_solving || !m_enabled)
        return;
      m_solving = true;
      SolutionStart?.Invoke(this, new GH_SolutionEventArgs());
      try
      {
        foreach (var obj in m_objects.ToArray())
        {
          if (!(obj is IGH_ActiveObject active) || active.Locked)
            continue;
          active.CollectData();
          active.ComputeData();
        }
      }
      finally
      {
        m_solving = false;
      }
      SolutionEnd?.Invoke(this, new GH_SolutionEventArgs());
    }

    /// <summary>
    /// Calls back and solves after the delay, on a timer thread.
    /// </summary>
    public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
    {
      Timer timer = null;
      timer = new Timer(_ =>
      {
        timer.Dispose();
        callback?.Invoke(this);
        NewSolution(false);
      }, null, Math.Max(0, delay), Timeout.Infinite);
    }

    public GH_ExpressionParser CreateExpressionParser() => new GH_ExpressionParser();
  }
}
