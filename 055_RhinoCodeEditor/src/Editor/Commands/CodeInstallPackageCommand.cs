/*
 * Opens a modal dialog for adding a package to the current script. It also remembers, per script
 * id, the environment choice last selected in that dialog, so the choice comes back the next time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Models;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.addPackage", Keys.None, true, true)]
internal sealed class CodeInstallPackageCommand : WithCodeCommand
{
    /// <summary>
    /// State is also refreshed on environment changes, because Enabled depends on HasEnviron.
    /// </summary>
    public override StateScope StateScope { get; protected set; }
        = StateScope.CurrentStateChange
        | StateScope.ActiveCodeChange
        | StateScope.PreviewChanged
        | StateScope.CodeEnvironChange;

    /// <summary>
    /// Keyed by code id and kept for the life of this command instance. Nothing in this class
    /// removes entries.
    /// </summary>
    private readonly Dictionary<Guid, EnvironsChoice> _lastEnvs = [];

    public CodeInstallPackageCommand()
    {
        this.Title = Localization.LocalizeString("Install Package", 499);
        this.Description = Localization.LocalizeString("Install a third-party package for this script", 501);
    }

    public override Task ExecuteWith(RhinoCodeEditor.RCE rce)
    {
        var code = rce.GetModel().Codes.Current?.Code;
        if (code is not null)
        {
            using var vm = new PackageAddDialogVM(
                rce.LaunchOptions.EditorHost, code);

            // The first time the dialog opens for a script, the view model's own default
            // environment is kept.
            if (_lastEnvs.TryGetValue(code.Id, out EnvironsChoice choice))
                vm.SpecAspect.Environs.Current = choice;

            using var dialog = new EditorPackageAddDialog(rce, vm);
            dialog.ThemeBinding.Bind(UI.ThemeRegistry.Service, s => s.CurrentTheme);
            dialog.ShowModal();

            // This runs after ShowModal returns, however the dialog was closed, so the last
            // selection is stored even when nothing was installed.
            _lastEnvs[code.Id] = vm.SpecAspect.Environs.Current;
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);
        var code = rce.GetModel().Codes.Current?.Code;
        // Enabled can only be narrowed here: the base must allow it, and the script must be
        // runnable and have an environment.
        Enabled &= code is { CanRun: true, HasEnviron: true };
    }
}
