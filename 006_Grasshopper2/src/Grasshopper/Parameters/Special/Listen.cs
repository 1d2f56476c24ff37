/*
 * Implements a parameter with no inlet that takes its data tree from a Shout object, found by this
 * parameter's user name, either in the same document or through one of four external file
 * dependency slots. The user name is also a key: when it parses as a Guid it becomes ShoutId,
 * which is used to look up a specific Shout for the display name. The dependency slots and the
 * selected index are written by Store and read back by the reader constructor. Changing the
 * selected slot refreshes the description through UpdateNomenBasedOnDependency and expires the
 * object. During a solution, CollectFromSources chooses between a local and a foreign lookup, and
 * a foreign lookup caches the reported name for DisplayName.
 */
using System;
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using GrasshopperIO;
#pragma warning disable CS0809

namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-0400-48a6-95da-69f309009e06")]
  public sealed class Listen : GenericParameter
  {
    private static readonly Nomen _nomen = new Nomen("Listen", "Collect data emitted by a matching Shout object.", "Params", "Util", 1);
    
    /// <summary>
    /// Display-only cache of the Shout found by ShoutId in this document; ResolveDisplayName checks
    /// it again before each use.
    /// </summary>
    private Shout _cachedShoutObject;
    /// <summary>
    /// When non-null, the last solve went through a foreign dependency, and ResolveDisplayName
    /// returns this name without searching the document. UserNameChangedHandler clears both caches.
    /// </summary>
    private string _cachedShoutName;

    /// <summary>
    /// Placeholder used by the display methods when a name or file name cannot be resolved.
    /// </summary>
    private const string UnresolvedName = "???";
    /// <summary>
    /// Placed between the file part and the Shout name, so DisplayName reads as file, arrow, name.
    /// </summary>
    private const string FileNameSeparator = "→";

    /// <summary>
    /// The initial user name "Name" does not parse as a Guid, so ShoutId starts empty. MayBeMissing
    /// allows the parameter to end up with no data.
    /// </summary>
    public Listen() : base(_nomen, Access.Tree)
    {
      this.UserName = "Name";
      this.Access = Access.Tree;
      this.Requirement = Requirement.MayBeMissing;

      // Subscribes to name changes and also runs the handler once, so ShoutId is derived from the
      // starting name.
      this.SetupUserNameHandler();
    }
    
    /// <summary>
    /// The _dependencies array already exists here because field initializers run before any
    /// constructor body. Slots with no stored item stay null.
    /// </summary>
    public Listen(IReader reader) : base(reader)
    {
      for (int i = 0; i < _dependencies.Length; ++i)
      {
        Name name = new Name("Dependency", i);
        if (!reader.HasItem(name)) continue;
        
        _dependencies[i] = reader.FilePath(name);
      }
      
      // Goes through the setter, so the stored value is clipped to the -1..3 range.
      this.DependencyIndex = reader.Integer32("DependencyIndex");

      // Called explicitly because the setter returns early when the stored index equals the
      // initial -1 and would then skip the description update.
      this.UpdateNomenBasedOnDependency();
      this.SetupUserNameHandler();
    }

    #region IO Handling
    /// <summary>
    /// Called once from each constructor, after the name is set, so ShoutId and the caches match
    /// the current user name.
    /// </summary>
    private void SetupUserNameHandler()
    {
      this.NameChanged += UserNameChangedHandler;
      
      // Must always be called with ("", UserName)
      this.UserNameChangedHandler(this, new ObjectNameEventArgs(this, string.Empty, this.UserName));
    }

    /// <summary>
    /// A Guid string selects one specific Shout object by id; any other name leaves ShoutId empty,
    /// and name-based lookup is used instead. Both caches belong to the old name, so they are
    /// dropped.
    /// </summary>
    private void UserNameChangedHandler(object sender, ObjectNameEventArgs e)
    {
      if (Guid.TryParse(e.New, out Guid id))
      {
        this.ShoutId = id;
      }
      else
      {
        this.ShoutId = Guid.Empty;
      }

      this._cachedShoutObject = null;
      this._cachedShoutName = null;

      // Without a document, which is the case during construction, nothing is scheduled.
      this.Document?.Solution.DelayedExpire(this);
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      
      // The index is always written; a slot is written only when it is not null, under
      // Name("Dependency", i), which the reader constructor checks with HasItem.
      writer.Integer32("DependencyIndex", this.DependencyIndex);

      for (int i = 0; i < _dependencies.Length; ++i)
      {
        if (this._dependencies[i] == null) continue;

        writer.FilePath(new Name("Dependency", i), this._dependencies[i]);
      }
    }
    #endregion
    
    #region Attributes
    /// <inheritdoc />
    protected override IAttributes CreateAttributes()
    {
      return new ListenAttributes(this);
    }
    #endregion
    
    #region UI Bindings   
    /// <summary>
    /// Set only by UserNameChangedHandler; it is Guid.Empty unless the user name is a Guid string.
    /// </summary>
    public Guid ShoutId { get; private set; }
    
    #region Dependencies

    /// <summary>
    /// -1 means no dependency, so data is searched only in this document; 0 to 3 select slots A to
    /// D.
    /// </summary>
    private int _dependencyIndex = -1;
    /// <summary>
    /// Entries may be null. The array length sets the clip range of DependencyIndex and the bounds
    /// of the read and write loops.
    /// </summary>
    private AbsRelPaths[] _dependencies = new AbsRelPaths[4];

    public int DependencyIndex
    {
      get => this._dependencyIndex;
      set
      {
        // Clipping comes before the comparison, so setting an out-of-range value that clips to the
        // current index neither updates nor expires.
        value = value.Clip(-1, _dependencies.Length - 1);
        if (value == this._dependencyIndex) return;

        this._dependencyIndex = value;
        
        this.UpdateNomenBasedOnDependency();

        this.Expire();
      } 
    }

    /// <summary>
    /// The currently selected file dependency.
    /// </summary>
    public AbsRelPaths CurrentDependency
    {
      get
      {
        int index = this.DependencyIndex;
        // With index -1 there is no slot to return, so the result is null, which means no
        // dependency.
        if (index < 0 || index >= _dependencies.Length) return null;
        return _dependencies[index];
      }
    }

    /// <summary>
    /// The currently selected file dependency, assuming its the absolute path, and that the file exists.
    /// <para>If the dependency file can't be found, <c>null</c> will be returned.</para>
    /// </summary>
    internal string CurrentDependencyPath
    {
      get
      {
        // The error message from FindDependencyFile is discarded here; callers only see null when
        // no slot is selected or no file is found.
        return FindDependencyFile(this.CurrentDependency, this.Document?.File.Path, out _);
      }
    }
    
    /// <summary>
    /// The set of file links used when the dependency is switched to 'A'.
    /// </summary>
    public AbsRelPaths DependencyA
    {
      get => this._dependencies[0];
      set
      {
        // Only a change to the selected slot updates the description and expires the object.
        // Storing into any other slot has no visible effect. Slots B, C and D follow the same
        // pattern.
        _dependencies[0] = value;
        if (this.DependencyIndex == 0)
        {
          this.UpdateNomenBasedOnDependency();
          this.Expire();
        }
      }
    }
    
    /// <summary>
    /// The set of file links used when the dependency is switched to 'B'.
    /// </summary>
    public AbsRelPaths DependencyB
    {
      get => _dependencies[1];
      set
      {
        _dependencies[1] = value;
        if (this.DependencyIndex == 1)
        {
          this.UpdateNomenBasedOnDependency();
          this.Expire();
        }
      }
    }
    
    /// <summary>
    /// The set of file links used when the dependency is switched to 'C'.
    /// </summary>
    public AbsRelPaths DependencyC
    {
      get => _dependencies[2];
      set
      {
        _dependencies[2] = value;
        if (this.DependencyIndex == 2)
        {
          this.UpdateNomenBasedOnDependency();
          this.Expire();
        }
      }
    }
    
    /// <summary>
    /// The set of file links used when the dependency is switched to 'D'.
    /// </summary>
    public AbsRelPaths DependencyD
    {
      get => _dependencies[3];
      set
      {
        _dependencies[3] = value;
        if (this.DependencyIndex == 3)
        {
          this.UpdateNomenBasedOnDependency();
          this.Expire();
        }
      }
    }

    /// <summary>
    /// Keeps the object's name and changes only its description, which depends on the extension of
    /// the relative path, or of the absolute path when there is no relative one. For example,
    /// ".CSV" is lowercased to ".csv" and gets the text-file description.
    /// </summary>
    private void UpdateNomenBasedOnDependency()
    {
      AbsRelPaths links = this.CurrentDependency;
      if (links == null)
      {
        this.ModifyNameAndInfo(this.Nomen.Name, $"Collect data emitted by a matching Shout object in this file.");
        return;
      }
      
      var best = links.Relative ?? links.Absolute;
      // A null extension becomes an empty string, which falls through to the generic description.
      switch ((best.Extension ?? "").ToLowerInvariant())
      {
        case ".ghz": // Suggestion: Compressed Grasshopper file ⇒ Declare that you're looking for data in another Grasshopper file.
          this.ModifyNameAndInfo(this.Nomen.Name, $"Collect data emitted by a matching Shout object in another file.{Environment.NewLine}{best}");
          break;
        case ".ghdata": // Suggestion: External Grasshopper Data File ⇒ Declare that you're looking for ExternalData objects.
          this.ModifyNameAndInfo(this.Nomen.Name, $"Collect data with matching names from a Grasshopper data file.{Environment.NewLine}{best}");
          break;
        case ".3dm": // Suggestion: Rhino Model ⇒ Declare that you're looking for geometry in a Rhino model.
          this.ModifyNameAndInfo(this.Nomen.Name, $"Collect objects with matching names from a Rhino model.{Environment.NewLine}{best}");
          break;
        case ".txt":
        case ".csv":
          this.ModifyNameAndInfo(this.Nomen.Name, $"Filter and collect matching lines from a text file.{Environment.NewLine}{best}");
          break;
        
        default:
          this.ModifyNameAndInfo(this.Nomen.Name, $"Collect data stored in another file.{Environment.NewLine}{best}");
          break;
      }
    }
    #endregion

    /// <summary>
    /// With no dependency selected the file part is empty, so only the name shows.
    /// </summary>
    public override string DisplayName => this.ResolveDisplayFile() + this.ResolveDisplayName();

    /// <summary>
    /// Order of checks: with no Guid the raw user name is returned; next the foreign name from the
    /// last solve; then a cached or freshly found local Shout; and finally the placeholder.
    /// </summary>
    public string ResolveDisplayName()
    {
      if (this.ShoutId == Guid.Empty)
        return this.UserName;

      if (this._cachedShoutName != null)
        return this._cachedShoutName; // The current dependency is FOREIGN.
      
      if (this._cachedShoutObject != null)
      {
        // A cached Shout is dropped if its id no longer matches or it belongs to another document,
        // and it is then looked up again below.
        if (this._cachedShoutObject.InstanceId != this.ShoutId)
          this._cachedShoutObject = null;
        else if (this._cachedShoutObject.Document != Document)
          this._cachedShoutObject = null;
      }
      
      if (this._cachedShoutObject == null)
        this._cachedShoutObject = Document?.Objects.Find(this.ShoutId) as Shout;
      
      return this._cachedShoutObject?.UserName ?? UnresolvedName;
    }

    /// <summary>
    /// Returns an empty string when no slot is selected. When the file name is empty, or reading
    /// the path throws, the placeholder is used in front of the separator.
    /// </summary>
    public string ResolveDisplayFile()
    {
      AbsRelPaths links = this.CurrentDependency;
      if (links == null) return string.Empty;
      
      try
      {
        var name = links.FileName;
        if (string.IsNullOrEmpty(name))
          name = UnresolvedName;
        
        return name + links.FileExtension + FileNameSeparator;
      }
      catch /* when the current dependency is malformed */
      {
        return "???" + FileNameSeparator;
      }
    }
    /// <inheritdoc />
    protected override IIcon IconInternal => AbstractIcon.FromResource(this.GetType());
    #endregion

    /// <summary>
    /// Maps slots 0 to 3 to their letter icons; -1 or any other index gives null.
    /// </summary>
    private static IIcon IndexIcon(int index)
    {
      switch (index)
      {
        case 0: return AbstractIcon.FromName("DataA");
        case 1: return AbstractIcon.FromName("DataB");
        case 2: return AbstractIcon.FromName("DataC");
        case 3: return AbstractIcon.FromName("DataD");
        default: return null;
      }
    }
    /// <inheritdoc />
    public override ModeIcon[] ModeIcons
    {
      get
      {
        ModeIcon[] icons = base.ModeIcons;
        int index = this.DependencyIndex;
        // A slot indicator is added only when a dependency is selected. The ordinal uses index +
        // 1, so slot A is described as the first.
        if (index >= 0)
        {
          ModeIcon current = new ModeIcon(IndexIcon(index), "File Dependency", $"This Listen object currently uses the {(index + 1).ToEnglishOrdinal()} specified file dependency.");
          if (icons.IsNullOrEmpty()) icons = new[] {current};
          else icons = icons.Append(current);
        }

        return icons;
      }
    }
    /// <inheritdoc />
    public override void AppendToInputPanel(InputPanel panel)
    {
      // The sections appear in the panel in this order.
      this.AppendUserNameInput(panel);
      this.AppendStateInput(panel, true, true);
      this.AppendDependencyInput(panel);
      this.AppendBakeInput(panel);
    }

    /// <summary>
    /// Builds two bars: the upper one holds the No Dependency option plus one option per slot, and
    /// the lower one holds a clear button under each slot. Captions are computed when the panel is
    /// built, so they describe the slots as they were at that moment.
    /// </summary>
    private void AppendDependencyInput(InputPanel panel)
    {
      using (panel.BeginCategory("Dependencies"))
      {
        // Bar 1 contains a row of radio buttons and a row of text labels.
        var bar1 = panel.AddBar(false);
        // Bar 2 contains a row of test labels and a row of file open buttons.
        var bar2 = panel.AddBar(false);
        bar2.ElementHeight = 12;
        
        // Assign Bar 1 Button 1 to singling off the 'No Dependency' state
        bar1.AddPushOption(null, new Nomen("No Dependency", "Only search for data inside this file.", "Files", "Files"), this.DependencyIndex < 0, state =>
        {
          // Push options also report deselection, with false; only selection acts here.
          if (!state) return;
          
          this.DependencyIndex = -1;
          this.Expire();
          this.Document?.Solution.Start();
        });
        
        // Assign Bar 2 Button 1 to display a 104 pixel wide empty label.
        bar2.AddSpacer(Nomen.Empty, 26, 104);
        // Spacers are added to both bars so the slot columns stay aligned vertically.
        bar1.AddSpacer((string)null, (string)null);
        bar2.AddSpacer((string)null, (string)null);
        
        // Assign Bar 1 Button 2..5 to switch the dependency to a specific slot.
        AbsRelPaths[] links = new[] {this.DependencyA, this.DependencyB, this.DependencyC, this.DependencyD};
        string[] slotNames = new[] {"A", "B", "C", "D"};
        IIcon[] icons = new[] {IndexIcon(0), IndexIcon(1), IndexIcon(2), IndexIcon(3)};
        Color[] onColours = new[] {OpenColor.Teal8, OpenColor.Teal6, OpenColor.Teal4, OpenColor.Teal2};
        
        // Assign Bar 2 Button 2..5 to select a different dependency file.
        for (int i = 0; i < 4; ++i)
        {
          // We need a stable capture for the following closure.
          int index = i;

          string ordinal = (i + 1).ToEnglishOrdinal();
          string description2 = links[i] != null
            ? $"Switch to the '{links[i].FileName}{links[i].FileExtension}' dependency."
            : $"Assign a new file dependency to the {ordinal} slot.";
          
          var c1 = bar1.AddPushOption(icons[i], new Nomen("Data " + slotNames[i], description2, "Files", "Files"), this.DependencyIndex == i, state =>
          {
            if (!state) return;

            // Choosing an empty slot first opens a file picker; a filled slot is simply selected.
            this.AssignAndSelectSource(index);
          });
          c1.OnColour = onColours[i];
          
          string description1 = links[i] != null
            ? $"Clear the file dependency in the {ordinal} slot."
            : $"This slot is already empty.";
          
          // Clearing goes through the slot property, so it re-describes and expires only when this
          // is the selected slot. DependencyIndex is left unchanged, so CurrentDependency becomes
          // null and the lookup falls back to this document.
          var c2 = bar2.AddPushButton(AbstractIcon.FromName("PointSymbolCross"), new Nomen("Clear " + slotNames[i], description1), () =>
          {
            switch (index)
            {
              case 0: this.DependencyA = null; break;
              case 1: this.DependencyB = null; break;
              case 2: this.DependencyC = null; break;
              case 3: this.DependencyD = null; break;
            }
          });
          
          c2.OffColour = OpenColor.Red9;
          c2.OnColour = OpenColor.Red6;
        }
      }
    }

    /// <summary>
    /// For an empty slot, asks the user for a file, starting in the document directory. If the
    /// dialog is cancelled, the method returns before changing the index. Otherwise it stores the
    /// chosen path, selects the slot and starts a solution.
    /// </summary>
    private void AssignAndSelectSource(int index)
    {
      index = index.Clip(-1, 3);
      
      if (index >= 0)
      {
        bool empty = this._dependencies[index] == null;
        if (empty)
        {
          string data = this.Document?.File.Directory;

          var guessAt = this._dependencies[index]?.Absolute?.WithoutFile()?.ToString() ?? data;
          var path = DocumentDependencies.PickDataFile("Pick a file dependency", UI.Editor.ThisOrRhino, guessAt);
          if (string.IsNullOrEmpty(path))
          {
            return;
          }
          
          var parsed = AbsRelPaths.FromAbsolute(path, null);
          // When there is no document directory, only the absolute path is kept and no relative
          // form is added.
          if (data != null)
          {
            parsed = parsed.WithRelative(new FileSystemPath(data));
          }

          this._dependencies[index] = parsed;
        }
      }
      
      this.DependencyIndex = index;
      this.Document?.Solution.Start();
    }

    /// <summary>
    /// Computes the output of this object.
    /// </summary>
    /// <param name="solution">Solution in which this object is being computed.</param>
    /// <param name="stack">Function call stack.</param>
    protected override SolutionData ComputeInternal(Solution solution, CallStack stack)
    {
      // Stops before any collection work if the solution has been cancelled.
      solution.Token.ThrowIfCancellationRequested();
      
      // Collect inputs from sources.
      SolutionData data = this.CollectFromSources(solution, stack, null);
      // A missing tree is replaced by an empty one, so processing and the PathCount check always
      // have a tree to work with.
      if (data.Tree() == null)
        data.SetTree(this.CreateEmptyTree());

      // Modify and refine
      SolutionData result = this.ModifyAndProcessResult(solution, stack, data);

      // Add warnings if no results were found.
      if (result.Tree().PathCount == 0)
        data.AddMessage(Message.Warning(CommonMessages.NoRemoteDataText(this), "Empty parameters play no role in the computation."));

      return result;
    }
    
    #region Collect Data from Connected Sources or Shout Objects

    /// <summary>
    /// Collect data...
    /// </summary>
    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
    {
      // Deaf listeners cannot hear
      if (string.IsNullOrEmpty(UserName))
        return SolutionData.FromException(solution.Id, new Exception("A listener without a name is deaf."));

      var doc = this.Document;
      if (doc == null) return null;

      // A null result means no slot is selected or no file was found. Both cases take the
      // in-document path below.
      string foreignFile = FindDependencyFile(this.CurrentDependency, doc.File.Path, out var resolveMessage);
      if (foreignFile == null)
      {
        // If there was no foreign file to resolve, we just look for the shout object directly in the same document.
        ITree in_memory = doc.Globals.Resolve(this.UserName, this, solution, stack);
        if (in_memory == null)
          return SolutionData.FromException(solution.Id, new Exception($"No shouting object which matches the '{UserName}' pattern could be found."));
        
        return SolutionData.FromData(solution.Id, TimeSpan.Zero, in_memory);
      }
      
      try
      {
        // The name reported by the foreign resolution is cached so the canvas can show it. Any
        // resolve message, such as a missing-file note, is attached to the successful result.
        DependencyData result = doc.Dependencies.ResolveDependency(this, solution, foreignFile, this.UserName);
        this._cachedShoutName = result.Name;
        
        var collected = SolutionData.FromData(solution.Id, TimeSpan.Zero, result.Tree);
        if (resolveMessage != null)
          collected.AddMessage(resolveMessage);

        return collected;
      }
      catch (CyclicalDependencyException cycle)
      {
        // Cyclical and missing dependencies give empty data carrying an error that offers
        // ShowGraphMethod as its action. Any other exception becomes an exception result.
        var failed = SolutionData.Empty(solution.Id);
        failed.AddMessage(Message.Error("Cyclical Dependency", cycle.Message, ShowGraphMethod));
        return failed;
      }
      catch (DependencyNotFoundException not_found)
      {
        var failed = SolutionData.Empty(solution.Id);
        failed.AddMessage(Message.Error("Dependency Not Found", not_found.Message, ShowGraphMethod));
        return failed;
      }
      catch (Exception unknown)
      {
        return SolutionData.FromException(solution.Id, unknown);
      }
    }

    /// <summary>
    /// Resolve produces an absolute and a relative candidate with existence flags. When both
    /// candidates name the same path, the one flag decides between that path and an error.
    /// Otherwise the flags are checked in turn. If neither file exists, the error names the
    /// relative path, or the absolute path when there is no relative one.
    /// </summary>
    private static string FindDependencyFile(AbsRelPaths locus, string documentPath, out Message message)
    {
      message = null;

      if (locus == null) return null;
      locus.Resolve(documentPath, out var abs, out var rel, out var rExist, out var aExist);

      // Paths that differ only in letter case count as the same here.
      if (string.Equals(abs, rel, StringComparison.OrdinalIgnoreCase))
      {
        if (aExist)
          return rel;
        else
        {
          message = Message.Error("Missing Dependency", $"There is no file at '{abs}'.");
          return null;
        }
      }

      if (aExist)
        return rel;

      if (rExist)
        return abs;

      message = Message.Error("Missing Dependency", $"There is no file at '{rel ?? abs}'.");
      return null;
    }

    /// <summary>
    /// Attached as the action of dependency errors; UiName and UiInfo give its label and
    /// description.
    /// </summary>
    [UiName("Show Dependency Graph"), UiInfo("Show the file dependency graph leading up to this object.")]
    private static void ShowGraphMethod(IDocumentObject obj, Message m)
    {
      obj.Document?.Methods.ShowDependencyGraph();
    }
    #endregion
  }
}
