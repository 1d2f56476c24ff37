using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Aspect that tracks project name.
  /// </summary>
  public abstract class BuildNameAspect : BuildMetaStrAspect, IBuildName
  {
    /// <summary>
    /// Must start with a letter and end with a letter or digit, with dots and underscores only
    /// inside; "My.Tool_2" passes, "2Tool" and "Tool." fail, and single characters never match.
    /// </summary>
    protected static readonly Regex s_regex = new("^[A-Za-z][A-Za-z0-9._]*[A-Za-z0-9]$");

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildNameAspect"/> type.
    /// </summary>
    /// <param name="tip">The message pop-up aspect used to pop up input tips.</param>
    public BuildNameAspect(IMessageTipAspect tip) : base(tip) { }
    protected override string GetValueFromProject(IProject project) => project.Identity.Name;
    protected override void SetValueToProject(IProject project) => project.Identity.Name = Value;
    protected override bool TryCheck(string input, out string corrected)
    {
      // check for name pattern fail
      if (!s_regex.IsMatch(input)) 
      {
        corrected = string.Empty;
        Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        return false;
      }

      // The base check runs after the pattern, so the quote rule and clearing of messages still
      // apply.
      return base.TryCheck(input, out corrected);
    }
  }
}
