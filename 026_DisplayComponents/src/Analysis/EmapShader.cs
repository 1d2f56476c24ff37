/*
 * Displays shapes with an environment map preview and produces no output data. Process meshes
 * every non-null input item and keeps the meshes and their combined bounds in fields that
 * DisplayFaces and DisplayBounds read. DisplayFaces draws each mesh with Rhino's current emap
 * analysis state, swapping in the map chosen in the input panel. That choice is stored with the
 * component, and it is resolved lazily and cached per name.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Documentation;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Rhino.ApplicationSettings;
using Rhino.Display;
using Rhino.Geometry;
using Drawing = System.Drawing;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-4297-45b6-a1b8-e52854f8797c")]
  [Author("ObleDor")]
  public sealed class EmapShader : Component
  {
    #region constructors
    public EmapShader()
      : base(new Nomen(name: "Emap Display",
                       info: "Visualise the reflective properties of a shape using an environmental map.",
                       chapter: "Display", section: "Analysis", slot: 3, Rank.Normal))
    { }

    public EmapShader(IReader reader) : base(reader)
    {
      // The key is written only when a map is set, so its absence means no map was chosen and the
      // property stays null.
      if (reader.HasItem((Name)"EnvironmentMap"))
        EnvironmentMap = reader.String((Name)"EnvironmentMap");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      if (!string.IsNullOrEmpty(EnvironmentMap))
        writer.String((Name)"EnvironmentMap", EnvironmentMap);
    }
    #endregion

    #region methods
    protected override void AddInputs(InputAdder inputs)
    {
      var shape = inputs.AddSurface("Shape", "Sh", "Surface or mesh to display.", Access.Tree);
      shape.Display = ObjectDisplay.Visible;
      shape.AcceptMeshes = true;
    }

    protected override void AddOutputs(OutputAdder outputs)
    { }
    #endregion

    #region properties
    /// <summary>Path to the Emap to display with.</summary>
    public string EnvironmentMap { get; set; }
    #endregion

    #region helpers
    // A resolution is remembered with the name it was made for, so a name that is not installed is not looked up
    // again on every redraw. Changing the name retries.
    private string _resolvedFor;
    private string _resolved;

    /// <summary>The Emap to display with, resolved against what is installed; null when it cannot be found.</summary>
    private string ResolvedEnvironmentMap()
    {
      var name = EnvironmentMap;
      if (string.IsNullOrEmpty(name)) return null;

      // The first call compares against a null _resolvedFor and resolves. A failed resolution is
      // cached as null too, until the name changes.
      if (!string.Equals(name, _resolvedFor, StringComparison.Ordinal))
      {
        _resolvedFor = name;
        _resolved = Resolve(name);
      }

      return _resolved;
    }

    // Accepts a path, or a file name looked up among the installed and the generated maps.
    private static string Resolve(string path)
    {
      // An existing file path is used as is; otherwise only its file name counts, searched in
      // installed, default and generated maps in that order. E.g. a missing 'D:/maps/Fresnel.png'
      // falls back to the generated Fresnel.png.
      if (System.IO.File.Exists(path)) return path;

      var leaf = LeafOf(path);
      if (string.IsNullOrEmpty(leaf)) return null;

      return FindByLeaf(EmapAnalysisSettings.GetFileNames(), leaf)
          ?? FindByLeaf(EmapAnalysisSettings.GetDefaultFileNames(), leaf)
          ?? FindByLeaf(GeneratedEmaps.GetFileNames(), leaf);
    }

    private static string FindByLeaf(string[] files, string leaf)
    {
      if (files.IsNullOrEmpty()) return null;

      foreach (var file in files)
        if (string.Equals(LeafOf(file), leaf, StringComparison.OrdinalIgnoreCase)) return file;

      return null;
    }

    private static string LeafOf(string path)
    {
      if (string.IsNullOrEmpty(path)) return null;

      // Taking the later of either separator handles mixed paths: 'a/b\c.png' gives 'c.png'.
      var slash = Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/'));
      return slash < 0 ? path : path.Substring(slash + 1);
    }

    // The panel offers Rhino's installed maps and the generated ones; unset it shows Rhino's current map.
    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      AppendEnvironmentToInputPanel(panel);
    }

    private void AppendEnvironmentToInputPanel(InputPanel panel)
    {
      // Default maps are offered only when no installed maps are listed, and generated maps are
      // appended in either case.
      var files = EmapAnalysisSettings.GetFileNames();
      if (files.IsNullOrEmpty())
        files = EmapAnalysisSettings.GetDefaultFileNames();

      files = Merge(files, GeneratedEmaps.GetFileNames());
      if (files.IsNullOrEmpty()) return;

      Array.Sort(files, CompareNames);

      // With no map set or none resolved, the picker highlights Rhino's current map; this is only
      // a display default and is not stored.
      var selected = ResolvedEnvironmentMap();
      if (string.IsNullOrEmpty(selected))
        selected = EmapAnalysisSettings.FileName;

      using (panel.BeginCategory("Environment"))
      {
        var control = new EmapPicker(files, selected);
        control.MapSelected += (sender, file) =>
        {
          // Picking the map already stored, ignoring case, returns early, so no undo step is
          // recorded.
          if (string.Equals(file, EnvironmentMap, StringComparison.OrdinalIgnoreCase)) return;

          // The undo record is added before EnvironmentMap changes, while the old value is still
          // in place. Afterwards the display is asked to redraw, because the map affects only the
          // preview.
          AddUndoRecord(new VerbNoun("Set", "Environment"),
                        new PropertyAction(this, nameof(EnvironmentMap), Effects.ExpireDisplay, autoExtend: true));
          EnvironmentMap = file;
          Document?.Display.UpdateDisplay();
        };

        panel.Add(control);
      }

      panel.MoveCategoryBelow("Environment", "State");
    }

    private static string[] Merge(string[] a, string[] b)
    {
      var list = new List<string>();
      if (!a.IsNullOrEmpty()) list.AddRange(a);
      if (!b.IsNullOrEmpty()) list.AddRange(b);
      return list.ToArray();
    }

    private static int CompareNames(string a, string b)
      => string.Compare(System.IO.Path.GetFileNameWithoutExtension(a), System.IO.Path.GetFileNameWithoutExtension(b),
                        StringComparison.OrdinalIgnoreCase);
    #endregion

    #region methods
    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out ITree tree);

      // ShapeToMesh throws on a shape it cannot mesh, which stops Process before the fields below
      // are replaced.
      var meshes = new List<Mesh>(tree.ItemCount);
      var bounds = BoundingBox.Empty;

      foreach (var item in tree.NonNullItems)
      {
        var mesh = DraftAngleShader.ShapeToMesh(item, 0);
        meshes.Add(mesh);
        bounds.Union(mesh.GetBoundingBox(accurate: true));
      }

      _meshes = meshes.ToArray();
      _bounds = bounds;
    }
    #endregion

    #region display
    private Mesh[] _meshes;
    private BoundingBox _bounds;

    public override BoundingBox DisplayBounds() => _bounds;

    public override void DisplayFaces(DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
    {
      // The field is read once into a local, so the loop works on a single array even if Process
      // replaces it.
      var meshes = _meshes;
      if (meshes.IsNullOrEmpty()) return;

      var state = EmapAnalysisSettings.GetCurrentState();
      // The current settings supply everything but the file name, which is null when the chosen
      // map cannot be found.
      state.FileName = ResolvedEnvironmentMap();

      foreach (var mesh in meshes)
        pipeline.DrawEmapPreview(mesh, Drawing.Color.White, state);
    }
    #endregion
  }
}
