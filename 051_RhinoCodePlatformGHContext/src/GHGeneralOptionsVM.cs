using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

using Guid = System.Guid;

namespace RhinoCodePlatform.GH.Context
{
  /// <summary>
  /// Class provides general options for program editor
  /// </summary>
  public class GHGeneralOptionsVM : RhinoCodeEditor.Aspects.MiniGeneralOptions
  {
    #region Constants

    /// <summary>
    /// The key name for the 'close editor on save' state
    /// </summary>
    protected const string PREFS_KEY_CLOSE_ON_SAVE = ".closeOnSave";

    /// <summary>
    /// The key name for the 're-compute on save success' state
    /// </summary>
    protected const string PREFS_KEY_RECOMPUTE_ON_SAVE = ".recomputeOnSave";

    /// <summary>
    /// The key name for the 'save script and definition' state
    /// </summary>
    protected const string PREFS_KEY_SAVE_SCRIPT_AND_DEF = ".saveScriptAndDef";

    /// <summary>
    /// The key name for the 'open editor terminal' state
    /// </summary>
    protected const string PREFS_KEY_OPEN_CNSL_ON_EDIT = ".openConsoleOnEdit";

    // Resources
    protected bool m_recomputeOnSave = true;

    /// <summary>
    /// Defaults when no preference is stored: close on save and save script with definition start
    /// off, recompute and terminal on open start on.
    /// </summary>
    protected bool m_closeEditorOnSave;
    protected bool m_saveScriptAndDef;
    protected bool m_openConsoleOnEdit = true;

    /// <summary>
    /// Toggle labels and tips are plain fields read by the constructor, so a subclass cannot change
    /// them through a field initializer and have the toggles pick it up.
    /// </summary>
    protected string m_closeOnSaveText = "Close Editor On Save";
    protected string m_closeOnSaveTip = "When checked, editor closes when save button is clicked and modified script is stored.";

    protected string m_recomputeOnSaveText = "Recompute On Save";
    protected string m_recomputeOnSaveTip = "When checked, editor recomputes solution when save button is clicked and modified script is stored.";

    protected string m_saveScriptAndDefText = "Save Both Script and GH Definition";
    protected string m_saveScriptAndDefTip = "When checked, editor saves both script and Grasshopper definition when saving or running modified script.";

    protected string m_openConsoleText = "Show Terminal Tray On Open";
    protected string m_openConsoleTip = "When checked, editor opens bottom terminal panel on launch.";
    #endregion

    /// <summary>
    /// Aspect for close editor on save option with 3-way toggles
    /// </summary>
    public IToggle3WayAspect CloseEditorOnSaveAspect { get; protected set; }

    /// <summary>
    /// Aspect for re-compute canvas on save with 3-way toggles
    /// </summary>
    public IToggle3WayAspect ReComputeOnSaveAspect { get; protected set; }

    /// <summary>
    /// Aspect for save modified script and definition with 3-way toggles
    /// </summary>
    public IToggle3WayAspect SaveScriptAndDefinitionAspect { get; protected set; }

    /// <summary>
    /// Aspect for bring editor terminal up on launch with 3-way toggles
    /// </summary>
    public IToggle3WayAspect OpenConsoleOnEditAspect { get; protected set; }

    /// <summary>
    /// Gets or sets whether editor closes when save button is hit and script is updated
    /// </summary>
    public bool CloseEditorOnSave
    {
      get { return m_closeEditorOnSave; }
      protected set
      {
        // The change notice is raised only when the value really differs, so reapplying the same
        // option does not notify listeners.
        if (m_closeEditorOnSave != value)
        {
          m_closeEditorOnSave = value;
          OnPropertyChanged(nameof(CloseEditorOnSave));
        }
      }
    }

    /// <summary>
    /// Gets or sets whether canvas or solution is re-computed when new script is committed
    /// </summary>
    public bool ReComputeOnSave
    {
      get { return m_recomputeOnSave; }
      protected set
      {
        if (m_recomputeOnSave != value)
        {
          m_recomputeOnSave = value;
          OnPropertyChanged(nameof(ReComputeOnSave));
        }
      }
    }

    /// <summary>
    /// Gets or sets whether modified script and new Grasshopper definition saved to disk on save
    /// </summary>
    public bool SaveScriptAndDefinition
    {
      get { return m_saveScriptAndDef; }
      protected set
      {
        if (m_saveScriptAndDef != value)
        {
          m_saveScriptAndDef = value;
          OnPropertyChanged(nameof(SaveScriptAndDefinition));
        }
      }
    }

    /// <summary>
    /// Gets or sets whether editor terminal comes up when launching real-time program editor
    /// </summary>
    public bool OpenConsoleOnEdit
    {
      get { return m_openConsoleOnEdit; }
      protected set
      {
        if (m_openConsoleOnEdit != value)
        {
          m_openConsoleOnEdit = value;
          OnPropertyChanged(nameof(OpenConsoleOnEdit));
        }
      }
    }

    // Constructors
    public GHGeneralOptionsVM() : base("gh", "shared")
    {
      MiniOptionHeader = "Grasshopper Script Editor";

      // Each toggle's Default is copied from the field at construction; later changes to the field
      // do not move the toggle's default.
      CloseEditorOnSaveAspect = new RhinoCodeEditor.Aspects.EditorToggle3VM(m_closeOnSaveText,
        m_closeOnSaveTip, MessageKind.Information)
      {
        Default = m_closeEditorOnSave
      };

      ReComputeOnSaveAspect = new RhinoCodeEditor.Aspects.EditorToggle3VM(m_recomputeOnSaveText,
        m_recomputeOnSaveTip, MessageKind.Information)
      {
        Default = m_recomputeOnSave
      };

      SaveScriptAndDefinitionAspect = new RhinoCodeEditor.Aspects.EditorToggle3VM(m_saveScriptAndDefText,
        m_saveScriptAndDefTip, MessageKind.Information)
      {
        Default = m_saveScriptAndDef
      };

      OpenConsoleOnEditAspect = new RhinoCodeEditor.Aspects.EditorToggle3VM(m_openConsoleText,
        m_openConsoleTip, MessageKind.Information)
      {
        Default = m_openConsoleOnEdit,
      };
    }

    /// <inheritdoc/>
    public override void StorePrefs(IAspectPrefs prefs)
    {
      base.StorePrefs(prefs);
      // Keys are the preference group followed by a dotted suffix, so the same suffix stays
      // separate under another group.
      string pgroup = m_prefGroup;

      SetPref(prefs, CloseEditorOnSaveAspect, pgroup + PREFS_KEY_CLOSE_ON_SAVE);
      SetPref(prefs, ReComputeOnSaveAspect, pgroup + PREFS_KEY_RECOMPUTE_ON_SAVE);
      SetPref(prefs, SaveScriptAndDefinitionAspect, pgroup + PREFS_KEY_SAVE_SCRIPT_AND_DEF);
      SetPref(prefs, OpenConsoleOnEditAspect, pgroup + PREFS_KEY_OPEN_CNSL_ON_EDIT);
    }

    /// <inheritdoc/>
    public override void LoadPrefs(IAspectPrefs prefs)
    {
      // These options are read before the base class loads its own preferences, the reverse of the
      // store order in StorePrefs.
      string pgroup = m_prefGroup;
      LoadPref(prefs, CloseEditorOnSaveAspect, pgroup + PREFS_KEY_CLOSE_ON_SAVE);
      LoadPref(prefs, ReComputeOnSaveAspect, pgroup + PREFS_KEY_RECOMPUTE_ON_SAVE);
      LoadPref(prefs, SaveScriptAndDefinitionAspect, pgroup + PREFS_KEY_SAVE_SCRIPT_AND_DEF);
      LoadPref(prefs, OpenConsoleOnEditAspect, pgroup + PREFS_KEY_OPEN_CNSL_ON_EDIT);

      base.LoadPrefs(prefs);
    }

    /// <inheritdoc/>
    public override void SkipChanges()
    {
      base.SkipChanges();
      CloseEditorOnSaveAspect.Skip();
      ReComputeOnSaveAspect.Skip();
      SaveScriptAndDefinitionAspect.Skip();
      OpenConsoleOnEditAspect.Skip();
    }

    /// <inheritdoc/>
    protected override void ApplyAspectChanges()
    {
      // Toggles are applied first so that SetGHOptionsFromAspects reads their committed values.
      base.ApplyAspectChanges();
      CloseEditorOnSaveAspect.Apply();
      ReComputeOnSaveAspect.Apply();
      SaveScriptAndDefinitionAspect.Apply();
      OpenConsoleOnEditAspect.Apply();
      SetGHOptionsFromAspects();
    }

    /// <inheritdoc/>
    protected override void ResetAspectChanges()
    {
      // After reset the properties are rebuilt from the toggles so they cannot keep values from
      // before the reset.
      base.ResetAspectChanges();
      CloseEditorOnSaveAspect.Reset();
      ReComputeOnSaveAspect.Reset();
      SaveScriptAndDefinitionAspect.Reset();
      OpenConsoleOnEditAspect.Reset();
      SetGHOptionsFromAspects();
    }

    /// <summary>
    /// Sets options from aspects preferences
    /// </summary>
    protected void SetGHOptionsFromAspects()
    {
      // Resolves each three-way toggle to a bool. When the toggle gives no value, the property
      // keeps its current field value, so an undecided toggle never changes the setting.
      bool? b = CloseEditorOnSaveAspect.ValueOrDefault;
      CloseEditorOnSave = b.HasValue ? b.Value : m_closeEditorOnSave;
      b = ReComputeOnSaveAspect.ValueOrDefault;
      ReComputeOnSave = b.HasValue ? b.Value : m_recomputeOnSave;
      b = SaveScriptAndDefinitionAspect.ValueOrDefault;
      SaveScriptAndDefinition = b.HasValue ? b.Value : m_saveScriptAndDef;
      b = OpenConsoleOnEditAspect.ValueOrDefault;
      OpenConsoleOnEdit = b.HasValue ? b.Value : m_openConsoleOnEdit;
    }
  }
}
