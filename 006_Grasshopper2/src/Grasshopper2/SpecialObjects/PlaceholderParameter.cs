using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.UI.Tooltip;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// A placeholder standing in for a parameter whose plugin could not be
  /// loaded at document load time.
  /// </summary>
  /// <remarks>
  /// This class serves two roles. As a top level floating parameter (when
  /// constructed with a node carrying a blob) it stands in for a parameter
  /// which was a solution source on the canvas. As a child parameter (when
  /// constructed with only a parameter node) it stands in for one of the
  /// input/output parameters of an unsupported component.
  ///
  /// In both cases the node the document reader parsed is kept as the
  /// storage, and the in-session edits are patched into it before it is
  /// written out or parsed back.
  /// </remarks>
  [IoId("00000000-2b8d-43f3-a29b-b03e71f076d1")]
  sealed class PlaceholderParameter : Parameter, IPlaceholder
  {
    private readonly Node _node;
    private readonly Node _blob;
    private readonly PointF _originalPivot;
    private readonly RectangleF _originalBounds;
    private readonly bool _hasOriginalBounds;
    private readonly bool _hadInputs;
    private readonly bool _hadOutputs;
    private readonly Guid _pluginId;
    private readonly string _pluginName;

    #region construction

    /// <summary>
    /// Creates a placeholder standing in for a top level floating parameter.
    /// </summary>
    /// <param name="blob">
    /// The unknown object node which carries the object node (nickname,
    /// variability, ...) and the original plugin identity.
    /// </param>
    internal static PlaceholderParameter CreateFloating(Node blob)
    {
      // The blob keeps the plugin identity while its "obj" node holds the parameter state that
      // this placeholder reads and patches.
      return new PlaceholderParameter(blob.FindNode("obj"), blob);
    }

    /// <summary>
    /// Creates a placeholder standing in for an input or output parameter of
    /// an unsupported component, using the parameter node withheld by the
    /// component serialiser.
    /// </summary>
    internal static PlaceholderParameter CreateChild(Node parameterNode)
    {
      return new PlaceholderParameter(parameterNode, null);
    }

    private PlaceholderParameter(Node node, Node blob)
      : base(Placeholder.ReadNomen(node), Access.Tree)
    {
      // Only the node is required; a null blob marks a child parameter and shuts off storing and
      // resurrecting it on its own.
      _node = node ?? throw new ArgumentNullException(nameof(node));
      _blob = blob;

      InstanceId = node.Guid128("id");
      Requirement = Requirement.MayBeMissing;

      _originalPivot = Placeholder.ReadPivot(node);
      _hasOriginalBounds = Placeholder.TryReadBounds(node, out _originalBounds);
      // The pivot is kept as a custom value so moves on the canvas can be compared with the
      // original pivot when patching.
      CustomValues.Set("Attr.Pivot", _originalPivot);

      // The stored wires are reinstated even though this object cannot do
      // anything with them. Connections are mutual, so skipping one side would
      // drop the wire from objects which do understand it.
      Inputs.Mimic(node.Storable<Connections>("Inputs") ?? new Connections());
      Outputs.Mimic(node.Storable<Connections>("Outputs") ?? new Connections());
      // Captured before any in-session edits so the inlet and outlet stay shown even after every
      // wire has been removed.
      _hadInputs = Inputs.Count > 0;
      _hadOutputs = Outputs.Count > 0;

      // Runs after the wires are mimicked, so the base state is applied to an object whose
      // connections already match the node.
      Placeholder.AdoptBaseState(this, node);

      if (blob == null)
      {
        // Child placeholders carry no plugin identity; the owning component's placeholder answers
        // for it through ResolvePlaceholder.
        _pluginName = string.Empty;
        ForeignTypeIds = Array.Empty<Guid>();
        return;
      }

      // Missing items give Guid.Empty and an empty name, which disable the restore controls and
      // read as "unknown" in the text.
      _pluginId = blob.HasItem("pId") ? blob.Guid128("pId") : Guid.Empty;
      _pluginName = blob.HasItem("pName") ? blob.String("pName") : string.Empty;
      ForeignTypeIds = Placeholder.ForeignIdsOf(node);
    }

    #endregion
    #region display

    internal bool ShowInlet => _hadInputs;
    internal bool ShowOutlet => _hadOutputs;

    public override string DisplayName => string.Empty;

    public override ITypeAssistant TypeAssistantWeak => null;

    protected override IAttributes CreateAttributes()
    {
      return new PlaceholderParameterAttributes(this);
    }

    protected override IIcon IconInternal => AbstractIcon.FromName("PlaceholderObject");

    public override void AppendToInputPanel(InputPanel panel)
    {
      PlaceholderUi.AppendToInputPanel(panel, this);
    }

    #endregion
    #region data flow

    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
    {
      // No data is ever produced; downstream objects receive an empty result instead of stale or
      // guessed values.
      return SolutionData.Empty(solution.Id);
    }

    #endregion
    #region IPlaceholder

    public Guid OriginalPluginId => _pluginId;

    public string OriginalPluginName => _pluginName;

    public Version OriginalPluginVersion { get; set; }

    /// <summary>
    /// The known Types held back from this placeholder.
    /// </summary>
    public Guid[] ForeignTypeIds { get; private set; }

    /// <summary>
    /// Narrows <see cref="ForeignTypeIds"/> to those ids which also occur in
    /// <paramref name="knownForeignIds"/>.
    /// </summary>
    public void RefineForeignIds(Guid[] knownForeignIds)
    {
      ForeignTypeIds = Placeholder.IntersectForeignIds(ForeignTypeIds, knownForeignIds);
    }

    void IPlaceholder.StoreOriginal(GrasshopperIO.DataBase.Node writer)
    {
      if (_blob == null)
      {
        throw new InvalidOperationException("Child parameter placeholders cannot be stored as top level objects.");
      }

      // Patched first so the copied items and nodes carry current id, state, wires and position,
      // not those read at load time.
      Patch();
      foreach (var item in _blob.Items) writer.AddItem(item);
      foreach (var node in _blob.Nodes) writer.AddNode(node);
    }

    public IDocumentObject Resurrect()
    {
      if (_blob == null)
      {
        throw new InvalidOperationException("Child parameter placeholders cannot be resurrected individually.");
      }

      Patch();

      // Parsing the patched "obj" node again builds the real object once its plugin types can be
      // resolved.
      if (_blob.Storable("obj") is IDocumentObject result)
      {
        return result;
      }

      throw new IOException("The retained node did not deserialise into a document object.");
    }

    #endregion
    #region storage

    /// <summary>
    /// Applies the in-session edits to the retained node so that writing the
    /// node out, or parsing it back, sees the current state.
    /// </summary>
    internal void Patch()
    {
      Placeholder.SetGuidItem(_node, "id", InstanceId);

      // Each state is passed with its default value, so the matching item is set against that
      // default rather than always written as-is.
      Placeholder.SetStateItem(_node, "Activity", (int) Activity, (int) ObjectActivity.Enabled);
      Placeholder.SetStateItem(_node, "Display", (int) Display, (int) ObjectDisplay.Visible);
      Placeholder.SetStateItem(_node, "Selection", (int) Selection, (int) ObjectSelection.Unselected);

      Placeholder.SetConnections(_node, "Inputs", Inputs);
      Placeholder.SetConnections(_node, "Outputs", Outputs);

      if (_blob != null)
      {
        // Only floating parameters own a canvas position; child placeholders are placed by their
        // component.
        Placeholder.PatchPivot(_node, CustomValues.Get("Attr.Pivot", _originalPivot), _originalPivot, _hasOriginalBounds, _originalBounds);
      }
    }

    public override void Store(IWriter writer)
    {
      Patch();

      writer.Boolean("IsChild", _blob == null);
      writer.GuidArray("ForeignIds", ForeignTypeIds);
      // A copy is written so that later patches to the retained node do not change what was stored
      // here.
      writer.AddNode(Placeholder.CloneNode(_blob ?? _node, "Original"));
    }

    #endregion
  }

  /// <summary>
  /// Floating parameter attributes showing the inlets and outlets which the
  /// original object had, while drawing and behaving like the shared
  /// placeholder visual.
  /// </summary>
  sealed class PlaceholderParameterAttributes : FloatingParameterAttributes
  {
    private readonly PlaceholderParameter _parameter;

    public PlaceholderParameterAttributes(PlaceholderParameter owner) : base(owner)
    {
      _parameter = owner;
    }

    public override bool HasInlet => _parameter.ShowInlet;
    public override bool HasOutlet => _parameter.ShowOutlet;

    public override bool HandleDoubleClick(PointF point)
    {
      return false;
    }

    public override bool ShowTooltipAt(PointF point)
    {
      return PlaceholderUi.ShowTooltip(this, point);
    }

    protected override void Draw(Context context, Skin skin, Capsule capsule)
    {
      // The layout's own capsule is used when present, falling back to the one passed in.
      PlaceholderPainting.DrawCapsule(context, skin, skin.Shades[Owner], Capsule ?? capsule);
    }
  }

  /// <summary>
  /// Attributes for a placeholder child parameter standing in for an input of
  /// an unsupported component. Invisible, like a regular child input.
  /// </summary>
  sealed class PlaceholderInputAttributes : InputParameterAttributes
  {
    public PlaceholderInputAttributes(IParameter owner) : base(owner) { }

    public override bool HandleDoubleClick(PointF point)
    {
      return false;
    }

    public override bool ShowTooltipAt(PointF point)
    {
      return PlaceholderUi.ShowTooltip(this, point);
    }

    public override void Draw(Context context, Skin skin)
    {
    }
  }

  /// <summary>
  /// Attributes for a placeholder child parameter standing in for an output of
  /// an unsupported component. Invisible, like a regular child output.
  /// </summary>
  sealed class PlaceholderOutputAttributes : OutputParameterAttributes
  {
    public PlaceholderOutputAttributes(IParameter owner) : base(owner) { }

    public override bool HandleDoubleClick(PointF point)
    {
      return false;
    }

    public override bool ShowTooltipAt(PointF point)
    {
      return PlaceholderUi.ShowTooltip(this, point);
    }

    public override void Draw(Context context, Skin skin)
    {
    }
  }

  /// <summary>
  /// The shared note, tooltip and input panel content for placeholder
  /// objects.
  /// </summary>
  static class PlaceholderUi
  {
    /// <summary>
    /// The placeholder answering for an object, whether the object is itself
    /// one or is a regular child parameter inside one.
    /// </summary>
    internal static IPlaceholder ResolvePlaceholder(IDocumentObject obj)
    {
      if (obj == null) return null;
      // A regular child parameter of a placeholder component answers through its parent, so the
      // parent is preferred over the object itself.
      if (obj.ParentObject is IPlaceholder parent) return parent;
      return obj as IPlaceholder;
    }

    internal static string DescribePlugin(IPlaceholder placeholder)
    {
      if (string.IsNullOrWhiteSpace(placeholder.OriginalPluginName))
      {
        return "unknown";
      }

      var version = placeholder.OriginalPluginVersion;
      return version is null || version == new Version(0, 0, 0, 0)
        ? placeholder.OriginalPluginName
        : $"{placeholder.OriginalPluginName} ({version})";
    }

    internal static PluginRequirement CreateRequirement(IPlaceholder placeholder)
    {
      return new PluginRequirement(
        placeholder.OriginalPluginId,
        placeholder.OriginalPluginName,
        placeholder.OriginalPluginVersion,
        false,
        placeholder.ForeignTypeIds);
    }

    /// <summary>
    /// The explanatory text for a placeholder tooltip, or null if the object
    /// is not a placeholder.
    /// </summary>
    internal static string TooltipExplanation(IDocumentObject obj)
    {
      var placeholder = ResolvePlaceholder(obj);
      if (placeholder == null)
      {
        return null;
      }

      var text =
        "This placeholder stands in for an object which could not be loaded. " + Environment.NewLine +
        $"The {obj.Nomen.Name} object requires {DescribePlugin(placeholder)}.";

      // Loaded but not satisfied means some other version of the plugin is present, which cannot
      // be swapped within a running session.
      return CreateRequirement(placeholder).IsLoaded
        ? text + Environment.NewLine + Environment.NewLine +
          "To properly load the original object, switch plugin versions using the package manager, restart Rhino, and open this file again."
        : text + Environment.NewLine + Environment.NewLine +
          "To properly load the original object, install the missing plugin.";
    }

    internal static bool ShowTooltip(IAttributes attributes, PointF point)
    {
      // Returning false when the point misses lets other attributes under the cursor offer their
      // own tooltip.
      if (!attributes.IsCoincident(point))
      {
        return false;
      }

      var owner = attributes.Owner;
      var text = owner.Nomen.Info;
      var explanation = TooltipExplanation(owner);
      if (!string.IsNullOrEmpty(explanation))
      {
        text += Environment.NewLine + "┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅┅" + Environment.NewLine + explanation;
      }

      Frame.Show(owner.Icon, owner.Nomen.Name, text, false, false);
      return true;
    }

    internal static void AppendToInputPanel(InputPanel panel, IDocumentObject obj)
    {
      var placeholder = ResolvePlaceholder(obj);
      if (placeholder == null)
      {
        return;
      }

      using (panel.BeginCategory("Placeholder"))
      {
        panel.AddLabel(
          "This placeholder stands in for an object which could" + Environment.NewLine +
          $"not be loaded. The {obj.Nomen.Name} object requires" + Environment.NewLine +
          $"the {DescribePlugin(placeholder)} plugin.", false, null);
      }

      AppendRestoreControls(panel, placeholder);
    }

    /// <summary>
    /// Shows a button to install the missing plugin, or an explanation when
    /// it cannot be installed from here.
    /// </summary>
    private static void AppendRestoreControls(InputPanel panel, IPlaceholder placeholder)
    {
      // Without the plugin id and at least one foreign type id there is
      // nothing to ask the package server about.
      if (placeholder.OriginalPluginId == Guid.Empty || placeholder.ForeignTypeIds.Length == 0)
      {
        return;
      }

      var requirement = CreateRequirement(placeholder);

      using (panel.BeginCategory("Missing Plugin"))
      {
        // Checked before IsLoaded: once the required version is satisfied, reopening is all that
        // is left to do.
        if (requirement.IsSatisfied)
        {
          panel.AddLabel(
            "The plugin is now installed. Open this file" + Environment.NewLine +
            "again to bring the original objects back.", true, null);
          return;
        }

        if (requirement.IsLoaded)
        {
          panel.AddLabel(
            "A different version of the plugin is installed." + Environment.NewLine +
            "Switching versions requires the package manager" + Environment.NewLine +
            "and a restart of Rhino.", true, null);
          return;
        }

        if (!PackageRestore.Available)
        {
          panel.AddLabel(
            "The package manager is not available in this" + Environment.NewLine +
            "installation, so the plugin cannot be downloaded.", true, null);
          return;
        }

        var status = panel.AddLabel("Contacting the package server…", true, null);
        var bar = panel.AddBar(false);
        // The button stays disabled until FetchOffer confirms an available offer, so a click
        // cannot start an install while the query is still running or after it failed.
        bar.Enabled = false;
        PackageOffer offer = null;

        async void FetchOffer()
        {
          try
          {
            // The server query runs off the UI thread; ConfigureAwait(true) resumes on the UI
            // thread so the label and bar below can be touched directly.
            offer = await System.Threading.Tasks.Task.Run(
              () => PackageRestore.Offer(requirement)).ConfigureAwait(true);
          }
          catch (Exception exception)
          {
            Logger.Add(exception, nameof(PlaceholderUi) + "." + nameof(AppendRestoreControls) + "()");
          }

          // The panel may have been rebuilt or closed while the query ran; writing to a disposed
          // label would throw, so the result is dropped instead.
          if (status.IsDisposed)
          {
            return;
          }

          // A null offer here means the query threw and was logged, since only a completed call
          // assigns it.
          if (offer == null)
          {
            status.Text = "The package server could not be reached.";
          }
          else if (!offer.IsAvailable)
          {
            status.Text = offer.Obstacle;
          }
          else
          {
            status.Text = $"{offer.PackageName} ({offer.VersionFor(true)}) is available for download.";
            bar.Enabled = true;
          }
        }

        bar.AddPushButton(null, new Nomen(
          "Install Missing Plugin",
          $"Download the {requirement.Name} plugin from the package server and install it for this session only. It is removed again when Rhino next starts.",
          null, null, 0, Rank.Normal), async () =>
        {
          // Guards against a click arriving before FetchOffer has stored an available offer.
          if (offer == null || !offer.IsAvailable) return;

          // The document is captured before awaiting so the restore can still be run after the
          // install, whatever happens to the panel meanwhile.
          var document = ((IDocumentObject) placeholder).Document;

          // Disabled for the duration of the install so a second click cannot start a parallel
          // restore; it is re-enabled only on failure.
          bar.Enabled = false;

          // Progress<T> created on the UI thread posts each line back to it, so the label may be
          // set from inside the handler.
          var progress = new Progress<string>(line =>
          {
            if (!status.IsDisposed)
            {
              status.Text = line;
            }
          });

          RestoreReport report = null;
          try
          {
            report = await System.Threading.Tasks.Task.Run(
              () => PackageRestore.Restore(offer, true, progress)).ConfigureAwait(true);
          }
          catch (Exception exception)
          {
            Logger.Add(exception, nameof(PlaceholderUi) + "." + nameof(AppendRestoreControls) + "()");
          }

          if (status.IsDisposed)
          {
            return;
          }

          if (report is { Success: true })
          {
            // Restoring replaces placeholders across the whole document, not just this one;
            // afterwards the document is searched again to tell whether any for the same plugin
            // survived.
            document?.Methods.RestorePlaceholders();
            status.Text = AnyPlaceholdersFor(document, placeholder.OriginalPluginId)
              ? "Installed, but some objects could not be restored. Open this file again."
              : "Installed. The original objects have been restored.";
          }
          else
          {
            // Falls back from the report detail to its text form and then to a fixed message, so a
            // null report (the restore threw) still yields a status.
            status.Text = report?.Detail ?? report?.ToString() ?? "The installation failed.";
            bar.Enabled = true;
          }
        });

        // Started after the button is added so that the bar reference captured by the button
        // handler is already set up when the offer arrives.
        FetchOffer();
      }
    }

    private static bool AnyPlaceholdersFor(Document document, Guid pluginId)
    {
      if (document == null) return false;

      foreach (var obj in document.Objects.Forwards)
      {
        if (obj is IPlaceholder { OriginalPluginId: var id } && id == pluginId)
        {
          return true;
        }
      }

      return false;
    }
  }
}
