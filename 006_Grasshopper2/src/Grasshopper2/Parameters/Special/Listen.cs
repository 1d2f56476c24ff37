/*
 * Produces a data tree for a receiver parameter from one of three sources, chosen by its cluster
 * boundary mode: the enclosing cluster's inputs, a fixed iteration index tree, or a lookup by the
 * user name. In the name lookup, the name is matched against the document's globals when no file
 * dependency resolves, or passed to the document's dependency service with one of four stored file
 * paths; failures become messages, some with repair actions. The boundary mode, the selected slot
 * and the user name all feed both the tooltip text built by UpdateNomenBasedOnState and the
 * computed data. ListenAttributes draws the two-part name that ResolveBinomial produces.
 */
using Eto.Drawing;

using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

using GrasshopperIO;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Persisted under a fixed IO id; the stored state is the base parameter data plus the filled
  /// dependency slots, the selected slot index, and the boundary mode when it is not None.
  /// </summary>
  [IoId("00000000-0400-48a6-95da-69f309009e06")]
  [Author("ObleDor")]
  public sealed class Listen : GenericParameter
  {
#pragma warning disable CA1034 // Nested types should not be visible
    /// <summary>
    /// Local (-1) means search only this document; FileA to FileD are 0 to 3 and double as indices
    /// into _dependencies and _indexIcons, so these values must stay contiguous from zero.
    /// </summary>
    public enum Dependency
    {
      Local = -1,
      FileA = 0,
      FileB = 1,
      FileC = 2,
      FileD = 3
    }
#pragma warning restore CA1034 // Nested types should not be visible


    /// <summary>
    /// Shout found for ShoutId, reused by ResolveDisplayName while its id and document still match;
    /// cleared on every user name change.
    /// </summary>
    private Shout _cachedShoutObject = null;
    /// <summary>
    /// Name reported by the last file dependency resolution; when set, it takes precedence over any
    /// Shout lookup for display.
    /// </summary>
    private string _cachedShoutName = null;

    /// <summary>
    /// Shown in place of a name or file name that cannot be resolved.
    /// </summary>
    private const string UnresolvedName = "???";
    /// <summary>
    /// Appended after the dependency file name in the display prefix, for example "data.ghz→".
    /// </summary>
    private const string FileNameSeparator = "→";

    /// <summary>
    /// Text for the regular mode; UpdateNomenBasedOnState derives its file-specific variants from
    /// this info by replacing its full stop.
    /// </summary>
    private static readonly Nomen _nomen = new Nomen("Listen", "Collect data emitted by a matching Shout object.", "Params", "Util", 1, Rank.Normal);
    private static readonly Nomen _nomenInput = new Nomen("Listen", "Act as an input mediator between a cluster and its inner document.", "Params", "Util", 1, Rank.Normal);
    private static readonly Nomen _nomenIndex = new Nomen("Listen", "Expose the iteration index of the surrounding looping cluster.", "Params", "Util", 1, Rank.Normal);

    /// <summary>
    /// Indexed by the Dependency value 0 to 3; Local has no icon.
    /// </summary>
    private static readonly IIcon[] _indexIcons = new IIcon[]
    {
      AbstractIcon.FromName("DataA"),
      AbstractIcon.FromName("DataB"),
      AbstractIcon.FromName("DataC"),
      AbstractIcon.FromName("DataD"),
    };


    /// <summary>
    /// Selected slot; Local until the user or the stored file picks a slot.
    /// </summary>
    private Dependency _dependency = Dependency.Local;

    /// <summary>
    /// Four file slots, null when empty; only the slot selected by DependencyIndex is read during a
    /// solution.
    /// </summary>
    private readonly AbsRelPaths[] _dependencies = new AbsRelPaths[4];
    /// <summary>
    /// None means regular listening; Input and Index switch both the data source and the tooltip
    /// text.
    /// </summary>
    private ClusterBoundary _boundary = ClusterBoundary.None;


    /// <summary>
    /// New listeners default to the user name "Name", which is not a Guid, so the handler call
    /// below leaves ShoutId empty and the name acts as a plain pattern.
    /// </summary>
    public Listen() : base(_nomen, Access.Tree)
    {
      UserName = "Name";
      Requirement = Requirement.MayBeMissing;
      SetupUserNameHandler();
    }

    /// <summary>
    /// Slots are optional items named "Dependency" with their index, so absent items leave the slot
    /// null; a missing ClusterBoundary item means None, matching what Store omits.
    /// </summary>
    public Listen(IReader reader) : base(reader)
    {
      for (int i = 0; i < _dependencies.Length; i++)
      {
        Name name = new Name("Dependency", i);
        if (reader.HasItem(name))
        {
          _dependencies[i] = reader.FilePath(name);
        }
      }

      // Goes through the property setter, which returns early when the stored value is Local
      // because that is already the default, so the explicit UpdateNomenBasedOnState call below is
      // still needed.
      DependencyIndex = (Dependency)reader.Integer32("DependencyIndex");

      if (reader.HasItem("ClusterBoundary"))
      {
        _boundary = (ClusterBoundary)reader.Integer32("ClusterBoundary");
      }
      else
      {
        _boundary = ClusterBoundary.None;
      }

      UpdateNomenBasedOnState();
      SetupUserNameHandler();
    }

    /// <summary>
    /// Mirrors the reading constructor: empty slots and a None boundary are not written, and the
    /// reader treats their absence as null and None.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Integer32("DependencyIndex", (int)DependencyIndex);

      for (int i = 0; i < _dependencies.Length; i++)
      {
        AbsRelPaths locus = _dependencies[i];
        if (locus != null)
        {
          writer.FilePath(new Name("Dependency", i), locus);
        }
      }

      if (_boundary != ClusterBoundary.None)
        writer.Integer32("ClusterBoundary", (int)_boundary);
    }

    protected override IAttributes CreateAttributes() => new ListenAttributes(this);

    /// <summary>
    /// The immediate call with the current name makes ShoutId agree with UserName even before any
    /// rename event fires.
    /// </summary>
    private void SetupUserNameHandler()
    {
      NameChanged += UserNameChangedHandler;
      UserNameChangedHandler(this, new ObjectNameEventArgs(this, string.Empty, UserName));
    }

    /// <summary>
    /// A user name that parses as a Guid targets one Shout instance by id; anything else clears
    /// ShoutId so the name is used as a pattern. Both caches are dropped so the display name is
    /// resolved again, and a delayed expiry is scheduled when the listener sits in a document.
    /// </summary>
    private void UserNameChangedHandler(object sender, ObjectNameEventArgs e)
    {
      if (Guid.TryParse(e.New, out Guid id))
      {
        ShoutId = id;
      }
      else
      {
        ShoutId = Guid.Empty;
      }

      _cachedShoutName = null;
      _cachedShoutObject = null;

      Document?.Solution.DelayedExpire(this);
    }

    /// <summary>
    /// Splits the display name into a prefix, drawn dimmed by ListenAttributes, and a suffix. Index
    /// mode gives "Loop:" and "Iteration"; Input mode gives "Loop:" or "Cluster:", depending on
    /// whether the surrounding cluster loops, followed by "In"; otherwise a dependency named
    /// data.ghz and a name Pts give "data.ghz→" and "Pts".
    /// </summary>
    internal void ResolveBinomial(out string prefix, out string suffix)
    {
      if (_boundary == ClusterBoundary.Index)
      {
        prefix = "Loop:";
        suffix = "Iteration";
        return;
      }
      else if (_boundary == ClusterBoundary.Input)
      {
        Cluster surrounding = SurroundingCluster;
        if (surrounding != null && surrounding.LoopSolution)
          prefix = "Loop:";
        else
          prefix = "Cluster:";

        suffix = "In";
        return;
      }

      prefix = ResolveDisplayFile();
      suffix = ResolveDisplayName();
    }

    /// <summary>
    /// Joins the two parts and treats whitespace-only parts as empty, so a listener with no
    /// selected dependency shows only its resolved name.
    /// </summary>
    public override string DisplayName
    {
      get
      {
        ResolveBinomial(out string prefix, out string suffix);

        if (string.IsNullOrWhiteSpace(suffix))
          suffix = string.Empty;

        if (string.IsNullOrWhiteSpace(prefix))
          return suffix;
        else
          return prefix += suffix;
      }
    }

    /// <summary>
    /// Returns the plain user name when no Shout id is set. Otherwise it prefers the name cached
    /// from a file dependency, then the cached Shout if its id and document still match, then a
    /// fresh lookup in this document, and "???" when nothing is found.
    /// </summary>
    private string ResolveDisplayName()
    {
      if (ShoutId == Guid.Empty)
        return UserName;

      if (_cachedShoutName != null)
        return _cachedShoutName;

      if (_cachedShoutObject != null)
      {
        if (_cachedShoutObject.InstanceId != ShoutId)
          _cachedShoutObject = null;
        else if (_cachedShoutObject.Document != Document)
          _cachedShoutObject = null;
      }

      if (_cachedShoutObject == null)
        _cachedShoutObject = Document?.Objects.Find(ShoutId) as Shout;

      return _cachedShoutObject?.UserName ?? UnresolvedName;
    }

    /// <summary>
    /// Empty when no slot is selected or the selected slot is empty; an empty file name becomes
    /// "???", and any exception while reading the path parts yields "???→".
    /// </summary>
    private string ResolveDisplayFile()
    {
      AbsRelPaths loci = CurrentDependency;
      if (loci == null)
        return string.Empty;

      try
      {
        string name = loci.FileName;
        if (string.IsNullOrEmpty(name))
          name = UnresolvedName;
        return name + loci.FileExtension + FileNameSeparator;
      }
      catch
      {
        return "???" + FileNameSeparator;
      }
    }

    public Guid ShoutId { get; private set; }

    /// <summary>
    /// Assigning the current value does nothing; any other value refreshes the tooltip text and
    /// expires the listener.
    /// </summary>
    public Dependency DependencyIndex
    {
      get => _dependency;
      set
      {
        if (value == _dependency)
          return;

        _dependency = value;

        UpdateNomenBasedOnState();
        Expire();
      }
    }

    /// <summary>
    /// Null both for Local (-1) and for a selected but empty slot, so callers treat the two cases
    /// alike.
    /// </summary>
    public AbsRelPaths CurrentDependency
    {
      get
      {
        int index = (int)DependencyIndex;
        if (index >= 0 && index < _dependencies.Length)
          return _dependencies[index];
        return null;
      }
    }

    /// <summary>
    /// Resolves the selected slot against the document's file path; the missing-file message is
    /// discarded and the result is null when no file exists.
    /// </summary>
    internal string CurrentDependencyPath
    {
      get => FindDependencyFile(CurrentDependency, Document?.File.Path, out _);
    }


    /// <summary>
    /// Like DependencyB to DependencyD: changing an unselected slot only stores the path, while
    /// changing the selected slot also refreshes the text and expires the listener.
    /// </summary>
    public AbsRelPaths DependencyA
    {
      get => _dependencies[0];
      set
      {
        _dependencies[0] = value;
        if (DependencyIndex == Dependency.FileA)
        {
          UpdateNomenBasedOnState();
          Expire();
        }
      }
    }

    public AbsRelPaths DependencyB
    {
      get => _dependencies[1];
      set
      {
        _dependencies[1] = value;
        if (DependencyIndex == Dependency.FileB)
        {
          UpdateNomenBasedOnState();
          Expire();
        }
      }
    }

    public AbsRelPaths DependencyC
    {
      get => _dependencies[2];
      set
      {
        _dependencies[2] = value;
        if (DependencyIndex == Dependency.FileC)
        {
          UpdateNomenBasedOnState();
          Expire();
        }
      }
    }

    public AbsRelPaths DependencyD
    {
      get => _dependencies[3];
      set
      {
        _dependencies[3] = value;
        if (DependencyIndex == Dependency.FileD)
        {
          UpdateNomenBasedOnState();
          Expire();
        }
      }
    }

    /// <summary>
    /// The comparison parses as (_boundary == Input) == value. Setting false while in Index mode
    /// therefore returns early, since Input was already off, so clearing this flag never leaves
    /// Index mode.
    /// </summary>
    public bool ClusterInput
    {
      get => _boundary == ClusterBoundary.Input;
      set
      {
        if (_boundary == ClusterBoundary.Input == value)
          return;
        
        _boundary = value ? ClusterBoundary.Input : ClusterBoundary.None;
        UpdateNomenBasedOnState();
      }
    }

    /// <summary>
    /// Same pattern as ClusterInput: setting false while in Input mode returns early and keeps
    /// Input mode.
    /// </summary>
    public bool ClusterIndex
    {
      get => _boundary == ClusterBoundary.Index;
      set
      {
        if (_boundary == ClusterBoundary.Index == value)
          return;

        _boundary = value ? ClusterBoundary.Index : ClusterBoundary.None;
        UpdateNomenBasedOnState();
      }
    }

    /// <summary>
    /// Chooses the name and info text in priority order: boundary mode first, then whether a slot
    /// is selected and filled, then the extension of that file.
    /// </summary>
    private void UpdateNomenBasedOnState()
    {
      if (_boundary == ClusterBoundary.Input)
      {
        ModifyNameAndInfo(_nomenInput.Name, _nomenInput.Info);
        return;
      }
      if (_boundary == ClusterBoundary.Index)
      {
        ModifyNameAndInfo(_nomenIndex.Name, _nomenIndex.Info);
        return;
      }

      AbsRelPaths locus = CurrentDependency;
      if (locus == null)
      {
        // Replace affects every full stop in the info; the base info has one, giving "Collect data
        // emitted by a matching Shout object in this file."
        ModifyNameAndInfo(_nomen.Name, _nomen.Info.Replace(".", " in this file."));
        return;
      }

      // The relative path is preferred for display and for picking the text by extension.
      FileSystemPath path = locus.Relative ?? locus.Absolute;
      // Lower-casing makes ".GHZ" and ".ghz" select the same text; a path with no extension falls
      // to the default case.
      switch ((path.Extension ?? "").ToLowerInvariant())
      {
        case ".ghz":
          ModifyNameAndInfo(_nomen.Name, _nomen.Info.Replace(".", ' ' + $"in another file.{Environment.NewLine}{path}"));
          return;

        case ".ghdata":
          ModifyNameAndInfo(_nomen.Name, $"Collect data with matching names from a Grasshopper data file.{Environment.NewLine}{path}");
          return;

        case ".3dm":
          ModifyNameAndInfo(_nomen.Name, $"Collect objects with matching names from a Rhino model.{Environment.NewLine}{path}");
          return;

        case ".txt":
        case ".csv":
          ModifyNameAndInfo(_nomen.Name, $"Collect lines from a text file matching the filter.{Environment.NewLine}{path}");
          return;

        default:
          ModifyNameAndInfo(_nomen.Name, $"Collect data stored in another file.{Environment.NewLine}{path}");
          return;
      }
    }

    protected override IIcon IconInternal => AbstractIcon.FromResource(GetType());

    /// <summary>
    /// Adds at most one modifier icon: the boundary mode icon, else the icon of the selected slot
    /// (0 to 3); Local adds nothing.
    /// </summary>
    protected override ModifierIcons AppendModifierIcons(ModifierIcons icons)
    {
      if (_boundary == ClusterBoundary.Input)
      {
        return icons.Append(AbstractIcon.FromName("ModifierClusterInput"), $"Cluster Input", $"This Listen object currently acts as a cluster input mediator.");
      }
      if (_boundary == ClusterBoundary.Index)
      {
        return icons.Append(AbstractIcon.FromName("ModifierClusterIndex"), $"Looping Index", $"This Listen object currently acts as a looping cluster iteration counter.");
      }

      int index = (int)DependencyIndex;
      if (index >= 0)
      {
        return icons.Append(_indexIcons[index], $"File Dependency", $"This Listen object currently uses the {(index + 1).ToEnglishOrdinal()} specified file dependency.");
      }

      return icons;
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, false);
      AppendBoundaryInput(panel);
      AppendDependencyInput(panel);
      AppendBakeInput(panel);
    }

    /// <summary>
    /// Each radio callback acts only when its toggle turns on and the mode actually differs. It
    /// adds an undo record for the _boundary field before changing it, then refreshes the text,
    /// expires, and starts a regular solution.
    /// </summary>
    private void AppendBoundaryInput(InputPanel panel)
    {
      using (panel.BeginCategory("Cluster Options"))
      {
        Bar bar = panel.AddBar();
        Nomen nomenR = new Nomen("Regular Listener", "This listener acts like a regular data receiver object.", chapter: "Boundary", section: "Boundary");
        Nomen nomenI = new Nomen("Cluster Input", "This listener acts as a cluster or loop input gateway.", chapter: "Boundary", section: "Boundary");
        Nomen nomenX = new Nomen("Looping Index", "This listener acts as a iteration index gateway whenever it is inside a looping cluster.", chapter: "Boundary", section: "Boundary");

        IIcon iconR = AbstractIcon.FromName("ModifierClusterNone");
        IIcon iconI = AbstractIcon.FromName("ModifierClusterInput");
        IIcon iconX = AbstractIcon.FromName("ModifierClusterIndex");

        bar.AddRadioToggle(iconR, nomenR, initial: _boundary == ClusterBoundary.None, callback: state =>
        {
          if (state && _boundary != ClusterBoundary.None)
          {
            AddUndoRecord(new VerbNoun("Detach", nameof(Listen)), new PropertyAction(this, "_boundary", Effects.ExpireSolution));
            _boundary = ClusterBoundary.None;
            UpdateNomenBasedOnState();
            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }
        });
        bar.AddRadioToggle(iconI, nomenI, initial: _boundary == ClusterBoundary.Input, callback: state =>
        {
          if (state && _boundary != ClusterBoundary.Input)
          {
            AddUndoRecord(new VerbNoun("Attach", nameof(Listen)), new PropertyAction(this, "_boundary", Effects.ExpireSolution));
            _boundary = ClusterBoundary.Input;
            UpdateNomenBasedOnState();
            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }
        });
        bar.AddRadioToggle(iconX, nomenX, initial: _boundary == ClusterBoundary.Index, callback: state =>
        {
          if (state && _boundary != ClusterBoundary.Index)
          {
            AddUndoRecord(new VerbNoun("Attach", "Iteration"), new PropertyAction(this, "_boundary", Effects.ExpireSolution));
            _boundary = ClusterBoundary.Index;
            UpdateNomenBasedOnState();
            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }
        });
      }
    }

    /// <summary>
    /// Row A holds the Local toggle and the four slot toggles; row B holds a spacer under the Local
    /// toggle and the four clear buttons, one under each slot.
    /// </summary>
    private void AppendDependencyInput(InputPanel panel)
    {
      using (panel.BeginCategory("Dependencies"))
      {
        // We want vertically aligned buttons, so we add separate bars.
        Bar barA = panel.AddBar();
        Bar barB = panel.AddBar();
        // Shorter row for the clear buttons.
        barB.ElementHeight = 16;

        Nomen nomenA = new Nomen("No Dependency", "Only search for data inside this file.", chapter: "Files", section: "Files");
        barA.AddRadioToggle(AbstractIcon.FromName("LocalDependency"), nomenA, initial: (int)DependencyIndex < 0, callback: state =>
        {
          if (state && DependencyIndex != Dependency.Local)
          {
            AddUndoRecord(new VerbNoun("Localise", nameof(Dependency)), new PropertyAction(this, nameof(DependencyIndex), Effects.ExpireSolution));
            DependencyIndex = Dependency.Local;
            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }
        });
        // This spacer fills the space under the Local toggle, keeping each clear button under its
        // own slot toggle.
        barB.AddSpacer(Nomen.Empty, maximumWidth: 24);
        barA.AddSpacer();
        barB.AddSpacer();

        // Snapshot taken when the panel is built, so the tooltip texts describe the slots as they
        // were at that moment.
        AbsRelPaths[] paths = new AbsRelPaths[] { DependencyA, DependencyB, DependencyC, DependencyD };
        string[] names = new string[] { "A", "B", "C", "D" };
        IIcon[] icons = new IIcon[] { _indexIcons[0], _indexIcons[1], _indexIcons[2], _indexIcons[3] };
        Color[] colours = new Color[] { OpenColor.Teal8, OpenColor.Teal6, OpenColor.Teal4, OpenColor.Teal2 };

        for (int i = 0; i < 4; i++)
        {
          // The callbacks capture this copy; capturing the loop variable itself would make every
          // callback see its value after the loop.
          int index = i;
          string ordinal = (i + 1).ToEnglishOrdinal();

          // Main action which either chooses or assigns.
          string info = paths[i] == null
          ? $"Assign a new file dependency to the {ordinal} slot."
          : $"Switch to the '{paths[i].FileName}{paths[i].FileExtension}' dependency.";
          // Selecting a slot goes through AssignAndSelectSource, which asks for a file first when
          // the slot is empty.
          barA.AddRadioToggle(icons[i], new Nomen("Data " + names[i], info, chapter: "Files", section: "Files"), initial: (int)DependencyIndex == i, callback: state =>
          {
            if (state)
              AssignAndSelectSource(index);
          }).OnColour = colours[i];

          // Clear action. Works only when something is assigned already.
          info = paths[i] == null
          ? $"This slot is already empty."
          : $"Clear the file dependency in the {ordinal} slot.";

          // Clearing goes through the slot properties, which refresh and expire only when the
          // cleared slot is the selected one. DependencyIndex keeps pointing at the now-empty
          // slot, so CurrentDependency returns null and the listener falls back to the document's
          // globals.
          barB.AddPushButton(AbstractIcon.FromName("PointSymbolCross"), new Nomen("Clear " + names[i], info), new System.Action(() =>
          {
            switch (index)
            {
              case 0: DependencyA = null; break;
              case 1: DependencyB = null; break;
              case 2: DependencyC = null; break;
              case 3: DependencyD = null; break;
            }
          }));
        }
      }
    }

    /// <summary>
    /// The index is clipped to -1 to 3. An empty slot opens a file picker starting in the
    /// document's directory; cancelling returns before the selection changes. The picked file is
    /// stored as an absolute path, plus a relative path when the document has a directory, and then
    /// the slot is selected with an undo record and a new solution.
    /// </summary>
    private void AssignAndSelectSource(int index)
    {
      index = index.Clip(-1, 3);
      if (index >= 0)
      {
        AbsRelPaths locus = _dependencies[index];
        if (locus == null)
        {
          string referenceDirectory = Document?.File.Directory;
          string initialPath = locus?.Absolute?.WithoutFile().ToString() ?? referenceDirectory;
          string pick = DocumentDependencies.PickDataFile("Pick a file dependency", Editor.ThisOrRhino, initialPath);
          if (string.IsNullOrEmpty(pick))
            return;

          AbsRelPaths result = AbsRelPaths.FromAbsolute(pick);
          if (!string.IsNullOrEmpty(referenceDirectory))
            result = result.WithRelative(new FileSystemPath(referenceDirectory));
          _dependencies[index] = result;
        }
      }

      AddUndoRecord(new VerbNoun("Set", nameof(Dependency)), new PropertyAction(this, nameof(DependencyIndex), Effects.ExpireSolution));
      DependencyIndex = (Dependency)index;
      Document?.Solution.Start(SolutionMode.Regular);
    }

    /// <summary>
    /// The document's parent is either the Cluster itself or the inner document wrapper holding it;
    /// any other parent, or no document, gives null.
    /// </summary>
    private Cluster SurroundingCluster
    {
      get
      {
        IDocumentParent parent = Document?.Parent;

        Cluster innerParent = parent as Cluster;
        if (innerParent != null)
          return innerParent;

        Cluster.ClusterInnerDocumentParent outerParent = parent as Cluster.ClusterInnerDocumentParent;
        if (outerParent != null)
          return outerParent._cluster;

        return null;
      }
    }

    /// <summary>
    /// When collecting yields no tree, an empty tree is substituted before the base
    /// post-processing.
    /// </summary>
    protected override SolutionData ComputeInternal(Solution solution, CallStack stack)
    {
      solution.Token.ThrowIfCancellationRequested();

      SolutionData result = CollectFromSources(solution, stack, null);
      if (result.Tree() == null)
        result.SetTree(CreateEmptyTree());

      return ModifyAndProcessResult(solution, stack, result);
    }

    /// <summary>
    /// The inputs argument is not used; the source follows the boundary mode.
    /// </summary>
    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
    {
      if (_boundary == ClusterBoundary.Input)
      {
        var surrounding = Document?.Parent as Cluster.ClusterInnerDocumentParent;
        if (surrounding != null)
        {
          // Input data comes from the cluster's inner document parent, keyed by a freshly
          // generated compressed Guid string, and an empty tree is used when it returns null.
          var tree = surrounding.ResolveGlobal(System.Guid.NewGuid().ToCompressedString(), this, solution);
          return SolutionData.FromData(solution.Id, TimeSpan.Zero, tree ?? Garden.ITreeEmpty());
        }
        else
        {
          // Outside a cluster's inner document, Input mode reports this exception instead of data.
          return SolutionData.FromException(solution.Id, new Exception("Cluster input listeners are not responsible for collecting their own data."));
        }
      }
      else if (_boundary == ClusterBoundary.Index)
      {
        if (Document?.Parent is Cluster.ClusterInnerDocumentParent)
        {
          // Index mode yields a one-item tree holding 0.
          var tree = Garden.TreeFromList(new int[] { 0 });
          return SolutionData.FromData(solution.Id, TimeSpan.Zero, tree);
        }
        else
        {
          return SolutionData.FromException(solution.Id, new Exception("Looping iteration index listeners are not responsible for collecting their own data."));
        }
      }

      // Regular listen operation.
      string name = UserName;
      // The name drives every lookup below, so an empty one is reported as an exception.
      if (string.IsNullOrEmpty(name))
        return SolutionData.FromException(solution.Id, new Exception("A listener without a name is deaf."));

      var targetDocument = Document;
      if (targetDocument == null)
        return null;

      // A null path, from no selected file or from a missing one, falls back to resolving the name
      // against this document's globals.
      string path = FindDependencyFile(CurrentDependency, targetDocument.File.Path, out Message message);
      if (path == null)
      {
        if (targetDocument.Globals.Resolve(name, this, solution, stack) is ITree found)
        {
          return SolutionData.FromData(solution.Id, TimeSpan.Zero, found);
        }
        else
        {
          return SolutionData.FromException(solution.Id, new Exception($"No shouting object which matches the '{name}' pattern could be found."));
        }
      }

      try
      {
        // The name reported by the dependency is cached so the display shows it.
        DependencyData data = targetDocument.Dependencies.ResolveDependency(this, solution, path, name);
        _cachedShoutName = data.Name;

        SolutionData result = SolutionData.FromData(solution.Id, TimeSpan.Zero, data.Tree);
        if (message != null)
          result.AddMessage(message);

        return result;
      }
      catch (CyclicalDependencyException e)
      {
        // A cycle yields empty data with an error that can open the dependency graph.
        var result = SolutionData.Empty(solution.Id);
        result.AddMessage(Message.Error("Cyclical Dependency", e.Message, new MessageDelegate(ShowGraphMethod)));
        return result;
      }
      catch (DependencyNotFoundException e)
      {
        // When the file exists but the name does not match, each source the file exposes becomes a
        // message action that renames the listener to it. A missing file gets a plain error. Any
        // exception during this inspection is swallowed, leaving empty data with whatever message
        // was added.
        var result = SolutionData.Empty(solution.Id);

        try
        {
          if (File.Exists(path))
          {
            var sources = DocumentDependencies.DataFileSources(path);
            if (sources.IsNullOrEmpty())
            {
              result.AddMessage(Message.Error("Invalid Dependency", $"The dependency file does not expose any data sources.", new MessageDelegate(ShowGraphMethod)));
            }
            else
            {
              var switches = new List<MessageAction>();

              foreach (var src in sources)
              {
                // Each action holds its own source name, so the closures don't share one variable.
                var swtch = new SwitchDataSource(src);
                switches.Add(new MessageAction(swtch.Apply, name: $"Switch to {src}", info: $"Switch to an available data source."));
              }

              result.AddMessage(Message.Error("Misnamed Dependency", $"The dependency file does not have a data source with this name.", switches.ToArray()));
            }
          }
          else
          {
            result.AddMessage(Message.Error("Dependency Missing", e.Message, new MessageDelegate(ShowGraphMethod)));
          }
        }
        catch
        {
        }

        return result;
      }
      catch (Exception e)
      {
        // Any other failure is returned as exception data.
        return SolutionData.FromException(solution.Id, e);
      }
    }

    /// <summary>
    /// Returns the path to read, or null with an error message. When both resolved paths are equal,
    /// only that file's existence is checked; otherwise the relative path wins over the absolute.
    /// For example, if a document and its data file move together, the relative path still exists
    /// and is used even though the old absolute path is gone.
    /// </summary>
    private static string FindDependencyFile(AbsRelPaths locus, string documentPath, out Message message)
    {
      message = null;
      if (locus == null)
        return null;

      locus.Resolve(documentPath, out string absPath, out string relPath, out bool absExists, out bool relExists);

      // Compared without regard to case, so paths that differ only in letter case count as one
      // path.
      if (string.Equals(absPath, relPath, StringComparison.OrdinalIgnoreCase))
      {
        if (relExists)
          return relPath;

        message = Message.Error("Missing Dependency", $"There is no file at '{absPath}'.");
        return null;
      }

      if (relExists)
        return relPath;
      if (absExists)
        return absPath;

      message = Message.Error("Missing Dependency", $"There is no file at '{relPath ?? absPath}'.");
      return null;
    }

    /// <summary>
    /// Used as the action on cyclical and missing dependency errors.
    /// </summary>
    [UiName("Show Dependency Graph")]
    [UiInfo("Show the file dependency graph leading up to this object.")]
    private static void ShowGraphMethod(IDocumentObject obj, Message msg)
    {
      obj.Document?.Methods.ShowDependencyGraph();
    }

    /// <summary>
    /// Carries one data source name for a "Switch to" message action. Apply records a rename undo
    /// and sets the user name, which makes the name handler reparse ShoutId and clear the caches,
    /// then expires and starts a regular solution.
    /// </summary>
    private sealed class SwitchDataSource
    {
      private readonly string Name;

      public SwitchDataSource(string name)
      {
        Name = name;
      }

      public void Apply(IDocumentObject obj, Message msg)
      {
        obj.AddUndoRecord(new VerbNoun("Switch", "Data Source"), new RenameAction(obj));
        obj.UserName = Name;
        obj.Expire();
        obj.Document?.Solution.Start(SolutionMode.Regular);
      }
    }
  }
}
