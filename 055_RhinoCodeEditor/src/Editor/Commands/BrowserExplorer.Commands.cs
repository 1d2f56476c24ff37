/*
 * Defines the script explorer commands for adding, opening, removing and renaming scripts, and for
 * changing the explorer's directory. Each command with argument types has one Execute overload per
 * type, and each overload wraps the parameterless Execute in a using-scoped ArgsProvider;
 * ExecuteWith then reads whichever explicit Arguments property is set. When no arguments are set,
 * it falls back to the explorer's selected path, code or library. UpdateState starts from the base
 * result and then requires an explorer, and usually a mutable, writable library. The small structs
 * at the end carry the library, path, code or language that callers pass in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Eto.Forms;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId(Name, Keys.None, true), UsedImplicitly]
internal sealed class ExplorerAddItemCommand : WithExplorerCommand
  , ICommandWithArgs<ExplorerCommandArgs>
  , ICommandWithArgs<ExplorerAddItemCommandArgs>
{
  const string Name = "editor.explorerAddItem";
  /// <summary>
  /// Created once per process, so every creation failure message pushed by this command carries the
  /// same id.
  /// </summary>
  static readonly Guid s_errId = Guid.NewGuid();

  ExplorerCommandArgs? ICommandWithArgs<ExplorerCommandArgs>.Arguments { get; set; }

  public void Execute(ExplorerCommandArgs args)
  {
    // The using declaration keeps the provider alive until this method returns, which spans the
    // whole synchronous part of Execute.
    using var _ = new ArgsProvider<ExplorerCommandArgs>(this, args);
    Execute();
  }

  ExplorerAddItemCommandArgs? ICommandWithArgs<ExplorerAddItemCommandArgs>.Arguments { get; set; }

  public void Execute(ExplorerAddItemCommandArgs args)
  {
    using var _ = new ArgsProvider<ExplorerAddItemCommandArgs>(this, args);
    Execute();
  }

  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

  public ExplorerAddItemCommand()
  {
    Title = Localization.LocalizeString("Add New Script", 66);
    Description = Localization.LocalizeString("Add new script", 67);
  }

  /// <summary>
  /// The library comes first, and the command does nothing without one. If add-item arguments
  /// supply a language and path, the create dialog opens at once. Otherwise an add menu opens at
  /// the selected path, or at the library's first path, and AddCodeAsync is passed to the menu as
  /// its callback.
  /// </summary>
  public override async Task ExecuteWith(RCE rce)
  {
    if (!TryGetLibraryFromArgs(rce, out IStorageSiteMutableLibrary? storedLib))
      return;

    if (TryGetLanguageIdentityFromArgs(out LanguageIdentity? argId, out ILibraryPath? argPath))
    {
      await AddCodeAsync(rce, storedLib, argPath, argId);
    }
    else if (rce.Browser.Explorer.TryGetSelectedPath(out ILibraryPath? path))
    {
      var addMenu = new ExplorerAddMenu(rce, storedLib, path, AddCodeAsync);
      addMenu.Show();
    }
    else
    {
      // First throws InvalidOperationException if the library reports no paths.
      path = storedLib.GetPaths().First();
      var addMenu = new ExplorerAddMenu(rce, storedLib, path, AddCodeAsync);
      addMenu.Show();
    }
  }

  /// <summary>
  /// The base result is kept through &amp;=, so the command stays enabled only if the base allowed
  /// it and the explorer shows a mutable, non-read-only library. For example, a base of true with a
  /// read-only library gives false.
  /// </summary>
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    if (rce.Browser.Explorer is null)
    {
      Enabled = false;
      return;
    }

    Enabled &= rce.Browser.Explorer is
    {
      IsStorageSiteMutableLibrary: true,
      IsReadOnly: false,
    };
  }

  /// <summary>
  /// Returns quietly if there is no model. It collects the templates whose language spec matches
  /// the identity's language family and shows a modal create dialog. If the dialog is not
  /// cancelled, it waits for the language and then adds the new code. Any exception is logged and
  /// pushed as an error message under s_errId.
  /// </summary>
  static async Task AddCodeAsync(RCE rce, IStorageSiteMutableLibrary storedLib, ILibraryPath path, LanguageIdentity identity)
  {
    var vm = rce.GetModel();
    if (vm is null) return;
    try
    {
      var templateScripts = new List<TemplateScript>();

      var languageSpec = identity.LanguageFamilySpec;

      // Without a template library the dialog gets an empty template list.
      if (rce.Browser.Templates.HasLibrary)
      {
        foreach (var template in rce.Browser.Templates.QueryTemplates())
        {
          if (!languageSpec.Matches(template.LanguageSpec))
            continue;
          templateScripts.Add(new TemplateScript(template));
        }
      }

      // The view model is disposed only when this method exits, after GetScript has already built
      // the code.
      using var createVM = new ScriptCreateVM(identity, storedLib, path, templateScripts);
      var createDialog = new EditorCreateDialog(rce, createVM);

      createDialog.ThemeBinding.Bind(
        ThemeRegistry.Service,
        s => s.CurrentTheme,
        DualBindingMode.OneWay);

      createDialog.ShowModal();
      if (createDialog.Canceled)
        return;

      // This waits on the language held by the view model after the dialog closes, not on the
      // identity passed in.
      await vm.Prompts.WaitLanguageReadyAsync(createVM.LanguageId);

      var code = createVM.GetScript().CreateCode();
      vm.Codes.TryAdd(code);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error creating new code | {ex}");
      vm.Prompts.Messages.Push(new Message(s_errId,
        Localization.LocalizeString("Error Creating Script", 6),
        MessageKind.Error));
    }
  }

  /// <summary>
  /// The sources are checked in priority order: plain explorer arguments, then add-item arguments,
  /// then the library the explorer currently shows. It returns false only when all three are
  /// missing.
  /// </summary>
  bool TryGetLibraryFromArgs(RCE rce, out IStorageSiteMutableLibrary? storedLib)
  {
    storedLib = null;

    if (((ICommandWithArgs<ExplorerCommandArgs>)this).Arguments is { } explorerArgs)
    {
      storedLib = explorerArgs.StoredLibrary;
      return true;
    }
    if (((ICommandWithArgs<ExplorerAddItemCommandArgs>)this).Arguments is { } explorerAddItemArgs)
    {
      storedLib = explorerAddItemArgs.StoredLibrary;
      return true;
    }
    if (rce.Browser.Explorer.TryGetLibrary(out IStorageSiteMutableLibrary? myLibrary))
    {
      storedLib = myLibrary;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Only add-item arguments carry a language and path, so plain explorer arguments lead to the add
  /// menu instead.
  /// </summary>
  bool TryGetLanguageIdentityFromArgs(out LanguageIdentity? identity, out ILibraryPath? path)
  {
    identity = null;
    path = null;

    if (((ICommandWithArgs<ExplorerAddItemCommandArgs>)this).Arguments is { } commandArgs)
    {
      identity = commandArgs.LanguageId;
      path = commandArgs.Path;

      return true;
    }
    return false;
  }
}

/// <summary>
/// These arguments let a caller skip the add menu by naming the library, folder and language up
/// front.
/// </summary>
internal readonly struct ExplorerAddItemCommandArgs(
  IStorageSiteMutableLibrary storedLib, ILibraryPath path, LanguageIdentity identity)
{
  public IStorageSiteMutableLibrary StoredLibrary { get; } = storedLib;

  public ILibraryPath Path { get; } = path;

  public LanguageIdentity LanguageId { get; } = identity;
}

[CommandId(Name, Keys.None, true, true), UsedImplicitly]
internal sealed class ExplorerChangeDirectoryCommand : ChangeDirectoryCommand
{
  const string Name = "editor.explorerChangeDir";

  public ExplorerChangeDirectoryCommand()
  {
    Title = Localization.LocalizeString("Change Explorer Directory", 68);
    Description = Localization.LocalizeString("Change explorer directory", 69);
  }

  /// <summary>
  /// The directory shown before the change is captured as the undo target.
  /// </summary>
  public override ChangeDirectoryCommandAction CreateAction(RCE rce, Uri? directoryUri)
  {
    Uri? undoDirectory = rce.ActiveState.ExplorerDirectory;
    return new Action(rce, this, undoDirectory, directoryUri);
  }

  /// <summary>
  /// A null directory clears the explorer and also hides the browser.
  /// </summary>
  protected override Task SwitchTo(RCE rce, Uri? directoryUri)
  {
    rce.ActiveState.ExplorerDirectory = directoryUri;
    rce.ActiveOptions.ShowBrowser = directoryUri is not null;

    return Task.CompletedTask;
  }

  protected override string GetSiteOpenPrompt() => Localization.LocalizeString("Select Directory", 21);

  public sealed class Action : ChangeDirectoryCommandAction
  {
    /// <summary>
    /// Localized labels for the action; the first takes one format argument.
    /// </summary>
    static readonly string s_name = Localization.LocalizeString("Explore {0}", 651);
    static readonly string s_clear = Localization.LocalizeString("Clear Explorer", 652);
  }
}

[CommandId(Name, Keys.None, true, true), UsedImplicitly]
internal sealed class ExplorerChangeDirectoryToActiveCodeCommand : WithCodeStoredCommand
{
  const string Name = "editor.explorerChangeDirActiveCode";

  public ExplorerChangeDirectoryToActiveCodeCommand() : base()
  {
    Title = Localization.LocalizeString("Explore Path", 70);
    Description = Localization.LocalizeString("Change explorer directory to active script location", 71);
  }

  /// <summary>
  /// Changes nothing when there is no current code, when it has no storage Uri, or when that Uri
  /// has no parent. Otherwise it records an undoable change to the folder holding the script, then
  /// switches the browser to the explorer tray and shows it.
  /// </summary>
  public override Task ExecuteWith(RCE rce)
  {
    var item = rce.GetModel().Codes.Current;
    if (item?.Code.Storage.Uri is { } directoryUri
      && directoryUri.GetParentUri() is { } parentUri)
    {
      // This must run before the directory is assigned, because CreateAction reads the current
      // ExplorerDirectory as its undo target.
      var action = rce.ActiveCommands.Find<ExplorerChangeDirectoryCommand>().CreateAction(rce, parentUri);
      rce.GetModel().Actions.Push(action);
      rce.ActiveState.ExplorerDirectory = parentUri;

      rce.GetModel().CurrentBrowser = BrowserTray.Explorer;
      rce.GetModel().ShowBrowser = true;
    }

    return Task.CompletedTask;
  }
}

/// <summary>
/// Names only the library, so the add command shows its add menu rather than opening the dialog
/// directly.
/// </summary>
internal struct ExplorerCommandArgs(IStorageSiteMutableLibrary storedLib)
{
  public IStorageSiteMutableLibrary StoredLibrary { get; } = storedLib;
}

internal struct ExplorerItemCommandArgs(IStorageSiteMutableLibrary storedLib, ICode code)
{
  public IStorageSiteMutableLibrary StoredLibrary { get; } = storedLib;
  public ICode Code { get; } = code;
}

[CommandId(Name, Keys.None, true), UsedImplicitly]
internal sealed class ExplorerOpenItemCommand : WithExplorerCommand
  , ICommandWithArgs<CodeOpenArgs>
  , ICommandWithArgs<CodeOpenDroppedArgs>
{
  const string Name = "editor.explorerOpenItem";

  CodeOpenDroppedArgs? ICommandWithArgs<CodeOpenDroppedArgs>.Arguments { get; set; }

  public void Execute(CodeOpenDroppedArgs args)
  {
    using var _ = new ArgsProvider<CodeOpenDroppedArgs>(this, args);
    Execute();
  }

  CodeOpenArgs? ICommandWithArgs<CodeOpenArgs>.Arguments { get; set; }

  public void Execute(CodeOpenArgs args)
  {
    using var _ = new ArgsProvider<CodeOpenArgs>(this, args);
    Execute();
  }

  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

  public ExplorerOpenItemCommand()
  {
    Title = Localization.LocalizeString("Open Selected Script", 72);
    Description = Localization.LocalizeString("Open selected script to edit", 73);
  }

  /// <summary>
  /// Scripts are added after the current one unless the arguments override this. With CodeOpenArgs
  /// the given code is opened, or its project if it belongs to one, and the method returns. Dropped
  /// arguments only set the placement flag and then fall through to the explorer's selected code.
  /// With no arguments and no selection, nothing happens.
  /// </summary>
  public override async Task ExecuteWith(RCE rce)
  {
    bool addAfterActive = true;

    if (((ICommandWithArgs<CodeOpenArgs>)this).Arguments is { } commandArgs)
    {
      var args = commandArgs;
      // A null AddAfterActive keeps the default of true.
      addAfterActive = args.AddAfterActive ?? addAfterActive;

      await rce.GetModel().Prompts.WaitLanguageReadyAsync(args.Code, out IProject? project);
      try
      {
        // A code that belongs to a project opens the project instead of being added as a single
        // script.
        if (project is not null)
        {
          OpenProject(rce, project);
        }
        else if (addAfterActive)
        {
          rce.GetModel().Codes.TryAddAfterCurrent(args.Code);
        }
        else
        {
          rce.GetModel().Codes.TryAdd(args.Code);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening explorer item | {ex}");
        rce.NotifyError(Localization.LocalizeString("Error opening explorer item", 348));
      }
      return;
    }
    else if (((ICommandWithArgs<CodeOpenDroppedArgs>)this).Arguments is { } dropd)
    {
      var args = dropd;
      addAfterActive = args.AddAfterActive ?? addAfterActive;
    }

    if (rce.Browser.Explorer.TryGetSelectedCode(out ICode? item))
    {
      await rce.GetModel().Prompts.WaitLanguageReadyAsync(item, out IProject? project2);
      try
      {
        if (project2 is not null)
        {
          OpenProject(rce, project2);
          return;
        }

        if (addAfterActive)
          rce.GetModel().Codes.TryAddAfterCurrent(item);
        else
          rce.GetModel().Codes.TryAdd(item);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening explorer item | {ex}");
        rce.NotifyError(Localization.LocalizeString("Error opening explorer item", 349));
      }

    }

  }

  /// <summary>
  /// Assigns the flag instead of using &amp;=, so the base result is replaced by whether the
  /// explorer has selected code.
  /// </summary>
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    if (rce.Browser.Explorer is null)
    {
      Enabled = false;
      return;
    }
    Enabled = rce.Browser.Explorer.HasSelectedCode;
  }
}

[CommandId(Name, Keys.None, true), UsedImplicitly]
internal sealed class ExplorerRemoveItemCommand : WithExplorerCommand
  , ICommandWithArgs<ExplorerPathCommandArgs>
  , ICommandWithArgs<ExplorerItemCommandArgs>
{
  const string Name = "editor.explorerRemoveItem";

  ExplorerPathCommandArgs? ICommandWithArgs<ExplorerPathCommandArgs>.Arguments { get; set; }

  public void Execute(ExplorerPathCommandArgs args)
  {
    using var _ = new ArgsProvider<ExplorerPathCommandArgs>(this, args);
    Execute();
  }

  ExplorerItemCommandArgs? ICommandWithArgs<ExplorerItemCommandArgs>.Arguments { get; set; }

  public void Execute(ExplorerItemCommandArgs args)
  {
    using var _ = new ArgsProvider<ExplorerItemCommandArgs>(this, args);
    Execute();
  }

  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

  public ExplorerRemoveItemCommand()
  {
    Title = Localization.LocalizeString("Remove Selected Script", 74);
    Description = Localization.LocalizeString("Remove selected script", 75);
  }

  /// <summary>
  /// Explicit library and code arguments take precedence. Without them, both a selected code and
  /// the explorer's library are required, and if either is missing the command does nothing.
  /// </summary>
  public override Task ExecuteWith(RCE rce)
  {
    if (TryGetLibraryCodeFromArgs(out IStorageSiteMutableLibrary? library, out ICode? code))
    {
      RemoveItem(rce, library, code);
    }
    else if (rce.Browser.Explorer.TryGetSelectedCode(out code)
      && rce.Browser.Explorer.TryGetLibrary(out library))
    {
      RemoveItem(rce, library, code);
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Like the add command, but a selected code is also required.
  /// </summary>
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    if (rce.Browser.Explorer is null)
    {
      Enabled = false;
      return;
    }

    Enabled &= rce.Browser.Explorer is
    {
      IsStorageSiteMutableLibrary: true,
      IsReadOnly: false,
      HasSelectedCode: true,
    };
  }
}

[CommandId(Name, Keys.None, true), UsedImplicitly]
internal sealed class ExplorerRenameItemCommand : WithExplorerCommand
  , ICommandWithArgs<ExplorerPathCommandArgs>
  , ICommandWithArgs<ExplorerItemCommandArgs>
{
  const string Name = "editor.explorerRenameItem";

  ExplorerPathCommandArgs? ICommandWithArgs<ExplorerPathCommandArgs>.Arguments { get; set; }

  public void Execute(ExplorerPathCommandArgs args)
  {
    using var _ = new ArgsProvider<ExplorerPathCommandArgs>(this, args);
    Execute();
  }

  ExplorerItemCommandArgs? ICommandWithArgs<ExplorerItemCommandArgs>.Arguments { get; set; }

  public void Execute(ExplorerItemCommandArgs args)
  {
    using var _ = new ArgsProvider<ExplorerItemCommandArgs>(this, args);
    Execute();
  }

  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

  public ExplorerRenameItemCommand()
  {
    Title = Localization.LocalizeString("Rename Selected Script", 76);
    Description = Localization.LocalizeString("Rename selected script", 77);
  }

  /// <summary>
  /// Resolves the library and code the same way as the remove command: arguments first, then the
  /// explorer's selection and library.
  /// </summary>
  public override Task ExecuteWith(RCE rce)
  {
    if (TryGetLibraryCodeFromArgs(out IStorageSiteMutableLibrary? library, out ICode? code))
    {
      RenameItem(rce, library, code);
    }
    else if (rce.Browser.Explorer.TryGetSelectedCode(out code)
      && rce.Browser.Explorer.TryGetLibrary(out library))
    {
      RenameItem(rce, library, code);
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Enabled only if the base allows it and the explorer has a mutable, writable library with a
  /// selected code.
  /// </summary>
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    if (rce.Browser.Explorer is null)
    {
      Enabled = false;
      return;
    }

    Enabled &= rce.Browser.Explorer is
    {
      IsStorageSiteMutableLibrary: true,
      IsReadOnly: false,
      HasSelectedCode: true,
    };
  }
}

/// <summary>
/// Used by the remove and rename commands as one of their two argument types.
/// </summary>
internal struct ExplorerPathCommandArgs(IStorageSiteMutableLibrary storedLib, ILibraryPath path)
{
  public IStorageSiteMutableLibrary StoredLibrary { get; } = storedLib;

  public ILibraryPath Path { get; } = path;
}
