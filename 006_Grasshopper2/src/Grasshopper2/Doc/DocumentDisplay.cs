using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Threading;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper2.Display;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Doc
{
  [IoId("00000000-98e8-4b08-b568-6884877317f6")]
  public sealed class DocumentDisplay : IStorable
  {
    /// <summary>
    /// TimeSpan.MaxValue means the stopwatch can never exceed the limit, so no object is ever
    /// skipped for time.
    /// </summary>
    public static readonly TimeSpan ThrottlingNone = TimeSpan.MaxValue;
    public static readonly TimeSpan ThrottlingSlow = TimeSpan.FromMilliseconds(1000);
    public static readonly TimeSpan ThrottlingMild = TimeSpan.FromMilliseconds(100);
    public static readonly TimeSpan ThrottlingFast = TimeSpan.FromMilliseconds(30);

    #region protected members

    private bool _enabled;
    private bool _onlySelected;
    /// <summary>
    /// Shared across all documents and guarded by _suppressedLock; caches the last guises passed to
    /// WithoutSelectedLayer and its result.
    /// </summary>
    private static Guises _suppressedSource;
    private static Guises _suppressedResult;
    private static readonly object _suppressedLock = new object();
    private string _currentRuleName;
    private DisplayRules _currentRuleSet;
    /// <summary>
    /// Holds _currentRuleSet after Compile against _namedRules, and is what CurrentRuleSet returns;
    /// null whenever _currentRuleSet is null.
    /// </summary>
    private DisplayRules _expandedRuleSet;

    /// <summary>
    /// 1 while a redraw callback is queued and not yet started, 0 otherwise; changed only through
    /// Interlocked so the check and the claim happen as one step.
    /// </summary>
    private int _redrawQueued;
    /// <summary>
    /// Count of display updates in flight, raised by BeginDisplayUpdate and lowered by
    /// EndDisplayUpdate; calls must pair up or WaitForDisplayUpdates waits until its timeout.
    /// </summary>
    private int _pendingDisplayUpdates;

    private readonly Dictionary<string, DisplayRules> _namedRules = new Dictionary<string, DisplayRules>();

    #endregion

    public DocumentDisplay(Document doc)
    {
      Document = doc ?? throw new ArgumentNullException(nameof(doc));
      Throttling = ThrottlingSlow;
    }

    #region serialisation

    public void Store(IWriter writer)
    {
      writer.Boolean(nameof(Enabled), Enabled);
      writer.Boolean(nameof(DrawWires), DrawWires);
      writer.Boolean(nameof(DrawMeshes), DrawMeshes);
      writer.Boolean(nameof(OnlySelected), OnlySelected);
      writer.TimeSpan(nameof(Throttling), Throttling);

      // Names and rule sets go into a child writer under indexed names ("Name", k) and ("Rules",
      // k), while the count stays on the outer writer so Restore can loop over the same indices.
      var wr = writer.CreateWriter("_namedRules");

      int k = 0;
      foreach (var kvp in _namedRules)
      {
        wr.String(new Name("Name", k), kvp.Key);
        wr.Storable(new Name("Rules", k), kvp.Value);
        k++;
      }

      // Written after the loop so it equals the number of pairs actually stored.
      writer.Integer32("RuleCount", k);

      if (!string.IsNullOrWhiteSpace(CurrentRuleSetName))
        writer.String(nameof(CurrentRuleSetName), CurrentRuleSetName);
    }

    public void Restore(IReader reader)
    {
      DrawWires = reader.Boolean(nameof(DrawWires));
      DrawMeshes = reader.Boolean(nameof(DrawMeshes));
      Enabled = reader.Boolean(nameof(Enabled));
      // OnlySelected and Throttling may be absent, so they fall back to defaults instead of
      // keeping whatever value they had before.
      _onlySelected = false;
      if (reader.HasItem(nameof(OnlySelected)))
        _onlySelected = reader.Boolean(nameof(OnlySelected));

      Throttling = ThrottlingSlow;
      if (reader.HasItem(nameof(Throttling)))
        Throttling = reader.TimeSpan(nameof(Throttling));

      // Without RuleCount, or with a count of zero, the child reader is never opened.
      if (reader.HasItem("RuleCount"))
      {
        int count = reader.Integer32("RuleCount");

        if (count > 0)
        {
          var rd = reader.FindReader("_namedRules");
          for (int i = 0; i < count; i++)
          {
            var key = rd.String(new Name("Name", i));
            var ruleset = rd.Storable<DisplayRules>(new Name("Rules", i));
            // Assigned by indexer, so a repeated name keeps the last rule set instead of throwing.
            _namedRules[key] = ruleset;
          }
        }
      }

      // Both are cleared before the name is set, so the CurrentRuleSet setter does not return
      // early on a stale reference and compiles against the freshly loaded _namedRules.
      _currentRuleSet = null;
      _expandedRuleSet = null;

      if (reader.HasItem("CurrentRuleSetName"))
      {
        CurrentRuleSetName = reader.String("CurrentRuleSetName");
      }
      else
      {
        var ruleset = reader.Storable<DisplayRules>("CurrentRuleSet");
        if (ruleset != null && !ruleset.IsEmpty)
        {
          _namedRules.Add("Legacy", ruleset);
          CurrentRuleSetName = "Legacy";
        }
      }
    }

    #endregion
    #region public properties

    /// <summary>
    /// Gets the hosting <see cref="Document"/> (never null);
    /// </summary>
    public Document Document { get; }

    /// <summary>
    /// Gets and sets the visualisation and styling preferences of the current display.
    /// Null values will result in standard styling being used.
    /// </summary>
    public Guises Guises { get; set; }

    /// <summary>
    /// Gets and sets whether the document display is active or inactive.
    /// </summary>
    public bool Enabled
    {
      get { return _enabled; }
      set
      {
        // Unsubscribing every handler before subscribing again means one instance never holds more
        // than one subscription to each event.
        if (_enabled == value)
          return;
        _enabled = value;

        // Removal and adding of pipeline handlers is logged rather than rethrown, so a failure
        // there still lets the document handlers and the redraw request run.
        try
        {
          DisplayPipeline.PostDrawObjects -= DisplayPostDrawObjects;
          DisplayPipeline.CalculateBoundingBox -= DisplayClippingBox;
          DisplayPipeline.CalculateBoundingBoxZoomExtents -= DisplayClippingBox;
        }
        catch (Exception e) { Logger.Add(e, "DocumentDisplay.Enabled"); }
        Document.Objects.ObjectSelectionChanged -= DisplayContentChanged;
        Document.Objects.ObjectAdded -= DisplayContentChanged;
        Document.Objects.ObjectRemoved -= DisplayContentChanged;
        Document.Objects.ObjectEnabledChanged -= DisplayContentChanged;
        Document.Objects.ObjectDisplayChanged -= DisplayContentChanged;

        if (value)
        {
          try
          {
            DisplayPipeline.PostDrawObjects += DisplayPostDrawObjects;
            DisplayPipeline.CalculateBoundingBox += DisplayClippingBox;
            DisplayPipeline.CalculateBoundingBoxZoomExtents += DisplayClippingBox;
          }
          catch (Exception e) { Logger.Add(e, "DocumentDisplay.Enabled"); }

          Document.Objects.ObjectSelectionChanged += DisplayContentChanged;
          Document.Objects.ObjectAdded += DisplayContentChanged;
          Document.Objects.ObjectRemoved += DisplayContentChanged;
          Document.Objects.ObjectEnabledChanged += DisplayContentChanged;
          Document.Objects.ObjectDisplayChanged += DisplayContentChanged;
        }
        // Does nothing when value is false, because UpdateDisplay returns at once while disabled.
        UpdateDisplay();
      }
    }

    /// <summary>
    /// When enabled, all <see cref="Grasshopper2.Doc.Object"/> and 
    /// <see cref="Rhino.Runtime.IReferenceType"/>-giving <see cref="Parameter"/>
    /// instances will draw their static wires.
    /// </summary>
    public bool DrawWires
    {
      get { return _drawWires; }
      set
      {
        if (_drawWires == value)
          return;
        _drawWires = value;

        UpdateDisplay();
      }
    }
    private bool _drawWires = true;

    /// <summary>
    /// When enabled, the default preview for the primary and secondary solution
    /// of each <see cref="IDocumentObject"/> instances will be drawn.
    /// </summary>
    public bool DrawMeshes
    {
      get { return _drawMeshes; }
      set
      {
        if (_drawMeshes == value)
          return;
        _drawMeshes = value;
        UpdateDisplay();
      }
    }
    private bool _drawMeshes = true;

    public bool OnlySelected
    {
      get { return _onlySelected; }
      set
      {
        if (_onlySelected == value)
          return;
        _onlySelected = value;

        UpdateDisplay();
      }
    }

    internal bool IsDrawn(IDocumentObject obj)
    {
      // Disabled objects are never drawn; with OnlySelected set, selection decides and the
      // Visible/hidden display flag is ignored.
      if (obj.Activity != ObjectActivity.Enabled)
        return false;
      if (_onlySelected)
        return obj.Selected;
      else
        return obj.Display == ObjectDisplay.Visible;
    }

    /// <summary>
    /// Returns the union of all visible object geometry bounds.
    /// </summary>
    internal BoundingBox PreviewBounds()
    {
      BoundingBox bounds = BoundingBox.Empty;
      if (!Enabled) return bounds;
      if (!DrawWires && !DrawMeshes) return bounds;
      foreach (var obj in Document.Objects.DisplayableObjects())
        if (IsDrawn(obj))
          bounds.Union(obj.DisplayBounds());
      return bounds;
    }

    /// <summary>
    /// Returns a copy of guises with selection layer objects disabled.
    /// </summary>
    internal static Guises WithoutSelectedLayer(Guises guises)
    {
      lock (_suppressedLock)
      {
        // Compared by reference only: a different Guises instance with equal content is rebuilt,
        // and the same instance mutated in place gets the stale cached result.
        if (!ReferenceEquals(guises, _suppressedSource))
        {
          _suppressedSource = guises;
          _suppressedResult = guises.WithSelected(new Guise());
        }
        return _suppressedResult;
      }
    }

    /// <summary>
    /// Gets and sets the time span to spend updating the canvas.
    /// </summary>
    public TimeSpan Throttling { get; set; }

    /// <summary>
    /// Returns all <see cref="DisplayRules"/> instances that have been serialised
    /// with the current <see cref="Document"/>.
    /// </summary>
    public IEnumerable<string> DocumentRuleNames
    {
      get
      {
        var keys = _namedRules.Keys.ToArray();
        Array.Sort(keys);
        return keys;
      }
    }

    /// <summary>
    /// Returns all standard <see cref="DisplayRules"/> instances that are known
    /// by Grasshopper core.
    /// </summary>
    public IEnumerable<string> StandardRuleNames
    {
      get
      {
        var keys = DisplayRules.GetStandardRules().Keys.ToArray();
        Array.Sort(keys);
        return keys;
      }
    }

    /// <summary>
    /// Returns the <see cref="DisplayRules"/> instance whose <see cref="DisplayRules.Name"/>
    /// has been specified or null if no such instance could be found.
    /// </summary>
    public DisplayRules FindRuleSet(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        return null;

      _namedRules.TryGetValue(name, out var ruleset);
      return ruleset;
    }

    /// <summary>
    /// Returns a name that doesn't match any of the <see cref="DisplayRules"/> instances
    /// serialised with the current <see cref="Document"/>.
    /// </summary>
    public string UniqueName(string name)
    {
      if (Document.Display.FindRuleSet(name) == null)
        return name;

      // Counts "name (1)", "name (2)", and so on; the Guid fallback is reached only if every
      // suffix up to int.MaxValue - 1 is taken.
      for (int i = 1; i < int.MaxValue; i++)
      {
        var value = $"{name} ({i})";
        if (Document.Display.FindRuleSet(value) == null)
          return value;
      }
      return Guid.NewGuid().ToCompressedString();
    }

    /// <summary>
    /// Gets or sets the current ruleset via its name. If no such ruleset exists,
    /// <see cref="CurrentRuleSet"/> will be empty.
    /// </summary>
    public string CurrentRuleSetName
    {
      get => _currentRuleName ?? string.Empty;
      set
      {
        value = value ?? string.Empty;
        // Setting the same name again does nothing, so the rule set is not recompiled; ModifyRules
        // sets a throwaway name first to force that.
        if (!string.Equals(value, CurrentRuleSetName, StringComparison.InvariantCulture))
        {
          _currentRuleName = value;
          CurrentRuleSet = FindRuleSet(value);  // can be null!
        }
      }
    }

    /// <summary>
    /// Gets or sets the current transformation ruleset to be applied when displaying
    /// objects. Can be null; this ruleset should never be null. Use <see cref="DisplayRules.Empty"/>
    /// instead.
    /// </summary>
    public DisplayRules CurrentRuleSet
    {
      get { return _expandedRuleSet ?? DisplayRules.Empty; }
      private set
      {
        // Checks against the uncompiled set, so assigning the same source rules skips compilation.
        if (ReferenceEquals(_currentRuleSet, value) || Equals(_currentRuleSet, value))
          return;

        var old = _expandedRuleSet;
        if (value == null || value.IsEmpty)
        {
          _currentRuleSet = null;
          _expandedRuleSet = null;
        }
        else
        {
          _currentRuleSet = value;
          _expandedRuleSet = value;
          try
          {
            // If Compile throws, the uncompiled rule set stays in use; it is never null here
            // because it was assigned just above.
            _expandedRuleSet = _expandedRuleSet.Compile(_namedRules);
          }
          catch
          {
            if (_expandedRuleSet == null)
              _expandedRuleSet = _currentRuleSet;
          }
        }

        // No update necessary, and ensures reference equality.
        if (old != null && old.EqualsFunctional(_expandedRuleSet))
          return;

        // Each primary and secondary object rebuilds its display from its current state with the
        // new rules, synchronously, before the redraw is requested.
        foreach (var obj in Document.Objects.PrimaryAndSecondary)
        {
          var data = obj.State;
          obj.UpdateDisplay(data.Data, _expandedRuleSet, CancellationToken.None);
        }

        UpdateDisplay();
      }
    }

    /// <summary>
    /// Adds a new set of display rules to the set of serialisable named rules of
    /// the current document. If a rule with the same name already exists, it will
    /// be replaced.
    /// </summary>
    /// <param name="name">Must be a valid, range-checked name.</param>
    /// <param name="rules">Can be null to reset (remove) the named rules.</param>
    public void ModifyRules(string name, DisplayRules rules)
    {
      if (string.IsNullOrWhiteSpace(name))
        return;

      var current = FindRuleSet(name);

      // A null rules argument still falls through to removal when a set exists; equal rules return
      // before the document is marked modified.
      if (current != null && current.Equals(rules))
        return;

      _namedRules.Remove(name);
      if (rules != null)
        _namedRules.Add(name, rules);

      Document.Modify();
      if (string.Equals(name, CurrentRuleSetName, StringComparison.InvariantCulture))
      {
        // Makes the name differ from the current one so the next assignment is not skipped as
        // unchanged and the edited set is compiled again.
        _currentRuleName = Guid.NewGuid().ToString(); // trigger compilation of CurrentRuleSet.
        CurrentRuleSetName = name; // sets the actual rule ref.
      }
    }

    /// <summary>
    /// Renames a named rule-set while preserving its value.
    /// </summary>
    public void RenameRules(string oldName, string newName)
    {
      oldName = (oldName ?? string.Empty).Trim();
      newName = (newName ?? string.Empty).Trim();

      if (string.Equals(oldName, newName, StringComparison.InvariantCulture))
        return;

      var current = FindRuleSet(oldName);
      if (current == null)
        return;
      // A name that another rule set already uses is refused, so neither set is lost.
      if (_namedRules.ContainsKey(newName))
        return;

      // An empty trimmed name is stored too, although FindRuleSet can never find it.
      _namedRules.Remove(oldName);
      _namedRules.Add(newName, current);

      // Only the name is moved; the compiled rule set is kept because its content has not changed.
      if (string.Equals(_currentRuleName, oldName, StringComparison.InvariantCulture))
        _currentRuleName = newName;

      Document.Modify();
    }

    #endregion public properties
    #region public methods

    /// <summary>
    /// Requests to redraw all viewports shortly.
    /// If you request this too often, redrawing will occur in some sort of cadence,
    /// so you can safely use this to indicate intermittent progress in your algorithm.
    /// No guarantee is made on when the viewport will be redrawn, if ever.
    /// </summary>
    public void UpdateDisplay()
    {
      if (!Enabled)
        return;
      if (!DrawMeshes && !DrawWires)
        return;

      if (Document.State is not (DocumentState.Active or DocumentState.Inactive))
        return;

      // Running multiple redraw callbacks serially incurs no performance penalty.
      // So we dispatch them back to bck-to-back unless there's already one queued or executing.
      if (Interlocked.CompareExchange(ref _redrawQueued, 1, 0) != 0)
        return;

      var app = global::Eto.Forms.Application.Instance;

      if (app == null)
      {
        Interlocked.Exchange(ref _redrawQueued, 0);
        return;
      }

      app.AsyncInvoke(delegate
      {
        // Cleared before redrawing, so a request made during the redraw queues another one instead
        // of being lost.
        Interlocked.Exchange(ref _redrawQueued, 0);
        RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
      });
    }

    internal void BeginDisplayUpdate()
    {
      Interlocked.Increment(ref _pendingDisplayUpdates);
    }

    internal void EndDisplayUpdate()
    {
      Interlocked.Decrement(ref _pendingDisplayUpdates);
    }

    internal bool WaitForDisplayUpdates(TimeSpan timeout, CancellationToken token)
    {
      // Polls every millisecond; returns false on cancellation or when the deadline passes while
      // updates are still pending.
      var deadline = DateTime.UtcNow + timeout;
      while (Volatile.Read(ref _pendingDisplayUpdates) > 0)
      {
        if (token.IsCancellationRequested || DateTime.UtcNow > deadline)
          return false;
        Thread.Sleep(1);
      }
      return true;
    }
    #endregion
    #region event handling

    /// <summary>
    /// This method is called when some state has changed;
    /// its purpose is to trigger a redraw in the viewport.
    /// </summary>
    private void DisplayContentChanged(object sender, EventArgs e)
    {
      UpdateDisplay();
    }

    /// <summary>
    /// Cheap content fingerprint during one draw pass.
    /// Used to detect when static scene caches must be wiped.
    /// </summary>
    private long ComputeContentSignature(IDocumentObject[] list, Guises guises)
    {
      long hash = 17L;
      for (int i = 0; i < list.Length; i++)
      {
        var obj = list[i];
        if (!IsDrawn(obj))
          continue;
        var doc = obj as Doc.DocumentObject;
        // Objects that are not DocumentObject add 0, so their changes do not change the signature.
        hash = unchecked(hash * 31L + (doc?.DisplayContentStamp() ?? 0L));
      }
      hash = unchecked(hash * 31L + (MeshDisplayCache.UseNewShader ? 1L : 0L));
      hash = unchecked(hash * 31L + (guises == null ? 0L : guises.Version));
      return hash;
    }

    private BoundingBox _clipTight = BoundingBox.Empty;
    private BoundingBox _clipLoose = BoundingBox.Empty;

    private BoundingBox CreateLooseBox(BoundingBox tightBox)
    {
      if (tightBox.IsValid)
      {
        // Pads each side by a tenth of the diagonal: a box from 0,0,0 to 3,4,0 has diagonal 5, so
        // it grows by 0.5 to -0.5..3.5, -0.5..4.5, -0.5..0.5.
        double offset = 0.1 * tightBox.Diagonal.Length;
        return new BoundingBox(
          tightBox.Min.X - offset,
          tightBox.Min.Y - offset,
          tightBox.Min.Z - offset,
          tightBox.Max.X + offset,
          tightBox.Max.Y + offset,
          tightBox.Max.Z + offset
        );
      }
      return new BoundingBox(-100, -100, -100, 100, 100, 100);
    }

    private void DisplayClippingBox(object sender, CalculateBoundingBoxEventArgs e)
    {
      if (!Enabled)
        return;
      if (!DrawWires && !DrawMeshes)
        return;
      if (Document.State is not (DocumentState.Active or DocumentState.Inactive))
        return;

      // Uses the tight box from the previous draw pass, so new geometry only affects clipping on a
      // later frame.
      _clipLoose = CreateLooseBox(_clipTight);
      e.IncludeBoundingBox(_clipLoose);
    }

    /// <summary>
    /// This method will be called when the viewport is drawn.
    /// </summary>
    private void DisplayPostDrawObjects(object sender, DrawEventArgs e)
    {
      if (!Enabled)
        return;
      if (!DrawWires && !DrawMeshes)
        return;
      if (Document.State is not (DocumentState.Active or DocumentState.Inactive))
        return;
      var objects = Document.Objects.DisplayableObjects();
      if (objects.IsNullOrEmpty())
        return;

      var guises = Guises ?? Defaults.UserDefault;
      if (_onlySelected)
        guises = WithoutSelectedLayer(guises);
      var timer = new Stopwatch();
      var limit = Throttling;

      // Only dynamic redraws start the timer; otherwise Elapsed stays zero and throttling never
      // skips anything.
      if (e.Display.IsDynamicDisplay)
        timer.Start();

      var box = BoundingBox.Empty;
      long contentSignature = ComputeContentSignature(objects, guises);
      // Static caches are rebuilt only when the drawn content, shader choice or guises version
      // changed since the last pass.
      if (MeshDisplayCache.AreStaticCachesStale(contentSignature, e.Display))
      {
        MeshDisplayCache.WipeStaticCaches(contentSignature, e.Display);
        MeshDisplayCache.UpdateStaticCaches = true;
      }
      else
        MeshDisplayCache.UpdateStaticCaches = false;
      bool facesDeferred = false;

      DisplayCache.FacesHidden = !DrawMeshes;
      try
      {
        foreach (var obj in objects)
        {
          if (!IsDrawn(obj))
            continue;
          if (timer.Elapsed > limit)
          {
            facesDeferred = true;
            break;
          }
          obj.DisplayFaces(e.Display, guises, ref box);
        }
      }
      finally
      {
        // Reset even if an object throws while drawing, so FacesHidden does not stay set for later
        // draws.
        DisplayCache.FacesHidden = false;
      }
      // A pass cut short by the time limit does not mark the static build as complete.
      if (!facesDeferred)
        MeshDisplayCache.MarkStaticBuildComplete();

      if (DrawMeshes)
        MeshDisplayCache.DrawStaticCaches(e.Display, false);

      if (DrawWires)
      {
        // 2 isn't magic, it's two colours of wires (see below).
        // Selected wires are added last so Rhino picking maps to objects correctly.
        bool wiresDeferred = false;
        MeshDisplayCache.DrawStaticEdges(e.Display, guises);
        for (int j = 0; j < 2 && !wiresDeferred; j++)
        {
          bool pass = j == 1;

          foreach (var obj in objects)
          {
            if (!IsDrawn(obj))
              continue;
            if (obj.Selected != pass)
              continue;
            if (timer.Elapsed > limit)
            {
              wiresDeferred = true;
              break;
            }
            obj.DisplayWires(e.Display, guises, ref box);
          }
        }
      }

      if (DrawMeshes)
        MeshDisplayCache.DrawStaticCaches(e.Display, true);

      // Geometry outside the loose box it was clipped with is scheduled for a short delayed
      // redraw, which uses the new tight box when it computes the clipping box.
      if (box.IsValid && !_clipLoose.Contains(box))
      {
        new DelayedMethod(() =>
        {
          var viewport = e.Viewport.ParentView;
          if (viewport != null)
            global::Eto.Forms.Application.Instance.Invoke(viewport.Redraw);
          Logger.Add(Level.Info, "Viewport redraw executed due to invalid clipping box.");
        }, TimeSpan.FromMilliseconds(20), int.MaxValue, true);
        Logger.Add(Level.Info, "Viewport redraw triggered due to invalid clipping box.");
      }
      // Stored even when drawing stopped early, so the box can hold only part of the geometry.
      _clipTight = box;
      timer.Stop();
    }
    #endregion
  }
}
