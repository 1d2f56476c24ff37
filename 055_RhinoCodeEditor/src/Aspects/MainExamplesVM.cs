/*
 * View model for an examples panel that adds, on top of the base examples behaviour, a flag for
 * whether the built-in examples library is open, a download command and context menus.
 * ExploreRhinoExamples takes a token from Lock, builds the library, releases the token, then goes
 * through Open, which sets HasRhinoExamples. Opening a directory or closing clears that flag.
 * Menus are built from commands supplied by Commands, so they are mostly empty while Commands is
 * null. Persistence stores only a boolean while the built-in library is shown, and reading that
 * boolean true reopens it in place of the base state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Models;

namespace RhinoCodeEditor.Aspects
{
  public class MainExamplesVM : EditorExamplesVM, IMainExamples
  {
    protected ICommand m_downloadExamplesCmd;
    protected IOneCommand<Window, ILibraryItem>? m_renameOneCmd;
    protected IOneCommand<Window, ILibraryItem>? m_removeOneCmd;
    protected bool m_hasRhinoExamples;

    /// <summary>
    /// Yield order sets the order of the card buttons, and commands that are null are left out.
    /// </summary>
    public override IEnumerable<ICommand> CardCommands
    {
      get
      {
        if (ChangeDirectoryCommand is not null) yield return ChangeDirectoryCommand;
        if (DownloadExamplesCommand is not null) yield return DownloadExamplesCommand;
        if (FilterCommand is not null) yield return FilterCommand;
        if (ClearDirectoryCommand is not null) yield return ClearDirectoryCommand;
      }
    }

    public override Uri CardUri { get; } = new("https://docs.example/guides/scripting/examples");

    public ICommand DownloadExamplesCommand
    {
      get => m_downloadExamplesCmd;
      set
      {
        if (m_downloadExamplesCmd == value) return;
        m_downloadExamplesCmd = value;
        OnPropertyChanged();
        // CardCommands depends on this command, so listeners are told it changed too.
        OnPropertyChanged(nameof(CardCommands));
      }
    }

    public IOneCommand<Window, ILibraryItem>? RenameOneCommand
    {
      get => m_renameOneCmd;
      set
      {
        if (m_renameOneCmd == value) return;
        m_renameOneCmd = value;
        OnPropertyChanged();
      }
    }

    public IOneCommand<Window, ILibraryItem>? RemoveOneCommand
    {
      get => m_removeOneCmd;
      set
      {
        if (m_removeOneCmd == value) return;
        m_removeOneCmd = value;
        OnPropertyChanged();
      }
    }

    public bool HasRhinoExamples
    {
      get => m_hasRhinoExamples;
      set
      {
        if (m_hasRhinoExamples == value) return;
        m_hasRhinoExamples = value;
        OnPropertyChanged();
      }
    }

    public IMainCommands? Commands { get; set; }

    public async Task<bool> ExploreRhinoExamples()
    {
      // The finally block returns the token even when creation throws, and the library is opened
      // only after the token is released.
      var token = await Lock.AwaitNewToken();

      RhinoExamplesLibrary library;
      try
      {
        library = await RhinoExamplesLibrary.CreateAsync(token);
        // A cancelled token returns false and the newly built library is never opened.
        if (token.IsCancellationRequested)
          return false;
      }
      finally
      {
        Lock.Release(token);
      }

      return await Open(library);
    }

    public override Task<bool> Open(IStorageSiteLibrary library)
    {
      // The flag is set before the base opens, so it is true only for the built-in examples
      // library type and false for any other library.
      HasRhinoExamples = library is RhinoExamplesLibrary;
      return base.Open(library);
    }

    public override Task<bool> Open(IStorageSite site, Uri directory)
    {
      HasRhinoExamples = false;
      return base.Open(site, directory);
    }

    public override Task<bool> Close()
    {
      HasRhinoExamples = false;
      return base.Close();
    }

    public virtual bool TryGetAddMenu(out IGroupMenu? menu)
    {
      menu = null;
      if (!HasLibrary) return false;

      // Add commands target the library's first path, so the top-level add menu acts on that path.
      var path = Library!.GetPaths().First();
      var group = new CommandGroupMenu("editor.examples.menu");

      var commands = Commands?.GetExamplesAddCommands(this, path);
      if (commands is not null)
      {
        foreach (var cmd in commands)
          group.Add(new CommandMenu(cmd));
      }

      menu = group;
      return true;
    }

    public virtual bool TryGetMenu(IExampleItem item, out IGroupMenu? menu)
    {
      menu = null;
      // Items carrying a library path get the path menu, otherwise items carrying code get the
      // code menu; items with neither return false with a null menu.
      if (item.TryGet(out ILibraryPath? path))
        return TryGetMenu(item, path, out menu);

      return item.TryGet(out ICode? code) && TryGetMenu(item, code, out menu);
    }

    public virtual bool TryGetMenu(IExampleItem item, ILibraryPath path, out IGroupMenu? menu)
    {
      var group = new CommandGroupMenu("editor.examples.path.menu");
      group.AddIfNotNull(Commands?.GetExamplesCopyPathOneCommand(item));
      group.AddIfNotNull(Commands?.GetExamplesRevealOneCommand(item));

      group.AddSeparator();
      var commands = Commands?.GetExamplesAddCommands(this, path);
      if (commands is not null)
      {
        foreach (var cmd in commands)
          group.Add(new CommandMenu(cmd));
      }

      menu = group;
      return true;
    }

    public virtual bool TryGetMenu(IExampleItem item, ICode code, out IGroupMenu? menu)
    {
      var group = new CommandGroupMenu("editor.examples.code.menu");

      group.AddIfNotNull(OpenSelectedCommand);
      group.AddIfNotNull(Commands?.GetExamplesRenameOneCommand(item));
      group.AddIfNotNull(Commands?.GetExamplesRemoveOneCommand(item));
      group.AddSeparator();
      group.AddIfNotNull(Commands?.GetExamplesCopyPathOneCommand(item));
      group.AddIfNotNull(Commands?.GetExamplesRevealOneCommand(item));

      menu = group;
      return true;
    }

    public override IEnumerable<LanguageRegistryEntry> GetFilterLanguages()
    {
      if (!HasRhinoExamples)
        return base.GetFilterLanguages();

      var list = new List<LanguageRegistryEntry>();

      // Only registered languages whose id matches the spec of at least one code in the library
      // are offered; for example, a library holding only Python codes yields only the matching
      // entries.
      var specs = Library!.GetCodes().Select(c => c.LanguageSpec!).ToHashSet();
      foreach (var entry in RhinoCode.Languages.QueryRegistered())
      {
        if (specs.Any(s => s.Matches(entry.Id)))
          list.Add(entry);
      }

      return list;
    }

    protected override bool NeedsDeferredReader(IReader reader)
    {
      // Presence of the key, whether true or false, asks for deferred reading; its value is
      // checked only in ReadNow.
      return reader.TryReadBoolean("showSamplesLibrary", out var flag) || base.NeedsDeferredReader(reader);
    }

    public override async Task<bool> ReadNow(IReader reader)
    {
      // An absent or false flag falls through to the base reader.
      if (reader.TryReadBoolean("showSamplesLibrary", out var flag) && flag)
        return await ExploreRhinoExamples();

      return await base.ReadNow(reader);
    }

    public override void Write(IWriter writer)
    {
      // Only the flag is written here, so the base state is skipped and reading it back restores
      // just the built-in library.
      if (HasRhinoExamples)
      {
        writer.WriteBoolean("showSamplesLibrary", true);
        return;
      }

      base.Write(writer);
    }
  }
}
