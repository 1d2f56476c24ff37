/*
 * Runs the base toggle between editor and preview, then relabels the command so that it offers the
 * opposite mode. It starts out offering the preview, and each Switch call swaps its id, title and
 * description to match the new mode.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eto;
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using MarkdownLanguage = RhinoCodeEditor.Languages.MarkdownLanguage;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command that toggles a markdown or html file preview mode.
/// </summary>
[CommandIdentity("editor.showMarkdownPreview", CommandExposure.Public)]
public class CodeTogglePreviewCommand<TEditor> : CodesTogglePreviewCommand<TEditor>
    where TEditor : IMainEditor
{
    #region Fields

    /// <summary>
    /// Static, so these localized labels are built once per closed generic type and shared by every
    /// instance.
    /// </summary>
    protected static readonly string s_prevTitle = "Show Preview".Localize(humanize: true, "code_preview_title");
    protected static readonly string s_prevDesc = "Show preview".Localize(humanize: true, "code_preview_desc");
    protected static readonly string s_editTitle = "Show Editor".Localize(humanize: true, "code_preview_mode_title");
    protected static readonly string s_editDesc = "Show editor".Localize(humanize: true, "code_preview_mode_desc");

    #endregion

    #region Construction

    /// <inheritdoc />
    public CodeTogglePreviewCommand()
    {
      base.Title = s_prevTitle;
      base.Description = s_prevDesc;
    }
    #endregion

    #region Methods

    /// <inheritdoc />
    public override async Task Switch(bool mode, CancellationToken token)
    {
      // The base switch is awaited first, so if it throws, the id and labels keep their previous
      // values.
      await base.Switch(mode, token);
      // For example, with mode true the id becomes "editor.showEditorMode" and the title becomes
      // "Show Editor", offering the way back to the editor.
      Id = mode ? "editor.showEditorMode" : "editor.showPreviewMode";
      Title = mode ? s_editTitle : s_prevTitle;
      Description = mode ? s_editDesc : s_prevDesc;
    }

    protected override string GetErrorMessage()
    {
      return "Error Switching To Preview Mode".Localize(humanize: true, "error_switching_to_preview_mode");
    }

    #endregion
  }
