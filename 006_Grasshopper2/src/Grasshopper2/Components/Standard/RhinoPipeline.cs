/*
 * Imports objects from the active Rhino document into a Grasshopper component and splits them
 * across outputs by geometry kind, from a catch-all output down to lines, rectangles, spheres and
 * boxes. Each solve builds an ObjectFilter from the layer, name, locked, hidden and selected
 * inputs. It then enumerates the matching Rhino objects, classifies each one into a Leaf, and
 * routes it to the most specific visible output. The object IDs sent to each output are cached per
 * output in _lastGuids under _lock. This cache lets Rhino add, delete, replace, attribute and
 * selection events mark only the affected outputs in _expiration and ask for a delayed re-solve.
 * ExpireAllRecipients then expires just those outputs and clears their caches, and Process
 * recomputes only the outputs whose cache is null, keeping the rest.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Components.Standard;

[IoId("00000000-DC6B-4E68-8907-D77126951CEC")]
[Author("AlexM")]
public sealed class RhinoPipeline : ModularComponent
{
  #region Constructors

  /// <summary>
  /// Both constructors end in Initialise, so a new component and one read back through IReader get
  /// the same event wiring.
  /// </summary>
  public RhinoPipeline()
    : base(new Nomen(
      name: "Rhino Pipeline",
      info: "Import geometry from the current Rhino document.",
      chapter: "Params",
      section: "Util"))
  {
    Initialise();
  }

  /// <summary>
  /// Wires document-change handling. The lambda removes its output visibility handlers before
  /// re-adding them, so repeated document changes never stack duplicate subscriptions, and a change
  /// to no document leaves them removed.
  /// </summary>
  private void Initialise()
  {
    // GhDocChangedHandler attaches or detaches the static Rhino document events as the component
    // enters or leaves a Grasshopper document.
    DocumentChanged += GhDocChangedHandler;

    DocumentChanged += (_, e) =>
    {
      ModularOutputs.Shown -= ModularOutputsChanged;
      ModularOutputs.Hidden -= ModularOutputsChanged;
      if (e.NewDocument is not null)
      {
        ModularOutputs.Shown += ModularOutputsChanged;
        ModularOutputs.Hidden += ModularOutputsChanged;
      }
    };
  }

  #endregion

  #region Modular IO

  /// <summary>
  /// Input indices 0 to 4 here are the fixed positions CreateFilter reads with GetTree and
  /// MajorityVote, so reordering these lines changes which filter each value drives.
  /// </summary>
  protected override void AddInputs(ModularInputAdder inputs)
  {
    // An empty or absent tree yields no layer patterns, and ObjectFilter treats an empty pattern
    // array as match-all.
    inputs.RegularAdder.AddTextPattern("Layer", "Ly", "Optional layer name filters.", Access.Tree, Requirement.MayBeMissing);
    inputs.RegularAdder.AddTextPattern("Name", "Nm", "Optional object name filters.", Access.Tree, Requirement.MayBeMissing);
    // Locked and Hidden default to true and Selected to false; MajorityVote receives the same
    // defaults for when a tree is empty.
    inputs.RegularAdder.AddBoolean("Locked", "Lo", "If true, locked objects are included in the output.", Access.Tree, Requirement.MustExist).Set(true);
    inputs.RegularAdder.AddBoolean("Hidden", "Hi", "If true, hidden objects are included in the output.", Access.Tree, Requirement.MustExist).Set(true);
    inputs.RegularAdder.AddBoolean("Selected", "Sl", "If true, only selected objects are included in the outputs.", Access.Tree, Requirement.MustExist).Set(false);
  }

  /// <summary>
  /// Classification of a Rhino object. Each value equals the index of the output it names in
  /// AddOutputs, and is used directly as both the output index and the _lastGuids index.
  /// </summary>
  private enum Leaf
  {
    Fallback = 0,
    Point = 1,
    TextDot = 2,
    CurveAny = 3,
    CurveLine = 4,
    CurvePolyline = 5,
    CurveRectangle = 6,
    CurveTriangle = 7,
    CurveCircle = 8,
    CurveArc = 9,
    SurfaceAny = 10,
    SurfaceBox = 11,
    SurfaceSphere = 12,
    SurfaceSubD = 13,
    SurfaceSingleFace = 14,
    SurfaceMultiFace = 15,
    Mesh = 16,
    /// <summary>
    /// Maximum shares the value of Mesh, the last output, so Maximum + 1 gives the output count
    /// (17) that sizes _lastGuids and bounds ExpireAll.
    /// </summary>
    Maximum = 16,
  }

  protected override void AddOutputs(ModularOutputAdder outputs)
  {
    // The ordering here is very important!
    // The Fallback value must be 0
    // The maximum value must be the last of the GeometryType list! Even if this is not aware of a new GeometryType, the count of outputs will match.
    // The rest of the ordering is whatever you want, but it will affect the code below.

    outputs.AddGeneric("Collated Values", "Vv", "All values which aren't included in other, more specific, outputs.", "Fallback", OpenColor.Gray3, Access.Twig).CustomValues.Set(__Icon, "ParameterGeneric");
    // Points and Text Dots sit at indices 1 and 2, matching Leaf.Point and Leaf.TextDot.
    outputs.AddHiddenPoint("Points", "Pt", "All matching points in the Rhino document.", "Points", OpenColor.Cyan7, Access.Twig).CustomValues.Set(__Icon, "ParameterPoint");
    outputs.AddHiddenDot("Text Dots", "Dt", "All matching text dots in the Rhino document.", "Points", OpenColor.Cyan8, Access.Twig).CustomValues.Set(__Icon, "ParameterTextDot");
    outputs.AddHiddenCurve("Curves", "Cr", "All curves not sorted into more specific curve outputs.", "Curves", OpenColor.Blue7, Access.Twig).CustomValues.Set(__Icon, "ParameterCurve");
    outputs.AddHiddenLine("Lines", "Ln", "All single segment line curves.", "Specific", OpenColor.Blue3, Access.Twig).CustomValues.Set(__Icon, "ParameterLine");
    outputs.AddHiddenPolyline("Polylines", "Pl", "All polyline curves.", "Specific", OpenColor.Blue3, Access.Twig).CustomValues.Set(__Icon, "ParameterPolyline");
    outputs.AddHiddenRectangle("Rectangles", "Rc", "All rectangular polyline curves.", "Specific", OpenColor.Blue3, Access.Twig).CustomValues.Set(__Icon, "ParameterRectangle");
    outputs.AddHiddenTriangle("Triangles", "Tr", "All triangular polyline curves.", "Specific", OpenColor.Blue3, Access.Twig).CustomValues.Set(__Icon, "ParameterTriangle");
    outputs.AddHiddenCircle("Circles", "Ci", "All circles.", "Specific", OpenColor.Blue3, Access.Twig).CustomValues.Set(__Icon, "ParameterCircle");
    outputs.AddHiddenArc("Arcs", "Ar", "All circular-arcs.", "Specific", OpenColor.Blue3, Access.Twig).CustomValues.Set(__Icon, "ParameterArc");
    outputs.AddHiddenSurface("Surfaces", "Sf", "All surfaces not sorted into more specific surface outputs.", "Surfaces", OpenColor.Lime8, Access.Twig).CustomValues.Set(__Icon, "ParameterSurface");
    outputs.AddHiddenBox("Boxes", "Bx", "All box like surfaces.", "Specific", OpenColor.Lime4, Access.Twig).CustomValues.Set(__Icon, "ParameterBox");
    outputs.AddHiddenSphere("Spheres", "Sp", "All spherical surfaces.", "Specific", OpenColor.Lime4, Access.Twig).CustomValues.Set(__Icon, "ParameterSphere");
    // SubDs, Single and Poly reuse the surface parameter type; only their positions (13, 14, 15)
    // tie them to Leaf.SurfaceSubD, SurfaceSingleFace and SurfaceMultiFace.
    outputs.AddHiddenSurface("SubDs", "Sb", "All subdivision surfaces.", "Specific", OpenColor.Lime4, Access.Twig).CustomValues.Set(__Icon, "ParameterSubD");
    outputs.AddHiddenSurface("Single", "Ss", "All single-face surfaces.", "Specific", OpenColor.Lime4, Access.Twig).CustomValues.Set(__Icon, "ParameterSingleSurface");
    outputs.AddHiddenSurface("Poly", "Ps", "All poly-face surfaces.", "Specific", OpenColor.Lime4, Access.Twig).CustomValues.Set(__Icon, "ParameterMultiSurface");
    // Meshes sits at index 16, the Leaf.Maximum slot.
    outputs.AddHiddenMesh("Meshes", "Ms", "All meshes.", "Mesh", OpenColor.Yellow6, Access.Twig).CustomValues.Set(__Icon, "ParameterMesh");
  }

  /// <summary>
  /// Constructor used when reading from IReader; it needs the same event wiring as the default
  /// constructor.
  /// </summary>
  public RhinoPipeline(IReader reader)
    : base(reader)
  {
    Initialise();
  }

  /// <summary>
  /// Visibility of the output whose index equals the leaf value. Hidden outputs receive no objects
  /// and do not widen the type filter.
  /// </summary>
  private bool IsVisible(Leaf type) => ModularOutputs.IsVisible((int)type);

  /// <summary>
  /// Handles toggling the ... toggle output parameter from either the component ... detail popup, or the canvas right-click menu.
  /// </summary>
  private void ModularOutputsChanged(object sender, EventArgs e)
  {
    // We currently don't have any way of matching whether the hidden/shown output was one of our outputs, so we just expire everything.
    ExpireAll();
  }

  #endregion

  #region Events

  /// <summary>
  /// A null NewDocument means the component left its document, so the static Rhino subscriptions
  /// are dropped; otherwise they are (re)attached.
  /// </summary>
  private void GhDocChangedHandler(object sender, ObjectDocumentEventArgs e)
  {
    if (e.NewDocument is not null) AttachRhinoHandlers();
    else DetachRhinoHandlers();
  }

  /// <summary>
  /// _selectionSubscribed tracks whether the selection events are attached. _lastFilter holds the
  /// filter from the last completed Process and is read by Rhino event handlers outside the solve.
  /// </summary>
  private bool _selectionSubscribed;
  private ObjectFilter? _lastFilter;

  /// <summary>
  /// Removing every handler first keeps each one registered at most once on these static events,
  /// even if this runs repeatedly.
  /// </summary>
  private void AttachRhinoHandlers()
  {
    DetachRhinoHandlers();
    Rhino.RhinoDoc.AddRhinoObject += ObjectAddedHandler;
    Rhino.RhinoDoc.DeleteRhinoObject += ObjectDeletedHandler;
    Rhino.RhinoDoc.UndeleteRhinoObject += ObjectAddedHandler;
    Rhino.RhinoDoc.ReplaceRhinoObject += ObjectReplacedHandler;
    Rhino.RhinoDoc.ModifyObjectAttributes += AttributesModifiedHandler;

    // All results come from RhinoDoc.ActiveDoc, so switching the active document affects every
    // output.
    Rhino.RhinoDoc.ActiveDocumentChanged += RhDocChangedhandler;

    // Selection events are attached only when the last filter asked for selected objects.
    SyncSelectionHandlers();
  }

  private void DetachRhinoHandlers()
  {
    Rhino.RhinoDoc.AddRhinoObject -= ObjectAddedHandler;
    Rhino.RhinoDoc.DeleteRhinoObject -= ObjectDeletedHandler;
    Rhino.RhinoDoc.UndeleteRhinoObject -= ObjectAddedHandler;
    Rhino.RhinoDoc.ReplaceRhinoObject -= ObjectReplacedHandler;
    Rhino.RhinoDoc.ModifyObjectAttributes -= AttributesModifiedHandler;

    Rhino.RhinoDoc.ActiveDocumentChanged -= RhDocChangedhandler;

    DetachSelectionHandlers();
  }

  /// <summary>
  /// Syncs our handlers to the last filter's settings. Must only be invoked from the solve thread.
  /// </summary>
  private void SyncSelectionHandlers()
  {
    // Before the first solve _lastFilter is null, so no selection handlers are wanted and any
    // existing subscription is removed.
    bool desireSelectionHandlers = _lastFilter?.OnlySelected ?? false;
    if (desireSelectionHandlers == _selectionSubscribed) return;

    if (desireSelectionHandlers) 
      AttachSelectionHandlers();
    else 
      DetachSelectionHandlers();
  }

  /// <summary>
  /// Called only when the desired state differs, and it detaches first, so a handler is never added
  /// twice.
  /// </summary>
  private void AttachSelectionHandlers()
  {
    DetachSelectionHandlers();
    Rhino.RhinoDoc.SelectObjects += SelectionChangedHandler;
    Rhino.RhinoDoc.DeselectObjects += SelectionChangedHandler;
    Rhino.RhinoDoc.DeselectAllObjects += DeselectAllHandler;
    _selectionSubscribed = true;
  }

  private void DetachSelectionHandlers()
  {
    Rhino.RhinoDoc.SelectObjects -= SelectionChangedHandler;
    Rhino.RhinoDoc.DeselectObjects -= SelectionChangedHandler;
    Rhino.RhinoDoc.DeselectAllObjects -= DeselectAllHandler;
    _selectionSubscribed = false;
  }

  /// <summary>
  /// Handles both added and undeleted objects. It expires only the one output the object would land
  /// in, and only after the object passes the current filter.
  /// </summary>
  private void ObjectAddedHandler(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
  {
    if (!IsRelevant(e.TheObject)) return;

    if (!TryPluckLeaf(e.TheObject, out var leaf)) return;

    int index = RelevantOutputIndex(leaf);
    // A negative index means no visible output would take this object, so nothing needs
    // recomputing.
    if (index < 0) return;

    ExpireOutput(index);
    RequestSolution();
  }

  /// <summary>
  /// Only outputs whose cached IDs contain the deleted object need refreshing; an ID found in no
  /// cache cannot have contributed data.
  /// </summary>
  private void ObjectDeletedHandler(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
  {
    if (e.TheObject is null) return;

    if (IsKnownGuid(e.ObjectId, out int index))
    {
      ExpireOutput(index);
      RequestSolution();
    }
  }

  /// <summary>
  /// A replacement can change the geometry kind. Both the output that held the old object and the
  /// output the new object would land in are expired, and each is expired only once.
  /// </summary>
  private void ObjectReplacedHandler(object sender, Rhino.DocObjects.RhinoReplaceObjectEventArgs e)
  {
    if (IsKnownGuid(e.ObjectId, out int index))
    {
      ExpireOutput(index);
      if (IsRelevant(e.NewRhinoObject) && TryPluckLeaf(e.NewRhinoObject, out var newLeaf))
      {
        int newIndex = RelevantOutputIndex(newLeaf);
        if (newIndex >= 0 && newIndex != index)
          ExpireOutput(newIndex);
      }
      RequestSolution();

    }
    else
    {
      // The old object was not cached anywhere (index is -1 here), so only the output the new
      // geometry would join matters.
      if (IsRelevant(e.NewRhinoObject) && TryPluckLeaf(e.NewRhinoObject, out var newLeaf))
      {
        int newIndex = RelevantOutputIndex(newLeaf);
        if (newIndex >= 0 && newIndex != index)
        {
          ExpireOutput(newIndex);
          RequestSolution();
        }
      }
    }
  }

  /// <summary>
  /// Attribute edits can change an object's name, layer, lock or visibility, moving it into or out
  /// of the filter. Known objects expire their cached output; unknown ones expire the output they
  /// would now join.
  /// </summary>
  private void AttributesModifiedHandler(object sender, Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs e)
  {
    if (IsKnownGuid(e.RhinoObject.Id, out int index))
    {
      ExpireOutput(index);
      RequestSolution();
    }
    else
    {
      if (IsRelevant(e.RhinoObject) && TryPluckLeaf(e.RhinoObject, out var newLeaf))
      {
        int newIndex = RelevantOutputIndex(newLeaf);
        if (newIndex >= 0 && newIndex != index)
        {
          ExpireOutput(newIndex);
          RequestSolution();
        }
      }
    }
  }

  /// <summary>
  /// Cached IDs refer to the previous document, so every output is marked and a solve is requested.
  /// </summary>
  private void RhDocChangedhandler(object sender, Rhino.DocumentEventArgs e)
  {
    // Kind of an annoying event to have. I don't want to immediately flush the graph when simply navigating the viewport.
    ExpireAll();
    RequestSolution();
  }

  private void SelectionChangedHandler(object sender, Rhino.DocObjects.RhinoObjectSelectionEventArgs e)
  {
    // Fires on the UI thread; never read Document?.Solution properties here (they cross-thread into the solve thread).
    if (e.Document != Rhino.RhinoDoc.ActiveDoc) return;

    // The filter is read once into a local because Process may replace _lastFilter at the same
    // time.
    var filter = _lastFilter;
    if (filter is null) return;
    if (!filter.OnlySelected) return;

    bool any = false;
    // Select and deselect events share this handler; e.Selected tells them apart.
    if (e.Selected)
    {
      // Newly selected: only expire outputs whose new selection actually matches this filter.
      foreach (var obj in e.RhinoObjects)
      {
        if (!filter.Matches(obj)) continue;
        if (!TryPluckLeaf(obj, out var leaf)) continue;

        int index = RelevantOutputIndex(leaf);
        if (index < 0) continue;

        ExpireOutput(index);
        any = true;
      }
    }
    else
    {
      // Deselected: an output needs refreshing only if one of the deselected IDs was previously in it.
      var ids = e.RhinoObjects.Convert(o => o.Id);
      // Deselected IDs are compared against the per-output caches, and only visible outputs that
      // contained one of them expire. Deselecting an object cached in output 4 expires output 4
      // only.
      lock (_lock)
      {
        for (int i = 0; i < _lastGuids.Length; i++)
        {
          if (!ModularOutputs.IsVisible(i)) continue;
          var prior = _lastGuids[i];
          if (prior is null) continue;
          foreach (var id in ids)
          {
            if (prior.Contains(id))
            {
              ExpireOutput(i);
              any = true;
              break;
            }
          }
        }
      }
    }

    // A single solution is requested per event, however many outputs were marked.
    if (any) RequestSolution();
  }

  /// <summary>
  /// Clearing the selection empties every selection-only output, so each visible output whose cache
  /// holds any IDs is expired. Outputs with empty caches already match the new state.
  /// </summary>
  private void DeselectAllHandler(object sender, Rhino.DocObjects.RhinoDeselectAllObjectsEventArgs e)
  {
    if (e.Document != Rhino.RhinoDoc.ActiveDoc) return;

    var filter = _lastFilter;
    if (filter is null) return;
    if (!filter.OnlySelected) return;

    bool any = false;
    lock (_lock)
    {
      for (int i = 0; i < _lastGuids.Length; i++)
      {
        if (!ModularOutputs.IsVisible(i)) continue;
        var prior = _lastGuids[i];
        if (prior is null || prior.Count == 0) continue;

        ExpireOutput(i);
        any = true;
      }
    }

    if (any) RequestSolution();
  }

  /// <summary>
  /// Decides whether an object from a Rhino event can affect the outputs. Objects without geometry
  /// or from an inactive document never can. Before any solve there is no filter, so only the
  /// geometry type is checked against the visible outputs; afterwards the full filter applies.
  /// </summary>
  private bool IsRelevant(Rhino.DocObjects.RhinoObject obj)
  {
    // This is called from the Rhino event handlers, so we have to check
    if (obj?.Geometry is not { } geo) return false;
    if (obj.Document != Rhino.RhinoDoc.ActiveDoc) return false;

    var filter = _lastFilter;
    if (filter is null) return ObjectFilterFromOutputs.HasFlag(geo.ObjectType);
    else return filter.Matches(obj);
  }

  /// <summary>
  /// Re-solving is handed to Document.Solution.DelayedExpire; without a document this does nothing.
  /// </summary>
  private void RequestSolution()
  {
    Document?.Solution.DelayedExpire(this);
  }

  #endregion

  #region Helpers

  /// <summary>
  /// Pattern kind and case sensitivity come from the text pattern parameters themselves, not from
  /// the input data.
  /// </summary>
  private ObjectFilter CreateFilter(IDataAccess access)
  {
    access.GetTree<string>(0, out var layers);
    access.GetTree<string>(1, out var names);

    var layerFilters = HarvestStringFilters(layers, Parameters.Input(0) as TextPatternParameter);
    var nameFilters = HarvestStringFilters(names, Parameters.Input(1) as TextPatternParameter);

    // These boolean inputs are trees, so each one is collapsed into a single value by
    // MajorityVote.
    bool includeLocked = MajorityVote(access, 2, true, "Locked");
    bool includeHidden = MajorityVote(access, 3, true, "Hidden");
    bool onlySelected = MajorityVote(access, 4, false, "Selected");

    return new ObjectFilter(nameFilters, layerFilters, includeLocked, includeHidden, onlySelected, ObjectFilterFromOutputs);
  }

  /// <summary>
  /// Rhino object types the visible outputs can accept, used by both the enumerator and
  /// ObjectFilter.Matches. With Fallback visible, every supported type is included, because
  /// Fallback collects what the specific outputs reject. With only Lines visible the result is
  /// Curve alone; with only Poly visible it is Brep, Extrusion and SubD.
  /// </summary>
  private Rhino.DocObjects.ObjectType ObjectFilterFromOutputs
  {
    get
    {
      var type = Rhino.DocObjects.ObjectType.None;

      if (IsVisible(Leaf.Fallback))
        type = Rhino.DocObjects.ObjectType.Point
          | Rhino.DocObjects.ObjectType.TextDot
          | Rhino.DocObjects.ObjectType.Curve
          | Rhino.DocObjects.ObjectType.Surface
          | Rhino.DocObjects.ObjectType.Brep
          | Rhino.DocObjects.ObjectType.Mesh
          | Rhino.DocObjects.ObjectType.SubD
          | Rhino.DocObjects.ObjectType.Extrusion;
      else
      {
        if (IsVisible(Leaf.Point)) type |= Rhino.DocObjects.ObjectType.Point;
        if (IsVisible(Leaf.TextDot)) type |= Rhino.DocObjects.ObjectType.TextDot;

        // Any visible curve output, general or specific, brings in the whole Curve type;
        // classification happens later per object.
        if (IsVisible(Leaf.CurveAny)
          || IsVisible(Leaf.CurveLine)
          || IsVisible(Leaf.CurvePolyline)
          || IsVisible(Leaf.CurveRectangle)
          || IsVisible(Leaf.CurveTriangle)
          || IsVisible(Leaf.CurveCircle)
          || IsVisible(Leaf.CurveArc))
        {
          type |= Rhino.DocObjects.ObjectType.Curve;
        }

        // Surfaces visible takes all four surface-like types. Otherwise each specific surface
        // output adds only its own flags: spheres and single faces add Surface and Extrusion,
        // boxes and poly-faces add Brep and Extrusion, and SubDs and poly-faces add SubD.
        if (IsVisible(Leaf.SurfaceAny)) type |= Rhino.DocObjects.ObjectType.Surface | Rhino.DocObjects.ObjectType.Brep | Rhino.DocObjects.ObjectType.SubD | Rhino.DocObjects.ObjectType.Extrusion;
        else
        {
          if (IsVisible(Leaf.SurfaceSphere) || IsVisible(Leaf.SurfaceSingleFace)) type |= Rhino.DocObjects.ObjectType.Surface | Rhino.DocObjects.ObjectType.Extrusion;
          if (IsVisible(Leaf.SurfaceBox) || IsVisible(Leaf.SurfaceMultiFace)) type |= Rhino.DocObjects.ObjectType.Brep | Rhino.DocObjects.ObjectType.Extrusion;
          if (IsVisible(Leaf.SurfaceSubD) || IsVisible(Leaf.SurfaceMultiFace)) type |= Rhino.DocObjects.ObjectType.SubD;
        }

        if (IsVisible(Leaf.Mesh)) type |= Rhino.DocObjects.ObjectType.Mesh;
      }

      return type;
    }
  }

  /// <summary>
  /// Turns a text tree into distinct, non-empty patterns that share the parameter's pattern kind
  /// and case setting. A null or empty tree yields an empty array, which ObjectFilter treats as
  /// match-all.
  /// </summary>
  private static PatternMatchingState[] HarvestStringFilters(Tree<string>? tree, TextPatternParameter? parameter)
  {
    var found = new HashSet<string>();

    if (tree is null || tree.ItemCount == 0) return Array.Empty<PatternMatchingState>();

    var kind = parameter.PatternKind;
    var caseSensitive = parameter.CaseSensitive;

    var filters = new List<PatternMatchingState>();
    foreach (var item in tree.NonNullItems)
    {
      // found.Add both tests and records, so the items "A", "" and "A" yield a single pattern.
      if (item.Length > 0 && found.Add(item))
      {
        filters.Add(new PatternMatchingState(item, kind, caseSensitive));
      }
    }

    return filters.ToArray();
  }

  /// <summary>
  /// Collapses a boolean tree into one value. A tree with no paths or no non-null items returns
  /// defaultValue. Mixed values add a warning and the majority wins, with ties going to true: true,
  /// false, false gives false, while true, false gives true.
  /// </summary>
  private static bool MajorityVote(IDataAccess access, int index, bool defaultValue, string filterName)
  {
    access.GetTree<bool>(index, out var tree);

    if (tree is null || tree.PathCount == 0) return defaultValue;

    int countTrue = 0;
    int countFalse = 0;

    foreach (var item in tree.NonNullItems)
    {
      if (item) ++countTrue;
      else ++countFalse;
    }

    if (countTrue == 0 && countFalse == 0) return defaultValue;

    if (countTrue > 0 && countFalse > 0)
    {
      access.AddWarning($"Conflicting {filterName} Filter", $"{filterName} object filtering should be either On or Off. Conflicting values will be averaged.");
    }

    return countTrue >= countFalse;
  }

  /// <summary>
  /// Immutable pattern plus its matching options. Equality compares the pattern ordinally together
  /// with kind and case flag, and Conflicts relies on this to detect changed filters.
  /// </summary>
  private readonly struct PatternMatchingState : IEquatable<PatternMatchingState>
  {
    public readonly string Pattern;
    public readonly bool CaseSensitive;
    public readonly TextPatternKind Kind;

    public PatternMatchingState(string pattern, TextPatternKind kind, bool caseSensitive)
    {
      // A null pattern becomes empty, so MatchLayer's Pattern.Contains check always has a string.
      Pattern = pattern ?? string.Empty;
      Kind = kind;
      CaseSensitive = caseSensitive;
    }

    public bool Match(string text)
    {
      return TextPatternParameter.Match(text, Pattern, Types.Linguistic.Language.Invariant, Kind, CaseSensitive, out _);
    }

    /// <summary>
    /// True as soon as any text matches; an empty sequence gives false.
    /// </summary>
    public bool Match(IEnumerable<string> texts)
    {
      foreach (var text in texts)
      {
        if (Match(text))
          return true;
      }

      return false;
    }

    public override int GetHashCode()
    {
      // Hashes the same three fields that Equals compares, so equal states hash equal.
      return $"{Pattern}, {Kind}, {CaseSensitive}".GetHashCode();
    }

    public override bool Equals(object? obj) => obj is PatternMatchingState state && Equals(state);

    public bool Equals(PatternMatchingState other)
    {
      if (CaseSensitive != other.CaseSensitive) return false;
      if (Kind != other.Kind) return false;
      return string.Equals(Pattern, other.Pattern, StringComparison.Ordinal);
    }
  }

  /// <summary>
  /// Returns the first output whose cached IDs contain id, skipping outputs whose cache is null.
  /// outputIndex is -1 when no output matches.
  /// </summary>
  private bool IsKnownGuid(Guid id, out int outputIndex)
  {
    lock (_lock)
    {
      for (int i = 0; i < _lastGuids.Length; i++)
      {
        var set = _lastGuids[i];
        if (set is not null && set.Contains(id))
        {
          outputIndex = i;
          return true;
        }
      }
    }

    outputIndex = -1;
    return false;
  }

  #endregion

  #region Solution

  /// <summary>
  /// Guards _lastGuids and _expiration, which both Rhino event handlers and the solve read and
  /// write.
  /// </summary>
  private readonly object _lock = new();

  /// <summary>
  /// Per-output cache of the object IDs last emitted, indexed by Leaf value. Null means the output
  /// must be recomputed on the next Process; a non-null set means its current data still stands.
  /// </summary>
  private readonly HashSet<Guid>?[] _lastGuids = new HashSet<Guid>[(int)Leaf.Maximum + 1];
  /// <summary>
  /// Output indices that events marked as stale; ExpireAllRecipients consumes them.
  /// </summary>
  private readonly HashSet<int> _expiration = new();

  // Expiration and processing are now on a ~separate thread, so we need to be thread-safe when doing that

  protected override void ExpireAllRecipients()
  {
    // This tells us which ParameterCollection<IOutput> things to expire
    lock (_lock)
    {
      // Only marked outputs expire, and clearing their cache entry is what makes Process rebuild
      // them. Unmarked outputs keep both their data and their cache.
      for (int i = 0; i < Parameters.OutputCount; ++i)
      {
        if (_expiration.Contains(i))
        {
          Parameters.Output(i).Expire();
          _lastGuids[i] = null!;
        }
      }
      // Marks are cleared so the next round of events starts from nothing.
      _expiration.Clear();
    }
  }

  /// <summary>
  /// Marks one output as stale; returns false if it was already marked.
  /// </summary>
  private bool ExpireOutput(int index)
  {
    lock (_lock)
    {
      return _expiration.Add(index);
    }
  }

  private void ExpireAll()
  {
    lock (_lock)
    {
      // Marks every output index from 0 through Leaf.Maximum.
      for (int i = 0; i <= (int)Leaf.Maximum; ++i)
      {
        _expiration.Add(i);
      }
    }
  }

  /// <summary>
  /// Builds the filter, then either restarts with a full reset when the filter changed, or fills
  /// only the outputs whose cache is null. Rhino objects are read outside the lock, and the lock is
  /// taken again to publish the twigs and update the cache.
  /// </summary>
  protected override void Process(IDataAccess access)
  {
    var filter = CreateFilter(access);

    // A first solve is one where no visible output has a cache yet, so there is no earlier filter
    // worth comparing against.
    bool isFirstSolution = true;
    lock (_lock) for (int i = 0; i < _lastGuids.Length; ++i)
    {
      if (ModularOutputs.IsVisible(i) && _lastGuids[i] is not null)
      {
        isFirstSolution = false;
        break;
      }
    }

    // To minimize the penalty of caching/invalidation, we only reset the cache if the filter settings have changed.
    if (!isFirstSolution && filter.Conflicts(_lastFilter))
    {
      // A changed filter invalidates every cache. All outputs are marked, the component is
      // expired, this solve is cancelled, and a fresh regular solution is started, which
      // recomputes every output under the new filter.
      ExpireAll();
      Expire();
      access.Solution.Cancel();
      Document?.Solution.Start(SolutionMode.Regular);
      return;
    }

    HashSet<Guid>[] oldGuids;
    HashSet<Guid>[] maskGuids;
    List<IPear>[] maskPears;
    lock (_lock)
    {
      // The cache is snapshotted under the lock so the loops below can read it without holding the
      // lock.
      oldGuids = [.. _lastGuids];
      maskGuids = new HashSet<Guid>[oldGuids.Length];
      maskPears = new List<IPear>[oldGuids.Length];
    }

    for (int i = 0; i < oldGuids.Length; ++i)
    {
      // Only outputs without a cache get collection buffers. A null buffer tells the loop below to
      // skip that output, which keeps its existing data.
      if (oldGuids[i] is null)
      {
        maskGuids[i] = new();
        maskPears[i] = new();
      }
    }

    // Rhino's enumerator prefilters by type, hidden, locked and selection state; Matches then also
    // applies the name and layer patterns.
    foreach (var obj in Rhino.RhinoDoc.ActiveDoc.Objects.FindByFilter(filter.EmitEnumerator()))
    {
      if (!filter.Matches(obj)) continue;

      if (!TryPluckLeaf(obj, out var leaf)) continue;

      int index = RelevantOutputIndex(leaf);

      // Outputs which have not been requested by the current solve frame are going to be null
      if (index >= 0 && maskGuids[index] is not null && RhObjectToPear(obj, leaf, out var pear))
      {
        maskGuids[index].Add(obj.Id);
        maskPears[index].Add(pear!);
      }
    }

    // Twigs are built only for recomputed outputs; the other entries stay null and those outputs
    // are left as they are.
    var twigs = new ITwig[maskPears.Length];
    for (int i = 0; i < maskPears.Length; i++)
    {
      if (maskPears[i] is not null)
      {
        twigs[i] = Garden.ITwigFromPears(maskPears[i]);
      }
    }

    // Reacquire our lock before we touch the cache and/or set the outputs.
    lock (_lock)
    {
      // If we've been cancelled then we need to throw before we mutate the objects... don't want to discard the Masking/IO setting on cancel.
      access.Solution.Token.ThrowIfCancellationRequested();

      // Only recomputed outputs receive new data.
      for (int i = 0; i < twigs.Length; ++i)
      {
        if (twigs[i] is not null)
          access.SetTwig(i, twigs[i]);
      }

      for (int i = 0; i < _lastGuids.Length; ++i)
      {
        // Recomputed outputs take their new ID sets, and the rest keep their old ones.
        _lastGuids[i] = maskGuids[i] ?? oldGuids[i];
      }

      // Publishing the filter under the lock lets event handlers compare against what the outputs
      // now contain; the selection handlers are then synced to it.
      _lastFilter = filter;
      SyncSelectionHandlers();
    }
  }

  /// <summary>
  /// Chooses the output for a leaf: its own output if visible, otherwise a more general visible
  /// one, and finally Fallback (0). Returns -1 when no visible output accepts it. A triangle with
  /// Triangles and Polylines hidden but Curves visible goes to index 3.
  /// </summary>
  private int RelevantOutputIndex(Leaf type)
  {
    switch (type)
    {
      // Direct matching

      case Leaf.Point:
      case Leaf.TextDot:
      case Leaf.CurveAny:
      case Leaf.SurfaceAny:
      case Leaf.Mesh:
        if (IsVisible(type)) return (int)type;
        else break;

      // Most-specific -> least-specific

      case Leaf.CurveLine:
        if (IsVisible(Leaf.CurveLine)) return (int)Leaf.CurveLine;
        else if (IsVisible(Leaf.CurvePolyline)) return (int)Leaf.CurvePolyline;
        else if (IsVisible(Leaf.CurveAny)) return (int)Leaf.CurveAny;
        break;

      case Leaf.CurvePolyline:
        if (IsVisible(Leaf.CurvePolyline)) return (int)Leaf.CurvePolyline;
        else if (IsVisible(Leaf.CurveAny)) return (int)Leaf.CurveAny;
        break;

      case Leaf.CurveTriangle:
        if (IsVisible(Leaf.CurveTriangle)) return (int)Leaf.CurveTriangle;
        else if (IsVisible(Leaf.CurvePolyline)) return (int)Leaf.CurvePolyline;
        else if (IsVisible(Leaf.CurveAny)) return (int)Leaf.CurveAny;
        break;

      case Leaf.CurveRectangle:
        if (IsVisible(Leaf.CurveRectangle)) return (int)Leaf.CurveRectangle;
        else if (IsVisible(Leaf.CurvePolyline)) return (int)Leaf.CurvePolyline;
        else if (IsVisible(Leaf.CurveAny)) return (int)Leaf.CurveAny;
        break;

      case Leaf.CurveCircle:
        if (IsVisible(Leaf.CurveCircle)) return (int)Leaf.CurveCircle;
        else if (IsVisible(Leaf.CurveArc)) return (int)Leaf.CurveArc;
        else if (IsVisible(Leaf.CurveAny)) return (int)Leaf.CurveAny;
        break;

      case Leaf.CurveArc:
        if (IsVisible(Leaf.CurveArc)) return (int)Leaf.CurveArc;
        else if (IsVisible(Leaf.CurveAny)) return (int)Leaf.CurveAny;
        break;
      case Leaf.SurfaceBox:
        if (IsVisible(Leaf.SurfaceBox)) return (int)Leaf.SurfaceBox;
        else if (IsVisible(Leaf.SurfaceMultiFace)) return (int)Leaf.SurfaceMultiFace;
        else if (IsVisible(Leaf.SurfaceAny)) return (int)Leaf.SurfaceAny;
        break;

      case Leaf.SurfaceSphere:
        if (IsVisible(Leaf.SurfaceSphere)) return (int)Leaf.SurfaceSphere;
        else if (IsVisible(Leaf.SurfaceSingleFace)) return (int)Leaf.SurfaceSingleFace;
        else if (IsVisible(Leaf.SurfaceAny)) return (int)Leaf.SurfaceAny;
        break;

      case Leaf.SurfaceSubD:
        // SubD falls back to Poly but never to Surfaces.
        if (IsVisible(Leaf.SurfaceSubD)) return (int)Leaf.SurfaceSubD;
        else if (IsVisible(Leaf.SurfaceMultiFace)) return (int)Leaf.SurfaceMultiFace;
        break;

      case Leaf.SurfaceSingleFace:
        if (IsVisible(Leaf.SurfaceSingleFace)) return (int)Leaf.SurfaceSingleFace;
        else if (IsVisible(Leaf.SurfaceAny)) return (int)Leaf.SurfaceAny;
        break;

      case Leaf.SurfaceMultiFace:
        if (IsVisible(Leaf.SurfaceMultiFace)) return (int)Leaf.SurfaceMultiFace;
        else if (IsVisible(Leaf.SurfaceAny)) return (int)Leaf.SurfaceAny;
        break;

      // Catch-all

      default: return -1;
    }

    // Reached when no output in the leaf's chain is visible.
    if (IsVisible(Leaf.Fallback)) return 0;
    else return -1;
  }

  #endregion

  #region Rhino
  /// <summary>
  /// Classifies geometry into a leaf. Returns false for null or unsupported geometry and leaves
  /// leaf at Fallback; every true result carries a specific leaf.
  /// </summary>
  private static bool TryPluckLeaf(Rhino.DocObjects.RhinoObject obj, out Leaf leaf)
  {
    leaf = Leaf.Fallback;

    if (obj?.Geometry is null) return false;

    switch (obj.Geometry)
    {
      // Direct classification

      case Rhino.Geometry.Point: leaf = Leaf.Point; return true;
      case Rhino.Geometry.TextDot: leaf = Leaf.TextDot; return true;
      case Rhino.Geometry.Curve c: leaf = ClassifyCurve(c); return true;
      case Rhino.Geometry.Mesh: leaf = Leaf.Mesh; return true;
      case Rhino.Geometry.SubD: leaf = Leaf.SurfaceSubD; return true;
      case Rhino.Geometry.Brep b: leaf = ClassifyBrep(b); return true;

      // An extrusion with caps or with more than one profile counts as poly-face; a single
      // uncapped profile counts as single-face.
      case Rhino.Geometry.Extrusion e:
        if (e.CapCount > 0) leaf = Leaf.SurfaceMultiFace;
        else if (e.ProfileCount > 1) leaf = Leaf.SurfaceMultiFace;
        else leaf = Leaf.SurfaceSingleFace;
        return true;
    }

    return false;
  }

  /// <summary>
  /// Lines, polylines, arcs and circles are recognised by their concrete type. Degree-1 NURBS and
  /// poly curves are tried as polylines, and everything else is CurveAny.
  /// </summary>
  private static Leaf ClassifyCurve(Rhino.Geometry.Curve curve)
  {
    if (curve is Rhino.Geometry.LineCurve) return Leaf.CurveLine;

    if (curve is Rhino.Geometry.PolylineCurve polylineCurve)
      return ClassifyPolyline(polylineCurve.ToPolyline());

    if (curve is Rhino.Geometry.ArcCurve arcCurve)
    {
      var arc = arcCurve.Arc;
      if (!arc.IsCircle) return Leaf.CurveArc;
      else return Leaf.CurveCircle;
    }

    if (curve is Rhino.Geometry.NurbsCurve nurbsCurve && nurbsCurve.Degree == 1 && nurbsCurve.TryGetPolyline(out var nurbsPolyline))
      return ClassifyPolyline(nurbsPolyline);

    if (curve is Rhino.Geometry.PolyCurve polyCurve && polyCurve.Degree == 1 && polyCurve.TryGetPolyline(out var pCPolyline))
      return ClassifyPolyline(pCPolyline);

    return Leaf.CurveAny;
  }

  /// <summary>
  /// Two points make a line. Triangle and rectangle both require a closed polyline, with 4 and 5
  /// points respectively.
  /// </summary>
  private static Leaf ClassifyPolyline(Rhino.Geometry.Polyline polyline)
  {
    if (polyline.Count == 2) return Leaf.CurveLine;
    if (IsTriangle(polyline)) return Leaf.CurveTriangle;
    if (IsRectangle(polyline)) return Leaf.CurveRectangle;
    return Leaf.CurvePolyline;
  }

  /// <summary>
  /// A closed polyline of 4 points, whose last point repeats the first, has three edges.
  /// </summary>
  private static bool IsTriangle(Rhino.Geometry.Polyline polyline)
  {
    if (!polyline.IsClosed) return false;
    if (polyline.Count != 4) return false;
    return true;
  }

  /// <summary>
  /// A closed polyline of 5 points has four edges, and each pair of consecutive edges must be
  /// perpendicular.
  /// </summary>
  private static bool IsRectangle(Rhino.Geometry.Polyline polyline)
  {
    if (!polyline.IsClosed) return false;
    if (polyline.Count != 5) return false;

    // Maximum dot product between adjacent unit edge directions.
    double dot = Math.Sin(0.0001);

    // The dot product of unit edges is the cosine of their angle, so keeping its absolute value at
    // most sin(0.0001) holds each corner within 0.0001 radians of a right angle. Index (i + 2) % 4
    // wraps for the last corners, relying on point 4 repeating point 0.
    for (int i = 0; i < 4; ++i)
    {
      var v = polyline[i + 1] - polyline[i];
      var wUnscaled = polyline[(i + 2) % 4] - polyline[i + 1];
      // A zero-length edge fails Unitize and disqualifies the rectangle.
      if (!v.Unitize() || !wUnscaled.Unitize()) return false;

      if (Math.Abs(v * wUnscaled) > dot) return false;
    }

    return true;
  }

  /// <summary>
  /// Six faces forming a solid box makes a box; one face makes a sphere or a single surface;
  /// anything else is poly-face. Both tests use a tolerance of 1e-6.
  /// </summary>
  private static Leaf ClassifyBrep(Rhino.Geometry.Brep brep)
  {
    if (brep is null) return Leaf.SurfaceAny; // I don't think this is reachable from the caller

    if (brep.Faces.Count == 6 && brep.IsSolid && brep.IsBox(1e-6))
      return Leaf.SurfaceBox;
    if (brep.Faces.Count == 1)
    {
      if (brep.Faces[0].IsSphere(1e-6))
        return Leaf.SurfaceSphere;
      return Leaf.SurfaceSingleFace;
    }

    return Leaf.SurfaceMultiFace;
  }

  /// <summary>
  /// Converts geometry to the value type of its output leaf, keeping the raw geometry when the
  /// specialised conversion does not apply. It always returns true, and every value is tagged with
  /// the Rhino object ID as its origin.
  /// </summary>
  private static bool RhObjectToPear(Rhino.DocObjects.RhinoObject obj, Leaf leaf, out IPear? pear)
  {
    var value = (object)obj.Geometry;
    switch (leaf)
    {
      case Leaf.Point:
        if (obj.Geometry is Rhino.Geometry.Point pt) value = pt.Location;
        break;

      // Lines that are not LineCurve, such as two-point polylines, become a line from start point
      // to end point.
      case Leaf.CurveLine:
        if (obj.Geometry is Rhino.Geometry.LineCurve line) value = line.Line;
        else if (obj.Geometry is Rhino.Geometry.Curve crv) value = new Rhino.Geometry.Line(crv.PointAtStart, crv.PointAtEnd);
        break;
      case Leaf.CurveCircle:
        // The circle is rebuilt from the arc's plane and radius.
        if (obj.Geometry is Rhino.Geometry.ArcCurve circleArcCurve) value = new Rhino.Geometry.Circle(circleArcCurve.Arc.Plane, circleArcCurve.Arc.Radius);
        break;
      case Leaf.CurveArc:
        if (obj.Geometry is Rhino.Geometry.ArcCurve arcCurve) value = arcCurve.Arc;
        break;
      case Leaf.CurvePolyline:
        if (obj.Geometry is Rhino.Geometry.Curve polylineCurve && polylineCurve.TryGetPolyline(out var polyline)) value = polyline;
        break;

      // The triangle is built from the first three polyline vertices; the fourth repeats the
      // first.
      case Leaf.CurveTriangle:
        if (obj.Geometry is Rhino.Geometry.Curve triCrv && triCrv.TryGetPolyline(out var triPolyline))
          value = new Types.Shapes.Triangle(triPolyline[0], triPolyline[1], triPolyline[2]);
        break;

      // The plane sits at vertex 0, with x toward vertex 1 and y toward vertex 3, and the
      // intervals are the edge lengths. Corners (0,0), (4,0), (4,3), (0,3) give x from 0 to 4 and
      // y from 0 to 3.
      case Leaf.CurveRectangle:
        if (obj.Geometry is Rhino.Geometry.Curve rectCrv && rectCrv.TryGetPolyline(out var rectPolyline))
        {
          var rectPlane = new Rhino.Geometry.Plane(rectPolyline[0], rectPolyline[1], rectPolyline[3]);
          var xInterval = new Rhino.Geometry.Interval(0.0, rectPolyline[0].DistanceTo(rectPolyline[1]));
          var yInterval = new Rhino.Geometry.Interval(0.0, rectPolyline[0].DistanceTo(rectPolyline[3]));
          value = new Rhino.Geometry.Rectangle3d(rectPlane, xInterval, yInterval);
        }
        break;

      case Leaf.SurfaceSphere:
        if (obj.Geometry is Rhino.Geometry.Brep sphereBrep && sphereBrep.Faces[0].TryGetSphere(out var sphere)) value = sphere;
        break;

      // The box is oriented by the first face's u and v directions at its domain midpoint and
      // sized from the brep's vertices.
      case Leaf.SurfaceBox:
        if (obj.Geometry is Rhino.Geometry.Brep boxBrep)
        {
          var face = boxBrep.Faces[0];
          double u = face.Domain(0).Mid, v = face.Domain(1).Mid;
          face.EvaluateUvDirections(new Rhino.Geometry.Point2d(u, v), out var nu, out var nv);
          value = new Rhino.Geometry.Box(new(face.PointAt(u, v), nu, nv), boxBrep.DuplicateVertices());
        }
        break;
    }

    pear = Garden.Pear(value, Data.Meta.MetaData.Empty.Add(Data.Meta.StandardNames.Rhino.IdOrigin, obj.Id));
    return true;
  }

  /// <summary>
  /// Snapshot of the filter settings from one solve. Matches does the full per-object test,
  /// Conflicts decides whether cached results remain valid, and EmitEnumerator builds Rhino's own
  /// prefilter.
  /// </summary>
  private sealed class ObjectFilter
  {
    public readonly PatternMatchingState[] NameFilters;
    public readonly PatternMatchingState[] LayerFilters;
    public readonly bool IncludeLocked;
    public readonly bool IncludeHidden;
    public readonly bool OnlySelected;
    public readonly Rhino.DocObjects.ObjectType ObjectType;

    public ObjectFilter(PatternMatchingState[] nameFilters, PatternMatchingState[] layerFilters, bool includeLocked, bool includeHidden, bool onlySelected, Rhino.DocObjects.ObjectType objectType)
    {
      NameFilters = nameFilters ?? Array.Empty<PatternMatchingState>();
      LayerFilters = layerFilters ?? Array.Empty<PatternMatchingState>();
      IncludeLocked = includeLocked;
      IncludeHidden = includeHidden;
      OnlySelected = onlySelected;
      ObjectType = objectType;
    }

    public bool MatchName(string name)
    {
      if (NameFilters.Length == 0) return true;

      foreach (var filter in NameFilters)
      {
        if (filter.Match(name))
          return true;
      }

      return false;
    }

    /// <summary>
    /// An unknown layer index fails the filter, but only when layer patterns exist.
    /// </summary>
    public bool MatchLayer(Rhino.RhinoDoc doc, int layerIndex)
    {
      if (LayerFilters.Length == 0) return true;
      var layer = doc.Layers.FindIndex(layerIndex);
      if (layer is null) return false;
      return MatchLayer(layer.Name, layer.FullPath);
    }

    /// <summary>
    /// Patterns containing :: are matched against the full layer path and all others against the
    /// layer name; any single match passes.
    /// </summary>
    public bool MatchLayer(string name, string path)
    {
      if (LayerFilters.Length == 0) return true;

      foreach (var filter in LayerFilters)
      {
        // This is, admittedly, a weird way to filter. However, if the user is giving us "::" to filter layer paths, we can safely assume
        // they're possibly trying to filter by the full path.
        if (filter.Pattern.Contains("::"))
        {
          if (filter.Match(path)) return true;
        }
        // It the filter doesn't contain any weird chars, then don't bother with the slightly pricier :: path matching.
        else
        {
          if (filter.Match(name)) return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Cheap flag checks run before name and layer pattern matching; IsSelected(false) returns 0
    /// for unselected objects.
    /// </summary>
    public bool Matches(Rhino.DocObjects.RhinoObject obj)
    {
      if (OnlySelected && obj.IsSelected(false) <= 0) return false;
      if (!IncludeLocked && obj.IsLocked) return false;
      if (!IncludeHidden && obj.IsHidden) return false;
      if (!ObjectType.HasFlag(obj.Geometry.ObjectType)) return false;

      var doc = obj.Document;
      var attr = obj.Attributes;

      if (!MatchName(obj.Name)) return false;
      if (!MatchLayer(doc, attr.LayerIndex)) return false;

      return true;
    }

    /// <summary>
    /// True when results under this filter may differ from those under other. Pattern arrays are
    /// compared position by position, so the same patterns in a different order count as a
    /// conflict.
    /// </summary>
    public bool Conflicts(ObjectFilter? other)
    {
      if (other is null) return false; // defensive
      if (OnlySelected != other.OnlySelected) return true;   // filter semantics changed
      if (IncludeHidden != other.IncludeHidden) return true;
      if (IncludeLocked != other.IncludeLocked) return true;
      if (ObjectType != other.ObjectType) return true;

      if (NameFilters.Length != other.NameFilters.Length) return true;
      if (LayerFilters.Length != other.LayerFilters.Length) return true;

      for (int i = 0; i < NameFilters.Length; i++)
      {
        if (!NameFilters[i].Equals(other.NameFilters[i])) return true;
      }

      for (int i = 0; i < LayerFilters.Length; i++)
      {
        if (!LayerFilters[i].Equals(other.LayerFilters[i])) return true;
      }

      return false;
    }

    /// <summary>
    /// When only selected objects are wanted, hidden and locked objects are left out of enumeration
    /// regardless of IncludeHidden and IncludeLocked. Enumeration is limited to model space and to
    /// ObjectType.
    /// </summary>
    public Rhino.DocObjects.ObjectEnumeratorSettings EmitEnumerator()
    {
      var settings = new Rhino.DocObjects.ObjectEnumeratorSettings
      {
        NormalObjects = true,
        ActiveObjects = true,
        HiddenObjects = !OnlySelected && IncludeHidden,
        LockedObjects = !OnlySelected && IncludeLocked,
        SelectedObjectsFilter = OnlySelected,
        IdefObjects = false, // Don't need
        IncludeGrips = false, // Don't need
        IncludeLights = false, // Don't need
        DeletedObjects = false, // Don't need
        IncludePhantoms = false, // Don't need
        ReferenceObjects = false, // Don't need
        ObjectTypeFilter = ObjectType,
        SpaceFilter = Rhino.DocObjects.ActiveSpace.ModelSpace,
      };
      return settings;
    }
  }

  #endregion
}
