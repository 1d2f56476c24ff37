/*
 * Adds four Grasshopper-specific options on top of the base general options: close on save,
 * recompute on save, save script and definition, and open console on edit. Each option lives
 * twice: as a three-way toggle aspect that holds the editable and stored state, and as a bool
 * property that raises change notifications. Each toggle is persisted under m_prefGroup plus a
 * fixed key suffix. ApplyAspectChanges copies each applied toggle into its bool, while reset,
 * skip, store and load forward to all four toggles alongside the base class.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context
{
    public class ScriptEditorGeneralOptions : MiniGeneralOptions
    {
        /// <summary>
        /// Key suffixes appended to m_prefGroup to form each option's preference key; renaming one
        /// means values stored under the old key are no longer loaded.
        /// </summary>
        protected const string PREFS_KEY_CLOSE_ON_SAVE = ".closeOnSave";
        protected const string PREFS_KEY_RECOMPUTE_ON_SAVE = ".recomputeOnSave";
        protected const string PREFS_KEY_SAVE_SCRIPT_AND_DEF = ".saveScriptAndDef";
        protected const string PREFS_KEY_OPEN_CNSL_ON_EDIT = ".openConsoleOnEdit";

        /// <summary>
        /// Toggle aspects for the four options; the constructor seeds each Default from the
        /// matching backing field's initial value.
        /// </summary>
        public IToggle3WayAspect CloseEditorOnSaveAspect { get; protected set; }
        public IToggle3WayAspect ReComputeOnSaveAspect { get; protected set; }
        public IToggle3WayAspect SaveScriptAndDefinitionAspect { get; protected set; }
        public IToggle3WayAspect OpenConsoleOnEditAspect { get; protected set; }

        /// <summary>
        /// Starts false, which becomes the close-on-save toggle's Default; the setter raises
        /// PropertyChanged only when the value actually changes.
        /// </summary>
        protected bool m_closeEditorOnSave;
        public bool CloseEditorOnSave
        {
            get => m_closeEditorOnSave;
            protected set
            {
                if (m_closeEditorOnSave != value)
                {
                    m_closeEditorOnSave = value;
                    this.OnPropertyChanged(nameof(CloseEditorOnSave));
                }
            }
        }

        /// <summary>
        /// Starts true, and that true is the recompute-on-save toggle's Default.
        /// </summary>
        protected bool m_recomputeOnSave = true;
        public bool ReComputeOnSave
        {
            get => m_recomputeOnSave;
            protected set
            {
                if (m_recomputeOnSave != value)
                {
                    m_recomputeOnSave = value;
                    this.OnPropertyChanged(nameof(ReComputeOnSave));
                }
            }
        }


        /// <summary>
        /// Starts false, which becomes the save-script-and-definition toggle's Default.
        /// </summary>
        protected bool m_saveScriptAndDef;
        public bool SaveScriptAndDefinition
        {
            get => m_saveScriptAndDef;
            protected set
            {
                if (m_saveScriptAndDef != value)
                {
                    m_saveScriptAndDef = value;
                    this.OnPropertyChanged(nameof(SaveScriptAndDefinition));
                }
            }
        }


        /// <summary>
        /// Starts true, and that true is the open-console toggle's Default.
        /// </summary>
        protected bool m_openConsoleOnEdit = true;
        public bool OpenConsoleOnEdit
        {
            get => m_openConsoleOnEdit;
            protected set
            {
                if (m_openConsoleOnEdit != value)
                {
                    m_openConsoleOnEdit = value;
                    this.OnPropertyChanged(nameof(OpenConsoleOnEdit));
                }
            }
        }


        /// <summary>
        /// Labels and tooltips for the toggles are read only in the constructor, so changing these
        /// fields after construction does not reach the toggles.
        /// </summary>
        protected string m_closeOnSaveText = "Close Editor On Save";
        protected string m_closeOnSaveTip = "When checked, editor closes when save button is clicked and modified script is stored.";

        protected string m_recomputeOnSaveText = "Recompute On Save";
        protected string m_recomputeOnSaveTip = "When checked, editor recomputes solution when save button is clicked and modified script is stored.";

        protected string m_saveScriptAndDefText = "Save Both Script and GH Definition";
        protected string m_saveScriptAndDefTip = "When checked, editor saves both script and Grasshopper definition when saving or running modified script.";

        protected string m_openConsoleText = "Show Terminal Tray On Open";
        protected string m_openConsoleTip = "When checked, editor opens bottom terminal panel on launch.";


        /// <summary>
        /// Every toggle uses MessageKind.Warning, and its Default is taken from the field
        /// initializers: recompute and open-console default on, the other two off.
        /// </summary>
        public ScriptEditorGeneralOptions() : base("gh", "shared")
        {
            MiniOptionHeader = "Grasshopper Script Editor";

            CloseEditorOnSaveAspect = new EditorToggle3VM(m_closeOnSaveText, m_closeOnSaveTip, MessageKind.Warning)
            {
                Default = m_closeEditorOnSave
            };
            ReComputeOnSaveAspect = new EditorToggle3VM(m_recomputeOnSaveText, m_recomputeOnSaveTip, MessageKind.Warning)
            {
                Default = m_recomputeOnSave
            };
            SaveScriptAndDefinitionAspect = new EditorToggle3VM(m_saveScriptAndDefText, m_saveScriptAndDefTip, MessageKind.Warning)
            {
                Default = m_saveScriptAndDef
            };
            OpenConsoleOnEditAspect = new EditorToggle3VM(m_openConsoleText, m_openConsoleTip, MessageKind.Warning)
            {
                Default = m_openConsoleOnEdit
            };
        }


        /// <summary>
        /// Writes the base prefs first, then each toggle under m_prefGroup plus its suffix, for
        /// example m_prefGroup + ".closeOnSave".
        /// </summary>
        public override void StorePrefs(IAspectPrefs prefs)
        {
            base.StorePrefs(prefs);

            EditorGeneralOptionsVM.SetPref(prefs, CloseEditorOnSaveAspect, m_prefGroup + PREFS_KEY_CLOSE_ON_SAVE);
            EditorGeneralOptionsVM.SetPref(prefs, ReComputeOnSaveAspect, m_prefGroup + PREFS_KEY_RECOMPUTE_ON_SAVE);
            EditorGeneralOptionsVM.SetPref(prefs, SaveScriptAndDefinitionAspect, m_prefGroup + PREFS_KEY_SAVE_SCRIPT_AND_DEF);
            EditorGeneralOptionsVM.SetPref(prefs, OpenConsoleOnEditAspect, m_prefGroup + PREFS_KEY_OPEN_CNSL_ON_EDIT);
        }

        /// <summary>
        /// Unlike StorePrefs, the four toggles are loaded before the base call, so the base load
        /// runs with these toggles already filled in.
        /// </summary>
        public override void LoadPrefs(IAspectPrefs prefs)
        {
            EditorGeneralOptionsVM.LoadPref(prefs, CloseEditorOnSaveAspect, m_prefGroup + PREFS_KEY_CLOSE_ON_SAVE);
            EditorGeneralOptionsVM.LoadPref(prefs, ReComputeOnSaveAspect, m_prefGroup + PREFS_KEY_RECOMPUTE_ON_SAVE);
            EditorGeneralOptionsVM.LoadPref(prefs, SaveScriptAndDefinitionAspect, m_prefGroup + PREFS_KEY_SAVE_SCRIPT_AND_DEF);
            EditorGeneralOptionsVM.LoadPref(prefs, OpenConsoleOnEditAspect, m_prefGroup + PREFS_KEY_OPEN_CNSL_ON_EDIT);

            base.LoadPrefs(prefs);
        }

        /// <summary>
        /// Resets each toggle after the base reset; the bool properties are not touched here and
        /// change only in ApplyAspectChanges.
        /// </summary>
        public override void ResetChanges()
        {
            base.ResetChanges();
            CloseEditorOnSaveAspect.Reset();
            ReComputeOnSaveAspect.Reset();
            SaveScriptAndDefinitionAspect.Reset();
            OpenConsoleOnEditAspect.Reset();
        }

        /// <summary>
        /// Skip is forwarded to each toggle after the base; as with reset, the bool properties keep
        /// their values.
        /// </summary>
        public override void SkipChanges()
        {
            base.SkipChanges();
            CloseEditorOnSaveAspect.Skip();
            ReComputeOnSaveAspect.Skip();
            SaveScriptAndDefinitionAspect.Skip();
            OpenConsoleOnEditAspect.Skip();
        }

        /// <summary>
        /// Each toggle is applied before its ValueOrDefault is read, so the bool sees the applied
        /// state; a null result falls back to the bool's current value.
        /// </summary>
        protected override void ApplyAspectChanges()
        {
            base.ApplyAspectChanges();
            CloseEditorOnSaveAspect.Apply();
            // For example, if the toggle yields null while m_closeEditorOnSave is false, false is
            // assigned again and the setter fires no PropertyChanged.
            CloseEditorOnSave = CloseEditorOnSaveAspect.ValueOrDefault ?? m_closeEditorOnSave;
            ReComputeOnSaveAspect.Apply();
            ReComputeOnSave = ReComputeOnSaveAspect.ValueOrDefault ?? m_recomputeOnSave;
            SaveScriptAndDefinitionAspect.Apply();
            SaveScriptAndDefinition = SaveScriptAndDefinitionAspect.ValueOrDefault ?? m_saveScriptAndDef;
            OpenConsoleOnEditAspect.Apply();
            OpenConsoleOnEdit = OpenConsoleOnEditAspect.ValueOrDefault ?? m_openConsoleOnEdit;
        }
    }
}
