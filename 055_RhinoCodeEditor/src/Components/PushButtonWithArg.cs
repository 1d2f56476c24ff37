/*
 * Button that runs its command with an argument fetched from a stored delegate at each execution.
 */
using Eto.Drawing;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Components
{
  public class PushButtonWithArg<TArg> : BaseCommandButtonWithArgs<TArg>
  {
    protected readonly System.Func<TArg> m_arg;

    public PushButtonWithArg(System.Func<TArg> arg, bool compact) : base(compact)
    {
      m_arg = arg;
    }

    protected override System.Threading.Tasks.Task ExecuteCommandAsync()
    {
      // The delegate is invoked on every run, so the argument reflects current state rather than
      // construction time.
      return this.Command.Execute(m_arg());
    }
  }
}
