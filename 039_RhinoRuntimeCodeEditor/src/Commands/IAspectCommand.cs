/*
 * A command that binds to one aspect model, with TModel constrained to aspect types.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands;

public interface IAspectCommand<TModel> : ICommand where TModel : IAspect
{
    void Bind(TModel model);
}
