/*
 * Declares name-editing state for a script: a name, an optional extension choice and an
 * auto-extend flag under a language spec, with a tip and messages for feedback.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

public interface IScriptEditAspect : IAspectWithPrefs
{
  IMessageTipAspect Tip { get; }

  string Title { get; }

  Languages.LanguageSpec LanguageSpec { get; }

  bool HasName { get; }

  bool HasNameWithExtension { get; }

  string Name { get; set; }

  bool IsExtensionOnly { get; }

  bool CanChooseExtension { get; }

  bool CanAutoExtend { get; }

  bool AutoExtend { get; set; }

  IChoiceListAspect<string> Extensions { get; }

  MessageStack Messages { get; }
}
