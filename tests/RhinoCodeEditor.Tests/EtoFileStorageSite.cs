using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

namespace RhinoCodeEditor.Tests;

// The local files as the platform's script editor stores them (part 003's EtoFileStorageSite, which 003 registers and
// passes in LaunchConfigs.StorageSite): libraries as the local site has them; its prompts are Eto file dialogs shown
// over the editor window (on the headless platform, Eto.Headless.Platform.DialogAnswer picks the path).
sealed class EtoFileStorageSite : IStorageSite
{
  public StorageSiteIdentity Id { get; } = new StorageSiteIdentity("teltera.eto.file");

  public IStorageSiteLibrary Query(Uri uri, Rhino.Runtime.Code.Languages.LanguageSpec spec) => LocalStorageSite.Instance.Query(uri, spec);
  public IStorageSiteFastLibrary QueryFast(Uri uri) => LocalStorageSite.Instance.QueryFast(uri);
  public IStorageSiteFastLibrary QueryFast(Uri uri, Rhino.Runtime.Code.Languages.LanguageSpec spec) => LocalStorageSite.Instance.QueryFast(uri, spec);
  public bool Exists(Uri uri) => LocalStorageSite.Instance.Exists(uri);
  public void Move(Uri uri, Uri newUri) => LocalStorageSite.Instance.Move(uri, newUri);
  public void Remove(Uri uri) => LocalStorageSite.Instance.Remove(uri);
  public void Reveal<TParent>(Uri uri) { }

  public IStorageSiteContext Open<TParent>(TParent parent, StorageSiteTheme theme) => new Prompts(parent as Control);

  sealed class Prompts : IStorageSiteContext
  {
    readonly Control m_parent;

    public Prompts(Control parent) => m_parent = parent;

    static Uri Pick(FileDialog dialog, Control parent)
      => dialog.ShowDialog(parent) == DialogResult.Ok ? new Uri(Path.GetFullPath(dialog.FileName)) : null;

    public Uri GetPath(string prompt)
    {
      using var dialog = new SelectFolderDialog { Title = prompt };
      return dialog.ShowDialog(m_parent) == DialogResult.Ok ? new Uri(Path.GetFullPath(dialog.Directory)) : null;
    }

    public IStorage Load(IStorageFilter filter, string prompt) => Load(new[] { filter }, prompt);

    public IStorage Load(IEnumerable<IStorageFilter> filters, string prompt)
    {
      using var dialog = new OpenFileDialog { Title = prompt };
      return Pick(dialog, m_parent) is { } uri && filters.Any(f => f.Passes(uri)) && File.Exists(uri.LocalPath) ? uri.GetStorage() : null;
    }

    public IStorage[] LoadMany(IStorageFilter filter, string prompt)
      => Load(filter, prompt) is { } storage ? new[] { storage } : Array.Empty<IStorage>();

    public IStorage Store(IStorageFilter filter, string prompt, string name) => Store(new[] { filter }, prompt, name);

    public IStorage Store(IEnumerable<IStorageFilter> filters, string prompt, string name)
    {
      using var dialog = new SaveFileDialog { Title = prompt, FileName = name };
      return Pick(dialog, m_parent) is { } uri && filters.Any(f => f.Passes(uri)) ? uri.GetStorage() : null;
    }

    public void Dispose() { }
  }
}
