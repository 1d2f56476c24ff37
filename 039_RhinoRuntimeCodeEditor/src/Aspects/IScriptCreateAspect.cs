/*
 * Adds template choice and a try-get returning the created code to script editing.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;


public interface IScriptCreateAspect : IScriptEditAspect
{
  bool CanChooseTemplate { get; }

  bool CanCreate { get; }

  IChoiceListAspect<IScriptTemplate> Templates { get; }

  bool TryGet(out ICode code);
}
