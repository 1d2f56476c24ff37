/*
 * Declares a serializable comparison of two script texts, each with its own title, under one
 * language spec. Previous and next change commands step between changes, and a toggle command
 * pairs with the follow-changes flag.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

public interface IScriptCompareAspect : IAspect,
                                        ISerializable {

  string Title { get; }

  Languages.LanguageSpec LanguageSpec { get; }

  string OriginalTitle { get; }

  string OriginalText { get; }

  string ModifiedTitle { get; }

  string ModifiedText { get; }

  bool FollowChanges { get; set; }

  IToggleCommand ToggleFollowChangesCommand { get; set; }

  ICommand PrevChangeCommand { get; set; }

  ICommand NextChangeCommand { get; set; }

  MessageStack Messages { get; }
}
