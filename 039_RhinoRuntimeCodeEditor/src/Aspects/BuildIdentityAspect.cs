using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using System;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// A control that tracks identity info for a code project.
  /// </summary>
  public abstract class BuildIdentityAspect : Aspect, IBuildIdentityAspect
  {
    /// <summary>
    /// Value that ResetRequiredStrict restores; true makes the child aspects apply their stricter
    /// required checks.
    /// </summary>
    protected const bool DEFAULT_ISSTRICT = true;

    /// <summary>
    /// Tracks message events.
    /// </summary>
    public MessageStack Messages { get; protected set; } = new();
    /// <summary>
    /// One id per instance, so messages pushed under it can be told apart from other sources on a
    /// shared stack.
    /// </summary>
    protected readonly Guid m_msgId = Guid.NewGuid();

    /// <summary>
    /// Abstract implemented aspect definitions.
    /// Factory Method Pattern.
    /// </summary>
    protected abstract BuildUniqueIdAspect CreateGuidAspect();
    /// <summary>
    /// Each factory is called from the base constructor, before any derived constructor body runs,
    /// so implementations must not rely on derived fields being set.
    /// </summary>
    protected abstract BuildImageSetAspect CreateImageSetAspect();
    protected abstract BuildNameAspect CreateNameAspect();
    protected abstract BuildDescAspect CreateDescAspect();
    protected abstract BuildTagsAspect CreateTagsAspect();
    protected abstract BuildVersionAspect CreateVersionAspect();
    protected abstract BuildAuthorsAspect CreateAuthorAspect();
    protected abstract BuildCopyrightAspect CreateCopyrightAspect();
    protected abstract BuildLicenseAspect CreateLicenseAspect();
    protected abstract BuildUrlAspect CreateUriAspect();

    /// <summary>
    /// Pushed down to every child aspect through the bindings in the constructor; changing it here
    /// is the only place strictness is set for all of them.
    /// </summary>
    protected bool m_isRequiredStrict;

    /// <summary>
    /// Gets/sets if required strict is set.
    /// </summary>
    public bool IsRequiredStrict
    {
      get => m_isRequiredStrict;
      set
      {
        // check for value mod
        if (m_isRequiredStrict != value)
        {
          // track mod
          m_isRequiredStrict = value;
          // Raising this notification is what propagates the new strictness to the children, so it
          // must fire only after the field is updated.
          OnPropertyChanged(nameof(IsRequiredStrict));
        }
      }
    }

    #region Tracks Modifications
    /// <summary>
    /// Checks if any aspect is modified.
    /// </summary>
    public bool IsModified
      => m_uid.IsModified
      || m_images.IsModified
      || m_name.IsModified
      || m_desc.IsModified
      || m_tags.IsModified
      || m_version.IsModified
      || m_author.IsModified
      || m_copyright.IsModified
      || m_license.IsModified
      || m_url!.IsModified;
    #endregion

    #region Tracks Validation
    /// <summary>
    /// Checks that all aspects are in a success state.
    /// </summary>
    public bool HasIdentity => 
      m_uid.Status.Success
      && m_images.Status.Success
      && m_name.Status.Success
      && m_desc.Status.Success
      && m_tags.Status.Success
      && m_version.Status.Success
      && m_author.Status.Success
      && m_copyright.Status.Success
      && m_license.Status.Success
      && m_url!.Status.Success;
    #endregion

    #region Project
    /// <summary>
    /// May be null; Apply and Reset do nothing while it is.
    /// </summary>
    protected IProject m_project;

    /// <summary>
    /// Gets/sets the project to show identity for.
    /// Inheriting types deal with project changes.
    /// </summary>
    public IProject Project
    {
      get => m_project;
      set
      {
        // set value if different
        if (m_project == value) return;

        // track change
        m_project = value;
        // Children receive the new project through their bindings on this notification, so it
        // fires before OnProjectChanged lets derived types react.
        OnPropertyChanged(nameof(Project));

        // trigger correct state
        OnProjectChanged();
      }
    }
    #endregion

    #region Identity Aspects
    /// <summary>
    /// All ten are assigned in the constructor and read without null checks afterwards, so a
    /// factory must never return null.
    /// </summary>
    protected BuildUniqueIdAspect m_uid;
    protected BuildImageSetAspect m_images;
    protected BuildNameAspect m_name;
    protected BuildDescAspect m_desc;
    protected BuildTagsAspect m_tags;
    protected BuildVersionAspect m_version;
    protected BuildAuthorsAspect m_author;
    protected BuildCopyrightAspect m_copyright;
    protected BuildLicenseAspect m_license;
    protected BuildUrlAspect m_url;

    public IBuildUniqueId UniqueId => m_uid;
    public IBuildImageSet ImageSet => m_images;
    public IBuildName Name => m_name;
    public IBuildDesc Description => m_desc;
    public IBuildTags Tags => m_tags;
    public IBuildVersion Version => m_version;
    public IBuildAuthorsAspect Authors => m_author;
    public IBuildCopyright Copyright => m_copyright;
    public IBuildLicense License => m_license;
    public IBuildUrl Url => m_url;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildIdentityAspect"/> type.
    /// </summary>
    public BuildIdentityAspect()
    {
      // init abstract aspects
      m_uid = CreateGuidAspect();
      // Order here only affects creation; every aspect must exist before the bindings below
      // subscribe to them.
      m_images = CreateImageSetAspect();
      m_name = CreateNameAspect();
      m_desc = CreateDescAspect();
      m_tags = CreateTagsAspect();
      m_version = CreateVersionAspect();
      m_author = CreateAuthorAspect();
      m_copyright = CreateCopyrightAspect();
      m_license = CreateLicenseAspect();
      m_url = CreateUriAspect();

      // track id status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_uid, nameof(m_uid.Status));
      // Each child's IsModified change re-raises the aggregate IsModified, so views bound to this
      // object refresh without watching every child.
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_uid, nameof(m_uid.IsModified));

      // track id strictness
      Bind<bool>(s => m_uid.IsRequiredStrict = s, this, nameof(IsRequiredStrict));

      // link id and project
      Bind<IProject?>(p => m_uid.Project = p!, this, nameof(Project));

      // track images status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_images, nameof(m_images.Status));
      // Same pattern as the id: status feeds HasIdentity, modification feeds IsModified, then
      // strictness and project are forwarded.
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_images, nameof(m_images.IsModified));

      // track images strictness
      Bind<bool>(s => m_images.IsRequiredStrict = s, this, nameof(IsRequiredStrict));

      // link images and project
      Bind<IProject?>(p => m_images.Project = p!, this, nameof(Project));

      // track name status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_name, nameof(m_name.Status));
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_name, nameof(m_name.IsModified));

      // track name strictness
      Bind<bool>(s => m_name.IsRequiredStrict = s, this, nameof(IsRequiredStrict));

      // link name and project
      Bind<IProject?>(p => m_name.Project = p!, this, nameof(Project));

      // track desc status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_desc, nameof(m_desc.Status));
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_desc, nameof(m_desc.IsModified));

      // track desc strictness
      Bind<bool>(s => m_desc.IsRequiredStrict = s, this, nameof(IsRequiredStrict));

      // link desc and project
      Bind<IProject?>(p => m_desc.Project = p!, this, nameof(Project));

      // track tags status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_tags, nameof(m_tags.Status));
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_tags, nameof(m_tags.IsModified));

      // track tags strictness
      Bind<bool>(s => m_tags.IsRequiredStrict = s, this, nameof(IsRequiredStrict));

      // link tags and project
      Bind<IProject?>(p => m_tags.Project = p!, this, nameof(Project));

      // track version status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_version, nameof(m_version.Status));
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_version, nameof(m_version.IsModified));

      // track version strictness
      Bind<bool>(s => m_version.IsRequiredStrict = s, this, nameof(IsRequiredStrict));
      // link version and project
      Bind<IProject?>(p => m_version.Project = p!, this, nameof(Project));

      // track author status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_author, nameof(m_author.Status));
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_author, nameof(m_author.IsModified));

      // track author strictness
      Bind<bool>(s => m_author.IsRequiredStrict = s, this, nameof(IsRequiredStrict));
      // link author and project
      Bind<IProject?>(p => m_author.Project = p!, this, nameof(Project));

      // track copyright status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_copyright, nameof(m_copyright.Status));
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_copyright, nameof(m_copyright.IsModified));

      // track copyright strictness
      Bind<bool>(s => m_copyright.IsRequiredStrict = s, this, nameof(IsRequiredStrict));
      // link copyright and project
      Bind<IProject?>(p => m_copyright.Project = p!, this, nameof(Project));

      // track license status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_license, nameof(m_license.Status));
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_license, nameof(m_license.IsModified));

      // track license strictness
      Bind<bool>(s => m_license.IsRequiredStrict = s, this, nameof(IsRequiredStrict));
      // link license and project
      Bind<IProject?>(p => m_license.Project = p!, this, nameof(Project));

      // track url status
      Bind(() => OnPropertyChanged(nameof(HasIdentity)), m_url, nameof(m_url.Status));
      // The url aspect follows the same four bindings as the others; skipping any one leaves
      // HasIdentity or IsModified stale for that field.
      Bind(() => OnPropertyChanged(nameof(IsModified)), m_url, nameof(m_url.IsModified));

      // track url strictness
      Bind<bool>(s => m_url!.IsRequiredStrict = s, this, nameof(IsRequiredStrict));
      // link url and project
      Bind<IProject?>(p => m_url!.Project = p!, this, nameof(Project));

      // track author to update copyright
      Bind<BuildAuthor?>(a => m_copyright.CurrentAuthor = a, m_author, nameof(m_author.Current));
    }

    /// <summary>
    /// Reset the strictness states so that the aspects will behave appropriately.
    /// </summary>
    public void ResetRequiredStrict() => IsRequiredStrict = DEFAULT_ISSTRICT;

    /// <summary>
    /// Apply the modified state to the project.
    /// </summary>
    public void Apply()
    {
      // nothing to apply
      if (m_project is null) return;

      // commit each aspect
      m_uid.Apply();
      // Each child writes its own value to the project; a child whose input failed its check still
      // commits whatever Value it currently holds.
      m_images.Apply();
      m_name.Apply();
      m_desc.Apply();
      m_tags.Apply();
      m_version.Apply();
      m_author.Apply();
      m_copyright.Apply();
      m_license.Apply();
      m_url!.Apply();
    }

    /// <summary>
    /// Reset the modified state.
    /// </summary>
    public void Reset()
    {
      // nothing to reset
      if (m_project is null) return;

      // reset each aspect
      m_uid.Reset();
      // Children reset independently; a null project short-circuits here, though each child can
      // also reset itself when its project becomes null.
      m_images.Reset();
      m_name.Reset();
      m_desc.Reset();
      m_tags.Reset();
      m_version.Reset();
      m_author.Reset();
      m_copyright.Reset();
      m_license.Reset();
      m_url!.Reset();
    }

    // virtual hook for inheriting types to react to project changes
    protected virtual void OnProjectChanged() { }

    /// <summary>
    /// Dispose of resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Disposes the child aspects this object created through the factories; the base class is
      // disposed last either way.
      if (disposing)
      {
        // dispose each aspect
        m_name.Dispose();
        m_desc.Dispose();
        m_tags.Dispose();
        m_version.Dispose();
        m_author.Dispose();
        m_copyright.Dispose();
        m_license.Dispose();
        m_url!.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
