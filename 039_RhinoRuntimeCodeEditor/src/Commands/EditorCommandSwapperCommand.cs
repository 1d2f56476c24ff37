/*
 * Presents two commands as one, running the main or the swap command depending on m_mode and
 * mirroring the active command's Id, Title and Description. Each inner command's CanExecute
 * changes feed SetCanExecuteFrom. That method switches mode when the inactive command becomes
 * executable, and otherwise passes a value through only when it comes from the active command.
 * Failures while running either command are logged and pushed to the editor's message stack as an
 * error.
 */
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class EditorCommandSwapperCommand<TEditor> :
      EditorCommand<TEditor>
      where TEditor:IEditor
    {
        protected ICommand m_main, m_swap;
        /// <summary>
        /// Defaults to Main, the first enum member, but Id, Title and Description are only copied
        /// onto this command once OnModeChanged runs during a switch.
        /// </summary>
        protected Mode m_mode;

        protected EditorCommandSwapperCommand(
          ICommand mainCmd, ICommand swapCmd)
        {
            m_main = mainCmd;
            m_swap = swapCmd;
        }

        #region Methods

        protected enum Mode
        {
            Main,
            Swap,
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind<bool>(v =>
            {
                SetCanExecuteFrom(Mode.Main, v);
            }, m_main, nameof(ICommand.CanExecute));
            Bind<bool>(v =>
            {
                SetCanExecuteFrom(Mode.Swap, v);
            }, m_swap, nameof(ICommand.CanExecute));
        }

        public override async Task Execute(CancellationToken token)
        {
            try
            {
                // The default branch falls back to the main command for any value outside the two
                // enum members.
                switch (m_mode)
                {
                    case Mode.Main:
                        await m_main.Execute();
                        break;
                    case Mode.Swap:
                        await m_swap.Execute();
                        break;
                    default:
                        await m_main.Execute();
                        break;
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error executing {m_mode} command | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }
        }

        protected virtual void OnModeChanged()
        {
            switch (m_mode)
            {
                case Mode.Main:
                    Id = m_main.Id;
                    Title = m_main.Title;
                    Description = m_main.Description;
                    break;
                case Mode.Swap:
                    Id = m_swap.Id;
                    Title = m_swap.Title;
                    Description = m_swap.Description;
                    break;
                default:
                    Id = m_main.Id;
                    Title = m_main.Title;
                    Description = m_main.Description;
                    break;
            }
        }

        protected void SetCanExecuteFrom(Mode from, bool canExecute)
        {
            switch (from)
            {
                case Mode.Main:
                    // Example: in Swap mode, main reporting true switches back to Main; main
                    // reporting false while in Swap changes nothing, since from differs from
                    // m_mode.
                    if (m_mode == Mode.Swap && canExecute)
                        SwitchToMain();
                    else if (from == m_mode)
                        CanExecute = canExecute;
                    break;
                case Mode.Swap:
                    if (m_mode == Mode.Main && canExecute)
                        SwitchToSwap();
                    else if (from == m_mode)
                        CanExecute = canExecute;
                    break;
            }
        }

        protected void SwitchToMain()
        {
            m_mode = Mode.Main;
            // CanExecute is read from the main command itself, so a direct call to SwitchToMain
            // also leaves the state matching the active command.
            CanExecute = m_main.CanExecute;
            OnModeChanged();
        }

        protected void SwitchToSwap()
        {
            m_mode = Mode.Swap;
            CanExecute = m_swap.CanExecute;
            OnModeChanged();
        }
        #endregion
    }
}
