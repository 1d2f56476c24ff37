/*
 * Shows zebra-stripe previews of shapes and lets the input panel switch Rhino's global zebra
 * settings. Process meshes each non-null input shape and stores the meshes and their combined
 * bounds in fields that the display methods later read. The input panel gains a Stripes category
 * holding a circle picker of fourteen presets. Clicking a swatch writes that preset to
 * ZebraAnalysisSettings and redraws the document, and the swatch matching the current settings
 * starts selected. Stripe colour and thickness therefore live in Rhino's settings rather than in
 * the component.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Display;
using Rhino.Geometry;

namespace DisplayComponents.Analysis
{
  // a zebra preset: a stripe colour, thickness and direction
  internal readonly struct ZebraPreset
  {
    public ZebraPreset(Eto.Drawing.Color colour,string colourName,int thickness,bool vertical)
    {
      Colour = colour;
      ColourName = colourName;
      Thickness = thickness;
      Vertical = vertical;
    }

    public Eto.Drawing.Color Colour { get; }
    public string ColourName { get; }
    public int Thickness { get; }        // the stripe thickness, 0 (finest) to 6 (widest)
    public bool Vertical { get; }

    public string Name => $"{ColourName}, {(Vertical ? "vertical" : "horizontal")}, thickness {Thickness}";
    /// <summary>
    /// Thickness 0 gives 8 preview stripes and thickness 6 gives 2.
    /// </summary>
    public int PreviewStripes => 8 - Thickness;  // the wider the stripe, the fewer fit the swatch

    // whether this preset matches Rhino's current zebra settings, ie the tile to highlight
    public bool IsCurrent()
    {
      // Colours are compared as ARGB integers. Isocurves must be off because Apply always turns
      // them off, so while Rhino shows isocurves no preset reads as current.
      return ZebraAnalysisSettings.VerticalStripes == Vertical
          && ZebraAnalysisSettings.StripeThickness == Thickness
          && ZebraAnalysisSettings.StripeColor.ToArgb() == Colour.ToGdi().ToArgb()
          && !ZebraAnalysisSettings.ShowIsoCurves;
    }

    // set the preset and disable isocurves
    public void Apply()
    {
      ZebraAnalysisSettings.VerticalStripes = Vertical;
      ZebraAnalysisSettings.StripeThickness = Thickness;
      ZebraAnalysisSettings.StripeColor = Colour.ToGdi();
      ZebraAnalysisSettings.ShowIsoCurves = false;
    }
  }

  // a circle picker of preset swatches; clicking one applies it
  internal sealed class ZebraPicker : CirclePicker
  {
    private readonly ZebraPreset[] _presets;

    public event EventHandler<ZebraPreset> PresetSelected;

    public ZebraPicker(ZebraPreset[] presets,int selected)
      : base(presets?.Length ?? 0,selected)
    {
      // A null array yields a picker with no circles.
      _presets = presets ?? new ZebraPreset[0];
      // The picker's index maps straight into the preset array, so the circle order is the preset
      // order.
      IndexSelected += (_,index) => { PresetSelected?.Invoke(this,_presets[index]); };
    }

    protected override string NameOf(int index) { return _presets[index].Name; }

    protected override void DrawCircle(Eto.Drawing.Graphics graphics,Eto.Drawing.GraphicsPath path,
      Eto.Drawing.RectangleF box,int index)
    {
      var preset = _presets[index];

      // a white backing, then the stripes in the preset colour
      graphics.FillPath(ZebraShader.ObjectColour,path);
      // Clipping to the circle path keeps the rectangular stripes inside the swatch.
      graphics.SetClip(path);

      var stripes = preset.PreviewStripes;
      var span = preset.Vertical ? box.Width : box.Height;
      // Each stripe fills half a step, so stripe and gap are equal in width. For example, a
      // 40-wide vertical swatch at thickness 2 has 6 stripes with a step of about 6.67, each about
      // 3.33 wide.
      var step = span / stripes;
      for (int i = 0; i < stripes; i++)
      {
        float offset = i * step;
        var stripe = preset.Vertical
          ? new Eto.Drawing.RectangleF(box.X + offset,box.Y,0.5f * step,box.Height)
          : new Eto.Drawing.RectangleF(box.X,box.Y + offset,box.Width,0.5f * step);
        graphics.FillRectangle(preset.Colour,stripe);
      }

      graphics.ResetClip();
    }
  }

  [GrasshopperIO.IoId("00000000-7952-4f6f-81f8-adde6d49c3ab")]
  [Author("ObleDor")]
  public sealed class ZebraShader : Grasshopper2.Components.Component
  {
    /// <summary>
    /// These fields are written by Process and read by the display methods; DisplayFaces copies the
    /// array reference to a local so that one draw uses a single array.
    /// </summary>
    private Mesh[] _meshes;
    private BoundingBox _bounds;

    public ZebraShader()
      : base(new Nomen("Zebra Display","Visualise the curvature continuity of a shape using zebra stripes.",
        "Display","Analysis",3,Rank.Normal))
    {
    }

    public ZebraShader(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
    {
      var input = inputs.AddSurface("Shape","Sh","Surface to analyse.",Access.Tree);
      input.Display = ObjectDisplay.Hidden;
      input.AcceptMeshes = true; // zebra reflects on shapes, not just trimmed breps
    }
    protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs) { }

    // the object colour beneath the zebra stripes
    public static Eto.Drawing.Color ObjectColour => Eto.Drawing.Colors.White;

    // the fourteen preset swatches: black and pink horizontal stripes, yellow and lime vertical ones
    private static ZebraPreset[] Presets()
    {
      // Four black plus three pink horizontal presets, and four yellow plus three lime vertical
      // ones, make fourteen.
      var list = new List<ZebraPreset>(14);

      foreach(var thickness in new[] { 0,2,4,6 })
        list.Add(new ZebraPreset(Eto.Drawing.Colors.Black,"Black",thickness,false));

      foreach(var thickness in new[] { 1,3,5 })
        list.Add(new ZebraPreset(OpenColor.Pink8,"Pink",thickness,false));

      foreach(var thickness in new[] { 0,2,4,6 })
        list.Add(new ZebraPreset(OpenColor.Yellow9,"Yellow",thickness,true));

      foreach(var thickness in new[] { 1,3,5 })
        list.Add(new ZebraPreset(OpenColor.Lime8,"Lime",thickness,true));

      return list.ToArray();
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      AppendStripesToInputPanel(panel);
    }

    private void AppendStripesToInputPanel(InputPanel panel)
    {
      var presets = Presets();
      int selected = -1;
      // The first matching preset is selected; -1 means no preset matches the current settings.
      for (int i = 0;i < presets.Length && selected < 0;i++)
        if (presets[i].IsCurrent()) selected = i;

      using (panel.BeginCategory("Stripes"))
      {
        var picker = new ZebraPicker(presets,selected);
        picker.PresetSelected += (sender,preset) =>
        {
          preset.Apply();
          // Zebra settings are global to Rhino, so the document display is redrawn to show the
          // change.
          Document?.Display.UpdateDisplay();
        };
        panel.Add(picker);
      }

      panel.MoveCategoryBelow("Stripes","State");
    }

    protected override void Process(Grasshopper2.Components.IDataAccess access)
    {
      access.GetITree(0,out var shapes);

      var meshes = new List<Mesh>(shapes.ItemCount);
      // An input with no non-null shapes leaves both the mesh array and the bounds empty, so
      // nothing is drawn.
      var bounds = BoundingBox.Empty;

      foreach (var shape in shapes.NonNullItems)
      {
        // convert to meshes directly here, off the draw thread
        var mesh = DraftAngleShader.ShapeToMesh(shape,0);
        meshes.Add(mesh);
        bounds.Union(mesh.GetBoundingBox(true));
      }

      _meshes = meshes.ToArray();
      _bounds = bounds;
    }

    public override BoundingBox DisplayBounds() { return _bounds; }

    public override void DisplayFaces(DisplayPipeline pipeline,Guises guises,ref BoundingBox extents)
    {
      var meshes = _meshes;
      // This check also covers the time before the first Process call, when the field is still
      // null.
      if (meshes.IsNullOrEmpty()) return;

      foreach (var mesh in meshes)
        pipeline.DrawZebraPreview(mesh,ObjectColour.ToGdi());
    }
  }
}
