/*
 * Extends the site prompt with a choice list of site groups.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Editor.Commands;

public interface ISitePromptGroupsAspect : ISitePromptAspect
{
  ISiteGroupsAspect Groups { get; }
}
