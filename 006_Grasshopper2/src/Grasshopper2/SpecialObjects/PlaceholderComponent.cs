/*
 * Stands in for a saved component whose type cannot be resolved, keeping its saved record so it
 * can be written back or turned into the real object later. The constructor reads identity, pivot,
 * bounds, state and plugin details from the record, and builds one PlaceholderParameter child per
 * visible saved input and output. Patch writes the current id, state and pivot back into the
 * record, and calls Patch on each child. Store, StoreOriginal and Resurrect all call Patch before
 * using the record, so any edits made on the canvas are carried along.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// A component which could not be resolved back to its type, held so that it can be replayed onto
  /// disk unchanged. It stands exactly where it stood, at its old size and with its old name, with
  /// everything it was wired to still wired to it.
  /// </summary>
  [IoId("00000000-95c3-4b0e-8de1-4c1af3e6b27a")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names should not use underscore", Justification = "Grasshopper2 naming convention.")]
  internal sealed class PlaceholderComponent : Component, IPlaceholder
  {
    /// <summary>
    /// The object node inside the retained blob.
    /// </summary>
    private readonly Node _node;

    /// <summary>
    /// The whole retained record; _node is found inside it, so Patch edits to _node show up in
    /// whatever Store and Resurrect produce from _blob.
    /// </summary>
    private readonly Node _blob;
    private readonly PlaceholderParameter[] _children;
    private readonly global::Eto.Drawing.PointF _originalPivot;
    private readonly global::Eto.Drawing.RectangleF _originalBounds;
    private readonly bool _hasOriginalBounds;
    private readonly Guid _pluginId;
    private readonly string _pluginName;

    internal static PlaceholderComponent Create(Node blob)
    {
      // The null-forgiving operator relies on Placeholder.TryCreate having already checked that
      // "obj" exists.
      return new PlaceholderComponent(blob.FindNode("obj")!, blob);
    }

    #region constructor

    private PlaceholderComponent(Node node, Node blob) : base(Placeholder.ReadNomen(node))
    {
      _node = node ?? throw new ArgumentNullException(nameof(node));
      _blob = blob ?? throw new ArgumentNullException(nameof(blob));

      // The saved id is reused, and Patch writes back whatever InstanceId holds.
      InstanceId = node.Guid128("id");
      _originalPivot = Placeholder.ReadPivot(node);
      _hasOriginalBounds = Placeholder.TryReadBounds(node, out _originalBounds);
      // Patch reads this key back, so moving the placeholder changes the pivot that gets written;
      // _originalPivot is the fallback.
      CustomValues.Set("Attr.Pivot", _originalPivot);
      IconMode = NameIconMode.Icon;
      var children = new List<PlaceholderParameter>();

      Node? definition = node.FindNode("Parameters");
      if (definition is not null)
      {
        AdoptParameters(definition.FindNode("in"), ReadVisibility(node, "InputVisibleList"), true, children);
        AdoptParameters(definition.FindNode("out"), ReadVisibility(node, "OutputVisibleList"), false, children);
      }
      _children = children.ToArray();

      Placeholder.AdoptBaseState(this, node);
      _pluginId = blob.HasItem("pId") ? blob.Guid128("pId") : Guid.Empty;
      _pluginName = blob.HasItem("pName") ? blob.String("pName") : string.Empty;

      ForeignTypeIds = Placeholder.ForeignIdsOf(node);
    }

    private static bool[]? ReadVisibility(Node node, Name name)
    {
      return node.HasItem(name) ? node.BooleanArray(name) : null;
    }

    private void AdoptParameters(Node? array, bool[]? visibility, bool inputSide, List<PlaceholderParameter> children)
    {
      if (array is null) return;

      // Count comes from "n", but missing "i" entries are skipped, so nodes may end up shorter
      // than count.
      int count = array.HasItem("n") ? array.Integer32("n") : 0;
      var nodes = new List<Node>(count);
      for (int i = 0; i < count; i++)
      {
        Node? child = array.FindNode(new Name("i", i));
        if (child is not null) nodes.Add(child);
      }
      // A visibility list whose length does not match is ignored, so every parameter is shown. For
      // example, n=3 with one entry missing and 3 flags leaves 2 nodes, and both are adopted.
      if (visibility is not null && visibility.Length != nodes.Count) visibility = null;

      for (int i = 0; i < nodes.Count; i++)
      {
        // Hidden parameters get no child; they stay untouched in the record.
        if (visibility is not null && !visibility[i]) continue;

        var child = PlaceholderParameter.CreateChild(nodes[i]);
        if (inputSide)
        {
          Parameters.AddInput(child, null);
          child.OverrideAttributes(new PlaceholderInputAttributes(child));
        }
        else
        {
          Parameters.AddOutput(child, null);
          child.OverrideAttributes(new PlaceholderOutputAttributes(child));
        }
        children.Add(child);
      }
    }

    #endregion

    #region Component

    /// <summary>
    /// Left empty because the parameters are added from the saved record in the constructor.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
    }

    protected override IAttributes CreateAttributes() => new PlaceholderComponentAttributes(this);

    protected override IIcon IconInternal => AbstractIcon.FromName("PlaceholderObject");

    /// <inheritdoc cref="Component.AppendToInputPanel"/>
    public override void AppendToInputPanel(InputPanel panel) => PlaceholderUi.AppendToInputPanel(panel, this);

    /// <summary>
    /// Returns false when no bounds were saved or when the saved width is zero or negative.
    /// </summary>
    internal bool TryGetOriginalWidth(out float width)
    {
      width = _originalBounds.Width;
      return _hasOriginalBounds && width > 0.0f;
    }

    /// <summary>Nothing to compute.</summary>
    protected override void Process(IDataAccess access)
    {
    }

    #endregion

    #region IPlaceholder

    public Guid OriginalPluginId => _pluginId;

    public string OriginalPluginName => _pluginName;

    public Version? OriginalPluginVersion { get; set; }

    public Guid[] ForeignTypeIds { get; private set; }

    public void RefineForeignIds(Guid[] knownForeignIds)
    {
      // Keeps only the ids also found in knownForeignIds; if none or all of them match, the list
      // stays unchanged.
      ForeignTypeIds = Placeholder.IntersectForeignIds(ForeignTypeIds, knownForeignIds);
    }

    void IPlaceholder.StoreOriginal(Node writer)
    {
      // Runs Patch first so the copied items reflect the current state rather than the state at
      // load time.
      Patch();
      foreach (Item item in _blob.Items) writer.AddItem(item);
      foreach (Node node in _blob.Nodes) writer.AddNode(node);
    }

    public IDocumentObject Resurrect()
    {
      Patch();
      // Throws IOException if the "obj" node does not deserialise into a document object.
      return _blob.Storable("obj") as IDocumentObject ?? throw new IOException("The retained node did not deserialise into a document object.");
    }

    #endregion

    #region patching

    internal void Patch()
    {
      Placeholder.SetGuidItem(_node, "id", InstanceId);
      // SetStateItem drops any value equal to its default, so default states are not written out.
      Placeholder.SetStateItem(_node, "Activity", (int)Activity, (int)ObjectActivity.Enabled);
      Placeholder.SetStateItem(_node, "Display", (int)Display, (int)ObjectDisplay.Visible);
      Placeholder.SetStateItem(_node, "Selection", (int)Selection, (int)ObjectSelection.Unselected);
      // Saved bounds shift by the pivot's offset. A pivot moved from (10,20) to (40,20) moves the
      // bounds 30 units right.
      Placeholder.PatchPivot(_node, CustomValues.Get("Attr.Pivot", _originalPivot), _originalPivot, _hasOriginalBounds, _originalBounds);
      foreach (PlaceholderParameter child in _children) child.Patch();
    }

    #endregion

    #region writing

    public override void Store(IWriter writer)
    {
      Patch();
      // The foreign ids are written next to a copy of the record under "Original", which
      // RoundTripNode later looks for.
      writer.GuidArray(Placeholder.IoForeignKey, ForeignTypeIds);
      //The parameter children are not separate objects in the file, so they need no flag.
      writer.AddNode(Placeholder.CloneNode(_blob, Placeholder.IoOriginalKey));
    }

    #endregion
  }
}
