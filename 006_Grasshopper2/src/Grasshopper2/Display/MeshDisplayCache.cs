using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;

namespace Grasshopper2.Display;

/// <summary>
/// Caches one result's meshes and, when drawn, sorts them into a shared static list that all
/// instances draw from together; it has faces only, no wires.
/// </summary>
sealed class MeshDisplayCache : DisplayCache
{
  private readonly DisplayMesh[] _meshes;

  static bool _useNewShader = false;
  static bool _useNewShaderSync = false;

  /// <summary>
  /// Reads the setting once, then follows its Changed event, so later reads cost no settings
  /// lookup.
  /// </summary>
  internal static bool UseNewShader
  {
    get
    {
      // Lazily subscribe
      if (!_useNewShaderSync)
      {
        _useNewShaderSync = true;
        _useNewShader = Settings.DisplayNewShader.Value;

        Settings.DisplayNewShader.Changed += (_, _) => _useNewShader = Settings.DisplayNewShader.Value;
      }

      return _useNewShader;
    }
  }

  public MeshDisplayCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayMesh[] meshes) :
    base(obj, solution, clipping)
  {
    _meshes = meshes;
  }

  public override bool HasFaces => true;
  public override bool HasWires => false;

  internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises)
  {
  }

  internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises)
  {
    DrawFacesInternal_Unified(pipeline, guises);
  }

  /// <summary>
  /// Adds one cached item per mesh; nothing is drawn here, drawing happens later from the static
  /// caches.
  /// </summary>
  private void DrawFacesInternal_Unified(DisplayPipeline pipeline, Guises guises)
  {
    var foundingSelected = Object.FoundingObject.Selected;

    var expiringFactor = ExpirationFactor;

    // Skip any objects that are static, but have nothing to cache due to view settings
    if (!UpdateStaticCaches) 
    {
      if (expiringFactor <= 0) return;
    }

    // Prepare static cache readiness
    if (IsExpiring)
    {
      // Mark the caches as holding fading items
      lock (_cacheItems) { _fadeAnimating = true; }
    }

    var useNewShader = UseNewShader;

    var meshCount = _meshes.Length;
    // Walks the meshes back to front; the sorted insert below decides the final order, not this
    // loop.
    for (var i = meshCount - 1; i >= 0; i--)
    {
      var dispMesh = _meshes[i];

      var standardGuise = guises.Standard.FindAppropriateGuise(dispMesh.Kind); // Find the standard guise head (or body)
      var selectedGuise = foundingSelected ? guises.Selected.FindAppropriateGuise(dispMesh.Kind) : null;

      // Resolve type and per-object priority of guise and colour (via. meta)
      var face = GuiseFacet.FullyResolve(dispMesh, standardGuise, selectedGuise,
        guises.Standard.MeshEdges, foundingSelected ? guises.Selected.MeshEdges : null,
        out var shader);

      if (useNewShader)
      {
        // The shaded settings come from the resolved face, with per-mesh edge, override and fade
        // adjustments applied on top.
        var settings = new ShadedDisplaySettings(face, in shader);

        // the shaded setting is stored per GuiseFace but per-DisplayMesh info is still reported via HasEdge
        if (!dispMesh.DrawEdges) settings.Wireframe = false;

        // caller-supplied shader overrides (e.g. ViewportMaterial roughness/metallic/etc)
        if (dispMesh.ShaderOverrides is { } ov) settings.ApplyMeta(ov);

        var hasPerVertexColours = dispMesh.HasVertexColours;

        // Fade example: a factor of 0.5 gives stippling 25 and dark desaturation 0.5^0.25, about
        // 0.84.
        if (expiringFactor > 0)
        {
          settings.SetStipplingTo(50f * expiringFactor);
          settings.darkDesaturation = (float)Math.Pow(expiringFactor, 0.25);
        }

        var item = new CachedDrawItem(dispMesh.Mesh, dispMesh.MeshGpuId, settings, foundingSelected, dispMesh.HasMeta);

        lock (_cacheItems)
        {
          // Keeps _cacheItems sorted so items sharing a shader sit next to each other; the
          // complement of a negative result is the insert position.
          var index = _cacheItems.BinarySearch(item, CachedDrawItemComparer.Instance);
          if (index < 0) index = ~index;
          _cacheItems.Insert(index, item);
          // Runs are rebuilt lazily on the next draw, not here.
          _runsDirty = true;
        }
      }
      else
      {
        var item = new CachedDrawItem(dispMesh.Mesh, face, expiringFactor, foundingSelected, dispMesh.HasMeta);

        lock (_cacheItems)
        {
          // The classic path keeps the same sort order but never uses runs, so it does not mark
          // them dirty.
          var index = _cacheItems.BinarySearch(item, CachedDrawItemComparer.Instance);
          if (index < 0) index = ~index;
          _cacheItems.Insert(index, item);
        }
      }
    }
  }

  #region Cache APIs

  internal static bool UpdateStaticCaches { get; set; } = false;

  /// <summary>
  /// Consecutive same-shader draw items merged into one multi-mesh draw.
  /// Each run holds a native geometry pointer array; rebuilt when <see cref="_runsDirty"/> is set.
  /// Dirty is set on new-shader _cacheItems inserts and by WipeStaticCaches (the only place items are removed).
  /// </summary>
  private sealed class DrawRun : IDisposable
  {
    public ShadedDisplaySettings Settings;
    public ShadedDisplaySettings FaceSettings; // Settings with Wireframe off — the surface pass
    public bool HasEdges;                      // any edge thickness non-zero — gates the per-class edge overlays
    public bool Selected;                      // per-item edge colours are resolved from this at draw time
    public byte Tier;
    public bool Transparent;
    public BoundingBox Box;
    public ulong BatchId;
    public SimpleArrayGeometryPointer Meshes;

    public void Dispose()
    {
      Meshes?.Dispose();
      Meshes = null;
    }
  }
  static readonly List<DrawRun> _runs = new();
  static bool _runsDirty = true;

  /// <summary>Caps run size so the geometry pointer array stays small.</summary>
  const int MaxRunMeshes = 256;

  /// <summary>
  /// Mixed into the batch id so runs that differ only by tier hash differently.
  /// </summary>
  const ulong TierBatchSalt = 0x5E1EC7ED00000000UL;

  static void DisposeRuns()
  {
    foreach (var run in _runs) run.Dispose();
    _runs.Clear();
  }

  /// <summary>
  /// Groups the sorted _cacheItems into runs of up to MaxRunMeshes that share a shader; must be
  /// called under the _cacheItems lock.
  /// </summary>
  static void RebuildRuns()
  {
    DisposeRuns();

    var i = 0;
    while (i < _cacheItems.Count)
    {
      var head = _cacheItems[i];

      var run = new List<GeometryBase>();
      var builder = MeshGpuRegistry.BatchId.Begin();
      var lastToken = 0UL;

      var j = i;
      // A shader group larger than 256 meshes is split over several consecutive runs.
      while (j < _cacheItems.Count && run.Count < MaxRunMeshes)
      {
        var item = _cacheItems[j];
        if (j > i && !CachedDrawItemComparer.SameRun(in head, in item)) break;

        // The array is sorted by (shader, mesh), so stacked copies arrive adjacent — skip the duplicate.
        if (run.Count > 0 && item.MeshGpuId == lastToken) { j++; continue; }

        run.Add(item.Mesh);
        lastToken = item.MeshGpuId;
        builder.Add(lastToken);
        j++;
      }

      var box = BoundingBox.Empty;
      foreach (var m in run) box.Union(m.GetBoundingBox(accurate: false));

      // The batch id also pins the tier, not just the shader and meshes it was built from.
      builder.Add(TierBatchSalt + head.Tier);

      var faceSettings = head.Settings;
      faceSettings.Wireframe = false;

      // Edges are drawn only when wireframe is on and some edge class has a thickness.
      var edgeSettings = head.Settings;
      // NonManifoldThickness is tested with != 0 while the others use > 0; either way any non-zero
      // thickness makes the run draw edges.
      var hasEdges = edgeSettings.Wireframe &&
        (edgeSettings.WeldedThickness > 0 || edgeSettings.UnweldedThickness > 0 ||
         edgeSettings.NakedThickness > 0 || edgeSettings.NonManifoldThickness != 0);

      _runs.Add(new DrawRun
      {
        Settings = head.Settings,
        FaceSettings = faceSettings,
        HasEdges = hasEdges,
        Selected = head.Selected,
        Tier = head.Tier,
        Transparent = head.Transparent,
        Box = box,
        BatchId = builder.Finish(head.Signature),
        Meshes = new SimpleArrayGeometryPointer(run)
      });

      // j is always past i here, because the head item is always added, so the outer loop always
      // advances.
      i = j;
    }

    _runsDirty = false;
  }

  static long _builtSignature = long.MinValue; // Invalidate the system by default
  static bool _fadeAnimating = false; // this is reset to false whenever the static caches are wiped
  static HashSet<Guid> _cacheView = null; // Views that have drawn the caches since the last wipe

  static readonly List<CachedDrawItem> _cacheItems = new(capacity: 1000);

  // True once the static caches are fully built / up-to-date
  // false while they are being (re)built — set by MarkStaticBuildComplete.
  // Never cleared outside a wipe.
  static bool _builtComplete = false;

  /// <summary>
  /// Returns true when the caller should wipe and rebuild the static caches before drawing.
  /// </summary>
  internal static bool AreStaticCachesStale(long signature, DisplayPipeline pipeline)
  {
    lock(_cacheItems)
    {
      if (signature != _builtSignature) return true; // Always regenerate if signature differs
      if (!_builtComplete) return true;              // Not finished building — don't draw from caches yet
      if (!_fadeAnimating) return false; // Never regenerate if there are no expiring effects

      // The first view to ask after a wipe gets true and builds the caches; later views are judged
      // by whether they have drawn.
      if (_cacheView == null) { _cacheView = new HashSet<Guid>(); return true; } // Indicate a change, allowing the calling view to generate the caches
      var view = pipeline?.Viewport;
      if (view == null) return false; // If there is no viewport, don't rebuild

      // While animating, views that have drawn from the caches regenerate them.
      return _cacheView.Contains(view.Id);
    }
  }

  /// <summary>
  /// Clears every static cache and records the signature it is now being built for;
  /// MarkStaticBuildComplete must follow before AreStaticCachesStale returns false again.
  /// </summary>
  internal static void WipeStaticCaches(long signature, DisplayPipeline pipeline)
  {
    var usingNewShader = UseNewShader;

    if (usingNewShader) DirectDrawing.ClearCache(pipeline);

    lock(_cacheItems)
    {
      // Expiring resources only exist on the classic path; the new-shader path has
      // nothing per-item to free (runs hold their own geometry, disposed below).
      if (!usingNewShader)
      {
        // On the classic path each item owns its face, which is released here before the list is
        // cleared.
        foreach (var item in _cacheItems)
          item.Face.Dispose(); // Free up the expiration pens (possibly external resources)
      }

      _cacheView = null; // Causes all views to regenerate the cache
      _cacheItems?.Clear();
      DisposeRuns();
      _runsDirty = true;
      _builtSignature = signature;
      _fadeAnimating = false; // Animated expirations are no longer cached
      _builtComplete = false; // assume not done until marked complete.
    }
  }

  /// <summary>
  /// Mark the static caches as fully built.
  /// </summary>
  internal static void MarkStaticBuildComplete()
  {
    lock (_cacheItems) _builtComplete = true;
  }

  /// <summary>
  /// Draws either the opaque or the transparent items, chosen by the flag, so callers make one pass
  /// of each.
  /// </summary>
  internal static void DrawStaticCaches(DisplayPipeline pipeline, bool transparent)
  {
    lock(_cacheItems)
    {
      if (_cacheItems.Count == 0) return;
      if (_cacheView == null) _cacheView = new HashSet<Guid>();

      // Tier 2 items are drawn with a selection lift pushed onto the model transform.
      var vp = pipeline.Viewport;
      if (vp != null) _cacheView.Add(vp.Id);
      // The lift is multiplied with the current model transform so it adds to it instead of
      // replacing it.
      var baseTransform = vp == null ? Transform.Identity : pipeline.ModelTransform;
      var lifted = false;
      void Lift(BoundingBox box)
      {
        if (vp == null) return;
        var lift = SelectionLift(vp, box);
        if (lift.Equals(Transform.Identity)) return;
        pipeline.PushModelTransform(lift * baseTransform);
        lifted = true;
      }
      void Unlift()
      {
        if (!lifted) return;
        pipeline.PopModelTransform();
        lifted = false;
      }

      // Transparent items test depth but do not write it, so they do not hide each other; the
      // finally block turns writing back on.
      if (transparent) pipeline.EnableDepthWriting(false);

      try
      {
        if (UseNewShader)
        {
          if (_runsDirty) RebuildRuns();

          for (var i = 0; i < _runs.Count; i++)
          {
            var run = _runs[i];
            if (run.Transparent != transparent) continue;

            if (run.Tier == 2) Lift(run.Box);
            DirectDrawing.DrawG2(pipeline, run.Meshes, run.FaceSettings, run.BatchId);
            Unlift();
          }
          // The new-shader path draws faces only; edges are drawn by DrawStaticEdges.
          return;
        }

        // Reuse draw materials and hatching across same-shader draws
        var previousHash = 0;
        var material = (DisplayMaterial)null;
        var currentHatchStyle = Stripe.Flat;
        var currentEffect = 0f;

        for (var i = 0; i < _cacheItems.Count; i++)
        {
          if (_cacheItems[i].Transparent != transparent) continue;

          var mesh = _cacheItems[i].Mesh;
          var face = _cacheItems[i].Face;
          var expiringOpacity = _cacheItems[i].Expiration;

          // Pops any lift left by the previous item before deciding on this one.
          Unlift();
          if (_cacheItems[i].Tier == 2) Lift(mesh.GetBoundingBox(accurate: false));
          // A mesh with one colour per vertex is drawn with its own colours, so the fade uses the
          // pipeline effect instead of a material.
          if (mesh.VertexColors.Count == mesh.Vertices.Count)
          {
            // Vertex colours the shader pipe does not handle internally
            if (expiringOpacity != currentEffect)
            {
              SetExpirationEffect(pipeline, expiringOpacity);
              currentEffect = expiringOpacity;
            }

            pipeline.DrawMeshFalseColors(mesh);
          }
          else
          {
            // Create a draw material from the face visual (if needed)
            if (face.Hash != previousHash)
            {
              material = face.Material();
              previousHash = face.Hash;
            }

            // Handle face hatching
            if (currentHatchStyle != face.Hatching)
            {
              LoadFaceHatching(face.Hatching, pipeline);
              currentHatchStyle = face.Hatching;
            }

            // Draw with a faded material while expiring
            pipeline.DrawMeshShaded(mesh, (expiringOpacity > 0f) ? FadeMaterial(material, expiringOpacity) : material);
          }
        }

        // Reset any hatching and effects used
        if (currentHatchStyle != Stripe.Flat) LoadFaceHatching(Stripe.Unset, pipeline);
        if (currentEffect != 0f) SetExpirationEffect(pipeline, 0f);
        return;
      }
      finally
      {
        Unlift();
        if (transparent) pipeline.EnableDepthWriting(true);
      }
    }
  }

  /// <summary>
  /// Draw the edges of the new-shader cache per edge class. Edge colours fold in the
  /// guise body and its selected colour.
  /// </summary>
  internal static void DrawStaticEdges(DisplayPipeline pipeline, Guises guises)
  {
    // Edges exist only on the new-shader path; the classic path draws none here.
    if (!UseNewShader) return;

    lock (_cacheItems)
    {
      if (_cacheItems.Count == 0) return;
      if (_runsDirty) RebuildRuns();

      // Bias edge draws towards the camera.
      var vp = pipeline.Viewport;
      var baseTransform = vp == null ? Transform.Identity : pipeline.ModelTransform;
      var lifted = false;
      var bias = pipeline.ZBiasMode;
      try
      {
        // Biases edges toward the camera so they are not hidden by the surfaces they lie on; the
        // previous mode is restored in finally.
        pipeline.ZBiasMode = ZBiasMode.TowardsCamera;
        for (var i = 0; i < _runs.Count; i++)
        {
          var run = _runs[i];
          if (!run.HasEdges) continue;

          if (vp != null && run.Tier == 2)
          {
            var lift = SelectionLift(vp, run.Box);
            if (!lift.Equals(Transform.Identity))
            {
              pipeline.PushModelTransform(lift * baseTransform);
              lifted = true;
            }
          }

          // Per-item edge colours: the run pins selection, so we resolve once per run, not per item.
          var innerColour  = EdgeColour(guises, run.Selected, CurveKind.InnerEdge);
          var nakedColour  = EdgeColour(guises, run.Selected, CurveKind.NakedEdge);
          var nonManifoldColour = EdgeColour(guises, run.Selected, CurveKind.NonManifold);

          var s = run.Settings;
          // Edge classes that share a colour are merged into one draw; a class with its own colour
          // gets a separate draw below with the others set to zero.
          DrawEdgeClasses(pipeline, run, innerColour,
            welded: s.WeldedThickness, unwelded: s.UnweldedThickness,
            naked: nakedColour == innerColour ? s.NakedThickness : 0,
            nonManifold: nonManifoldColour == innerColour ? s.NonManifoldThickness : 0);
          if (nakedColour != innerColour)
            DrawEdgeClasses(pipeline, run, nakedColour, welded: 0, unwelded: 0,
              naked: s.NakedThickness,
              nonManifold: nonManifoldColour == nakedColour ? s.NonManifoldThickness : 0);
          if (nonManifoldColour != innerColour && nonManifoldColour != nakedColour)
            DrawEdgeClasses(pipeline, run, nonManifoldColour, welded: 0, unwelded: 0,
              naked: 0, nonManifold: s.NonManifoldThickness);

          if (lifted) { pipeline.PopModelTransform(); lifted = false; }
        }
      }
      finally
      {
        if (lifted) pipeline.PopModelTransform();
        pipeline.ZBiasMode = bias;
      }
    }
  }

  /// <summary>
  /// Gets the standard colour for the edge kind, replaced by the selected colour only when selected
  /// and that guise has one.
  /// </summary>
  private static ulong EdgeColour(Guises guises, bool selected, CurveKind kind)
  {
    var body = guises.Standard.FindAppropriateGuise(kind).Colour;
    if (selected)
    {
      var head = guises.Selected.FindAppropriateGuise(kind);
      if (head.HasColour) body = head.Colour;
    }
    return ColourConversion.ShadingColour(body);
  }

  /// <summary>
  /// One edge-style's worth of thicknesses, drawn through the run's shaded settings with the
  /// resolved edge colour swapped into both channels.
  /// </summary>
  private static void DrawEdgeClasses(DisplayPipeline pipeline, DrawRun run, ulong colour,
    uint welded, uint unwelded, uint naked, uint nonManifold)
  {
    // With every thickness zero there is nothing to draw, so the call is skipped.
    if (welded == 0 && unwelded == 0 && naked == 0 && nonManifold == 0) return;
    var s = run.Settings;
    s.Striping = false;
    s.diffuseColor  = colour;
    s.emissionColor = colour;
    s.WeldedThickness = welded;
    s.UnweldedThickness = unwelded;
    s.NakedThickness  = naked;
    s.NonManifoldThickness = nonManifold;
    DirectDrawing.DrawG2(pipeline, run.Meshes, s, run.BatchId);
  }

  /// <summary>
  /// Example: with factor 1, a red channel of 220 becomes 220 + (20-220)*0.9 = 40, and transparency
  /// rises by 0.8, capped at 0.9.
  /// </summary>
  static DisplayMaterial FadeMaterial(DisplayMaterial material, float factor)
  {
    var current = new DisplayMaterial(material);

    var originalColor = material.Diffuse;
    var factor2 = 0.9f * factor;

    current.Diffuse = Color.FromArgb
    (
      originalColor.A,
      (int) (originalColor.R + (20 - originalColor.R) * factor2),
      (int) (originalColor.G + (20 - originalColor.G) * factor2),
      (int) (originalColor.B + (20 - originalColor.B) * factor2)
    );

    current.Transparency = Math.Min(0.9, material.Transparency + 0.8 * factor);
    return current;  // Ignore reflectivity
  }

  static void SetExpirationEffect(DisplayPipeline pipeline, float factor)
  {
    if (factor > 0)
    {
      // Convert the recent status into the material opacity
      var upOpacity = 0.9f * factor; // remap 100% to 90% and 0% to 0%

      // Fade the color towards a dark gray
      var originalGray = 20;
      pipeline.DisplayPipelineAttributes.SetColorFadeEffect
      (
        Color.FromArgb(originalGray, originalGray, originalGray),
        upOpacity
      );
      pipeline.DisplayPipelineAttributes.SetDitherTransparencyEffect(upOpacity * 0.8f);
    }
    else
    {
      // A zero opacity turns the effect off; the colour passed then has no visible effect.
      pipeline.DisplayPipelineAttributes.SetColorFadeEffect
      (
        Color.FromArgb(red: 255, green: 155, blue: 0),
        opacity: 0f
      );
      pipeline.DisplayPipelineAttributes.SetDitherTransparencyEffect(opacity: 0f);
    }
  }

  static void LoadFaceHatching(Stripe style, DisplayPipeline pipeline)
  {
    switch (style)
    {
      case Stripe.Thin:
        pipeline.DisplayPipelineAttributes.SetDiagonalHatchEffect(thickness: 0.1f, spacing: 5);
        break;
      case Stripe.Wide:
        pipeline.DisplayPipelineAttributes.SetDiagonalHatchEffect(thickness: 0.1f, spacing: 20);
        break;
      case Stripe.Unset:
      case Stripe.Flat:
        pipeline.DisplayPipelineAttributes.SetDiagonalHatchEffect(thickness: 0, spacing: 0);
        break;
      default:
        break;
    }
  }
  #endregion
}
