/*
 * Toggle for the general minimize-on-execute option, wiring the base toggle to that option's
 * three-way aspect and current value. The option can be changed only while codes are open and none
 * is running.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ToggleMinimizeOnExecuteCommand<TEditor>
  : ToggleGeneralOptionCommand<TEditor> where TEditor : IEditor
  {
    protected ToggleMinimizeOnExecuteCommand() : base(false) { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
      Bind(OnModelChanged,
        editor.Options.GeneralOptionsAspect,
        nameof(IGeneralOptionsAspect.MinimizeOnExecute)
        );
    }

    protected override IToggle3WayAspect GetOption()
      => m_editor.Options.GeneralOptionsAspect.MinimizeOnExecuteAspect;

    protected override bool GetMode()
      => m_editor.Options.GeneralOptionsAspect.MinimizeOnExecute;

    protected override void OnModelChanged()
    {
      base.OnModelChanged();
      // Assigned after the base update, so these conditions replace whatever CanExecute the base
      // computed.
      CanExecute = m_editor.Codes.HasCodes && !m_editor.Codes.IsRunning;
    }
  }
}
