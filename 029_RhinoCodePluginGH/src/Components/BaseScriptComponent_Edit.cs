using System;
using System.Globalization;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters.Hints;

using Rhino;
using Rhino.FileIO;
using Rhino.Runtime;

using RhinoCodePlatform;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa;
using RhinoCodePlatform.PriviZa.Languages;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.GH.Context;

using RhinoCodeEditor;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Editor.Commands;


namespace RhinoCodePluginGH.Components
{
  partial class BaseScriptComponent<TScriptParam, TLibraryParam>
  {
    #region Editor VM

    /// <summary>
    /// The editor view model
    /// </summary>
    protected partial class GH1EditorVM : ScriptEditorVM
    {
      /// <summary>
      /// Constructor
      /// </summary>
      public GH1EditorVM
      (
        BaseScriptComponent<TScriptParam, TLibraryParam> owner,
        ThemeRegistry themes,
        Rhino.Runtime.Code.Editor.Models.LaunchConfigs configs
      )
      : base
      (
        so: owner,
        configs: configs,
        languages: new GHLanguagesVM(configs),
        options: new GHOptionsVM(),
        menus: new GH1EditorMenuVM(),
        templates: new GHTemplatesVM()
      )
      {
        // These commands are registered on the view model so the File menu and the dashboard fetch
        // the same instances by type with Commands.Get.
        Commands.Register(new ToSDKModeCommand(owner));
        Commands.Register(new AddSolveCommand(owner));
        Commands.Register(new AddPreviewCommand(owner));

        CurrentBrowser = BrowserTray.Templates;
        CurrentConsole = ConsoleTray.Terminal;
        ThemeRegistry = themes;
      }
    }


    #endregion
    #region Menu VM

    protected class GH1EditorMenuVM : GHMenuBarVM
    {
      protected override CommandGroupMenu CreateFileMenu()
      {
        var file = base.CreateFileMenu();
        file.Insert(0, m_commands.Get<AddPreviewCommand>());
        file.Insert(0, m_commands.Get<AddSolveCommand>());
        // Each Insert(0, ...) pushes the previous entry down, so the last one inserted ends up on
        // top: the File menu starts SDK mode, then add solve, then add preview, then the base
        // entries.
        file.Insert(0, m_commands.Get<ToSDKModeCommand>());
        return file;
      }
    }


    #endregion
    #region Editor Form

    /// <summary>
    /// THE Editor form for Grasshopper
    /// </summary>
    public class GH1Editor : ScriptEditorForm
    {
      protected Dash m_dash;

      /// <summary>
      /// Constructor
      /// </summary>
      public GH1Editor(Window owner, Size? startSize = null, Point? startLocation = null) :
        base(owner, startSize, startLocation)
      { }

      /// <inheritdoc />
      protected override Control CreateDashboard ()
      {
        m_dash = new Dash();

        m_dash.ThemeBinding.Bind<GH1Editor>(this, c => c.Theme, DualBindingMode.OneWay);

        return m_dash;
      }

      protected override void OnDataContextChanged(EventArgs e)
      {
        base.OnDataContextChanged(e);

        if (DataContext is GH1EditorVM vm)
        {
          // The dashboard command properties are set here rather than in CreateDashboard because
          // the commands belong to the view model, which only arrives with the data context.
          m_dash.ToSDKModeCommand = vm.Commands.Get<ToSDKModeCommand>();
          m_dash.AddSolveCommand = vm.Commands.Get<AddSolveCommand>();
          m_dash.AddPreviewCommand = vm.Commands.Get<AddPreviewCommand>();
        }
        else
        {
          // When the data context is not a GH1EditorVM the dashboard buttons lose their commands
          // rather than keep the ones from a previous view model.
          m_dash.AddPreviewCommand = null;
          m_dash.AddSolveCommand = null;
          m_dash.ToSDKModeCommand = null;
        }
      }

      protected class Dash : MiniDashboard
      {

        protected ICommand m_toSdkModeCmd;

        protected ICommand m_addSolveCmd;

        protected ICommand m_addPreviewCmd;

        public ICommand ToSDKModeCommand
        {
          get => m_toSdkModeCmd;
          set
          {
            // Equal assignments return early so no property change is raised and bound buttons are
            // not refreshed needlessly.
            if (m_toSdkModeCmd == value)
              return;
            m_toSdkModeCmd = value;
            OnPropertyChanged();
          }
        }

        public ICommand AddSolveCommand
        {
          get => m_addSolveCmd;
          set
          {
            if (m_addSolveCmd == value)
              return;
            m_addSolveCmd = value;
            OnPropertyChanged();
          }
        }

        public ICommand AddPreviewCommand
        {
          get => m_addPreviewCmd;
          set
          {
            if (m_addPreviewCmd == value)
              return;
            m_addPreviewCmd = value;
            OnPropertyChanged();
          }
        }


        public Dash()
        {
          // Inserted before the buttons so that, once they are pushed in ahead of it, it separates
          // them from the tray's base items.
          var sep1 = RightTray.InsertSeparatorToTray(0, true);
          sep1.ThemeBinding.Bind<Dash> (this, t => t.Theme, DualBindingMode.OneWay);

          // To SDK mode
          var SDKModeBt = new PushButton(false);
          SDKModeBt.CompactBinding.BindDataContext<GH1EditorVM>(m => m.Options.GeneralOptionsAspect.CompactDashboard, DualBindingMode.OneWay);
          SDKModeBt.CommandBinding.Bind<Dash>(this, m => m.ToSDKModeCommand, DualBindingMode.OneWay);
          SDKModeBt.ThemeBinding.Bind<Dash>(this, t => t.Theme, DualBindingMode.OneWay);
          RightTray.InsertToTray(0, SDKModeBt, false);

          // Add and solve
          var addSolveBt = new PushButton(false);
          addSolveBt.CompactBinding.BindDataContext<GH1EditorVM>(m => m.Options.GeneralOptionsAspect.CompactDashboard, DualBindingMode.OneWay);
          addSolveBt.CommandBinding.Bind<Dash>(this, m => m.AddSolveCommand, DualBindingMode.OneWay);
          addSolveBt.ThemeBinding.Bind<Dash>(this, t => t.Theme, DualBindingMode.OneWay);
          RightTray.InsertToTray(0, addSolveBt, false);

          // Add and  preview
          var addPreviewBt = new PushButton(false);
          addPreviewBt.CompactBinding.BindDataContext<GH1EditorVM>(m => m.Options.GeneralOptionsAspect.CompactDashboard, DualBindingMode.OneWay);
          addPreviewBt.CommandBinding.Bind<Dash>(this, m => m.AddPreviewCommand, DualBindingMode.OneWay);
          addPreviewBt.ThemeBinding.Bind<Dash>(this, t => t.Theme, DualBindingMode.OneWay);
          // Each button is inserted at index 0 of the right tray, so the last one inserted sits
          // first; the order on screen is add preview, add solve, SDK mode, then the separator
          // added at the start.
          RightTray.InsertToTray(0, addPreviewBt, false);
        }
      }
    }


    #endregion
    #region Editor

    /// <summary>
    /// THE Editor for Grasshopper
    /// </summary>
    protected class ScriptEditor : ScriptEditor<BaseScriptComponent<TScriptParam, TLibraryParam>>
    {
      /// <summary>
      /// Constructor
      /// </summary>
      public ScriptEditor(BaseScriptComponent<TScriptParam, TLibraryParam> owner) :
        base(s_runGroupId, owner)
      { }

      /// <inheritdoc />
      protected override ScriptEditorVM CreateScriptEditorVM(ThemeRegistry themes, Rhino.Runtime.Code.Editor.Models.LaunchConfigs configs)
      {
        return new GH1EditorVM(m_scriptObj, themes, configs);
      }

      /// <inheritdoc />
      protected override ScriptEditorForm CreateScriptEditorForm(Window owner, Size? startSize, Point? startLocation)
      {
        return new GH1Editor(owner, startSize, startLocation);
      }

      /// <inheritdoc />
      protected override Rhino.Runtime.Code.Execution.Debugging.IDebugControls GetDebugControls()
      {
        return PriviZaPlatform.Instance.CreateDebugControls();
      }
    }


    #endregion

    #region Context

    /// <summary>
    /// The context
    /// </summary>
    protected partial class ScriptContext : ScriptContext<Grasshopper1Script>
    {
      protected readonly BaseScriptComponent<TScriptParam, TLibraryParam> m_owner;

      public readonly ProxyDocument ProxyDocument;

      public static BuildKind SolutionKind { get; set; }

      public static bool IsDebugStopped { get; private set; }

      public bool EnforceParamsOnCreate { get; set; } = true;

      /// <summary>
      /// Constructor
      /// </summary>
      public ScriptContext(BaseScriptComponent<TScriptParam, TLibraryParam> owner) : 
        base(owner, new ScriptEditor(owner)) 
      {
        m_owner = owner;

        ProxyDocument = new ProxyDocument(owner);
      }

      #region methods

      /// <summary>
      /// Try prepare a script from the language
      /// </summary>
      public bool TryPrepareScript(ILanguage language)
      {
        // When the script comes from an input parameter, the component manages no script of its
        // own, so nothing is prepared and false tells the caller so.
        if (m_owner.UsingScriptInputParam)
          return false;

        // If it has a script, make sure the language matches. If not re-build
        if (HasScript)
        {
          // An existing script is kept only when its language matches; otherwise it is rebuilt for
          // the requested language.
          if (!Script.LanguageSpec.Matches(language.Id))
            ReBuildScript(language);
        }
        // else build new one
        else
          ReBuildScript(language);

        return true;
      }

      public void OpenScript()
      {
        // If we disable inputs no scripts can be managed from the component
        if (m_owner.UsingScriptInputParam)
          return;

        // Capture cultures
        var defaultCulture = PriviZaPlatform.GetDefaultCulture();
        var currentCulture = PriviZaPlatform.GetCurrentCulture();

        // No script or it has an editor already - Edit the script
        if (HasScript)
        {
          // With an editor already open the script is only shown again, skipping the language
          // check and code preparation below.
          if (ScriptEditor.HasEditor)
          {
            BeginEdit(Instances.EtoDocumentEditor, currentCulture, defaultCulture);
            return ;
          }

          // If the language cannot be located from the spec, we have a problem.
          // This means if somehow there is a problem with the register, the user
          // cannot use this in rhino context - they can only use it in grasshopper if the plugin for the language
          // exists.
          if (RhinoCode.Languages.QueryLatest(Script.LanguageSpec) == null)
          {
            m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to determine language for script");
            return;
          }
        }
        else
          ReBuildScriptFromDefault();

        // Script should be built now - try make sure the code is built (if the component is not solving - which would have done it)
        if (m_owner.Locked || !GH_Document.EnableSolutions)
        {
          if (!TryPrepareCode(out var code, out var diagnosis))
            m_scriptObj.AddError(diagnosis);
        }

        BeginEdit(Instances.EtoDocumentEditor, currentCulture, defaultCulture);
      }

      public virtual void InitLanguages(GH_Document document)
        => base.InitLanguages(CreateProgressReporter(document));

      public virtual void InitLanguages(GH_Document document, LanguageSpec languageSpec)
      {
        var messenger = CreateProgressReporter(document);
        // Languages are only initialized when some registered language is still waiting to load.
        var awaiting = RhinoCode.Languages.QueryRegistered().QueryAwaiting();
        if(awaiting.Any())
          InitLanguages(messenger, languageSpec);

        // If it is still not loaded, and HAS a spec the language does not exist
        if (RhinoCode.Languages.QueryLatest(languageSpec) == null)
          m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Language {languageSpec} is not registered");
      }

      public virtual void SetLanguageSpec(LanguageSpec languageSpec)
      {
        // Without a script there is nothing to carry the spec, so the call has no effect.
        if (HasScript)
          Script.LanguageSpec = languageSpec;
      }

      public virtual void SetScript(ILanguage language)
      {
        // Make sure the current editor is ended
        EndEdit();

        var script = new Grasshopper1Script(language.Id) { Title = m_owner.NickName };
        var text = string.Empty;

        // Families other than python, csharp and visualbasic get an empty text.
        switch (language.Id.Taxon.Family)
        {
          case "python":
            // Python 2 specs get the Python 2 template; every other python spec gets the Python 3
            // one.
            if (LanguageSpec.Python2.Matches(language.Id))
              text = Grasshopper1Script.PY2Script.Text;
            else
              text = Grasshopper1Script.PY3Script.Text;
            break;
          case "csharp":
            text = Grasshopper1Script.CSScriptInstance.Text;
            break;
          case "visualbasic":
            text = Grasshopper1Script.VBScriptInstance.Text;
            break;
        }

        script.Text = text;
        SetScript(script);
      }

      public virtual void SetScript(Grasshopper1Script script)
      {
        // Make sure the current editor is ended
        EndEdit();

        // Update params in component by marshing
        m_owner.m_marshInputs  = script.MarshInputs;
        m_owner.m_marshOutputs = script.MarshOutputs;
        m_owner.m_marshGuids   = script.MarshGuids;

        // Update parameter types (if any change)
        m_owner.UpdateParamConverters(script.LanguageSpec);

        // Dispose previous script if has any
        Script?.Dispose();

        // Change script
        Script = script;
      }

      public override bool BeginEdit(Window window, CultureInfo culture, CultureInfo defaultCulture)
      {
        if (base.BeginEdit(window, culture, defaultCulture))
        {
          // Listen to location changes in Document
#if WINFORMS // the editor's window is a Windows Forms form: only in the build on the older SDK's Windows Forms build
          Instances.DocumentEditor.LocationChanged += Document_LocationChanged;
#endif

          return true;
        }

        return false;
      }

      public override bool EndEdit()
      {
        // If there is a script and a an editor, stop listening to document location changes
        if (ScriptEditor.HasEditor)
        {
#if WINFORMS
          Instances.DocumentEditor.LocationChanged -= Document_LocationChanged;
#endif
          
          if(Script is not null)
            Script.ExpireCache();
        }

        return base.EndEdit();
      }


      #endregion
      #region events

      public override void EndSolution()
      {
        base.EndSolution();

        // Both static flags are reset after every solution, so a build kind or debug stop set
        // during one solution does not leak into the next.
        SolutionKind = default;

        IsDebugStopped = false;
      }

      #endregion


    }
    #endregion
  }
}
