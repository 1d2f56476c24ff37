using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using System;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Aspect that tracks unique id.
  /// </summary>
  public abstract class BuildUniqueIdAspect : BuildMetaStrAspect<Guid>, IBuildUniqueId
  {
    protected override Guid GetDefault() => Guid.Empty;
    /// <summary>
    /// Upper-case form, so an id shows as 0A1B... rather than 0a1b....
    /// </summary>
    protected override string GetValueStr(Guid value) => value.ToString().ToUpper();
    protected override Guid GetValueFromProject(IProject project) => project.Id;
    protected override void SetValueToProject(IProject project) => project.Id = Value;
    protected abstract string GetGuidChangedMessage();

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildUniqueIdAspect"/> type.
    /// </summary>
    /// <param name="tip">The message pop-up aspect used to pop up input tips.</param>
    public BuildUniqueIdAspect(IMessageTipAspect tip): base(tip) { }

    /// <summary>
    /// Try to validate a string input.
    /// </summary>
    /// <param name="input">The input to validate.</param>
    /// <param name="corrected">The corrected value result.</param>
    protected override bool TryCheck(string input, out Guid corrected)
    {
      // check for string parse
      if (Guid.TryParse(input, out corrected))
      {
        // check if value is modified
        var modified = m_value != corrected;

        // check if we are tracking id changes and modified
        if (m_trackIdChanges && modified)
          Messages.Push(new Message(m_msgId, GetGuidChangedMessage(), MessageKind.Warning));

        return true;
      }

      // handle error
      Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      // Unparseable text is an error and the previous value is kept by the caller.
      return false;
    }

    /// <summary>
    /// Try to validate a guid input.
    /// </summary>
    /// <param name="input">The input to validate.</param>
    /// <param name="corrected">The corrected value result.</param>
    protected override bool TryCheck(Guid input, out Guid corrected)
    {
      // check if value is modified
      var modified = m_value != input;

      // check if we are tracking id changes and modified
      if (m_trackIdChanges && modified)
        Messages.Push(new Message(m_msgId, GetGuidChangedMessage(), MessageKind.Warning));

      corrected = input;
      return true;
    }

    /// <summary>
    /// Set after the base reload so the id read from a newly assigned project does not raise the
    /// changed-id warning.
    /// </summary>
    protected bool m_trackIdChanges;
    protected override void OnProjectChanged()
    {
      base.OnProjectChanged();
      // Turned on only while a project is bound; with no project, entering an id gives no warning.
      m_trackIdChanges = m_project is not null;
    }
  }
}
