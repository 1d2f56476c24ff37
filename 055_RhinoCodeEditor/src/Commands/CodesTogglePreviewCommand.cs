/*
 * Switches the markdown view between preview and editor and updates the command's Id, Title and
 * Description to offer the opposite view. The four label strings are localized once per type in
 * static fields and reused on every switch. Construction starts with the preview labels.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.showMarkdownPreview")]
public class CodesTogglePreviewCommand : Rhino.Runtime.Code.Editor.Commands.CodesTogglePreviewCommand<IEditor>
{
    protected static readonly string s_prevTitle = Localization.LocalizeString("Show Preview", 634);
    protected static readonly string s_prevDesc = Localization.LocalizeString("Show preview", 635);
    protected static readonly string s_editTitle = Localization.LocalizeString("Show Editor", 636);
    protected static readonly string s_editDesc = Localization.LocalizeString("Show editor", 638);


    public CodesTogglePreviewCommand()
    {
        Title = s_prevTitle;
        Description = s_prevDesc;
    }

    /// <summary>
    /// Mode true means the preview is now shown, so the labels offer "Show Editor"; false restores
    /// the "Show Preview" labels.
    /// </summary>
    public override async Task Switch(bool mode)
    {
        // The labels change only after the base switch completes. If it throws, the exception
        // propagates and Id, Title and Description keep their previous values.
        await base.Switch(mode);
        Id = mode ? "editor.showEditorMode" : "editor.showPreviewMode";
        Title = mode ? s_editTitle : s_prevTitle;
        Description = mode ? s_editDesc : s_prevDesc;
    }

    protected override string GetErrorMessage()
    {
        return Localization.LocalizeString("Error Switching To Preview Mode", 640);
    }
}
