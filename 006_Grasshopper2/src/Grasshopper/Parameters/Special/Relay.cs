/*
 * Passes tree data through as a wire relay, labels itself from its user name or from the labels of
 * upstream relays, and can be frozen to repeat a snapshot of its data. Name, document and
 * input-wire changes all call ResolveDisplayName. It gathers labels from source relays, resolving
 * each of them first, and pushes any change on to target relays. A _resolving flag stops the
 * recursion where relay chains loop. Freezing copies State.Data into FrozenCachedData, which
 * CollectFromSources then returns in place of upstream data. While frozen, ExpireAllRecipients
 * only marks the cache stale, so thawing expires the relay only if upstream changed in the
 * meantime. RelayAttributes draws a capsule sized to the label, and a primary double click toggles
 * freezing.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Parameters.Traits;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Toolbar;
using Grasshopper.UI.Tooltip;
using Grasshopper.Undo;
using Grasshopper.UI.InputPanel;
using Grasshopper.Interop;
using System.Collections.Generic;
using Grasshopper.Extensions;

namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-d237-4592-bb5c-682ce98c9dce")]
  public sealed class Relay : Parameter, IRemovalAware
  {
    static readonly Nomen _nomen = new Nomen(
      "Relay", 
      "A wire relay with additional organisational features. " +
      "Double click this Relay to freeze or thaw it.", 
      "Params",
      "Util",
      subCategorySortIndex: 1,
      rank: Rank.Obscure);

    // ReSharper disable once StringLiteralTypo
    private string _displayName;
    /// <summary>
    /// Individual labels behind _displayName; downstream relays merge these arrays rather than
    /// splitting the joined text.
    /// </summary>
    private string[] _displayNames;
    /// <summary>
    /// Re-entry guard for ResolveDisplayName while a resolve is running, so relay graphs that loop
    /// back or resolve each other cannot recurse forever.
    /// </summary>
    private bool _resolving;
    private bool _frozen;

    /// <summary>
    /// Both constructors subscribe the same four events, because this one does not chain to the
    /// reader constructor.
    /// </summary>
    public Relay() : base(_nomen, Access.Tree)
    {
      Access = Access.Tree;
      Requirement = Requirement.MayBeMissing;
      NameChanged += GenericEventHandler;
      DocumentChanged += GenericEventHandler;
      Inputs.ParameterAdded += GenericEventHandler;
      Inputs.ParameterRemoved += GenericEventHandler;
    }

    /// <summary>
    /// After the base restores the parameter, this reads the freeze state. Store writes the
    /// "Frozen" items only for frozen relays, so their absence means thawed.
    /// </summary>
    public Relay([NotNull] IReader reader) : base(reader)
    {
      NameChanged += GenericEventHandler;
      DocumentChanged += GenericEventHandler;
      Inputs.ParameterAdded += GenericEventHandler;
      Inputs.ParameterRemoved += GenericEventHandler;

      if (reader.HasItem("Frozen"))
      {
        // _frozen is still false here, so the setter runs and snapshots State.Data. The stored
        // stale flag and, when present, the stored cache then overwrite what the setter produced.
        Frozen = reader.Boolean("Frozen");
        FrozenDataIsStale = reader.Boolean("FrozenDataIsStale");

        if (reader.HasItemOrNode("FrozenCachedData"))
          FrozenCachedData = Garden.ReadITree(reader.FindReader("FrozenCachedData")!);
      }
      else
      {
        _frozen = false;
        // A thawed relay keeps no cache and is treated as stale.
        FrozenDataIsStale = true;
        FrozenCachedData = null;
      }
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // Thawed relays write nothing extra, matching the reader's check for a missing "Frozen"
      // item.
      if (Frozen)
      {
        writer.Boolean("Frozen", Frozen);
        writer.Boolean("FrozenDataIsStale", FrozenDataIsStale);

        // A null cache is skipped, so the reader finds no "FrozenCachedData" node.
        if (FrozenCachedData is { } cachedData)
          Garden.WriteITree(writer.CreateWriter("FrozenCachedData"), cachedData);
      }
    }

    private void GenericEventHandler(object? sender, EventArgs e)
    {
      ResolveDisplayName();
    }

    [NotNull]
    protected override IAttributes CreateAttributes() => new RelayAttributes(this);

    /// <summary>
    /// Empty until the first resolve inside a document, or when no label could be found.
    /// </summary>
    public override string DisplayName => _displayName ?? string.Empty;

    /// <summary>
    /// The label is the user name when it is not blank. Otherwise it is the sorted, de-duplicated
    /// labels of the source relays joined by "•". Example: sources holding ["B"] and ["A","B"] give
    /// A, B, B, which becomes A, B and the text "A•B". Without a document the old label stays.
    /// </summary>
    public void ResolveDisplayName()
    {
      if (Document is not { } doc)
        return;

      if (_resolving)
        return;

      _resolving = true;

      string displayName;
      string[] displayNames;

      if (!string.IsNullOrWhiteSpace(UserName))
      {
        displayName = UserName!;
        displayNames = new[] { UserName! };
      }
      else
      {
        // No sources that are relays, or sources without labels, give an empty label.
        var names = CollectNames();
        if (names.IsNullOrEmpty())
        {
          displayName = string.Empty;
          displayNames = Array.Empty<string>();
        }
        else
        {
          displayName = string.Join("•", names);
          displayNames = names;
        }
      }

      // When the text is unchanged, the arrays are still stored, but nothing is redrawn and target
      // relays are not touched. This is what ends the downstream propagation.
      if (string.Equals(_displayName, displayName, StringComparison.Ordinal))
      {
        _displayName = displayName;
        _displayNames = displayNames;
        _resolving = false;
        return;
      }

      _displayName = displayName;
      _displayNames = displayNames;
      Attributes?.Invalidate();
      OnDisplayChanged();

      // Each target re-collects from its sources, including this relay. Because _resolving is
      // still true here, that nested call returns at once and the target reads the names that were
      // just set.
      foreach (var target in TargetRelays)
        target.ResolveDisplayName();

      _resolving = false;
    }

    /// <summary>
    /// Resolving each source first makes its _displayNames current. A source that is already
    /// mid-resolve returns immediately and contributes whatever it holds.
    /// </summary>
    private string[] CollectNames()
    {
      if (!string.IsNullOrWhiteSpace(UserName))
      {
        // NOTE: Can't have just whitespace as a user name.
        return new[] { UserName! };
      }

      var names = new List<string>();

      foreach (var src in SourceRelays)
      {
        src.ResolveDisplayName();
        names.AddRange(src._displayNames ?? Array.Empty<string>());
      }

      if (names.Count == 0)
        return Array.Empty<string>();

      // Sorting places equal names side by side. The backward pass then removes repeats by
      // comparing neighbours, and walking from the end keeps the indices valid after RemoveAt.
      names.Sort();

      // ReSharper disable once ForCanBeConvertedToForeach
      for (int i = names.Count - 1; i > 0; i--)
      {
        if (string.Equals(names[i], names[i-1], StringComparison.Ordinal))
          names.RemoveAt(i);
      }

      return names.ToArray();
    }

    /// <summary>
    /// Lazily maps input wire ids to document parameters and yields only the ones that are Relays.
    /// It is empty without a document.
    /// </summary>
    private IEnumerable<Relay> SourceRelays
    {
      get
      {
        if (Document is { } doc)
        {
          foreach (var source in Inputs.Forwards)
          {
            if (doc.Objects.FindParameter(source) is Relay relay)
              yield return relay;
          }
        }
      }
    }

    /// <summary>
    /// Same as SourceRelays, but over the output wires.
    /// </summary>
    private IEnumerable<Relay> TargetRelays
    {
      get
      {
        if (Document is { } doc)
        {
          foreach (var target in Outputs.Forwards)
          {
            if (doc.Objects.FindParameter(target) is Relay relay)
              yield return relay;
          }
        }
      }
    }

    /// <summary>
    /// Deleting a relay records the rerouting actions in the deletion's undo list, so undo restores
    /// the wires.
    /// </summary>
    void IRemovalAware.PrepareForRemoval(ActionList undo)
    {
      // NOTE: This logic is similar to Interaction.Delete() with the difference that
      //       our fake inputs and outputs are not actually interacting with things.

      undo.Add(SafeDisconnect());
    }

    /// <summary>
    /// Reroutes around this relay: every downstream parameter gets copies of all of this relay's
    /// inputs before its own wires are cut. Example: A → relay → B, C becomes A → B and A → C.
    /// Copying must come before DisconnectAllInputs, or there is nothing left to copy. Without a
    /// document, an empty action list is returned.
    /// </summary>
    public ActionList SafeDisconnect()
    {
      var acts = new ActionList();

      if (Document is not { } doc)
        return acts;

      var inputs = new List<IParameter>();

      foreach (var source in Inputs.Forwards)
      {
        if (doc.Objects.FindParameter(source) is { } param)
          inputs.Add(param);
      }

      var outputs = new List<IParameter>();

      foreach (var target in Outputs.Forwards)
      {
        if (doc.Objects.FindParameter(target) is { } param)
          outputs.Add(param);
      }

      foreach (var output in outputs)
        Connections.CopyAllInputs(this, output, acts);

      Connections.DisconnectAllInputs(this, acts);
      Connections.DisconnectAllOutputs(this, acts);

      // Downstream relays relabel because their sources changed, and every former target expires
      // so it recomputes.
      foreach (var output in outputs)
      {
        var obj = (IDocumentObject) output;
        if (obj is Relay relay)
          relay.ResolveDisplayName();
        obj.Expire();
      }

      return acts;
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel);
      AppendFrozenInput(panel);
    }

    private void AppendFrozenInput(InputPanel panel)
    {
      using (panel.BeginCategory("State"))
      {
        var nomen = new Nomen(
          "Phase",
          "Specify the phase of this object. Thawed relays operate like normal objects, frozen relays repeat the data from the moment of freezing."
        );

        var tgl = new PushOption(null, nomen, Frozen, state =>
        {
          // The Frozen setter takes the snapshot or drops the cache; the panel only adds the
          // solution restart and the redraw.
          Frozen = state;

          // Freezing caches the current data; thawing starts a solution so live data flows again.
          if (!state)
            Document?.Solution.Start();

          OnDisplayChanged();
        })
        {
          OnText = "Frozen",
          OnColour = OpenColor.Cyan3,
          OffText = "Thawed",
          OffColour = OpenColor.Yellow7
        };

        // Width matches the panel's other shared options plus 20, and may grow to 1000.
        tgl.SetSizeLimits(SharedOptionWidth + 20, 1000);
        panel.AddBar(false, tgl);
      }
    }

    /// <summary>
    /// Setting the current value does nothing. Freezing snapshots State.Data as a tree and clears
    /// the stale flag. Thawing drops the cache and expires only if an upstream expiry arrived while
    /// frozen.
    /// </summary>
    public bool Frozen
    {
      get => _frozen;
      set
      {
        if (_frozen == value)
          return;

        if (value)
        {
          _frozen = true;
          FrozenDataIsStale = false;
          FrozenCachedData = State.Data.Tree();
        }
        else
        {
          _frozen = false;
          FrozenCachedData = null;

          if (FrozenDataIsStale)
            Expire();

          FrozenDataIsStale = false;
        }
      }
    }

    public bool FrozenDataIsStale { get; private set; }

    public ITree? FrozenCachedData { get; private set; }

    /// <summary>
    /// A frozen relay ignores its inputs and returns the cached tree with zero duration.
    /// </summary>
    protected override SolutionData CollectFromSources([NotNull] Solution solution, [NotNull] CallStack stack, [NotNull] Guid[] inputs)
    {
      if (Frozen)
        return SolutionData.FromData(solution.Id, TimeSpan.Zero, FrozenCachedData!);
      else
        return base.CollectFromSources(solution, stack, inputs);
    }

    /// <summary>
    /// The stale flag is set on every expiry, even while thawed; only the Frozen setter clears it.
    /// </summary>
    protected override void ExpireAllRecipients()
    {
      FrozenDataIsStale = true;

      if (_frozen)
      {
        // NOTE: It may be tempting to expire the document object itself. But then later
        //       all parameters still have the old data on their internal lists. When they
        //       expire and collect data, the data is already set and the Relay won't be
        //       asked for updated data. Hence, we always block expiration of frozen relays.

        return;
      }

      base.ExpireAllRecipients();
    }
  }

  /// <summary>
  /// Replaces a Grasshopper 1 relay with a new default Relay; nothing is read from the wrapper.
  /// </summary>
  public sealed class RelayUpgrader : IUpgradeGh1Object
  {
    Guid IUpgradeGh1Object.Grasshopper1Id => new Guid("B6236720-8D88-4289-93C3-AC4C99F9B97B");

    IDocumentObject IUpgradeGh1Object.Upgrade(IGH_DocumentObject wrapper) => new Relay();
  }

  public sealed class RelayAttributes : ParameterAttributes<Relay>, IResponsiveAttributes
  {
    static readonly IIcon _iconFrozen = AbstractIcon.FromResource(
      "RelayFrozen", typeof(Folders));

    public RelayAttributes([NotNull] Relay owner) : base(owner) { }

    /// <summary>
    /// Layout recomputes everything from DisplayName each time, so there is nothing cached to
    /// clear.
    /// </summary>
    public override void Invalidate() { }

    /// <summary>
    /// Width is the label width plus 8, at least 32, and the height is fixed at 20. Example: a 50
    /// px label gives 58, and an empty label gives 32.
    /// </summary>
    public override void Layout(Shape shape)
    {
      var nameSize = StandardFonts.Sans(FontSize.Normal, FontStyle.None).MeasureString(Owner.DisplayName);
      var width = Math.Max(nameSize.Width + 8, 32);
      Bounds = new RectangleF(Pivot, new SizeF(width, 20));
    }

    #region IResponsiveAttributes

    Response IResponsiveAttributes.RespondToMouseDown(MouseEventArgs args) => Response.Ignored;

    Response IResponsiveAttributes.RespondToMouseMove(MouseEventArgs args) => Response.Ignored;

    Response IResponsiveAttributes.RespondToMouseUp(MouseEventArgs args) => Response.Ignored;

    Response IResponsiveAttributes.RespondToMouseSingleClick(MouseEventArgs args) => Response.Ignored;

    /// <summary>
    /// Only the primary button toggles; thawing starts a solution as the input panel toggle does,
    /// and other buttons are left unhandled.
    /// </summary>
    Response IResponsiveAttributes.RespondToMouseDoubleClick(MouseEventArgs args)
    {
      if (args.Buttons == MouseButtons.Primary)
      {
        Owner.Frozen = !Owner.Frozen;

        if (!Owner.Frozen)
          Owner.Document?.Solution.Start();

        return Response.Handled;
      }

      return Response.Ignored;
    }

    Response IResponsiveAttributes.RespondToKeyDown(KeyEventArgs args) => Response.Ignored;

    Response IResponsiveAttributes.RespondToKeyUp(KeyEventArgs args) => Response.Ignored;

    ResponsiveAttributesState IResponsiveAttributes.ResponsiveState { get; set; }

    /// <summary>
    /// Disabled takes precedence over frozen, and only the frozen case adds the explanatory
    /// paragraph.
    /// </summary>
    public override bool ShowTooltipAt(PointF point)
    {
      DefaultTooltipContent(
        point, out var icon, out var name, out var desc, out _,
        out var showIif, out var showIig);

      if (Owner.Activity == Activity.None)
      {
        name = $"Disabled {name}";
      }
      else if (Owner.Frozen)
      {
        name = $"Frozen {name}";
        desc = $"{desc}{Environment.NewLine}{Environment.NewLine}" +
               $"Frozen relays do not update their output data when the inputs change, " +
               $"instead they keep repeating the data from the moment of freezing.";
      }

      Frame.Show(icon, name, desc, showIif, showIig);
      return true;
    }

    /// <summary>
    /// The background is drawn, then the state-specific centre content, then the foreground over
    /// both. A disabled relay shows a cross rather than the frozen icon or the label.
    /// </summary>
    protected override void Draw(Context context, Skin skin, Capsule capsule)
    {
      var shade = skin.Shades[Owner];

      capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
      capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);
      capsule.Draw(
        context.Graphics,
        Parts.TypicalBackground,
        shade,
        skin);

      if (Owner.Activity == Activity.None)
      {
        DrawDisabled();
      }
      else if (Owner.Frozen)
      {
        DrawFrozen();
      }
      else
      {
        context.Graphics.DrawTextInFrame(
          StandardFonts.Sans(FontSize.Normal, FontStyle.None),
          skin.Shades[Owner].Text,
          Owner.DisplayName,
          Bounds,
          TextAlignment.Center);
      }

      capsule.Draw(
        context.Graphics,
        Parts.TypicalForeground,
        shade,
        skin);

      void DrawFrozen()
      {
        // The icon is 16×16 and centred on the capsule.
        var rect = RectangleF.FromCenter(Bounds.Center, new SizeF(16, 16));
        var ctx = new IconContext(context, rect, shade.Apex);
        _iconFrozen.Draw(ctx);
      }

      void DrawDisabled()
      {
        var center = Bounds.Center;

        // Two diagonal 4 px strokes spanning 10×10 around the centre form an X.
        using (var pen = new Pen(shade.Apex.Contrast(.6f), 4))
        {
          context.Graphics.DrawLine(
            pen,
            center.X - 5,
            center.Y - 5,
            center.X + 5,
            center.Y + 5);
          context.Graphics.DrawLine(
            pen,
            center.X - 5,
            center.Y + 5,
            center.X + 5,
            center.Y - 5);
        }
      }
    }

    #endregion
  }
}
