/*
 * Provides the script editor's options dialog and its run and debug commands. The options command
 * shows a modal dialog for the current code's language, whose box binds four toggles to aspects of
 * the editor's options model and passes its card, tip-dot and theme settings on to them. The exec
 * commands recompute CanExecute whenever the running state, debug ability or preview state
 * changes, and hand execution to the editor with their build kind. The combined command wraps a
 * run, a debug, an alternate and a continue command.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Commands.Mini;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.GH.Context
{
  public class GHOptionsCommand : OpenMiniOptionsCommand<ScriptEditorVM>
  {
    /// <summary>
    /// Does nothing when the editor has no current code. Any exception from building or showing the
    /// dialog is logged and pushed as an error message rather than thrown, and the returned task is
    /// always already completed.
    /// </summary>
    public override Task Execute(Window parent, CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code code))
        {
          // The dialog is disposed when this block ends, which is after ShowModal returns.
          using var dialog = new SEO(parent, code.Language.Id)
          {
            DataContext = m_editor.Options
          };

          // Keeps the dialog's theme following the registry's current theme while it is open.
          dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);
          dialog.ShowModal();
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening gh options | {ex}");
        m_editor.Messages.Push(new(m_msgId, GetErrorMessage(), Rhino.Runtime.Code.Editor.Models.MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Each toggle mirrors the box's card, tip-dot and theme values, so changing them on the box
    /// restyles all four. The layout places the toggles above a spacer and the dashboard and
    /// compact toggles, which this class uses but does not declare.
    /// </summary>
    protected class GHO : MiniOptionsBox<GHGeneralOptionsVM>
    {
      protected readonly Toggle3 m_closeOnSave;
      protected readonly Toggle3 m_recomputeOnSave;
      protected readonly Toggle3 m_saveScriptandDef;
      protected readonly Toggle3 m_openConsoleOnEdit;

      public GHO()
      {
        m_closeOnSave = new();
        m_closeOnSave.CardBinding.Bind(this, c => c.Card);
        m_closeOnSave.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
        m_closeOnSave.ThemeBinding.Bind(this, c => c.Theme);

        m_recomputeOnSave = new();
        m_recomputeOnSave.CardBinding.Bind(this, c => c.Card);
        m_recomputeOnSave.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
        m_recomputeOnSave.ThemeBinding.Bind(this, c => c.Theme);

        m_saveScriptandDef = new();
        m_saveScriptandDef.CardBinding.Bind(this, c => c.Card);
        m_saveScriptandDef.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
        m_saveScriptandDef.ThemeBinding.Bind(this, c => c.Theme);

        m_openConsoleOnEdit = new();
        m_openConsoleOnEdit.CardBinding.Bind(this, c => c.Card);
        m_openConsoleOnEdit.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
        m_openConsoleOnEdit.ThemeBinding.Bind(this, c => c.Theme);

        Content = new TableLayout()
        {
          Style = "dialogs.tableContent",

          Rows = {
            m_closeOnSave,
            m_recomputeOnSave,
            m_saveScriptandDef,
            m_openConsoleOnEdit,
            SpacerPanel.NewV(),
            m_showDashboard,
            m_compactDashboard,
            m_compactTabs,
            m_compactBrowser,
            m_compactConsole
          }
        };
      }

      /// <summary>
      /// When the new context is not a GHGeneralOptionsVM, including null, all four toggles are
      /// detached so they stop showing or editing the previous model.
      /// </summary>
      protected override void OnDataContextChanged(EventArgs e)
      {
        base.OnDataContextChanged(e);

        if (DataContext is GHGeneralOptionsVM vm)
        {
          m_closeOnSave.DataContext = vm.CloseEditorOnSaveAspect;
          m_recomputeOnSave.DataContext = vm.ReComputeOnSaveAspect;
          m_saveScriptandDef.DataContext = vm.SaveScriptAndDefinitionAspect;
          m_openConsoleOnEdit.DataContext = vm.OpenConsoleOnEditAspect;
        }
        else
        {
          m_closeOnSave.DataContext = null;
          m_recomputeOnSave.DataContext = null;
          m_saveScriptandDef.DataContext = null;
          m_openConsoleOnEdit.DataContext = null;
        }
      }
    }

    protected class SEO : MiniOptionsDialog
    {
      public SEO(Window owner, Rhino.Runtime.Code.Languages.LanguageSpec spec)
        : base(owner, spec)
      { }

      /// <summary>
      /// Builds the box for the base dialog and binds it so that it follows the dialog's card,
      /// tip-dot and theme values.
      /// </summary>
      protected override EditorGroupBox CreateMiniOptionsBox()
      {
        var optionsBox = new GHO();
        optionsBox.CardBinding.Bind(this, c => c.Card);
        optionsBox.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
        optionsBox.ThemeBinding.Bind(this, c => c.Theme);
        return optionsBox;
      }
    }
  }

  public class GHExecCommand : EditorCommand<ScriptEditorVM>
  {
    protected readonly BuildKind m_kind;

    public GHExecCommand(BuildKind runKind, string id, string title, string description)
    {
      m_kind = runKind;
      Id = id;
      Title = title;
      Description = description;
    }

    /// <summary>
    /// Each listed property change reruns OnModelChanged, so CanExecute follows the running, debug
    /// and preview state.
    /// </summary>
    public override void Bind(ScriptEditorVM editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.IsRunning));
      Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.CanDebug));
      Bind(OnModelChanged, editor.Preview, nameof(editor.Preview.IsViewing));
    }

    /// <summary>
    /// Failures from execution are logged together with the build kind and shown as an error
    /// message. They are not rethrown.
    /// </summary>
    public override async Task Execute(CancellationToken token)
    {
      try
      {
        await m_editor.ExecuteCode(m_kind);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error running gh script ({m_kind}) | {ex}");
        m_editor.Messages.Push(new(m_msgId, GetErrorMessage(), Rhino.Runtime.Code.Editor.Models.MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // TryGetCurrent is evaluated only when nothing is running and no preview is open. For
      // example, code with CanRun true and CanDebug false leaves a Debug command disabled while a
      // Run command is enabled.
      if (m_editor.Codes.IsRunning || m_editor.Preview.IsViewing || !m_editor.Codes.TryGetCurrent(out Code code))
      {
        CanExecute = false;
      }
      else
      {
        CanExecute = m_kind switch
        {
          BuildKind.Debug => code.CanRun && code.CanDebug,
          _ => code.CanRun,
        };
      }
    }

    protected override string GetErrorMessage() => "Error Running Script";
  }

  public class GHRunCommand : GHExecCommand
  {
    public Keys Shortcut { get; } = Eto.Forms.Keys.F5;

    public GHRunCommand() : base(BuildKind.Run, "editor.runCode", "Run", "Run script")
    { Keys = new ShortKeys(Shortcut); }
  }

  public class GHDebugCommand : GHExecCommand
  {
    public Keys Shortcut { get; } = Eto.Forms.Keys.Shift | Eto.Forms.Keys.F5;

    public GHDebugCommand() : base(BuildKind.Debug, "editor.debugCode", "Debug", "Debug script")
    { Keys = new ShortKeys(Shortcut); }
  }

  public class GHRunDebugContinueCommand : CodeRunDebugContinueCommand<ScriptEditorVM>
  {
    /// <summary>
    /// The run and debug parts reuse the ids of GHRunCommand and GHDebugCommand but are plain
    /// GHExecCommand instances, so they carry no shortcut keys.
    /// </summary>
    public GHRunDebugContinueCommand()
      : base(new GHExecCommand(BuildKind.Run, "editor.runCode", "Run", "Run script"),
             new GHExecCommand(BuildKind.Debug, "editor.debugCode", "Debug", "Debug script"),
             new GHExecAltCommand(), new CodeDebugContinueCommand<ScriptEditorVM>())
    { }
  }
}
