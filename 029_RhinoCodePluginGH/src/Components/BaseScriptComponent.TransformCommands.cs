/*
 * Provides Grasshopper editor commands that rewrite a script's text into instance-based forms
 * through a text transformer, with undo and redo support. ScriptTransformCommand holds the shared
 * path. Redo finds the code by id and gets its action stack. It builds a transformer from the
 * language, the command's solve and preview flags and the owner's MarshInputs setting, then
 * applies it inside a recorded text change. Undo puts back the saved text in the same way. The
 * three subclasses pick their constructor flags and limit when they can run, based on the script's
 * instance info.
 */
using System.Threading;
using System.Threading.Tasks;
using System;

using Eto.Forms;

using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Parameters.Hints;

using Rhino;
using Rhino.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

using RhinoCodeEditor.Aspects;

using RhinoCodePlatform.PriviZa.Languages.GH1;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;

using RhinoCodePluginGH.Parameters;

namespace RhinoCodePluginGH.Components;

public abstract partial class BaseScriptComponent<TScriptParam, TLibraryParam>
  : GH_Component,
    IScriptObject,
    IScriptComponent,
    IScriptAttribute,
    IScriptCommand,
    IGH_VariableParameterComponent
  where TScriptParam : BaseScriptParam, new()
  where TLibraryParam : BaseScriptLibraryParam, new()
{
  #region GH1 Editor VM
  
  protected partial class GH1EditorVM : ScriptEditorVM
  {
    #region Members
    
    protected ScriptContext m_context;

    #endregion
  }

  #endregion

  #region Script Commands - Special

  /// <summary>
  /// Base Class for Transforms that Redo or Undo changes to Code Text
  /// </summary>
  protected abstract partial class ScriptTransformCommand : EditorTextCommand<ScriptEditorVM>
  {
    #region Base Implementation

    /// <summary>
    /// Restores the text that was saved for this action by setting it on the code with the given
    /// id. The change is wrapped in the stack's WithTextChange so it is recorded against that code.
    /// If either the code or its stack cannot be found, nothing changes.
    /// </summary>
    protected Task Undo(
      Guid id, string text,
      CancellationToken c
    )
    {
      try
      {
        if (m_editor.Codes.TryFind(id, out Code code) &&
            m_editor.Actions.TryGetStack(code.Id, out var stack))
        {
          m_editor.Options.GetEditorOptions(code.Language.Id);

          // Set the text with the updated version
          stack.WithTextChange(() => code.Text.Set(text));
        }
      }
      catch (Exception x)
      {
        // Exceptions are not rethrown. The full exception is logged, and the editor shows only the
        // command-specific text from GetErrorMessage.
        RhinoCode.Logger.Error($"Error undoing action | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }
    
    /// <summary>
    /// Redo does not replay stored output. It runs the transformer again on the current text, so
    /// the result depends on the editor options and the owner's MarshInputs at redo time. If no
    /// transformer is available for the language and flags, nothing changes.
    /// </summary>
    protected async Task Redo(
      Guid id,
      CancellationToken c
    )
    {
      try
      {
        if (m_editor.Codes.TryFind(id, out Code code) &&
            m_editor.Actions.TryGetStack(code.Id, out var stack) &&
            TryGetTransformer(code, out var transformer))
        {
          await stack.WithTextChange(() =>
          {
            return TransformText(code, transformer);
          });
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error redoing action | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    /// <summary>
    /// Indentation follows the editor's whitespace setting for this code's language. Returns false
    /// when Grasshopper1Script offers no instance transformer for this language and flag
    /// combination.
    /// </summary>
    protected bool TryGetTransformer(
      Code code,
      out ITextTransformer transformer
    )
    {
      var options = m_editor.Options.GetEditorOptions(code.Language.Id);
      
      return Grasshopper1Script.TryGetScriptInstanceTransformer(
        languageSpec:  code.Language.Id,
        addSolve:      m_addSolve,
        addPreview:    m_addPreview,
        marshInputs:   m_owner.MarshInputs,
        formatOptions: new FormatOptions()
        {
          IndentWithSpaces = options.WhiteSpaceIndent
        },
        out transformer
      );
    }

    /// <summary>
    /// Transform runs synchronously. A completed task is returned so it fits the task-returning
    /// callback that Redo passes to WithTextChange.
    /// </summary>
    protected Task TransformText(Code code, ITextTransformer transformer)
    {
      code.Text.Transform(transformer);
      return Task.CompletedTask;
    }
    
    #endregion
    
    #region Action
  
    /// <summary>
    /// History entry that holds the code id and the text from before the change. Undo writes that
    /// text back, while Redo runs the owning command's transform again.
    /// </summary>
    protected class Action : CodeTextAction<ScriptTransformCommand>
    {
      public Action(string                 title,
                    ScriptTransformCommand command,
                    Guid                   id,
                    string                 undoText)
        : base(title, command, id, undoText, string.Empty) { }
      
      public override Task Undo(CancellationToken token) => m_command.Undo(Id, UndoText, token);
      public override Task Redo(CancellationToken token) => m_command.Redo(Id, token);
    }
  
    #endregion
  }

  /// <summary>
  /// Change a code to use the GH_MarshalInstance SDK mode
  /// </summary>
  protected class ToSDKModeCommand : ScriptTransformCommand
  {
    public ToSDKModeCommand(BaseScriptComponent<TScriptParam, TLibraryParam> owner)
      : base("gh1Editor.toSDKMode", owner, false, false, "Convert To GH_ScriptInstance")
    {
      Title       = "Convert To GH_ScriptInstance (GH_Component SDK Mode)";
      Description = "Convert script to an implementation of GH_ScriptInstance " +
                    "that behaves like a grasshopper component";
    }

    /// <summary>
    /// Input marshalling is turned off on both the owner and the script before the base Execute
    /// runs, so the conversion happens with marshalling disabled. For any other script type this
    /// does nothing.
    /// </summary>
    public override Task Execute(CancellationToken token)
    {
      if (m_owner.Context.Script is Grasshopper1Script script)
      {
        m_owner.m_marshInputs = false;
        script.MarshInputs = false;
        return base.Execute(token);
      }
      
      return Task.CompletedTask;
    }

    /// <summary>
    /// The &amp;= keeps the base class's decision and can only narrow it. The command is disabled
    /// once the script already has an instance, or when it is not a Grasshopper1Script.
    /// </summary>
    protected override void OnModelChanged()
    {
      base.OnModelChanged();

      if (m_owner.Context.Script is Grasshopper1Script script)
      {
        CanExecute &= !script.GetInstanceInfo().HasInstance;
      }
      else
      {
        CanExecute = false;
      }
    }

    /// <summary>
    /// This text becomes the user-facing error message that Undo and Redo push when the transform
    /// fails.
    /// </summary>
    protected override string GetErrorMessage()
    {
      return $"Error Converting Script to SDK Mode";
    }
  }
  
  /// <summary>
  /// Transform GH_MarshalInstance into GH_ScriptInstance with SolveOverrides
  /// </summary>
  protected class AddSolveCommand : ScriptTransformCommand
  {
    public AddSolveCommand(BaseScriptComponent<TScriptParam, TLibraryParam> owner)
      : base("gh1Editor.addSolveMethods", owner, true, false, "Add SolveInstance Overrides")
    {
      Title       = "Add SolveInstance Overrides";
      Description = "Click to insert before/after override methods";
    }
    
    /// <summary>
    /// Enabled only for a script that already has an instance but no solve overrides. For example,
    /// HasInstance true with HasSolveOverrides false leaves the base decision in place, while a
    /// script with no instance is always disabled.
    /// </summary>
    protected override void OnModelChanged()
    {
      base.OnModelChanged();

      if (m_owner.Context.Script is Grasshopper1Script script)
      {
        var instInfo = script.GetInstanceInfo();
        var hasInst  = instInfo.HasInstance;
        CanExecute  &= hasInst && !instInfo.HasSolveOverrides;
      }
      else
      {
        CanExecute = false;
      }
    }

    protected override string GetErrorMessage()
    {
      return $"Error Adding SolveInstance Overrides";
    }
  }
  
  /// <summary>
  /// Transform GH_MarshalInstance/GH_ScriptInstance into GH_ScriptInstance with SolveOverrides and PreviewOverrides
  /// </summary>
  protected class AddPreviewCommand : ScriptTransformCommand
  {
    public AddPreviewCommand(BaseScriptComponent<TScriptParam, TLibraryParam> owner)
      : base("gh1Editor.addPreviewMethods", owner, false, true, "Add Preview Overrides")
    {
      Title       = "Add Preview Overrides";
      Description = "Click to insert preview override methods";
    }
    
    /// <summary>
    /// Same rule as for the solve command, but checked against preview overrides. Running this on a
    /// script that already has preview overrides is blocked.
    /// </summary>
    protected override void OnModelChanged()
    {
      base.OnModelChanged();
      
      if (m_owner.Context.Script is Grasshopper1Script script)
      {
        var instInfo = script.GetInstanceInfo();
        var hasInst  = instInfo.HasInstance;
        CanExecute  &= hasInst && !instInfo.HasPreviewOverrides;
      }
      else
      {
        CanExecute = false;
      }
    }
    
    protected override string GetErrorMessage()
    {
      return $"Error Adding Preview Overrides";
    }
  }
  
  #endregion
}
