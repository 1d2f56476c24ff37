using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Aspect that tracks project description.
  /// </summary>
  public abstract class BuildDescAspect : BuildMetaStrAspect, IBuildDesc
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BuildDescAspect"/> type.
    /// </summary>
    /// <param name="tip">The message pop-up aspect used to pop up input tips.</param>
    public BuildDescAspect(IMessageTipAspect tip): base(tip) { }
    protected override string GetValueFromProject(IProject project) => project.Identity.Description;
    protected override void SetValueToProject(IProject project) => project.Identity.Description = Value;
    protected override bool TryCheck(string input, out string corrected)
    {
      // check for early fail
      if (m_isStrict && string.IsNullOrWhiteSpace(input))
      {
        corrected = string.Empty;
        Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        return false;
      }

      return base.TryCheck(input, out corrected);
    }
  }
}
