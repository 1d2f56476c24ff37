using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Aspect that tracks project tags.
  /// </summary>
  public abstract class BuildTagsAspect : BuildMetaStrAspect, IBuildTags
  {
    /// <summary>
    /// Tags are edited as one string; " a; ;b " maps to the list a, b.
    /// </summary>
    protected static readonly char s_separator = ';';
    protected static readonly Regex s_regex = new("^[A-Za-z0-9-_]+$");

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildTagsAspect"/> type.
    /// </summary>
    /// <param name="tip">The message pop-up aspect used to pop up input tips.</param>
    public BuildTagsAspect(IMessageTipAspect tip) : base(tip) { }
    /// <summary>
    /// Normalised on read, so the shown text never contains blank entries from the project.
    /// </summary>
    protected override string GetValueFromProject(IProject project) => string.Join(s_separator.ToString(), GetTags(project.Identity.Tags));

    // split in case we have whitespace and empty entries
    protected override void SetValueToProject(IProject project) => project.Identity.Tags = GetTags(Value).ToArray();

    // match in case we have user input whitespace and empty entries
    protected override bool GetModifiedFromProject(IProject project) => !GetTags(project.Identity.Tags).SequenceEqual(GetTags(Value));

    /// <summary>
    /// Try to validate a string input.
    /// </summary>
    /// <param name="input">The input to validate.</param>
    /// <param name="corrected">The corrected value result.</param>
    protected override bool TryCheck(string input, out string corrected)
    {
      // check for required tags match
      if (m_isStrict) foreach (var tag in GetTags(input))
      {
        // check for regex match fail
        if (!s_regex.IsMatch(tag))
        {
          corrected = string.Empty;
          Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
          return false;
        }
      }

      return base.TryCheck(input, out corrected);
    }

    protected static IEnumerable<string> GetTags(string tags) => GetTags(tags.Split(s_separator));
    /// <summary>
    /// Trims each entry and drops empty ones; order and duplicates are kept, so reordering tags
    /// counts as a modification.
    /// </summary>
    protected static IEnumerable<string> GetTags(IEnumerable<string> tags) =>
      from t in tags
      let trim = t.Trim()
      where !string.IsNullOrWhiteSpace(trim)
      select trim;
  }
}
