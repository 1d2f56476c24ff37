using System;
using System.IO;
using System.Linq;

using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Edits the settings of one code of a project (name, exposure, image and linked file): either a
  /// new code that is about to be added, or one that is already in the project. Apply writes the
  /// settings; the name must be given and unique in the project.
  /// </summary>
  public abstract class ProjectCodeAspect
    : AspectWithPrefs, IProjectCodeAspect
  {
    protected readonly Guid m_msgId = Guid.NewGuid();
    protected readonly IProject m_project;
    protected readonly ProjectCode m_code;
    protected Guid m_id = Guid.Empty;
    protected Uri m_uri;

    protected string m_title = string.Empty;
    protected string m_name = string.Empty;
    protected bool m_nameValid;
    protected ProjectCodeExposure m_exposure;
    protected SvgSet m_imageSet = SvgSet.Empty;
    protected bool m_imageChanged;
    protected bool m_isRelinked;
    protected ICommand m_relinkCmd;

    /// <summary>
    /// A new code of the given language, to be stored at the given uri.
    /// </summary>
    protected ProjectCodeAspect(IProject project, LanguageIdentity id, Uri uri)
    {
      m_project = project;
      LanguageSpec = id;
      m_uri = uri;
      m_name = GetNameFrom(uri);
    }

    /// <summary>
    /// An existing code that is about to be added to the project.
    /// </summary>
    protected ProjectCodeAspect(IProject project, Code code)
    {
      m_project = project;
      LanguageSpec = code.LanguageSpec;
      m_uri = code.Uri;
      m_id = code.Id;
      m_name = code.Title ?? string.Empty;
    }

    /// <summary>
    /// A code that is already in the project.
    /// </summary>
    protected ProjectCodeAspect(IProject project, ProjectCode code)
    {
      m_project = project;
      m_code = code;
      LanguageSpec = code.LanguageSpec;
      m_uri = code.Uri;
      m_id = code.Id;
      m_name = code.Title ?? string.Empty;
      m_exposure = code.Exposure;
      m_nameValid = !string.IsNullOrWhiteSpace(m_name);
    }

    public string Title
    {
      get => m_title;
      protected set
      {
        var v = value ?? string.Empty;
        if (m_title != v)
        {
          m_title = v;
          OnPropertyChanged();
        }
      }
    }

    public LanguageSpec LanguageSpec { get; }

    public MessageStack Messages { get; protected set; } = new MessageStack();

    public IProject Project => m_project;

    /// <summary>
    /// A new code is always a change; an existing one is changed when any of its settings differ.
    /// </summary>
    public bool IsModified =>
      m_code is null
      || m_isRelinked
      || m_name != (m_code.Title ?? string.Empty)
      || m_exposure != m_code.Exposure
      || m_imageChanged;

    public virtual bool CanApply => m_nameValid;

    public abstract ProjectCode Apply();

    public ProjectCodeExposure Exposure
    {
      get => m_exposure;
      set
      {
        if (m_exposure != value)
        {
          m_exposure = value;
          OnPropertyChanged();
          OnPropertyChanged(nameof(IsModified));
        }
      }
    }

    public abstract IMessageTipAspect ExposureTip { get; protected set; }

    public SvgSet ImageSet
    {
      get => m_imageSet;
      set
      {
        var v = value ?? SvgSet.Empty;
        if (!ReferenceEquals(m_imageSet, v))
        {
          m_imageSet = v;
          m_imageChanged = true;
          OnPropertyChanged();
          OnPropertyChanged(nameof(IsModified));
        }
      }
    }

    public abstract IMessageTipAspect ImageSetTip { get; protected set; }

    public bool HasName => !string.IsNullOrWhiteSpace(m_name);

    public string Name
    {
      get => m_name;
      set
      {
        var v = value ?? string.Empty;
        if (m_name != v)
        {
          m_name = v;
          OnPropertyChanged();
          OnNameChanged();
        }
      }
    }

    public abstract IMessageTipAspect NameTip { get; protected set; }

    public bool IsRelinked
    {
      get => m_isRelinked;
      protected set
      {
        if (m_isRelinked != value)
        {
          m_isRelinked = value;
          OnPropertyChanged();
          OnPropertyChanged(nameof(IsModified));
        }
      }
    }

    public Uri Uri => m_uri;

    public abstract IMessageTipAspect UriTip { get; protected set; }

    public ICommand RelinkCommand
    {
      get => m_relinkCmd;
      set
      {
        if (m_relinkCmd != value)
        {
          m_relinkCmd = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Points the code at the file of <paramref name="storage"/>; the change is written by Apply.
    /// </summary>
    public void RelinkTo(IStorage storage)
    {
      if (storage?.Uri is null)
      {
        return;
      }

      m_uri = storage.Uri;
      OnPropertyChanged(nameof(Uri));
      IsRelinked = true;

      var message = GetRelinkedMessage();
      if (!string.IsNullOrEmpty(message))
      {
        UriTip?.Messages?.Push(new Message(m_msgId, message, MessageKind.Information));
      }
    }

    protected abstract string GetNameMissingError();

    /// <summary>
    /// An empty message means names do not need to be unique.
    /// </summary>
    protected abstract string GetNameUniqueError();

    protected abstract string GetRelinkedMessage();

    /// <summary>
    /// A name is valid when it is given and, where names must be unique, no other code of the
    /// project has it (compared without case). The error is shown on the name tip.
    /// </summary>
    protected virtual bool CheckCommandName(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
      {
        NameTip?.Messages?.Push(new Message(m_msgId, GetNameMissingError(), MessageKind.Error));
        return false;
      }

      var uniqueError = GetNameUniqueError();
      if (!string.IsNullOrEmpty(uniqueError) && m_project is not null
        && m_project.GetCodes().Any(c => c.Id != m_id && string.Equals(c.Title, name, StringComparison.OrdinalIgnoreCase)))
      {
        NameTip?.Messages?.Push(new Message(m_msgId, uniqueError, MessageKind.Error));
        return false;
      }

      NameTip?.Messages?.Pop(m_msgId);
      return true;
    }

    protected virtual void OnNameChanged()
    {
      m_nameValid = CheckCommandName(m_name);
      OnPropertyChanged(nameof(HasName));
      OnPropertyChanged(nameof(CanApply));
      OnPropertyChanged(nameof(IsModified));
    }

    static string GetNameFrom(Uri uri)
    {
      if (uri is null)
      {
        return string.Empty;
      }

      var path = uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString;
      return Path.GetFileNameWithoutExtension(path) ?? string.Empty;
    }
  }
}
