namespace Rhino.Runtime.Code.Editor.Aspects
{
  using System;
  using Rhino.Runtime.Code.Editor.Models;
  using Rhino.Runtime.Code.Execution;
  using Rhino.Runtime.Code.Serialization;

  /// <summary>
  /// Encapsulates a consistent way of implementing "new" templates.
  /// </summary>
  public abstract class SiteMakeAspect : AspectWithPrefs, ISiteMakeAspect
  {
    protected readonly ILibrary m_library;
    protected readonly Uri m_baseUri;

    /// <summary>
    /// <see cref="IMessageTipAspect"/> instance for the UI in this model.
    /// </summary>
    public IMessageTipAspect Tip { get; protected set; }

    /// <inheritdoc/>
    public MessageStack Messages { get; protected set; } = new MessageStack();

    /// <summary>
    /// Storage for <see cref="Title"/>.
    /// </summary>
    protected string m_title = string.Empty;

    /// <summary>
    /// Gets the title of this template item.
    /// </summary>
    public string Title
    {
      get => m_title;
      protected set
      {
        // Null is stored as an empty string, so Title is never null.
        var value_ = value ?? string.Empty;
        if (m_title != value_)
        {
          m_title = value_;
          OnPropertyChanged(nameof(Title));
        }
      }
    }

    /// <summary>
    /// Storage for the default value of <see cref="Name"/>.
    /// </summary>
    protected string m_defaultName = string.Empty;

    /// <summary>
    /// Storage for <see cref="Name"/>.
    /// </summary>
    protected string m_name = string.Empty;

    /// <summary>
    /// Returns true if a non-empty <see cref="Name"/> is assigned.
    /// </summary>
    public bool HasName => !string.IsNullOrEmpty(m_name);

    /// <summary>
    /// Gets or sets the name of the class to create.
    /// </summary>
    /// <remarks>Setting to null resets to the default name.</remarks>
    public string Name
    {
      get => m_name;
      set
      {
        // Null means "use the default name". An empty string is kept as it is and leaves HasName
        // false.
        var value_ = value ?? m_defaultName;
        if (m_name != value_)
        {
          m_name = value_;
          OnPropertyChanged(nameof(Name));
          // Runs after the property notification so that derived classes can recompute state such
          // as CanCreate from the new name.
          OnNameChanged();
        }
      }
    }

    /// <summary>
    /// Returns true if a template can be created.
    /// </summary>
    public bool CanCreate
    {
      get => m_canCreate;
      protected set
      {
        if (m_canCreate != value)
        {
          m_canCreate = value;
          OnPropertyChanged(nameof(CanCreate));
        }
      }
    }

    /// <summary>
    /// Storage for <see cref="CanCreate"/>.
    /// </summary>
    protected bool m_canCreate = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="SiteMakeAspect"/> class.
    /// </summary>
    /// <param name="tip"> <see cref="IMessageTipAspect"/> instance for the UI in this model. </param>
    /// <param name="library"> The project..<see cref="IProjectLibrary"/> or site..<see cref="ISiteLibrary"/> having templates. </param>
    /// <param name="path"> The library-relative <see cref="ILibraryPath"/> where the template class will be written, e.g "scripts/" or "biomes/". </param>
    protected SiteMakeAspect(IMessageTipAspect tip, ILibrary library, ILibraryPath path)
    {
      m_library = library;
      // The base Uri is resolved once here; TryGet later joins Name onto it, so the path must be
      // absolute for the given library.
      m_baseUri = path.ToAbsolute(library);

      Tip = tip;

      // Binding pushes the current Messages stack into Tip, and does so again whenever Messages is
      // replaced.
      this.Bind((MessageStack ms) => Tip.Messages = ms, this, nameof(Messages));
      // Called once at construction so that CanCreate reflects the initial empty name (false)
      // before any user input.
      OnNameChanged();
    }

    /// <summary>
    /// Copies the Uri that this instance points to.
    /// </summary>
    /// <param name="uri"> The result. </param>
    /// <returns> True if <see cref="Name"/> is not null or empty. </returns>
    public virtual bool TryGet(out Uri uri)
    {
      if (HasName)
      {
        // Name is resolved relative to m_baseUri. For example, base "…/scripts/" with name
        // "Foo.py" gives "…/scripts/Foo.py". Without a trailing slash on the base, its last
        // segment would be replaced by the name.
        uri = new Uri(m_baseUri, m_name);
        return true;
      }
      uri = null;
      return false;
    }

    /// <summary>
    /// Occurs when the value of the <see cref="Name"/> property changes.
    /// </summary>
    protected virtual void OnNameChanged()
    {
      // Creation is allowed exactly when a name is present; derived classes may add more
      // conditions.
      CanCreate = HasName;
    }
  }
}
