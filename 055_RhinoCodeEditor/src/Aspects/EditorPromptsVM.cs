/*
 * Shows Eto dialogs owned by a window and returns the user's answer as a task: message-box
 * questions, command pickers, value getters, item selectors and a screen-capture save. The
 * environ, storage site, platform, server and script selections share one pattern: push an error
 * message when the list is empty, return the single item without asking, otherwise build
 * icon-labelled items and go through PromptPickAsync. The general command search prompt is built
 * once on first use, reused afterwards and released in Dispose. Most prompts follow this object's
 * Theme, while the text-position and value getters follow the theme registry's current theme.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Aspects;

public class EditorPromptsVM: PromptsAspect<Window>, IEditorPrompts
{
    /// <summary>
    /// Cached command search view model and dialog, created together on the first parameterless
    /// SelectCommandAsync call and disposed in Dispose.
    /// </summary>
    protected CommandsPromptOfListAspect m_promptVm;
    protected CommandSelector            m_prompt;

    /// <summary>
    /// Every error message pushed to Messages carries this one id, while m_promptId tags the header
    /// shown inside item pickers.
    /// </summary>
    protected readonly Guid m_errId = Guid.NewGuid();
    protected readonly Guid m_promptId = Guid.NewGuid();

    protected string m_noEnvironsErrorMessage = Localization.LocalizeString("There are no environs", 24);
    protected string m_noStoragesErrorMessage = Localization.LocalizeString("There are no registered storages", 25);
    protected string m_noPlatformsErrorMessage = Localization.LocalizeString("There are no registered platforms", 26);
    protected string m_noServersErrorMessage = Localization.LocalizeString("There are no registered servers", 27);
    protected string m_screepCapErrorMessage = Localization.LocalizeString("Error saving screen capture", 28);

    protected Window m_window;
    /// <summary>
    /// Raises the change notification only when a different window reference is assigned.
    /// </summary>
    public Window Window { get => m_window; set { if (m_window == value) return; m_window = value; OnPropertyChanged(); } }

    public EditorPromptsVM(LaunchConfigs configs) : base(configs) { }

    protected RhinoCodeEditor.UI.Theme m_theme;
    /// <summary>
    /// Always raises the change notification, but calls OnThemeChanged only for a non-null theme.
    /// </summary>
    public RhinoCodeEditor.UI.Theme Theme { get => m_theme; set {
            m_theme = value;
            OnPropertyChanged();
            if (m_theme != null)
                OnThemeChanged();
        }}

    /// <summary>
    /// Only Window is set on the new instance; the configs are passed through to it.
    /// </summary>
    public override IPromptsAspect WithView(Window owner) 
        => new EditorPromptsVM(m_configs) { Window = owner };

    public override Task<QuestionResponse> PromptQuestionAsync(string message, string caption, bool defaultYes, bool showCancel)
    {
        var buttons = showCancel ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
        var button = defaultYes ? MessageBoxDefaultButton.Yes : MessageBoxDefaultButton.No;
        // Yes and No map directly; any other result, such as Cancel or closing the box, becomes
        // Cancel. The box is modal, so the answer is wrapped in an already completed task.
        var response = MessageBox.Show(m_window, message, caption, buttons, MessageBoxType.Question, button) switch {
            DialogResult.Yes => QuestionResponse.Yes,
            DialogResult.No => QuestionResponse.No,
            _ => QuestionResponse.Cancel
        };
        return Task.FromResult(response);
    }

    public override async Task<ICommand> SelectCommandAsync()
    {
        if (m_prompt == null)
        {
            m_promptVm = new(Localization.LocalizeString("Search commands by name", 133));
            // Keeps the prompt's items in step with this object's Commands property whenever it
            // changes.
            m_promptVm.Bind<IEditorCommands>(c => m_promptVm.Items = c, this, nameof(Commands));

            m_prompt = new(m_window, m_promptVm, true) {
                KeysAspect = new KeysVM()
            };
            m_prompt.ThemeBinding.Bind(this, m => m.Theme);
        }
        // Clears the previous selection and search text so a reused prompt does not return a stale
        // command; -1 means nothing is current.
        m_promptVm.CurrentIndex = -1;
        m_promptVm.SearchTerm = string.Empty;
        await m_prompt.ShowAsync();
        // No current command after the dialog closes gives null.
        if (m_promptVm.TryGetCurrent(out var command))
            return command;
        return null;
    }



    public override async Task<ICommand> SelectCommandAsync(ICommandsPromptAspect cmdsAspect)
    {
        // The pattern order matters: an aspect that matches both site interfaces gets the grouped
        // selector, because that case is tested first.
        CommandSelector prompt = cmdsAspect switch {
            ISitePromptGroupsAspect siteAspect => new SiteGroupsCommandSelector(m_window, siteAspect) { KeysAspect = new KeysVM() },
            ISitePromptAspect siteAspect       => new SiteCommandSelector(m_window, siteAspect) { KeysAspect = new KeysVM() },
            _                                  => new CommandSelector(m_window, cmdsAspect) { KeysAspect = new KeysVM() },
        };
        prompt.ThemeBinding.Bind(this, m => m.Theme);
        
        // Unlike the cached search prompt, this selector is disposed after each use.
        using (prompt)
        {
            await prompt.ShowAsync();
            if (cmdsAspect.TryGetCurrent(out var command))
                return command;
        }
        return null;
    }

    public override async Task<TextPosition> GetTextPosition()
    {
        using (var getter = new RhinoCodeEditor.Components.TextPositionGetter())
        {
            var prompt = new ValueGetter<TextPosition>(m_window, getter);
            // Binds to the registry's current theme instead of this object's Theme.
            prompt.ThemeBinding.Bind(RhinoCodeEditor.UI.ThemeRegistry.Service, s => s.CurrentTheme);
            await prompt.ShowAsync();
            if (getter.TryGetValue(out var pos))
                return pos;
            // With no captured value, TextPosition.None is returned.
            return TextPosition.None;
        }
    }

    public override async Task<V> Get<V>(IGetterAspect<V> getter)
    {
        var prompt = new ValueGetter<V>(m_window, getter);
        prompt.ThemeBinding.Bind(RhinoCodeEditor.UI.ThemeRegistry.Service, s => s.CurrentTheme);
        await prompt.ShowAsync();
        if (getter.TryGetValue(out var value))
            return value;
        // With no captured value, the default of V is returned, which is null for reference types.
        return default;
    }

    public override async Task<IEnviron> SelectEnviron(IEnumerable<IEnviron> environs, string prompt)
    {
        // Count walks the sequence, and First or Select walk it again, so a lazy sequence is
        // enumerated more than once.
        var count = environs.Count();
        if (count == 0) 
        { 
            Messages.Push(new Message(m_errId, m_noEnvironsErrorMessage, MessageKind.Error)); 
            return null; 
        }
        // A single candidate is returned directly, with no dialog shown.
        if (count == 1) return environs.First();
        Theme.TryGetIcon(Icons.Environ, out var icon);
        // Every item shares one environ icon and is labelled with the environ's Id.
        IEnumerable<Item<IEnviron>> items = environs.Select(e => new Item<IEnviron>(icon, e.Id, e));
        return await PromptPickAsync(prompt, items);
    }

    public override async Task<IStorageSite> SelectStorageSite(IEnumerable<IStorageSite> sites, string prompt)
    {
        // A storage site fixed in the launch configs is returned without looking at the given
        // sites, even when that list is empty.
        if (m_configs.StorageSite == null)
        {
            var count = sites.Count();
            if (count == 0) 
            { 
                Messages.Push(new Message(m_errId, m_noStoragesErrorMessage, MessageKind.Error)); 
                return null; 
            }
            if (count == 1) return sites.First();
            Theme.TryGetIcon(Icons.StorageSite, out var icon);
            IEnumerable<Item<IStorageSite>> items = sites.Select(ss => new Item<IStorageSite>(icon, ss.Id.Name, ss));
            return await PromptPickAsync(prompt, items);
        }
        else
        {
            return m_configs.StorageSite;
        }
    }

    public override async Task<IPlatform> SelectPlatform(IEnumerable<IPlatform> platforms, string prompt)
    {
        var count = platforms.Count();
        if (count == 0) 
        { 
            Messages.Push(new Message(m_errId, m_noPlatformsErrorMessage, MessageKind.Error)); 
            return null; 
        }
        if (count == 1) return platforms.First();
        Theme.TryGetIcon(Icons.Platform, out var icon);
        IEnumerable<Item<IPlatform>> items = platforms.Select(p => new Item<IPlatform>(icon, p.Id.Name, p));
        return await PromptPickAsync(prompt, items);
    }

    public override async Task<IProjectServer> SelectProjectServer(IEnumerable<IProjectServer> servers, string prompt)
    {
        var count = servers.Count();
        if (count == 0) { Messages.Push(new Message(m_errId, m_noServersErrorMessage, MessageKind.Error)); return null; }
        if (count == 1) return servers.First();
        Theme.TryGetIcon(Icons.ProjectServer, out var icon);
        IEnumerable<Item<IProjectServer>> items = servers.Select(p => new Item<IProjectServer>(icon, p.Id.Name, p));
        return await PromptPickAsync(prompt, items);
    }

    public override async Task<Rhino.Runtime.Code.ICode> SelectCode(IEnumerable<Rhino.Runtime.Code.ICode> codes, string prompt)
    {
        var count = codes.Count();
        if (count == 0)
        {
            var err = Localization.LocalizeString("There are no other scripts open.", 1427);
            Messages.Push(new Message(m_errId, err, MessageKind.Error));
            return null;
        }
        if (count == 1) return codes.First();
        var items = codes.Select(c => {
            // Unlike the other selections, the icon is looked up per script, using the code object
            // itself.
            Theme.TryGetIcon(c, out var icon);
            return new Item<Rhino.Runtime.Code.ICode>(icon, c.Title, c);
        });
        return await PromptPickAsync(prompt, items);
    }

    public override async Task<V> Select<V>(ISelectorAspect<V> selector)
    {
        using var prompt = new ValueSelector<V>(m_window, selector);
        prompt.ThemeBinding.Bind(this, m => m.Theme);
        await prompt.ShowAsync();
        // Returns selector.Current whatever way the dialog was closed.
        return selector.Current;
    }

    public Task<bool> StoreScreenCaptureAsync()
    {
        // The UTC time uses dots in the time part and a literal 'at', and tt adds the AM/PM
        // designator.
        var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd 'at' h.mm.ss tt");
        return StoreScreenCaptureAsync(ImageFormat.Png,
                                       new StorageExtensionFilter("PNG Image  (*.png)", "png"),
                                       $"Screenshot {timestamp}.png");
    }

    public async Task<bool> StoreScreenCaptureAsync(ImageFormat format, StorageExtensionFilter filter, string filename)
    {
        IStorageSite ss = default;
        Image capture;
        // The good flag chains the steps: a failed capture skips site selection, a null site skips
        // saving, and every path except a completed store reaches return false.
        var good = TryScreenCapture(out capture);
        if (good)
        {
            ss = await SelectStorageSite();
            good = ss != null;
        }
        if (good)
        {
            try
            {
                // The site context is opened with the window as owner and the storage-site theme,
                // and is disposed once the store attempt ends.
                using (var ctx = ss.Open(m_window, ThemeRegistry.Service.GetStorageSiteTheme()))
                {
                    var storage = ctx.Store(filter, Localization.LocalizeString("Save Screen Capture", 29), filename);
                    // A null storage skips writing and falls through to return false.
                    if (storage != null)
                    {
                        // The capture is copied into a Bitmap, encoded in the requested format
                        // into memory, and the bytes are handed to the storage.
                        using (var bmp = new Bitmap(capture))
                        using (var data = new MemoryStream())
                        {
                            bmp.Save(data, format);
                            storage.Store(new StorageData(data.ToArray()));
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the user sees only the localized
                // generic message.
                Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error saving screen capture | {ex}");
                Messages.Push(new Message(m_errId, m_screepCapErrorMessage, MessageKind.Error));
            }
        }
        return false;
    }

    public bool TryScreenCapture(out Image capture)
    {
        capture = null;
        try
        {
            // Captures the screen area covered by the window's bounds; any exception, including a
            // missing window, is reported as false.
            capture = m_window.Screen.GetImage((RectangleF)m_window.Bounds);
            return true;
        }
        catch
        {
            return false;
        }
    }

    protected override string GetDefaultSelectEnvironPrompt() 
        => Localization.LocalizeString("Select Environment", 214);
    protected override string GetDefaultSelectStorageSitePrompt() 
        => Localization.LocalizeString("Select Storage Site", 215);
    protected override string GetDefaultSelectPlatformPrompt() 
        => Localization.LocalizeString("Select Platform", 216);
    protected override string GetDefaultSelectProjectServerPrompt() 
        => Localization.LocalizeString("Select Project Type", 217);
    protected override string GetDefaultSelectCodePrompt() 
        => Localization.LocalizeString("Select Script", 1428);

    /// <summary>
    /// Hook for derived classes, called from the Theme setter only after a non-null theme is
    /// assigned.
    /// </summary>
    protected virtual void OnThemeChanged()
    {

    }

    protected async Task<V> PromptPickAsync<V>(string header, IEnumerable<Item<V>> items)
        where V : class
    {
        // Both picker and prompt are using declarations, so they are disposed when the method
        // ends, prompt first.
        using var picker = new ItemSelectorAspect<Item<V>, V>(items);
        // The header is shown as an information message inside the picker rather than as a title.
        picker.Messages.Push(new Message(m_promptId, header, MessageKind.Information));
        using var prompt = new ItemSelector<Item<V>, V>(m_window, picker);
        prompt.ThemeBinding.Bind(this, m => m.Theme);
        await prompt.ShowAsync();
        // Returns null when nothing was picked; the class constraint on V allows this.
        return picker.Current?.Value;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Releases the cached search prompt and clears the fields, so a later
            // SelectCommandAsync would build a new one.
            m_prompt?.Dispose();
            m_promptVm?.Dispose();
            m_promptVm = null;
            m_prompt = null;
            m_window = null;
        }

        // The base disposal runs for both the disposing and the finalizer path.
        base.Dispose(disposing);
    }
}
