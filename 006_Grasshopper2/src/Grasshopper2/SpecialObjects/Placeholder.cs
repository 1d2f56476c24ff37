using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// Shared helpers for placeholders: a component or a floating parameter whose type could not be
  /// resolved and which has been given back its inputs and outputs with nothing in between.
  /// </summary>
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names should not use underscore", Justification = "Grasshopper2 naming convention.")]
  internal static class Placeholder
  {
    #region keys

    internal const string IoOriginalKey = "Original";
    internal const string IoChildKey = "IsChild";
    internal const string IoForeignKey = "ForeignIds";

    private const string CustomValuesKey = "CustomValues";

    private const string PivotKey = "Attr.Pivot";
    private const string BoundsKey = "Attr.Bounds";

    #endregion

    #region the factory

    private enum PlaceholderKind { None, Parameter, Component }

    internal static IDocumentObject? TryCreate(IReader reader)
    {
      try
      {
        // Only node-based readers that hold an "obj" block can describe a lost object; anything
        // else gets no placeholder.
        if (reader is not Node root || root.FindNode("obj") is null) return null;

        // Works on a copy so the placeholder owns its blob and later patches never touch the
        // reader's tree.
        Node blob = CloneNode(root, root.Name);
        Node? node = blob.FindNode("obj");
        if (node is null || !node.HasItem("id")) return null;

        IDocumentObject? ghost = null;
        // Groups map to None and get no placeholder, so TryCreate returns null for them.
        switch (KindOf(blob, node))
        {
          case PlaceholderKind.Parameter: ghost = PlaceholderParameter.CreateFloating(blob); break;
          case PlaceholderKind.Component: ghost = PlaceholderComponent.Create(blob); break;
        }
        if (ghost is not null)
          Logger.Add(Level.Warning, $"A placeholder now stands in for an object which could not be loaded ({Describe(blob)}).");
        return ghost;
      }
      catch (Exception ex)
      {
        // Any failure yields null rather than throwing, so one bad blob cannot stop the rest of
        // the document from loading.
        Logger.Add(ex, "Placeholder.TryCreate(IReader)");
        return null;
      }
    }

    private static PlaceholderKind KindOf(Node blob, Node node)
    {
      if (blob.HasItem("kind"))
      {
        var kind = blob.String("kind");
        // Prefix match, case-insensitive: "component" and "Component..." both count as components.
        if (kind.StartsWith("component", StringComparison.OrdinalIgnoreCase)) return PlaceholderKind.Component;
        if (kind.StartsWith("group", StringComparison.OrdinalIgnoreCase)) return PlaceholderKind.None;
        return PlaceholderKind.Parameter;
      }
      //Blobs saved before the kind was recorded: a parameter never writes a parameter list.
      if (node.HasNode("Parameters") && node.HasItem("Threading"))
        return PlaceholderKind.Component;
      return PlaceholderKind.Parameter;
    }

    private static string Describe(Node blob)
    {
      string name = blob.HasItem("name") ? blob.String("name") : "unknown type";
      string plugin = blob.HasItem("pName") ? blob.String("pName") : "unknown plugin";
      return $"{name} from {plugin}";
    }

    #endregion

    #region writing the record

    /// <summary>
    /// A copy of <paramref name="source"/> holding the same items and child nodes, under another block
    /// name if one is given.
    /// </summary>
    internal static Node CloneNode(Node source, Name name)
    {
      // A null name keeps the source's block name.
      Node copy = Node.Create(name ?? source.Name);
      // Items and child nodes are added as they are, without being copied one by one.
      foreach (Item item in source.Items) copy.AddItem(item);
      foreach (Node child in source.Nodes) copy.AddNode(child);
      return copy;
    }

    /// <summary>
    /// The blob of the document being read, split in two: a fresh copy of the <c>"Original"</c> block,
    /// and the node inside it which describes the object proper.
    /// </summary>
    internal static Node RoundTripNode(IReader reader, out Node? blob)
    {
      if (reader is not Node parent) throw new IOException("Placeholder data can only be read from a Node.");
      Node? original = parent.FindNode(IoOriginalKey);
      if (original is null) throw new IOException("Placeholder data does not contain the retained original node.");

      Node copy = CloneNode(original, original.Name);
      // A missing flag counts as false, so the object is treated as a top-level object, not a
      // child.
      bool child = parent.HasItem(IoChildKey) && parent.Boolean(IoChildKey);
      // A child keeps the whole block as its node and reports no blob; a top-level object splits
      // blob and "obj" node.
      blob = child ? null : copy;
      return child
        ? copy
        : copy.FindNode("obj") ?? throw new IOException("The retained placeholder blob has no object node.");
    }

    internal static void AdoptBaseState(DocumentObject obj, Node node)
    {
      if (node.HasItem("Activity")) obj.Activity = (ObjectActivity)node.Integer32("Activity");
      if (node.HasItem("Display")) obj.Display = (ObjectDisplay)node.Integer32("Display");
      if (node.HasItem("Selection")) obj.Selection = (ObjectSelection)node.Integer32("Selection");
    }

    internal static Nomen ReadNomen(Node? node)
    {
      Nomen? nomen = null;
      if (node is not null)
        try { nomen = node.Storable<Nomen>("Nomen"); } catch (Exception ex) { Logger.Add(ex, "Placeholder.ReadNomen()"); }
      // Falls back to a hidden generic name when the record is absent or cannot be read; the
      // failure is logged, not thrown.
      return nomen ?? new Nomen("Placeholder", "A stand-in for an object which could not be loaded.", null, null, 0, Rank.Hidden);
    }

    internal static global::Eto.Drawing.PointF ReadPivot(Node node)
    {
      Node? custom = node.FindNode(CustomValuesKey);
      // Missing store, missing key or a value of another type all give PointF.Empty.
      return custom is not null && KeyedValues.TryReadValue(custom, PivotKey, out object? value) && value is global::Eto.Drawing.PointF pivot
        ? pivot
        : global::Eto.Drawing.PointF.Empty;
    }

    internal static bool TryReadBounds(Node node, out global::Eto.Drawing.RectangleF bounds)
    {
      bounds = global::Eto.Drawing.RectangleF.Empty;
      Node? custom = node.FindNode(CustomValuesKey);
      if (custom is null
        || !KeyedValues.TryReadValue(custom, BoundsKey, out object? value)
        || value is not global::Eto.Drawing.RectangleF found)
        return false;
      bounds = found;
      return true;
    }

    internal static void SetGuidItem(Node node, Name name, Guid value)
    {
      // Removed first so the item is replaced, not written a second time.
      node.RemoveItem(name);
      node.Guid128(name, value);
    }

    internal static void SetStateItem(Node node, Name name, int value, int defaultValue)
    {
      node.RemoveItem(name);
      // Default values are left out so a restored object saves the same as one that never changed
      // state.
      if (value != defaultValue) node.Integer32(name, value);
    }

    internal static void SetConnections(Node node, Name name, Connections connections)
    {
      // The old connections are removed first so the new set replaces them.
      node.RemoveNode(name);
      node.Storable(name, connections);
    }

    internal static void PatchPivot(Node node, global::Eto.Drawing.PointF pivot, global::Eto.Drawing.PointF originalPivot,
      bool hasOriginalBounds, global::Eto.Drawing.RectangleF originalBounds)
    {
      // Creates the custom-values block if the blob never had one.
      Node custom = node.FindNode(CustomValuesKey) ?? node.EmitNode(CustomValuesKey);
      KeyedValues.PatchValue(custom, PivotKey, pivot);
      if (hasOriginalBounds)
        KeyedValues.PatchValue(custom, BoundsKey,
          originalBounds.Move(pivot.X - originalPivot.X, pivot.Y - originalPivot.Y));
    }

    /// <summary>
    /// The identifiers of <paramref name="foreign"/> which also appear in <paramref name="known"/>, keeping
    /// their order. Returns <paramref name="foreign"/> unchanged if either is empty, and when none or all
    /// of them are kept.
    /// </summary>
    internal static Guid[] IntersectForeignIds(Guid[] foreign, Guid[] known)
    {
      if (foreign.IsNullOrEmpty() || known.IsNullOrEmpty()) return foreign;

      var kept = new List<Guid>(foreign.Length);
      foreach (Guid id in foreign)
        if (Array.IndexOf(known, id) >= 0) kept.Add(id);

      // An empty intersection keeps the full list, so refining never leaves a placeholder with no
      // foreign ids.
      return kept.Count == 0 || kept.Count == foreign.Length ? foreign : kept.ToArray();
    }

    /// <summary>
    /// Every type identifier in the node which cannot be resolved to a live type.
    /// </summary>
    internal static Guid[] ForeignIdsOf(Node node)
    {
      HashSet<Guid> ids = node.AllTypeIdentifiers();
      var missing = new List<Guid>(ids.Count);
      foreach (Guid id in ids)
        if (IO.ResolveType(id) is null) missing.Add(id);
      return missing.ToArray();
    }

    #endregion
  }
}
