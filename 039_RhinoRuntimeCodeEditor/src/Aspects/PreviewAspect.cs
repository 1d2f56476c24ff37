using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// What the preview pane shows: the code the codes aspect previews, else the help entry selected
/// in the help aspect. The preview is shown only while <see cref="IsViewing"/> is set.
/// </summary>
public class PreviewAspect : Aspect, IPreviewAspect
{
  protected ICodesAspect m_codes;
  protected IHelpAspect m_help;
  protected IBinding m_codesBinding;
  protected IBinding m_helpBinding;
  protected bool m_isViewing;

  public ICodesAspect Codes
  {
    get => m_codes;
    set
    {
      m_codesBinding?.Unbind();
      m_codes = value;
      m_codesBinding = value is null ? null : Bind(OnSourceChanged, value, nameof(ICodesAspect.Preview));
      OnSourceChanged();
    }
  }

  public IHelpAspect Help
  {
    get => m_help;
    set
    {
      m_helpBinding?.Unbind();
      m_help = value;
      m_helpBinding = value is null ? null : Bind(OnSourceChanged, value, nameof(IHelpAspect.SelectedEntry));
      OnSourceChanged();
    }
  }

  public ICode Code => m_codes?.Preview;
  public EditorLibraryEntry HelpEntry => m_help?.SelectedEntry;
  public EditorLibraryCard HelpCard => HelpEntry?.Card ?? EditorLibraryCard.Empty;

  public bool HasCodePreview => Code is not null;
  public bool HasHelpPreview => HelpEntry is not null;

  /// <summary>
  /// A previewed code comes before a help entry.
  /// </summary>
  public PreviewSource PreviewSource
    => HasCodePreview ? PreviewSource.Script : HasHelpPreview ? PreviewSource.Help : PreviewSource.None;

  public bool IsViewing
  {
    get => m_isViewing;
    set
    {
      if (m_isViewing == value) return;
      m_isViewing = value;
      OnPropertyChanged(nameof(IsViewing));
      OnPropertyChanged(nameof(IsViewingCode));
      OnPropertyChanged(nameof(IsViewingHelp));
    }
  }

  public bool IsViewingCode => m_isViewing && PreviewSource == PreviewSource.Script;
  public bool IsViewingHelp => m_isViewing && PreviewSource == PreviewSource.Help;

  /// <summary>
  /// Drops the previewed code and stops viewing.
  /// </summary>
  public void Clear()
  {
    if (m_codes is not null)
      m_codes.Preview = null;
    IsViewing = false;
  }

  protected virtual void OnSourceChanged()
  {
    OnPropertyChanged(nameof(Code));
    OnPropertyChanged(nameof(HelpEntry));
    OnPropertyChanged(nameof(HelpCard));
    OnPropertyChanged(nameof(HasCodePreview));
    OnPropertyChanged(nameof(HasHelpPreview));
    OnPropertyChanged(nameof(PreviewSource));
    OnPropertyChanged(nameof(IsViewingCode));
    OnPropertyChanged(nameof(IsViewingHelp));
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      m_codesBinding?.Unbind();
      m_helpBinding?.Unbind();
    }
    base.Dispose(disposing);
  }
}
