/*
 * Narrows the command button to commands that take arguments of type TArgs and leaves execution to
 * subclasses.
 */
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Components
{ 
  public abstract class BaseCommandButtonWithArgs<TArgs> : BaseCommandButton<ICommand<TArgs>>
  {
    protected BaseCommandButtonWithArgs(bool compact) : base(compact)
    {
    }
  }
}
