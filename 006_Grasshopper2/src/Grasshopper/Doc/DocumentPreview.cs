/*
 * Draws a document's previewable objects into Rhino viewports and stores the preview's settings
 * and named rule texts. Setting Enabled attaches or detaches handlers for post-draw and
 * bounding-box events. The draw handler records the box covered by what it drew, and the
 * bounding-box handler pads that box so the viewport clips around it. Setting RuleName parses the
 * matching rule text; Assign then expands it, hands it to every document object and schedules a
 * redraw. Store and Restore use the same keys, with rule entries numbered by an index counter.
 */
using System;
using System.Diagnostics;
using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper.Collections;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.UI;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Doc
{
  [IoId("00000000-98e8-4b08-b568-6884877317f6")]
  public sealed class DocumentPreview : IStorable
  {
    private bool _enabled;
    private PreviewRules _currentRules;
    private BoundingBox _clipTight;
    private BoundingBox _clipLoose;
    private bool _drawWires = true;
    private bool _drawMeshes = true;
    public NamedListWithDefault<string> Rules { get; } = new NamedListWithDefault<string>(string.Empty, StringComparison.Ordinal);
    private string _ruleName = string.Empty;

    public DocumentPreview(Document doc)
    {
      Document = doc ?? throw new ArgumentNullException(nameof(doc));
      Throttling = ThrottlingSlow;
    }

    public void Store(IWriter writer)
    {
      writer.Boolean("Enabled", Enabled);
      writer.Boolean("DrawWires", DrawWires);
      writer.Boolean("DrawMeshes", DrawMeshes);
      writer.TimeSpan("Throttling", Throttling);

      writer.String("RulePattern", RuleName ?? string.Empty);
      var count = 0;
      foreach (var name in Rules.Names)
      {
        // A null name is written as "Rule n" with a one-based index, so the second entry becomes
        // "Rule 2".
        writer.String(new Name("RuleName", count), name ?? $"Rule {count + 1}");
        writer.String(new Name("RuleCode", count), Rules[name] ?? string.Empty);
        count++;
      }

      // The unnamed rule is written as an extra entry with an empty name, and only when it has
      // visible text; count includes it, so RuleCount covers every entry written.
      if (!string.IsNullOrWhiteSpace(Rules.Unnamed))
      {
        writer.String(new Name("RuleName", count), string.Empty);
        writer.String(new Name("RuleCode", count), Rules.Unnamed);
        count++;
      }

      writer.Integer32("RuleCount", count);
    }

    public void Restore(IReader reader)
    {
      DrawWires = reader.Boolean("DrawWires");
      DrawMeshes = reader.Boolean("DrawMeshes");
      // Setting Enabled here subscribes the display handlers and schedules a redraw when the value
      // changes.
      Enabled = reader.Boolean("Enabled");
      // Data without a Throttling item falls back to the slow setting.
      Throttling = ThrottlingSlow;
      if (reader.HasItem("Throttling")) Throttling = reader.TimeSpan("Throttling");

      if (reader.HasItem("RuleCount"))
      {
        var count = reader.Integer32("RuleCount");
        for (var i = 0; i < count; i++)
        {
          var name = reader.String(new Name("RuleName", i));
          var text = reader.String(new Name("RuleCode", i));
          Rules[name] = text;
        }

        // A fresh GUID can't match the stored pattern, so the RuleName setter below can't exit
        // early and always parses and applies the restored rule.
        _ruleName = Guid.NewGuid().ToString();
        RuleName = reader.String("RulePattern");
        return;
      }

      // With no stored rules, the name is cleared; if it was already empty the setter returns
      // without recomputing the current rules.
      RuleName = string.Empty;
    }

    #region properties

    public Document Document { get; }

    /// <summary>
    /// Semblance structure that determines how things will be highlighted in the preview.
    /// If null, the user's default semblance structure will be used.
    /// </summary>
    public Semblances Semblances { get; set; }

    public bool Enabled
    {
      get => _enabled;
      set
      {
        if (_enabled == value) return;
        _enabled = value;

        // Removing the handlers before adding them means each handler is attached at most once.
        DisplayPipeline.PostDrawObjects -= PreviewPostDrawObjects;
        DisplayPipeline.CalculateBoundingBox -= PreviewClippingBox;
        DisplayPipeline.CalculateBoundingBoxZoomExtents -= PreviewClippingBox;

        if (value)
        {
          DisplayPipeline.PostDrawObjects += PreviewPostDrawObjects;
          DisplayPipeline.CalculateBoundingBox += PreviewClippingBox;
          DisplayPipeline.CalculateBoundingBoxZoomExtents += PreviewClippingBox;
        }

        Schedule();
      }
    }

    public bool DrawWires
    {
      get => _drawWires;
      set
      {
        if (_drawWires == value) return;
        _drawWires = value;
        Schedule();
      }
    }

    public bool DrawMeshes
    {
      get => _drawMeshes;
      set
      {
        if (_drawMeshes == value) return;
        _drawMeshes = value;
        Schedule();
      }
    }

    /// <summary>
    /// TimeSpan.MaxValue can never be exceeded by the stopwatch, so drawing is never cut short.
    /// </summary>
    public static readonly TimeSpan ThrottlingNone = TimeSpan.MaxValue;
    public static readonly TimeSpan ThrottlingSlow = TimeSpan.FromMilliseconds(1000);
    public static readonly TimeSpan ThrottlingMild = TimeSpan.FromMilliseconds(100);
    public static readonly TimeSpan ThrottlingFast = TimeSpan.FromMilliseconds(30);

    public TimeSpan Throttling { get; set; }

    public void UpdateRule(string name, string ruleText)
    {
      // Identical text returns early, so the rule is not parsed again and nothing is redrawn.
      if (Rules.TryGet(name, out var oldRuleText) && string.Equals(oldRuleText, ruleText, StringComparison.Ordinal)) return; // No change

      Rules[name] = ruleText;

      if (string.Equals(RuleName, name, StringComparison.OrdinalIgnoreCase)) // The rule is actively being used.
      {
        // Changing the stored name so it no longer matches forces the setter to reparse; for
        // example "Walls" becomes "Wallsx" and is then reset to "Walls".
        _ruleName = _ruleName == null ? "x" : _ruleName + "x";
        RuleName = name; // This will trigger a recompute
      }
    }

    /// <summary>
    /// Name of the preview rule that is currently applied to the document. This can be a pattern that may pick one rule out of many.
    /// </summary>
    public string RuleName
    {
      get => _ruleName;
      set
      {
        value = value ?? string.Empty;
        value = value.Trim();

        // A change in letter case only updates the stored spelling; the rules are not parsed
        // again.
        if (string.Equals(value, _ruleName, StringComparison.OrdinalIgnoreCase))
        {
          _ruleName = value;
          return;
        }

        _ruleName = value;
        // An unknown name gives null, and the getter then returns PreviewRules.Empty.
        if (Rules.TryGet(value, out var ruleText))
          CurrentRules = PreviewRules.Parse(ruleText);
        else
          CurrentRules = null;
      }
    }

    public PreviewRules CurrentRules
    {
      get => _currentRules ?? PreviewRules.Empty;
      private set => Assign(ref _currentRules, value);
    }

    public string CurrentError { get; private set; }

    private void Assign(ref PreviewRules target, PreviewRules value)
    {
      // Rules equal to the current ones are only assigned; objects are not updated and no redraw
      // is scheduled.
      if (Equals(value, _currentRules))
      {
        target = value; // Override target assignment
        return;
      }

      if (value == null || value.IsEmpty)
      {
        CurrentError = null;
        target = null;
      }
      else
      {
        // If expansion throws, the message is kept in CurrentError and the rules are still
        // assigned as they were before expansion.
        try
        {
          value = value.Expand(Rules.Named);
          CurrentError = null;
        }
        catch (Exception ex)
        {
          CurrentError = ex.Message;
        }
        target = value;
      }

      foreach (var obj in Document.Objects.AllObjects)
      {
        var data = obj.State.Data;
        // Each object gets its current state data combined with the new rules.
        obj.UpdatePreview(data, value, default);
      }
      Schedule();
    }

    #endregion

    /// <summary>
    /// This scheduler is static, so every preview shares it, and it redraws whichever Rhino
    /// document is active.
    /// </summary>
    private static DelayedMethod _schedule = new DelayedMethod(() =>
    {
      RhinoDoc.ActiveDoc.Redraw(true, true, true, false);
    }, 10, 3);

    public void Schedule()
    {
      // A redraw is only requested when the preview is on, has something to draw and the document
      // is Free.
      if (!Enabled) return;
      if (!DrawMeshes && !DrawWires) return;
      if (Document.State != DocumentState.Free) return;

      _schedule.Kick();
    }

    private BoundingBox CreateLooseBox(BoundingBox tightBox)
    {
      // An invalid tight box, for example before anything has been drawn, gives a fixed cube from
      // -100 to 100 on each axis.
      if (!tightBox.IsValid) return new BoundingBox(-100, -100, -100, 100, 100, 100);
      // Each side is padded by 10% of the diagonal; for a box from 0 to 10 the diagonal is about
      // 17.32, giving about -1.73 to 11.73.
      var o = 0.1 * tightBox.Diagonal.Length;
      return new BoundingBox(tightBox.Min.X - o, tightBox.Min.Y - o, tightBox.Min.Z - o, tightBox.Max.X + o, tightBox.Max.Y + o, tightBox.Max.Z + o);
    }

    private void PreviewClippingBox(object sender, CalculateBoundingBoxEventArgs e)
    {
      if (!Enabled) return;
      if (!DrawWires && !DrawMeshes) return;
      if (Document.State != DocumentState.Free) return;
      
      // The loose box is stored as well, because the draw handler later tests the drawn geometry
      // against it.
      _clipLoose = CreateLooseBox(_clipTight);
      e.IncludeBoundingBox(_clipLoose);
    }

    private void PreviewPostDrawObjects(object sender, DrawEventArgs e)
    {
      if (!Enabled) return;
      if (!DrawWires && !DrawMeshes) return;
      if (Document.State != DocumentState.Free) return;
      
      // This is a debug visualization of the viewport clipping box.
      if (_clipTight.IsValid) e.Display.DrawBoxCorners(_clipTight, OpenColor.Pink8.ToGdi(), 0.01 * _clipTight.Diagonal.Length);

      var previewObjects = Document.Objects.PreviewableObjects();
      if (previewObjects.IsNullOrEmpty())
        return;

      var semblances = Semblances ?? Preview.Defaults.UserDefault;
      
      var sw = new Stopwatch();
      var throttling = Throttling; // Cache throttle value to avoid event handler mishaps.
      
      // On a non-dynamic display the stopwatch never starts, so Elapsed stays at zero and neither
      // loop stops early.
      if (e.Display.IsDynamicDisplay) sw.Start(); // If we're not a dynamic display, we never throttle.
      
      var clippingBox = BoundingBox.Empty;

      if (DrawWires)
      {
        foreach (var obj in previewObjects)
        {
          if (obj.Activity != ObjectActivity.Enabled) continue;
          if (obj.Preview != ObjectPreview.Visible) continue;
          // Wires and meshes share one stopwatch, so the mesh pass only gets the time the wire
          // pass left over.
          if (sw.Elapsed > throttling) break; // The throttling time has expired, abort for now.
          obj.PreviewWires(e.Display, semblances, ref clippingBox);
        }
      }

      if (DrawMeshes)
      {
        // Stale static caches are wiped and marked for rebuilding while the object faces below are
        // drawn.
        if (MeshPreviewCache.AreStaticCachesStale(e.Display))
        {
          MeshPreviewCache.WipeStaticCaches();
          MeshPreviewCache.UpdateStaticCaches = true;
        }
        else
        {
          MeshPreviewCache.UpdateStaticCaches = false;
        }

        foreach (var obj in previewObjects)
        {
          if (obj.Activity != ObjectActivity.Enabled) continue;
          if (obj.Preview != ObjectPreview.Visible) continue;
          if (sw.Elapsed > throttling) break; // The throttling time has expired, abort for now.
          obj.PreviewFaces(e.Display, semblances, ref clippingBox);
        }

        // The static caches are drawn after every object has added its faces.
        MeshPreviewCache.DrawStaticCaches(e.Display);
      }

      // Geometry drawn outside this frame's loose box could be clipped, so a delayed redraw is
      // queued that computes clipping from the new box.
      if (clippingBox.IsValid && !_clipLoose.Contains(clippingBox))
      {
        new DelayedMethod(() =>
        {
          Application.Instance.Invoke(e.Viewport.ParentView.Redraw);
          Logger.Add(Level.Info, "Viewport redraw executed due to invalid clipping box.");
        }, TimeSpan.FromMilliseconds(20), -1);
        Logger.Add(Level.Info, "Viewport redraw triggered due to invalid clipping box.");
      }

      // The box is kept for the next bounding-box calculation.
      _clipTight = clippingBox;

      sw.Stop();
    }
  }
}
