namespace Rhino.Runtime.Code.Editor.Aspects
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Threading.Tasks;
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Languages;
  using Rhino.Runtime.Code.Storage;

  /// <summary>
  /// Encapsulates <see cref="ISiteLibrary"/> templates.
  /// </summary>
  public abstract partial class TemplatesAspect<TItem> : SiteAspect<IStorageSiteLibrary, ISiteFiltersAspect, TItem, ITemplateItem>, ITemplatesAspect
    where TItem : TemplatesAspect<TItem>.TemplatesItem
  {
    /// <summary>
    /// Storage for <see cref="OpenSelectedTemplateCommand"/>.
    /// </summary>
    protected ICommand m_openTemplateCmd;

    /// <summary>
    /// Gets or sets the <see cref="ICommand"/> instance for opening a selected <see cref="ITemplateItem"/>.
    /// </summary>
    public ICommand OpenSelectedTemplateCommand
    {
      get => m_openTemplateCmd;
      set
      {
        if (m_openTemplateCmd == value)
        {
          return;
        }

        m_openTemplateCmd = value;
        OnPropertyChanged(nameof(OpenSelectedTemplateCommand));
      }
    }

    /// <inheritdoc/>
    protected override ISiteFiltersAspect CreateFilterAspect()
    {
      // Templates default to Exclude, so project folders are hidden from the template list unless
      // the user changes the setting.
      return new SiteFiltersAspect<ITemplatesAspect>(this, EnumerateProjectKind.Exclude);
    }

    /// <inheritdoc/>
    protected override Task<IStorageSiteLibrary> CreateLibraryAsync(IStorageSite site, Uri directory)
    {
      // The library is built synchronously and wrapped in a completed task; LanguageSpec.Any means
      // templates of every language are queried.
      return Task.FromResult
      (
        (IStorageSiteLibrary)site.QueryFast(directory, LanguageSpec.Any)
      );
    }
  }
}
