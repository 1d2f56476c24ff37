using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.GH.Display;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.GH1.Exceptions;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.PriviZa.Projects;

/// <summary>
/// A <see cref="PriviZaComponentSourceEditable"/> is a <see cref="PriviZaComponentSource"/> that can be edited by the user.
/// Editable means any part that can be edited by the user, including the code, name, icon, description, etc.
/// The only part that can't be edited is the language, since changing the language would change the code completely.
/// Editable code is not included in the project. The project is synchronized with the editable code. When the code is changed, the project is updated.
/// </summary>
/// <remarks>
/// This class is editable until the file(s) are changed, then it is no longer editable. Changes are not merged with any new changes.
/// </remarks>
public sealed class PriviZaComponentSourceEditable : PriviZaComponentSource
{
    private Rhino.Runtime.Code.Storage.IStorage? _storage;

    /// <summary>
    /// Initializes a new instance of the <see cref="PriviZaComponentSourceEditable"/> class.
    /// </summary>
    /// <param name="code">The project code for the editable component source.</param>
    public PriviZaComponentSourceEditable(PriviZaProjectCode code) : base(code)
    {
    }
    
    public PriviZaComponentSourceEditable(PriviZaComponentSource source) : base(source)
    {
    }
    
    public override ProjectCode Clone() => new PriviZaComponentSourceEditable(this);

    public override void Relink(Uri? uri)
    {
        // Only a source that was watching before relinking starts watching again. It then watches
        // the storage at the new location.
        bool wasWatching = _storage is not null;
        
        EndWatch();
        base.Relink(uri);
        
        if (wasWatching) BeginWatch();
    }

    public void OnEdited()
    {
        base.OnCodeChanged();
    }

    public IEnumerable<PriviZaComponentEditable> GetEditableComponents()
    {
        IScriptArchive[] scripts;
        // The scripts are collected eagerly so that a version error is raised, and rethrown as a
        // build error, on the first enumeration.
        try { scripts = GetScripts(LanguageSpec.Any).ToArray(); }
        catch (Exception ex) when (ex is InvalidScriptParameterVersion or InvalidScriptComponentVersion)
        {
            throw new ProjectBuildException(string.Format(Rhino.UI.Localization.LocalizeString("\"{0}\" is saved on Rhino 8.9 or earlier. Re-save in this Rhino to update", 11), Title));
        }
        
        foreach (var script in scripts) 
            yield return new PriviZaComponentEditable(this, script);
    }

    /// <summary>
    /// Gets the file data of the editable code. Watches for file changes and updates the project code when the file changes.
    /// </summary>
    public void BeginWatch()
    {
        // This returns early while a watch is active, so the handler is never attached twice to
        // the same storage.
        if (_storage is not null)
            return;
        
        // If no storage can be found for the Uri, nothing is watched and _storage stays null.
        if(Uri.TryGetStorage(out var storage))
        {
            _storage = storage;
            _storage.Events = true;
            _storage.EventsFilter = Rhino.Runtime.Code.Storage.StorageEventFilter.All;
            _storage.Changed += OnComponentSourceChanged;
        }
    }
    
    /// <summary>
    /// Ends watching the editable code for changes.
    /// </summary>
    public void EndWatch()
    {
        if (_storage is null)
            return;
        
        _storage.Events = false;
        // Only events are turned off and the reference dropped. The Changed handler stays attached
        // to the old storage object.
        _storage = null;
    }

    /// <summary>
    /// Event handler for when the component source changes.
    /// </summary>
    /// <param name="storage">The storage that changed.</param>
    /// <param name="args">Event arguments of the change.</param>
    private void OnComponentSourceChanged(Rhino.Runtime.Code.Storage.IStorage storage, 
        Rhino.Runtime.Code.Storage.StorageChangedEventArgs          args)
    {
        // The file changed on disk, so the project is told the code changed. Edits made through
        // this object are not merged with the new file contents.
        OnCodeChanged();
        
        // The watch is restarted after each change, so the storage is fetched again for the
        // current Uri.
        EndWatch();
        BeginWatch();
    }

    public override void Write(Rhino.Runtime.Code.Serialization.IWriter writer)
    {
        // .ghuser cannot contain svgs, so we replace with pngs
        foreach (var metadata in m_metadata)
        {
            var image = metadata.Image;
            // Metadata with no image is skipped.
            if (!image.HasImage)
                continue;
            
            // Only the light image is checked. A rendered SVG at the component icon size is used
            // for both light and dark bitmaps. If rendering fails, the metadata is left unchanged.
            if (image.Light is Svg svg && PriviZaProjectServer.TryRenderSvg(svg, PriviZaProject.GH1ComponentIconSize, out var bitmap))
                metadata.Image = new ScriptImageSet(image, new RenderedSet(bitmap, bitmap));
        }

        base.Write(writer);
    }
}
