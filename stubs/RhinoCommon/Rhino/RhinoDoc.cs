// Stand-in for the host SDK: Rhino.RhinoDoc, a document held in memory: its tables, tolerances, units,
// undo records and the document events the host raises. The host example creates documents with
// CreateHeadless and makes one the ActiveDoc; its New and Open make theirs with CreateNew and Open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
  public sealed class RhinoDoc
  {
    static readonly List<RhinoDoc> g_documents = new List<RhinoDoc>();
    static uint g_next_serial_number = 1;
    static RhinoDoc g_active;
    uint m_next_undo_serial_number = 1;
    uint m_open_undo_record;

    RhinoDoc()
    {
      RuntimeSerialNumber = g_next_serial_number++;
      Objects = new ObjectTable(this);
      InstanceDefinitions = new InstanceDefinitionTable(this);
      Layers = new LayerTable(this);
      Groups = new GroupTable(this);
      Strings = new StringTable(this);
      Views = new ViewTable(this);
      DimStyles = new DimStyleTable(this);
      ViewUserInterface = new ViewUserInterfaceTable(this);
      Linetypes = new LinetypeTable();
      HatchPatterns = new HatchPatternTable();
    }

    /// <summary>Hook for the host example (as in the host SDK): a new document with no window; it is not made active.</summary>
    public static RhinoDoc CreateHeadless(string modelTemplateFileName)
    {
      var doc = new RhinoDoc { IsHeadless = true };
      g_documents.Add(doc);
      NewDocument?.Invoke(null, new DocumentEventArgs(doc));
      return doc;
    }

    /// <summary>A new document with a window, as the host's New (or Open, of a file) makes one: it is made active.</summary>
    internal static RhinoDoc CreateNew(string filePath = "")
    {
      var doc = new RhinoDoc { Path = filePath };
      g_documents.Add(doc);
      NewDocument?.Invoke(null, new DocumentEventArgs(doc));
      ActiveDoc = doc;
      return doc;
    }

    public static RhinoDoc ActiveDoc
    {
      get => g_active;
      set
      {
        if (g_active == value)
          return;
        g_active = value;
        ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(value));
      }
    }

    public static RhinoDoc FromRuntimeSerialNumber(uint serialNumber) => g_documents.FirstOrDefault(d => d.RuntimeSerialNumber == serialNumber);

    public static RhinoDoc FromFilePath(string filePath) =>
      g_documents.FirstOrDefault(d => !string.IsNullOrEmpty(d.Path) && string.Equals(System.IO.Path.GetFullPath(d.Path), System.IO.Path.GetFullPath(filePath), StringComparison.OrdinalIgnoreCase));

    public static RhinoDoc[] OpenDocuments() => g_documents.ToArray();
    public static RhinoDoc[] OpenDocuments(bool includeHeadless) => g_documents.Where(d => includeHeadless || !d.IsHeadless).ToArray();

    /// <summary>
    /// A document of the file, made active (one already open is made active); null when the file does not exist.
    /// Its contents are not read: reading .3dm files needs the host's file reader.
    /// </summary>
    public static RhinoDoc Open(string filePath, out bool wasAlreadyOpen)
    {
      var doc = FromFilePath(filePath);
      wasAlreadyOpen = doc != null;
      if (doc == null && File.Exists(filePath))
        doc = CreateNew(System.IO.Path.GetFullPath(filePath));
      doc?.BringToFront();
      return doc;
    }

    public static RhinoDoc OpenInteractive(string filePath, out bool wasAlreadyOpen) => Open(filePath, out wasAlreadyOpen);

    /// <summary>The host example has no windows: the document becomes the active one.</summary>
    public void BringToFront() => ActiveDoc = this;

    /// <summary>Sets the model's units; with scale, the objects are scaled from the old units to the new.</summary>
    public void AdjustModelUnitSystem(UnitSystem newUnitSystem, bool scale)
    {
      if (scale)
      {
        var xform = Geometry.Transform.Scale(Geometry.Point3d.Origin, RhinoMath.UnitScale(ModelUnitSystem, newUnitSystem));
        foreach (var obj in Objects.ToArray())
          Objects.Transform(obj, xform, true);
      }
      ModelUnitSystem = newUnitSystem;
    }

    public uint RuntimeSerialNumber { get; }
    public bool IsHeadless { get; private set; }
    public bool IsOpening { get; internal set; }
    public bool Modified { get; set; }
    public string Path { get; set; } = string.Empty;
    public string Name => string.IsNullOrEmpty(Path) ? string.Empty : System.IO.Path.GetFileName(Path);

    public ObjectTable Objects { get; }
    public InstanceDefinitionTable InstanceDefinitions { get; }
    public LayerTable Layers { get; }
    public GroupTable Groups { get; }
    public StringTable Strings { get; }
    public ViewTable Views { get; }
    public NamedViewTable NamedViews { get; } = new NamedViewTable();
    public DimStyleTable DimStyles { get; }
    public ViewUserInterfaceTable ViewUserInterface { get; }
    public LinetypeTable Linetypes { get; }
    public HatchPatternTable HatchPatterns { get; }
    public MaterialTable Materials { get; } = new MaterialTable();
    public RenderMaterialTable RenderMaterials { get; } = new RenderMaterialTable();
    public LightTable Lights { get; } = new LightTable();
    public Render.RenderSettings RenderSettings { get; } = new Render.RenderSettings();

    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    public double ModelRelativeTolerance { get; set; } = 0.01;
    public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;
    public double ModelAngleToleranceDegrees
    {
      get => ModelAngleToleranceRadians * 180.0 / Math.PI;
      set => ModelAngleToleranceRadians = value * Math.PI / 180.0;
    }
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public int ModelDistanceDisplayPrecision { get; set; } = 2;

    /// <summary>Values plug-ins keep with the document while it is open (not saved).</summary>
    public RuntimeDocumentData RuntimeData { get; } = new RuntimeDocumentData();

    public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes { LayerIndex = Layers.CurrentLayerIndex };

    /// <summary>Finds a file by name: as given, then next to the document.</summary>
    public string FindFile(string filename)
    {
      if (string.IsNullOrEmpty(filename))
        return string.Empty;
      if (File.Exists(filename))
        return System.IO.Path.GetFullPath(filename);
      if (!string.IsNullOrEmpty(Path))
      {
        var beside = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)) ?? string.Empty, System.IO.Path.GetFileName(filename));
        if (File.Exists(beside))
          return beside;
      }
      return string.Empty;
    }

    // Undo records: numbered and nested as the host numbers them; nothing is recorded to undo.
    public bool UndoActive { get; private set; }
    public bool RedoActive { get; private set; }
    public uint NextUndoRecordSerialNumber => m_next_undo_serial_number;

    public uint BeginUndoRecord(string description)
    {
      if (m_open_undo_record != 0)
        return 0;
      m_open_undo_record = m_next_undo_serial_number++;
      return m_open_undo_record;
    }

    public bool EndUndoRecord(uint undoRecordSerialNumber)
    {
      if (undoRecordSerialNumber == 0 || undoRecordSerialNumber != m_open_undo_record)
        return false;
      m_open_undo_record = 0;
      return true;
    }

    public void ClearUndoRecords(bool purgeDeletedObjects) { }
    public void ClearRedoRecords() { }
    public void ClearUndoRecords(uint undoSerialNumber, bool purgeDeletedObjects) { }

    public static event EventHandler<DocumentEventArgs> NewDocument;
    public static event EventHandler<DocumentEventArgs> ActiveDocumentChanged;
    public static event EventHandler<DocumentEventArgs> CloseDocument;
    public static event EventHandler<DocumentOpenEventArgs> BeginOpenDocument;
    public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
    public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
    public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
    public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
    public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
    public static event EventHandler<RhinoObjectSelectionEventArgs> DeselectObjects;
    public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;

    /// <summary>Hook for the host example: closes the document, raising CloseDocument.</summary>
    public void Dispose()
    {
      if (!g_documents.Remove(this))
        return;
      CloseDocument?.Invoke(null, new DocumentEventArgs(this));
      if (g_active == this)
        ActiveDoc = g_documents.LastOrDefault();
    }

    internal static void OnAddRhinoObject(RhinoDoc doc, RhinoObject obj) => AddRhinoObject?.Invoke(doc, new RhinoObjectEventArgs(obj));
    internal static void OnDeleteRhinoObject(RhinoDoc doc, RhinoObject obj) => DeleteRhinoObject?.Invoke(doc, new RhinoObjectEventArgs(obj));
    internal static void OnReplaceRhinoObject(RhinoDoc doc, RhinoObject oldObject, RhinoObject newObject) =>
      ReplaceRhinoObject?.Invoke(doc, new RhinoReplaceObjectEventArgs(doc, oldObject, newObject));
    internal static void OnModifyObjectAttributes(RhinoDoc doc, RhinoObject obj) =>
      ModifyObjectAttributes?.Invoke(doc, new RhinoModifyObjectAttributesEventArgs(doc, obj));
    internal static void OnDeselectAllObjects(RhinoDoc doc, int count) => DeselectAllObjects?.Invoke(doc, new RhinoDeselectAllObjectsEventArgs(doc, count));

    internal void OnSelectionChanged(RhinoObject obj, bool selected)
    {
      var handler = selected ? SelectObjects : DeselectObjects;
      handler?.Invoke(this, new RhinoObjectSelectionEventArgs(this, selected, new[] { obj }));
    }

    /// <summary>Hook for the host example: raises EndOpenDocument after it has filled a document from a file.</summary>
    public void RaiseEndOpenDocument(string fileName, bool merge, bool reference) =>
      EndOpenDocument?.Invoke(null, new DocumentOpenEventArgs(this, fileName, merge, reference));
  }
}
