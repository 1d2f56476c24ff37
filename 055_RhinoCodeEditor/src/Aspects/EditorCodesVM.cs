/*
 * Adapts the shared code-editing aspect to this editor by supplying localized progress, error and
 * prompt texts, a run context, a restore progress reporter and the per-script code items. Preview
 * contexts are created lazily and reused: the first one is cached and bound one-way to Theme, so
 * later theme changes reach the preview without rebinding. Setting Theme raises property change
 * first, then calls the OnThemeChanged hook only for non-null values.
 */
using System;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  public class EditorCodesVM : CodesEditAspect<CodeItem, ICodeEditItem>, IEditorCodes
  {

    public string TabSelectedText { get; protected set; } = Localization.LocalizeString("Selected", 102);

    /// <summary>
    /// Single preview instance returned by every CreatePreviewContext call; it is null until the
    /// first preview is requested.
    /// </summary>
    protected CodePreview m_cachedPrevCtx;

    protected UI.Theme m_theme;
    public UI.Theme Theme
    {
      get => m_theme;
      set
      {
        m_theme = value;
        OnPropertyChanged();
        // Clearing the theme still notifies bindings through OnPropertyChanged, but the subclass
        // hook runs only when a theme is present.
        if (m_theme != null) OnThemeChanged();
      }
    }

    protected string m_notEditableMessage = Localization.LocalizeString("Script is not editable in this editor", 10);

    public EditorCodesVM(LaunchConfigs configs) : base(configs)
    {
      // Debug controls come from the launch configuration at construction time.
      DebugControls = configs.DebugControls;
    }

    protected override IRunContextAspect CreateRunContextAspect() => new EditorContextVM();

    protected override string GetContextName(BuildKind buildKind)
      => string.Format("ScriptEditor ({0})", buildKind);

    protected override string GetReadSourceProgressMessage()
      => Localization.LocalizeString("Downloading Script", 12);

    protected override string GetReadSourceErrorMessage()
      => Localization.LocalizeString("Error Downloading Script", 13);

    protected string m_defaultRestoring = Localization.LocalizeString("Restoring Packages", 11);
    protected override string GetRestoreErrorMessage()
      => Localization.LocalizeString("Error Restoring Script", 14);

    protected override string GetRestoreCorruptEnvironErrorMessage()
      => string.Format(Localization.LocalizeString("Corrupt Environment. Restart Rhino or Open Logs for Details", 15));

    protected override string GetCodeLanguageErrorMessage(string name)
     => string.Format(Localization.LocalizeString("{0} (Failed Load).", 1468), name);

    protected override string GetCodeReadErrorMessage()
      => Localization.LocalizeString("Error Reading Script", 16);

    protected override string GetAddReferencedErrorMessage()
      => Localization.LocalizeString("Error Opening Referenced Script", 456);

    protected override string GetStopDebugQuestion()
      => Localization.LocalizeString("Do you want to stop current debugging session?", 17);

    protected override string GetStopDebugCaption()
      => Localization.LocalizeString("Stop Debug?", 18);

    protected override string GetReloadScriptQuestion()
      => Localization.LocalizeString("Script file has changed outside of editor. Do you want to reload?", 20);
    protected override string GetReloadScriptCaption()
      => Localization.LocalizeString("Reload Script?", 21);
    protected override string GetReloadWarningMessage()
      => Localization.LocalizeString("Script reloaded to match file", 22);

    protected override string GetItemOpenErrorMessage(RhinoCodeEditor.Aspects.CodeItem _1, TextEditorOpenCodeArgs _2)
      => Localization.LocalizeString("Error Opening Linked Script", 23);

    /// <summary>
    /// All three conditions must hold: an existing preview target, a target that is not a library
    /// entry, and code that is not Markdown.
    /// </summary>
    protected override bool CanCreatePreviewContext(ICode code)
      => m_preview != null && !(m_preview is EditorLibraryEntry)
         && !LanguageSpec.Markdown.Matches(code.LanguageSpec);

    protected override IPreviewItem CreatePreviewContext(ICode code)
    {
      if (m_cachedPrevCtx is null)
      {
        m_cachedPrevCtx = new CodePreview();
        // Binding happens once because the instance is reused, and the one-way binding pushes each
        // later Theme change into the cached preview.
        m_cachedPrevCtx.ThemeBinding.Bind(this, p => p.Theme, DualBindingMode.OneWay);
      }

      return m_cachedPrevCtx;
    }

    protected override IProgress<ProgressReport> CreateRestoreProgressReporter()
      => new StatusBoardRestoreProgressReporter(Messages, m_defaultRestoring, 500);

    /// <summary>
    /// Each code item receives this aspect as its owner, the lock and read-only flags, and the
    /// shared debug controls and profiler.
    /// </summary>
    protected override RhinoCodeEditor.Aspects.CodeItem CreateCodeItem(Code code, bool locked, bool readOnly)
      => new RhinoCodeEditor.Aspects.CodeItem(this, code, locked, readOnly, m_debugControls, m_profiler);

    /// <summary>
    /// Empty hook that the Theme setter calls after a non-null theme is assigned; subclasses
    /// override it to restyle.
    /// </summary>
    protected virtual void OnThemeChanged()
    {
    }
  }
}
