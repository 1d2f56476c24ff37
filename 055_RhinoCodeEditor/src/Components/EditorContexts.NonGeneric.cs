using System.ComponentModel;
using System.Collections.Specialized;
using Eto.Forms;
using Eto.Drawing;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using PictureProcessor = RhinoCodeEditor.UI.PictureProcessor;
namespace RhinoCodeEditor.Components;
/// <summary>
/// Base view for showing <see cref="IEditor.Codes"/> in section UI.
/// </summary>
public abstract class EditorContexts : BasePanel, IPicture
{
  protected ControlBoardBusyProgress m_busyProgress;
  protected readonly Drawable m_busyPanel = new();
  protected IEditor m_cachedvm;
  protected MarkdownPreview m_markdownPreview;
  protected HelpViewer m_helpPreview;
  /// <summary>
  /// Initializes a new instance of <see cref="EditorContexts"/>.
  /// </summary>
  public EditorContexts()
  {
    // The three bindings only receive updates from the model: current code moves focus, preview
    // selects the shown control, and the sourcing flag toggles the busy indicator.
    this.BindDataContext(
      Binding.Delegate<EditorContexts, ICodeItemEx>(
        null,
        (ec, i) => ec.OnCurrentCodeChanged(i)),
      Binding.Property((IEditor m) => m.Codes.Current));
    this.BindDataContext(
      Binding.Delegate<EditorContexts, ICode>(
        null,
        (ec, p) => ec.OnPreviewChanged(p)),
      Binding.Property((IEditor m) => m.Codes.Preview));
    this.BindDataContext(
      Binding.Delegate<EditorContexts, bool>(
        null,
        (ec, p) => ec.OnPreviewChanging(p)),
      Binding.Property((IEditor m) => m.Codes.IsSourcingPreview));
    // The progress is fitted to this panel's size rather than the busy panel's.
    m_busyPanel.SizeChanged += (s, e) =>
      m_busyProgress?.Fit(Size);
    m_busyPanel.Paint += (s, e) =>
      m_busyProgress?.Draw(
        e.Graphics,
        e.ClipRectangle,
        Padding.Empty,
        Padding.Empty);
  }
  /// <summary>
  /// Gets the current <see cref="IEditor"/> this <see cref="EditorContexts"/> is attached to.
  /// </summary>
  protected IEditor GetModel()
  {
    return base.DataContext as IEditor;
  }
  /// <inheritdoc />
  protected override void OnDataContextChanged(EventArgs e)
  {
    // Reassigning the same editor is ignored so that handlers are not attached twice.
    if (base.DataContext is IEditor vm)
    {
      if (Equals(vm, m_cachedvm))
        return;
      if (m_cachedvm is not null)
        EndEdit(m_cachedvm.Codes);
      CacheVM(vm);
      BeginEdit(vm.Codes);
    }
    else
    {
      // On detach every editor's context menu handler is removed before the cached model is
      // dropped.
      if (m_cachedvm is not null)
        EndEdit(m_cachedvm.Codes);
      DropVM();
    }
    base.OnDataContextChanged(e);
  }
  protected void OnCodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
  {
    var m = GetModel();
    if (m is null) return;
    switch (e.Action)
    {
      case NotifyCollectionChangedAction.Add:
        // OfType skips entries that are not ICodeItemEx, and such entries are never hooked.
        foreach (var item in e.NewItems.OfType<ICodeItemEx>())
          BeginEdit(item);
        break;
      case NotifyCollectionChangedAction.Remove:
        foreach (var item in e.OldItems.OfType<ICodeItemEx>())
          EndEdit(item);
        break;
      case NotifyCollectionChangedAction.Replace:
        foreach (var item in e.OldItems.OfType<ICodeItemEx>())
          EndEdit(item);
        foreach (var item in e.NewItems.OfType<ICodeItemEx>())
          BeginEdit(item);
        break;
      // On reset, handlers are removed and then attached again for the whole current collection.
      case NotifyCollectionChangedAction.Reset:
        EndEdit(m.Codes);
        BeginEdit(m.Codes);
        break;
    }
  }
  /// <summary>
  /// Sets the <see cref="PictureProcessor"/> to call next frame if true is returned.
  /// </summary>
  public virtual bool HasFrames
  {
    // When this returns false, the picture processor stops requesting frames once the busy
    // progress is cleared.
    get => m_busyProgress?.HasFrames ?? false;
  }
  /// <summary>
  /// Proceeds the <see cref="PictureProcessor"/> to draw the next frame.
  /// </summary>
  public virtual void NextFrame()
  {
    m_busyPanel.Invalidate();
  }
  /// <summary>
  /// Begin edition on a set of <see cref="ICodeItemEx"/>.
  /// </summary>
  protected void BeginEdit(IEnumerable<ICodeItemEx> items)
  {
    foreach (var i in items)
      BeginEdit(i);
  }
  /// <summary>
  /// End edition on a set of <see cref="ICodeItemEx"/>.
  /// </summary>
  protected void EndEdit(IEnumerable<ICodeItemEx> items)
  {
    foreach (var i in items)
      EndEdit(i);
  }
  /// <summary>
  /// Begin edition on a single <see cref="ICodeItemEx"/>.
  /// </summary>
  protected void BeginEdit(ICodeItemEx item)
  {
    // Hooking an item also shows its editor, so the last item begun becomes the content.
    item.Editor.ContextMenu += OnEditorContextMenuClick;
    SetControl(item.Editor.GetWidget<Control>());
  }
  /// <summary>
  /// End edition on a single <see cref="ICodeItemEx"/>.
  /// </summary>
  protected void EndEdit(ICodeItemEx item)
  {
    item.Editor.ContextMenu -= OnEditorContextMenuClick;
    // Content is cleared only when the removed editor is the one currently shown.
    if (Equals(Content, item.Editor.GetWidget<Control>()))
      SetControl(null);
  }
  /// <summary>
  /// Focus on a single <see cref="ICodeItemEx"/>.
  /// </summary>
  protected void FocusEditor(ICodeItemEx item)
  {
    SwapEditor(item);
    FocusControl();
  }
  /// <summary>
  /// Swaps current editor with the <paramref name="item"/>.
  /// </summary>
  protected void SwapEditor(ICodeItemEx item)
  {
    var w = item?.Editor.GetWidget<Control>();
    if (w is not null)
    {
      SetControl(w);
    }
    else
    {
      SetControl(null);
    }
  }
  /// <summary>
  /// Previews the <paramref name="markdown"/> text.
  /// </summary>
  protected MarkdownPreview PrepareMarkdownPreview(string markdown)
  {
    // The preview is created once, bound to this theme, and reused for later renders.
    if (m_markdownPreview is null)
    {
      m_markdownPreview = new();
      m_markdownPreview.ThemeBinding.Bind(this, p => p.Theme);
    }
    m_markdownPreview.Render(markdown);
    return m_markdownPreview;
  }
  /// <summary>
  /// Previews the Help documentation URL item in the preview.
  /// </summary>
  protected HelpViewer PrepareHelpPreview(EditorLibraryEntry entry)
  {
    if (m_helpPreview is null)
    {
      m_helpPreview = new();
      m_helpPreview.ThemeBinding.Bind(this, p => p.Theme);
    }
    // A missing card passes a null URL to Browse.
    m_helpPreview.Browse(entry.Card?.HelpURL);
    return m_helpPreview;
  }
  /// <summary>
  /// Called when preview is changing.
  /// </summary>
  protected void OnPreviewChanging(bool changing)
  {
    if (changing)
    {
      // A new progress is made for each preview load. It replaces the content with the busy panel
      // and starts frame animation through the picture processor.
      m_busyProgress = new(
          Theme.MessageBusyColor,
          string.Empty,
          ControlBoardProgressLocation.Top, 2, 128, 6, 4);
      m_busyProgress.Theme = Theme;
      m_busyProgress.Fit(Size);
      m_busyPanel.BackgroundColor = Theme.PreviewTabEditorBackgroundColor;
      SetControl(m_busyPanel);
      PictureProcessor.Instance.Draw(this);
    }
    else
    {
      // Only the progress is released. The busy panel stays as content until a preview or editor
      // is set.
      m_busyProgress = null;
    }
  }
  /// <summary>
  /// Called when the <see cref="ICodes.Preview"/> has changed.
  /// </summary>
  protected void OnPreviewChanged(ICode preview)
  {
    var m = GetModel();
    if (m is null) return;
    if (preview is EditorLibraryEntry entry)
    {
      // The help page is used only when a HelpURL exists and is not empty. Otherwise the view
      // falls back to the current editor.
      if (!(entry.Card?.HelpURL?.Equals(UriSet.Empty) ?? true))
      {
        SetControl(PrepareHelpPreview(entry));
        return;
      }
      OnPreviewChangedToUnknown(m);
    }
    else if (preview is not null)
    {
      // A dedicated preview editor takes priority over the Markdown rendering.
      if (m.Codes.TryFindPreviewEditor(out var ppc))
      {
        SetControl(ppc.GetWidget<Control>());
        return;
      }
      if (LanguageSpec.Markdown.Matches(preview.LanguageSpec))
      {
        SetControl(PrepareMarkdownPreview(preview.Text));
        return;
      }
      OnPreviewChangedToUnknown(m);
    }
    else
    {
      OnPreviewChangedToUnknown(m);
    }
  }
  /// <summary>
  /// Sets the <see cref="Content"/> editor to the <see cref="ICodes.Current"/> if available, otherwise <see langword="null"/>.
  /// </summary>
  protected void OnPreviewChangedToUnknown(IEditor vm)
  {
    if (vm.Codes.Current is not null)
    {
      SwapEditor(vm.Codes.Current);
    }
    else
    {
      SetControl(null);
    }
  }
  /// <summary>
  /// Called when the <see cref="ICodes.Current"/> has changed.
  /// </summary>
  protected void OnCurrentCodeChanged(ICodeItemEx current)
  {
    // A null current item clears the content, because SwapEditor sets null.
    FocusEditor(current);
  }
  /// <summary>
  /// Called when the <see cref="EditContext.ContextMenu"/> has raised from editor but not cancelled.
  /// </summary>
  protected void OnEditorContextMenuClick(EditorContextMenuEventArgs e)
  {
    var m = GetModel();
    if (m is null) return;
    var contextMenus = m.MenuBar.GetTextContextMenu();
    // A new menu is built on each request and bound to the text context menu groups of the model.
    var cm = new CommandContextMenu();
    cm.DataStoreBinding.Bind(contextMenus,
      g => g.Menus);
    cm.ThemeBinding.Bind(this,
      m => m.Theme);
    cm.Show();
  }
  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();
    BackgroundColor = Theme.FieldColor;
  }
  /// <summary>
  /// Attaches the <see cref="IEditor"/> into this object.
  /// </summary>
  private void CacheVM(IEditor vm)
  {
    // The previous model is released first so that only one collection handler is ever attached.
    DropVM();
    m_cachedvm = vm;
    m_cachedvm.Codes.CollectionChanged += OnCodesCollectionChanged;
  }
  /// <summary>
  /// Removes the <see cref="IEditor"/> from this object.
  /// </summary>
  private void DropVM()
  {
    if (m_cachedvm is not null)
    {
      m_cachedvm.Codes.CollectionChanged -= OnCodesCollectionChanged;
      m_cachedvm = null;
    }
  }

  /// <summary>
  /// Abstraction for setting the <see cref="Content"/> of the control to be divergent between implementors.
  /// </summary>
  /// <param name="control">Control to be used as <see cref="Content"/>.</param>
  protected abstract void SetControl(Control control);
  /// <summary>
  /// Abstraction for focusing on the <see cref="Content"/> for this view.
  /// </summary>
  protected abstract void FocusControl();
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // Only the lazily created previews are disposed here.
      m_markdownPreview?.Dispose();
      m_helpPreview?.Dispose();
    }
    base.Dispose(disposing);
  }
}
